/*
 * Wraps one bandwidth category as a tree node whose children are view models for its recorders,
 * each built for the node's current frame range. SetFrame only stores a new range and marks the
 * node and its child list dirty. The work happens in the next Refresh, which rebuilds the children
 * when the range changed and then hands off to the base refresh.
 */
using System.Linq;
using System.Windows.Media;

namespace Profiler.NetworkBandwidth
{
    public class NBCategoryItemViewModel : NBHierarchyItemViewModel
    {
        public Color Color { get { return Category.Color; } }
        public Brush ColorBrush { get { return new SolidColorBrush(Color); } }

        /// <summary>
        /// Starts true so the first Refresh builds the recorder children, even though the
        /// constructor already set the frame range.
        /// </summary>
        private bool m_bChildrenDirty = true;

        private NBCategoryItem m_Category;
        public NBCategoryItem Category
        {
            get
            {
                return m_Category;
            }
            set
            {
                if (m_Category != value)
                {
                    m_Category = value;
                    RaiseChange("Category");
                }
            }
        }

        public NBCategoryItemViewModel(NBViewModel viewModel, NBCategoryItem category, int frameStart, int frameEnd)
            : base(viewModel, frameStart, frameEnd)
        {
            m_Category = category;
        }

        public override bool SetFrame(int frameStart, int frameEnd)
        {
            // Returns true only when the range actually differs; an identical range leaves both
            // dirty flags untouched.
            if (m_FrameStart != frameStart || m_FrameEnd != frameEnd)
            {
                m_FrameStart = frameStart;
                m_FrameEnd = frameEnd;
                m_bDirty = true;
                // Since stat values are relative we need to rebuild the whole child list
                m_bChildrenDirty = true;
                return true;
            }
            return false;
        }

        public override void Refresh(bool bForceRefresh)
        {
            if (m_bDirty || bForceRefresh)
            {
                if (m_bChildrenDirty) // If off, we are only dirty to update stat
                {
                    // The old children are dropped before new recorder view models are created
                    // with the current range: changing frames 10–20 to 15–30 replaces every child.
                    ClearChildren(true);

                    var recordersVM = from recorder in Category.Recorders
                                      select new NBRecorderItemViewModel(m_ViewModel, recorder, m_FrameStart, m_FrameEnd);
                    AddChildren(recordersVM);

                    m_bChildrenDirty = false;
                }

                base.Refresh(bForceRefresh);
            }
        }

        public string Name { get { return Category.Name; } }

        bool m_bExpanded = false;
        public override bool IsExpanded
        {
            get
            {
                return m_bExpanded;
            }
            set
            {
                if (m_bExpanded != value)
                {
                    m_bExpanded = value;
                    RaiseChange("IsExpanded");
                }
            }
        }

    }
}
