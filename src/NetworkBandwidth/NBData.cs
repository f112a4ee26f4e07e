/*
 * Collects per-frame network bandwidth for a frame group from binary responses. A live response
 * adds one frame, and a pack adds frames until its stream ends. Both paths append under DataLock
 * through ReadFrameInternal, which records the frame's network time, each recorder's bits in and
 * out grouped by category, and each recorder's in and out tags. Recorders and categories are
 * created the first time they appear, with colors from seeded generators. Every recorder's lists
 * are padded so that index i refers to frame i in all of them, and Event_OnDataChanged notifies
 * listeners after a Clear or after new data.
 */
using Profiler.Controls;
using Profiler.Data;
using RSG.Base.Drawing;
using RSG.Transport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace Profiler.NetworkBandwidth
{

    public class NBData
    {
        public enum ETagType
        {
            Invalid,
            In,
            Out,
            Category
        }

        public delegate void DelOnDataChanged(NBData nbData);

        public FrameGroup Group { get; private set; }
        public DelOnDataChanged Event_OnDataChanged { get; set; }
        /// <summary>
        /// Holds one network time per frame read. Its count is FrameCount and the target length for
        /// every recorder's per-frame lists.
        /// </summary>
        public List<uint> FrameToNetworkTime { get; private set; } = new List<uint>();
        public List<DataResponse> DataResponses { get; private set; } = new List<DataResponse>();
        public List<NBCategoryItem> Categories { get; private set; } = new List<NBCategoryItem>();
        public List<NBRecorderItem> Recorders { get; private set; } = new List<NBRecorderItem>();
        /// <summary>
        /// Guards every collection here while Clear or a read changes it.
        /// </summary>
        public object DataLock { get; private set; } = new object();
        public int FrameCount { get { return FrameToNetworkTime.Count; } }

        /// <summary>
        /// Both generators are seeded with 0, so recorders and categories get the same color
        /// sequence, in order of first appearance, on every load. Clear reseeds them.
        /// </summary>
        System.Random RandomRecorderColor = new System.Random(0);
        System.Random RandomCategoryColor = new System.Random(0);

        Dictionary<string, NBRecorderItem> RecordersLookup = new Dictionary<string, NBRecorderItem>();
        Dictionary<string, NBCategoryItem> CategoriesLookup = new Dictionary<string, NBCategoryItem>();

        public NBData(FrameGroup group)
        {
            Group = group;
        }

        public void Clear()
        {
            lock (DataLock)
            {
                // When no response has been read, Clear changes nothing and raises no event.
                if (DataResponses.Count > 0)
                {
                    DataResponses.Clear();
                    Categories.Clear();
                    CategoriesLookup.Clear();
                    Recorders.Clear();
                    RecordersLookup.Clear();
                    FrameToNetworkTime.Clear();
                    RandomRecorderColor = new Random(0);
                    RandomCategoryColor = new Random(0);

                    if (Event_OnDataChanged != null)
                    {
                        Event_OnDataChanged(this);
                    }
                }
            }
        }

        public bool IsValidFrame(int frame)
        {
            return frame >= 0 && frame < FrameCount;
        }

        /// <summary>
        /// Reads exactly one frame. The change event fires only when FrameCount mod 30 equals 10,
        /// that is after frames 10, 40, 70 and so on.
        /// </summary>
        public void ReadDataResponseLive(DataResponse response)
        {
            lock (DataLock)
            {
                DataResponses.Add(response);
                ReadFrameInternal(response.Reader);
            }

            // Avoid spamming
            if (FrameCount % 30 == 10)
            {
                if (Event_OnDataChanged != null)
                {
                    Event_OnDataChanged(this);
                }
            }
        }

        /// <summary>
        /// Reads frames until the stream position reaches its length, then raises the change event
        /// once for the whole pack.
        /// </summary>
        public void ReadDataResponsePack(DataResponse response)
        {
            lock (DataLock)
            {
                DataResponses.Add(response);

                while (response.Reader.BaseStream.Position != response.Reader.BaseStream.Length)
                {
                    ReadFrameInternal(response.Reader);
                }
            }

            if (Event_OnDataChanged != null)
            {
                Event_OnDataChanged(this);
            }
        }

        /// <summary>
        /// Frame layout: a UInt32 network time; then a UInt16 category count, where each category
        /// is a name and a UInt16 recorder count followed by a name, bits in and bits out for each
        /// recorder; then the in-tag block and the out-tag block.
        /// </summary>
        void ReadFrameInternal(BinaryReader reader)
        {
            FrameToNetworkTime.Add(reader.ReadUInt32());

            // Read recorders total data
            {
                ushort categoryCount = reader.ReadUInt16();
                for (ushort iCategory = 0; iCategory < categoryCount; iCategory++)
                {
                    string categoryName = ReadString(reader);
                    NBCategoryItem category = null;

                    // A category not seen before is created with the next color from its own
                    // generator.
                    if (!CategoriesLookup.TryGetValue(categoryName, out category))
                    {
                        RGBColor col = RGBColor.FromHSL(new HSLColor(RandomCategoryColor.NextDouble(), 0.59, 0.54));
                        category = new NBCategoryItem(categoryName, Color.FromRgb(col.Red, col.Green, col.Blue));
                        Categories.Add(category);
                        CategoriesLookup.Add(category.Name, category);
                    }

                    {
                        ushort recorderCount = reader.ReadUInt16();
                        for (ushort iRecorder = 0; iRecorder < recorderCount; iRecorder++)
                        {
                            string recorderName = ReadString(reader);
                            NBRecorderItem recorder = null;

                            // A new recorder is linked to the category it first appears under and
                            // stays in that category.
                            if(!RecordersLookup.TryGetValue(recorderName, out recorder))
                            {
                                RGBColor col = RGBColor.FromHSL(new HSLColor(RandomRecorderColor.NextDouble(), 0.59, 0.54));
                                recorder = new NBRecorderItem(recorderName, Color.FromRgb(col.Red, col.Green, col.Blue));
                                RecordersLookup.Add(recorderName, recorder);
                                Recorders.Add(recorder);
                                recorder.Category = category;
                                category.Recorders.Add(recorder);

                                // This frame's time is already added, so Count - 1 is this frame's
                                // index. For example, a recorder first seen in the third frame
                                // gets two zero entries here, and its values for this frame land
                                // at index 2.
                                HelperCatchupFrames(recorder, FrameToNetworkTime.Count - 1);
                            }

                            recorder.BitsIn.Add(reader.ReadUInt32());
                            recorder.BitsOut.Add(reader.ReadUInt32());
                        }
                    }
                }
            }

            // Read recorders tags
            var inLookup = new Dictionary<string, List<tNBRecorderTag>>();
            ReadTagsHelper(reader, inLookup);
            foreach (var kvp in inLookup)
            {
                try
                {
                    // A tag naming a recorder with no totals entry throws KeyNotFoundException,
                    // which is caught and logged, so only that recorder's tags are dropped and the
                    // rest of the frame is kept.
                    RecordersLookup[kvp.Key].InTags.Add(kvp.Value.ToArray());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can't find recorder [" + kvp.Key + "] - Exception: " + e.ToString());
                }
            }

            var outLookup = new Dictionary<string, List<tNBRecorderTag>>();
            ReadTagsHelper(reader, outLookup);
            foreach (var kvp in outLookup)
            {
                try
                {
                    RecordersLookup[kvp.Key].OutTags.Add(kvp.Value.ToArray());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can't find recorder [" + kvp.Key + "] - Exception: " + e.ToString());
                }
            }

            // Make sure every channel is of the same size
            foreach (NBRecorderItem recorder in Recorders)
            {
                // Recorders missing from this frame get zero bits and empty tag arrays, so all
                // their lists reach FrameCount entries.
                HelperCatchupFrames(recorder, FrameToNetworkTime.Count);
            }
        }

        /// <summary>
        /// Appends zeros and empty tag arrays until each of the recorder's lists has targetFrame
        /// entries; lists that are already that long are left alone.
        /// </summary>
        void HelperCatchupFrames(NBRecorderItem recorder, int targetFrame)
        {
            while (recorder.BitsIn.Count < targetFrame)
                recorder.BitsIn.Add(0);
            while (recorder.BitsOut.Count < targetFrame)
                recorder.BitsOut.Add(0);
            while (recorder.InTags.Count < targetFrame)
                recorder.InTags.Add(new tNBRecorderTag[] { });
            while (recorder.OutTags.Count < targetFrame)
                recorder.OutTags.Add(new tNBRecorderTag[] { });
        }

        /// <summary>
        /// Reads a UInt16 entry count, where each entry is a recorder name, a tag name and a UInt32
        /// bit count. Repeated recorder and tag pairs in one block are summed: 100 and 50 bits for
        /// the same tag give one tag of 150.
        /// </summary>
        void ReadTagsHelper(BinaryReader reader, Dictionary<string, List<tNBRecorderTag>> recorderToTagLookup)
        {
            ushort count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                string recorder = ReadString(reader);
                List<tNBRecorderTag> tags = null;
                if (!recorderToTagLookup.TryGetValue(recorder, out tags))
                {
                    tags = new List<tNBRecorderTag>();
                    recorderToTagLookup.Add(recorder, tags);
                }

                string tagName = ReadString(reader);
                UInt32 bits = reader.ReadUInt32();

                int index = tags.FindIndex(x => x.Name == tagName);
                if (index < 0)
                {
                    tags.Add(new tNBRecorderTag() { Name = tagName, Bandwidth = bits });
                }
                else
                {
                    // tNBRecorderTag is a struct, so the indexer returns a copy; the updated copy
                    // has to be written back or the sum is lost.
                    tNBRecorderTag tag = tags[index];
                    tag.Bandwidth += bits;
                    tags[index] = tag;
                }
            }
        }

        /// <summary>
        /// A string is an Int32 character count followed by that many characters, decoded with the
        /// reader's encoding. A count of 0 returns an empty string without reading anything more.
        /// </summary>
        static string ReadString(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count == 0)
            {
                return "";
            }

            char[] chars = reader.ReadChars(count);
            return new String(chars);
        }
    }
}
