/*
 * A tree of bandwidth nodes, each holding a frame range and inbound and outbound bit totals summed
 * from its relevant children. SetFrame pushes a new frame range down the subtree and marks nodes
 * dirty, and Refresh then recomputes totals bottom-up. AddChildren and AddChild attach children,
 * set their parent and copy this node's frame range into them, while ClearChildren detaches them.
 * Children reach the UI through a filtered, sorted view that hides irrelevant nodes and is
 * refreshed only when read after a Refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace Profiler.NetworkBandwidth
{
    public class NBHierarchyItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The empty delegate keeps the event non-null, so RaiseChange can invoke it without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void RaiseChange(String name)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #region Protected Data
        protected NBViewModel m_ViewModel;
        protected NBHierarchyItemViewModel m_Parent;
        protected List<NBHierarchyItemViewModel> m_Children;
        /// <summary>
        /// Created on the first AddChildren call. Refresh sets m_bChildrenViewDirty so that the
        /// next read of ChildrenView re-applies the filter and sort.
        /// </summary>
        private ListCollectionView m_ChildrenView;
        private bool m_bChildrenViewDirty;

        /// <summary>
        /// A value of -1 means no frame, and NetTimeStart and NetTimeEnd then fall back to 0.
        /// </summary>
        protected int m_FrameStart = -1;
        protected int m_FrameEnd = -1;

        protected uint m_BitsIn;
        protected uint m_BitsOut;

        protected bool m_bRelevant;
        protected bool m_bDirty = true;
        #endregion

        #region Public Properties
        public NBHierarchyItemViewModel Parent { get { return m_Parent; } }
        public List<NBHierarchyItemViewModel> Children { get { return m_Children; } }
        public ListCollectionView ChildrenView
        {
            get
            {
                // Re-filtering waits until the view is read, so several Refresh calls in a row
                // cost only one view refresh.
                if (m_ChildrenView != null && m_bChildrenViewDirty)
                {
                    m_ChildrenView.Refresh();
                    m_bChildrenViewDirty = false;
                }

                return m_ChildrenView;
            }
        }

        public int ChildCount { get { return (Children != null) ? Children.Count : 0; } }

        public uint BitsIn
        {
            get { return m_BitsIn; }
            set
            {
                if (m_BitsIn != value)
                {
                    m_BitsIn = value;
                    RaiseChange("BitsIn");
                }
            }
        }
        public uint BitsOut
        {
            get { return m_BitsOut; }
            set
            {
                if (m_BitsOut != value)
                {
                    m_BitsOut = value;
                    RaiseChange("BitsOut");
                }
            }
        }

        public bool IsRelevant
        {
            get { return m_bRelevant; }
            set
            {
                if (m_bRelevant != value)
                {
                    m_bRelevant = value;
                    RaiseChange("IsRelevant");
                }
            }
        }

        public virtual bool IsExpanded { get { return false; } set { } }

        public bool bDirty { get { return m_bDirty; } } 

        public int FrameStart { get { return m_FrameStart; } }
        public int FrameEnd { get { return m_FrameEnd; } }
        public double CaptureTimeSec { get { return m_ViewModel.NetTimeToCaptureTime(NetTimeStart); } }
        /// <summary>
        /// FrameStart is used directly as an index into FrameToNetworkTime. The result is 0 when
        /// that table is empty or the frame is negative.
        /// </summary>
        public uint NetTimeStart { get { return (m_ViewModel.Data.FrameToNetworkTime.Count > 0 && FrameStart >= 0) ? m_ViewModel.Data.FrameToNetworkTime[FrameStart] : 0; } }
        public uint NetTimeEnd { get { return (m_ViewModel.Data.FrameToNetworkTime.Count > 0 && FrameEnd >= 0) ? m_ViewModel.Data.FrameToNetworkTime[FrameEnd] : 0;  } }
        public uint NetTimePeriod { get { return NetTimeEnd - NetTimeStart; }}

        /// <summary>
        /// This is the share of the parent's total. For example, a child with 250 BitsIn under a
        /// parent with 1000 gives 0.25. A root returns 1.0.
        /// </summary>
        public double InPercentBits { get { return (m_Parent != null) ? ((double)BitsIn / (double)m_Parent.BitsIn) : 1.0; } }
        public double OutPercentBits { get { return (m_Parent != null) ? ((double)BitsOut / (double)m_Parent.BitsOut) : 1.0; } }
        /// <summary>
        /// Any BandwidthType other than Out selects the inbound figures.
        /// </summary>
        public uint CurrentBits { get { return (m_ViewModel.BandwidthType == EBandwidthType.Out) ? BitsOut : BitsIn; } }
        public double CurrentPercentBits { get { return (m_ViewModel.BandwidthType == EBandwidthType.Out) ? OutPercentBits : InPercentBits; } }
        #endregion

        public NBHierarchyItemViewModel(NBViewModel viewModel, int frameStart, int frameEnd)
        {
            m_ViewModel = viewModel;

            // Both fields start at -1, so any other range counts as a change here. m_bDirty is
            // already true either way.
            SetFrame(frameStart, frameEnd);
        }

        public virtual bool SetFrame(int frameStart, int frameEnd)
        {
            bool bModified = false;

            // SetFrame returns false and leaves the dirty flag alone when the range is unchanged.
            if(m_FrameStart != frameStart || m_FrameEnd != frameEnd)
            {
                // Update the frame information and mark as dirty
                m_FrameStart = frameStart;
                m_FrameEnd = frameEnd;
                m_bDirty = true;

                // Propagate the information to the children
                if(m_Children != null)
                {
                    foreach(NBHierarchyItemViewModel child in m_Children)
                    {
                        // Each child makes the same comparison, so the new range reaches the whole
                        // subtree.
                        child.SetFrame(frameStart, frameEnd);
                    }
                }

                bModified = true;
            }

            return bModified;
        }

        public virtual void Refresh(bool bForceRefresh)
        {
            if(m_bDirty || bForceRefresh)
            {
                uint ALLbitsIn = 0;
                uint ALLbitsOut = 0;

                if(m_Children != null)
                {
                    foreach(NBHierarchyItemViewModel child in m_Children)
                    {
                        // Children refresh first so that their bits and IsRelevant are current
                        // before they are summed. Without the force flag, only dirty children
                        // recompute.
                        child.Refresh(bForceRefresh);

                        // Children with (in, out) of (100, 0) and (0, 40) under BandwidthType Out:
                        // the first has CurrentBits 0 and is not relevant, so this node gets in 0
                        // and out 40.
                        if(child.IsRelevant)
                        {
                            ALLbitsIn += child.BitsIn;
                            ALLbitsOut += child.BitsOut;
                        }
                    }

                    m_bChildrenViewDirty = true;
                }

                // Update our values
                BitsIn = ALLbitsIn;
                BitsOut = ALLbitsOut;

                // Update the relevence
                IsRelevant = CurrentBits != 0;

                m_bDirty = false;
            }
        }

        public void ClearChildren(bool bClearSubChildren)
        {
            if (m_Children != null)
            {
                foreach (NBHierarchyItemViewModel child in m_Children)
                {
                    // A detached child returns 1.0 from its percent properties and is marked dirty
                    // so that its next Refresh recomputes.
                    child.m_Parent = null;
                    child.m_bDirty = true;

                    if (bClearSubChildren)
                    {
                        child.ClearChildren(true);
                    }
                }

                // The old view object stays, and ChildCount now reports 0. The next AddChildren
                // call builds a new list and a new view.
                m_Children = null;
                m_bDirty = true;
            }
        }

        public void AddChildren(IEnumerable<NBHierarchyItemViewModel> children)
        {
            int prevCount = 0;

            if (m_Children == null)
            {
                m_Children = new List<NBHierarchyItemViewModel>(children);
                m_ChildrenView = CollectionViewSource.GetDefaultView(m_Children) as ListCollectionView;
                // The filter hides children that are not relevant, so which children are visible
                // depends on the latest Refresh.
                m_ChildrenView.Filter = item => ((item as NBHierarchyItemViewModel) != null && (item as NBHierarchyItemViewModel).IsRelevant);
                m_ChildrenView.CustomSort = new NBHierarchyItemVMSorter();
            }
            else
            {
                prevCount = m_Children.Count;
                m_Children.AddRange(children);
            }
            

            // Starting at prevCount means only the newly appended children are wired up.
            for (int loop = prevCount; loop < m_Children.Count; loop++)
            {
                var child = m_Children[loop];

                child.m_Parent = this;
                // The child is marked dirty directly because SetFrame leaves the flag alone when
                // the child already has the same range.
                child.m_bDirty = true;

                child.SetFrame(m_FrameStart, m_FrameEnd);
            }

            // This is now considered dirty
            m_bDirty = true;
        }

        public void AddChild(NBHierarchyItemViewModel child)
        {
            if (child != null)
            {
                // A null child is ignored. Otherwise it is wrapped in a one-item list so it
                // follows the same path as AddChildren.
                List<NBHierarchyItemViewModel> c = new List<NBHierarchyItemViewModel>(1);
                c.Add(child);

                AddChildren(c);
            }
        }
    }
}
