/*
 * Presents one network recorder as a view-model row, adding up its incoming and outgoing bits and
 * per-tag bandwidth over the inclusive frame range from the base class. Refresh walks each valid
 * frame and merges same-named tags into one entry per name. Each list is sorted largest first, and
 * the totals are stored in BitsIn and BitsOut. Refresh recomputes only when the recorder has
 * changed or a refresh is forced. The Current* properties then pick the In or Out side using the
 * shared view model's BandwidthType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Media;


using RSG.Base.Logging;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlTypes;
using static Profiler.NetworkBandwidth.NBRecorderItemViewModel;

namespace Profiler.NetworkBandwidth
{
    internal class NBRecorderItemViewModel : NBHierarchyItemViewModel
    {
        public NBRecorderItem Recorder
        {
            get { return m_Recorder; }
            set
            {
                // Setting a different recorder marks the cached totals stale, so the next Refresh
                // recomputes them even when it is not forced.
                if (m_Recorder != value)
                {
                    m_Recorder = value;
                    m_bDirty = true;
                    RaiseChange("Recorder");
                }
            }
        }
        private NBRecorderItem m_Recorder;

        public String Name
        {
            get { return Recorder.Name; }
        }

        public Color Color
        {
            get { return Recorder.Color; }
        }

        /// <summary>
        /// A new brush is built on every read from the recorder's current colour.
        /// </summary>
        public Brush ColorBrush
        {
            get { return new SolidColorBrush(Color); }
        }

        public NBCategoryItem Category
        {
            get { return Recorder.Category; }
        }

        public String CategoryName
        {
            // Recorders without a category show the literal "None".
            get { return (Category == null) ? "None" : Category.Name; }
        }

        public tNBRecorderTag[] InTags { get; private set; }

        public tNBRecorderTag[] OutTags { get; private set; }

        public int InTagsCount
        {
            get { return (InTags != null) ? InTags.Length : 0; }
        }

        public int OutTagsCount
        {
            get { return (OutTags != null) ? OutTags.Length : 0; }
        }

        public String InTagsStr
        {
            get { return GetTagListStr(InTags, BitsIn); }
        }

        public String OutTagsStr
        {
            get { return GetTagListStr(OutTags, BitsOut); }
        }

        public int CurrentTagsCount
        {
            get { return (m_ViewModel.BandwidthType == EBandwidthType.In) ? InTagsCount : OutTagsCount; }
        }

        public tNBRecorderTag[] CurrentTags
        {
            get { return (m_ViewModel.BandwidthType == EBandwidthType.In) ? InTags : OutTags; }
        }

        public String CurrentTagsStr
        {
            get { return (m_ViewModel.BandwidthType == EBandwidthType.In) ? InTagsStr : OutTagsStr; }
        }

        /// <summary>
        /// The view model is kept because Refresh reads its search regexes, frame data and
        /// bandwidth direction from it.
        /// </summary>
        public NBRecorderItemViewModel(NBViewModel viewModel, NBRecorderItem recorder, int frameStart, int frameEnd)
            : base(viewModel, frameStart, frameEnd)
        {
            m_ViewModel = viewModel;
            m_Recorder = recorder;
            SetFrame(frameStart, frameEnd);
        }

        public override void Refresh(bool bForceRefresh)
        {
            // Cached arrays and totals are kept when nothing changed, unless the caller forces a
            // rebuild.
            if (m_bDirty || bForceRefresh)
            {
                uint sumBitsIn = 0;
                uint sumBitsOut = 0;

                Dictionary<String, tNBRecorderTag> inTags = new Dictionary<String, tNBRecorderTag>();
                Dictionary<String, tNBRecorderTag> outTags = new Dictionary<String, tNBRecorderTag>();

                // A recorder whose name fails the search leaves both dictionaries empty and both
                // sums zero, so it ends up not relevant.
                if (IsMatch(m_ViewModel.SearchRegex))
                {
                    Regex tagRegex = m_ViewModel.SearchTagRegex;
                    bool bFilterTags = (tagRegex != null);

                    for (int iFrame = m_FrameStart; iFrame <= m_FrameEnd; iFrame++)
                    {
                        if (m_ViewModel.Data.IsValidFrame(iFrame))
                        {
                            // Without a tag filter the totals come from the recorder's per-frame
                            // counters. With a filter, only matching tags are added, below. For
                            // example, tag "Move" with 40 bits in frame 10 and 60 in frame 12
                            // gives one Move entry of 100 and BitsIn of 100.
                            if (!bFilterTags)
                            {
                                sumBitsIn += Recorder.BitsIn[iFrame];
                                sumBitsOut += Recorder.BitsOut[iFrame];
                            }

                            foreach (var tag in Recorder.InTags[iFrame])
                            {
                                if (!bFilterTags || tagRegex.IsMatch(tag.Name))
                                {
                                    tNBRecorderTag inTag;
                                    // The updated tag is written back under its name, so the
                                    // dictionary keeps the running total across frames.
                                    if (inTags.TryGetValue(tag.Name, out inTag))
                                    {
                                        inTag.Bandwidth += tag.Bandwidth;
                                        inTags[tag.Name] = inTag;
                                    }
                                    else
                                    {
                                        // The first sighting of a name seeds the entry with that
                                        // frame's tag as it is.
                                        inTags.Add(tag.Name, tag);
                                    }
                            
                                    if (bFilterTags)
                                    {
                                        sumBitsIn += tag.Bandwidth;
                                    }
                                }
                            }

                            foreach (var tag in Recorder.OutTags[iFrame])
                            {
                                if (!bFilterTags || tagRegex.IsMatch(tag.Name))
                                {
                                    tNBRecorderTag outTag;
                                    if (outTags.TryGetValue(tag.Name, out outTag))
                                    {
                                        outTag.Bandwidth += tag.Bandwidth;
                                        outTags[tag.Name] = outTag;
                                    }
                                    else
                                    {
                                        outTags.Add(tag.Name, tag);
                                    }
                                
                                    if (bFilterTags)
                                    {
                                        sumBitsOut += tag.Bandwidth;
                                    }
                                }
                            }
                        }
                    }
                }

                InTags = inTags.Values.ToArray();
                // Comparing B against A sorts by bandwidth in descending order, so the heaviest
                // tag comes first.
                Array.Sort(InTags, delegate(tNBRecorderTag tagA, tNBRecorderTag tagB)
                {
                    return tagB.Bandwidth.CompareTo(tagA.Bandwidth);
                });

                OutTags = outTags.Values.ToArray();
                Array.Sort(OutTags, delegate(tNBRecorderTag tagA, tNBRecorderTag tagB)
                {
                    return tagB.Bandwidth.CompareTo(tagA.Bandwidth);
                });

                BitsIn = sumBitsIn;
                BitsOut = sumBitsOut;

                // Rows whose bit count for the current direction is zero are marked not relevant.
                IsRelevant = CurrentBits > 0;
                m_bDirty = false;
            }
        }

        /// <summary>
        /// Joins the tags as "Name: size (pct%)" separated by commas, with the percentage rounded
        /// to one decimal. For example, a tag of 250 bits out of 1000 total shows "(25.0%)".
        /// </summary>
        private String GetTagListStr(tNBRecorderTag[] tagList, uint totalBits)
        {
            String tagListStr = "";

            if (tagList != null)
            {
                foreach (var tag in tagList)
                {
                    if (tagListStr.Length > 0)
                        tagListStr += ", ";

                    tagListStr += String.Format("{0}: {1} ({2:0.0}%)", tag.Name, PrettyBitConverter.Convert(tag.Bandwidth), Math.Round((double)tag.Bandwidth / totalBits * 100, 1));
                }
            }

            return tagListStr;
        }

        private bool IsMatch(Regex regex)
        {
            // A null regex means no search is active, so every recorder matches.
            return (regex == null || regex.IsMatch(Name));
        }
    }
}
