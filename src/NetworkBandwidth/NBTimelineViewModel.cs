/*
 * Holds the timeline's settings for a network bandwidth view model and tells one registered
 * callback whenever the timeline should be redrawn.
 */
using RSG.Base.Logging;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlTypes;

namespace Profiler.NetworkBandwidth
{
    public class NBTimelineViewModel
    {
        public NBViewModel ViewModel { get; private set; }

        public DelOnTimelineChanged EventTimeline_OnChanged { get; set; }

        public bool bIncludeTotalRecordersLine
        {
            get { return m_bIncludeTotalRecordersLine; }
            // Only a real change triggers Refresh, so setting the same value does not notify the
            // callback again.
            set
            {
                if (m_bIncludeTotalRecordersLine != value)
                {
                    m_bIncludeTotalRecordersLine = value;
                    Refresh();
                }
            }
        }
        private bool m_bIncludeTotalRecordersLine = true;

        public NBTimelineViewModel(NBViewModel nbViewModel)
        {
            ViewModel = nbViewModel;
        }

        public void Refresh()
        {
            // Does nothing when no callback is assigned, and otherwise passes this timeline to it.
            EventTimeline_OnChanged?.Invoke(this);
        }

        internal void Clear()
        {
        }

        public delegate void DelOnTimelineChanged(NBTimelineViewModel timelineVM);
    }
}
