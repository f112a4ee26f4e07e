/*
 * Splits a network bandwidth capture into periods of network time and builds the category and
 * recorder hierarchies shown for the active period or for a custom frame slice. Property setters
 * only record a refresh request under m_VMLock. A background thread, started on the first data
 * change, wakes every 150 ms. When a request is pending it copies the settings, rebuilds or
 * refreshes the hierarchies while holding Data.DataLock, and then raises the change notifications
 * through the application dispatcher. A valid custom slice takes precedence over the active period
 * for the category view and the recorder list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Input;
using RSG.Rocky;

namespace Profiler.NetworkBandwidth
{
    public class NBViewModel : INotifyPropertyChanged
    {
        public NBData Data { get; private set; }
        /// <summary>
        /// Both ends start at -1, the same pair the ActivePeriod setter passes to
        /// SetCustomSliceFrames to drop the slice.
        /// </summary>
        public int CustomSliceFrameStart { get; private set; } = -1;
        public int CustomSliceFrameEnd { get; private set; } = -1;
        /// <summary>
        /// Rebuilt by the refresh thread on every pass; null when the expression is empty or fails
        /// to compile as a pattern.
        /// </summary>
        public Regex SearchRegex { get; private set; }
        public Regex SearchTagRegex { get; private set; }
        /// <summary>
        /// The request and the new value are set inside the same lock the refresh thread takes for
        /// its snapshot, so the thread sees both or neither; PropertyChanged is raised after the
        /// lock is released.
        /// </summary>
        public string SearchExpression { get { return m_SearchExpression; } set { if (m_SearchExpression != value) { lock (m_VMLock) { RequestRefresh(ERefreshRequest.Force); m_SearchExpression = value; } PropertyChanged(this, new PropertyChangedEventArgs("SearchExpression")); } } }
        public string SearchTagExpression { get { return m_SearchTagExpression; } set { if (m_SearchTagExpression != value) { lock (m_VMLock) { RequestRefresh(ERefreshRequest.Force); m_SearchTagExpression = value; } PropertyChanged(this, new PropertyChangedEventArgs("SearchTagExpression")); } } }
        /// <summary>
        /// A slice change requests only a Soft refresh, which keeps the existing period items; the
        /// lock is reentrant, so the ActivePeriod setter can call this while already holding it.
        /// </summary>
        public void SetCustomSliceFrames(int frameStart, int frameEnd)
        {
            if (CustomSliceFrameStart != frameStart || CustomSliceFrameEnd != frameEnd)
            {
                lock (m_VMLock)
                {
                    RequestRefresh(ERefreshRequest.Soft);

                    CustomSliceFrameStart = frameStart;
                    CustomSliceFrameEnd = frameEnd;
                }

                PropertyChanged(this, new PropertyChangedEventArgs("CustomSliceFrameStart"));
                PropertyChanged(this, new PropertyChangedEventArgs("CustomSliceFrameEnd"));
            }
        }
        /// <summary>
        /// A slice of one frame (start equal to end) is valid; -1 ends fail only through
        /// Data.IsValidFrame.
        /// </summary>
        public bool IsSliceValid(int frameStart, int frameEnd) { return Data.IsValidFrame(frameStart) && Data.IsValidFrame(frameEnd) && frameStart <= frameEnd; }
        public bool IsCustomSliceValid { get { return IsSliceValid(CustomSliceFrameStart, CustomSliceFrameEnd); } }

        public NBTimelineViewModel TimelineVM { get; private set; }

        /// <summary>
        /// Indexed by period number, in network-time order, as built by
        /// RefreshAllPeriodsCategories.
        /// </summary>
        public List<NBHierarchyItemViewModel> AllPeriodsCategories { get; } = new List<NBHierarchyItemViewModel>();
        /// <summary>
        /// Indexed [category][period]. The inner lists hold the same NBCategoryItemViewModel
        /// objects as each period's children, so after a refresh each inner list has PeriodCount
        /// entries.
        /// </summary>
        public List<List<NBCategoryItemViewModel>> AllCategoriesTimeline { get; } = new List<List<NBCategoryItemViewModel>>();
        public int PeriodCount { get { return AllPeriodsCategories.Count; } }
        /// <summary>
        /// Category totals for the custom slice; its children are created only when the category
        /// count changes.
        /// </summary>
        private NBHierarchyItemViewModel m_CustomSliceCategories;
        /// <summary>
        /// Recorder items for the custom slice when it is valid, otherwise for the active period's
        /// frame range.
        /// </summary>
        private NBHierarchyItemViewModel m_ActivePeriodRecorders;
        /// <summary>
        /// Custom slice first, then the active period; null when neither is valid.
        /// </summary>
        public ListCollectionView ActivePeriodCategoriesView { get { return IsCustomSliceValid ? m_CustomSliceCategories.ChildrenView : IsActivePeriodValid ? AllPeriodsCategories[ActivePeriod].ChildrenView : null; } }
        public ListCollectionView ActivePeriodRecordersView { get { return m_ActivePeriodRecorders.ChildrenView; } }
        public uint ActivePeriodCurrentBits { get { return m_ActivePeriodRecorders.CurrentBits; } }
        public uint ActivePeriodDuration { get { return m_ActivePeriodRecorders.NetTimePeriod; } }
        
        
        /// <summary>
        /// Unlike the other setters, this stores the value before requesting the refresh; both
        /// happen under the lock, so the refresh thread still sees them together.
        /// </summary>
        public EBandwidthType BandwidthType { get { return m_BandwidthType; } set { if (m_BandwidthType != value) { lock (m_VMLock) { m_BandwidthType = value; RequestRefresh(ERefreshRequest.Force); } PropertyChanged(this, new PropertyChangedEventArgs("BandwidthType")); } } }
        public IEnumerable<EBandwidthType> BandwidthTypeValues { get { return Enum.GetValues(typeof(EBandwidthType)).Cast<EBandwidthType>(); } }
        public bool IsActivePeriodValid { get { return IsValidPeriod(ActivePeriod); } }
        public delegate void DelOnActivePeriodChanged(int newActivePeriod);
        public DelOnActivePeriodChanged EventActivePeriod_OnChanged { get; set; }
        /// <summary>
        /// No range check is made here, and any change clears the custom slice. Notifications and
        /// EventActivePeriod_OnChanged run after the lock is released, and the callback receives
        /// the new value.
        /// </summary>
        public int ActivePeriod { get { return m_ActivePeriod; } set { if (ActivePeriod != value) { lock (m_VMLock) { RequestRefresh(ERefreshRequest.Soft); m_ActivePeriod = value; SetCustomSliceFrames(-1, -1); } PropertyChanged(this, new PropertyChangedEventArgs("ActivePeriod")); PropertyChanged(this, new PropertyChangedEventArgs("ActivePeriodCurrentBits")); PropertyChanged(this, new PropertyChangedEventArgs("ActivePeriodDuration")); EventActivePeriod_OnChanged?.Invoke(ActivePeriod); } } }
        /// <summary>
        /// With the default 1000, each period spans about one second of network time.
        /// </summary>
        private uint m_NetPeriod = 1000; //in milliseconds
        private int m_ActivePeriod = -1;
        private EBandwidthType m_BandwidthType = EBandwidthType.Out;
        private string m_SearchExpression = "";
        private string m_SearchTagExpression = "";
        private readonly object m_VMLock = new object();
        /// <summary>
        /// True only while the refresh thread is inside a rebuild pass.
        /// </summary>
        private bool m_bThreadRefreshingData;
        /// <summary>
        /// The strongest refresh requested since the thread last took its snapshot.
        /// </summary>
        private ERefreshRequest m_RefreshRequest;
        /// <summary>
        /// The busy status last sent through Event_OnRefreshDataStatusChanged, so the event fires
        /// only when the status changes.
        /// </summary>
        private bool m_bRefreshingData;
        public uint NetTimeStart { get { return Data.FrameCount > 0 ? Data.FrameToNetworkTime[0] : 0; } }
        public double ActiveCaptureTimeSec { get { return IsActivePeriodValid ? AllPeriodsCategories[ActivePeriod].CaptureTimeSec : 0; } }
        public uint ActiveNetworkTime { get { return IsCustomSliceValid ? m_CustomSliceCategories.NetTimeStart : IsActivePeriodValid ? AllPeriodsCategories[ActivePeriod].NetTimeStart : 0; } }
        /// <summary>
        /// A zero value is ignored, so period boundaries always come from a positive length.
        /// </summary>
        public uint NetPeriod { get { return m_NetPeriod; } set { if (m_NetPeriod != value && value > 0) { lock (m_VMLock) { RequestRefresh(ERefreshRequest.Force); m_NetPeriod = value; } PropertyChanged(this, new PropertyChangedEventArgs("NetPeriod")); } } }

        /// <summary>
        /// The order matters because RequestRefresh compares with &gt;: Force outranks Soft, so a
        /// pending Force followed by a Soft request stays Force.
        /// </summary>
        private enum ERefreshRequest { None, Soft, Force }
        /// <summary>
        /// Only raises the pending request; the refresh thread resets it to None when it takes its
        /// snapshot.
        /// </summary>
        private void RequestRefresh(ERefreshRequest request)
        {
            lock (m_VMLock)
            {
                if (request > m_RefreshRequest)
                {
                    m_RefreshRequest = request;
                    UpdateRefreshingData();
                }
            }
        }
        /// <summary>
        /// Busy means the thread is working or a request is pending. Called on the setter's thread
        /// from RequestRefresh and through the dispatcher after each pass, so the status event can
        /// fire on either thread.
        /// </summary>
        public void UpdateRefreshingData()
        {
            lock (m_VMLock)
            {
                bool bRefreshingData = m_bThreadRefreshingData || m_RefreshRequest > ERefreshRequest.None;
                if (bRefreshingData != m_bRefreshingData)
                {
                    m_bRefreshingData = bRefreshingData;
                    Event_OnRefreshDataStatusChanged?.Invoke(m_bRefreshingData);
                }
            };
        }
        public delegate void DelOnRefreshDataStatusChanged(bool bRefreshingData);
        public DelOnRefreshDataStatusChanged Event_OnRefreshDataStatusChanged { get; set; }

        public ICommand IncrementActivePeriodCommand { get; private set; }
        public ICommand DecrementActivePeriodCommand { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        /// <summary>
        /// The two slice hierarchies start with -1 frames. If the data already has recorders,
        /// OnDataChanged runs immediately so the refresh thread starts without waiting for a data
        /// event.
        /// </summary>
        public NBViewModel(NBData data)
        {
            m_CustomSliceCategories = new NBHierarchyItemViewModel(this, -1, -1);
            m_ActivePeriodRecorders = new NBHierarchyItemViewModel(this, -1, -1);
            Data = data;
            IncrementActivePeriodCommand = new RelayCommand(() => IncrementActivePeriod());
            DecrementActivePeriodCommand = new RelayCommand(() => DecrementActivePeriod());
            TimelineVM = new NBTimelineViewModel(this);
            Data.Event_OnDataChanged += OnDataChanged;
            
            if (Data.Recorders.Count > 0)
                OnDataChanged(Data);
        }

        /// <summary>
        /// Interrupting the thread makes it leave its loop at the next Sleep or dispatcher wait.
        /// Unsubscribing before ClearData stops new data events from restarting refresh work.
        /// </summary>
        internal void Clear()
        {
            if (m_RefreshThread != null && m_RefreshThread.IsAlive)
                m_RefreshThread.Interrupt();

            if (TimelineVM != null)
                TimelineVM.Clear();

            if (Data != null)
                Data.Event_OnDataChanged -= OnDataChanged;

            ClearData();
        }

        /// <summary>
        /// Also the bounds check used by the increment and decrement commands, which do nothing at
        /// the first or last period.
        /// </summary>
        public bool IsValidPeriod(int period) { return period >= 0 && period < AllPeriodsCategories.Count; }
        private void DecrementActivePeriod()
        {
            int newActivePeriod = ActivePeriod - 1;
            if (IsValidPeriod(newActivePeriod))
                ActivePeriod = newActivePeriod;
        }
        private void IncrementActivePeriod()
        {
            int newActivePeriod = ActivePeriod + 1;
            if (IsValidPeriod(newActivePeriod))
                ActivePeriod = newActivePeriod;
        }
        /// <summary>
        /// Takes Data.DataLock, the lock the refresh thread holds for a whole rebuild, so clearing
        /// never overlaps a pass.
        /// </summary>
        private void ClearData()
        {
            lock (Data.DataLock)
            {
                AllCategoriesTimeline.Clear();
                foreach (var category in AllPeriodsCategories)
                    category.ClearChildren(true);
                AllPeriodsCategories.Clear();
                m_CustomSliceCategories.ClearChildren(true);
                m_ActivePeriodRecorders.ClearChildren(true);
            }
        }
        /// <summary>
        /// Events from any other NBData instance are ignored.
        /// </summary>
        private void OnDataChanged(NBData nbData)
        {
            if (Data == nbData)
            {
                lock (m_VMLock)
                {
                    RequestRefresh(ERefreshRequest.Soft);

                    // Periods are built on the refresh thread, so on the very first data event
                    // PeriodCount is still 0 and this applies only to later events.
                    if (PeriodCount > 0 && !IsActivePeriodValid)
                        ActivePeriod = 0;
                }

                // The thread is created once and runs until Clear interrupts it.
                if (m_RefreshThread == null)
                {
                    m_RefreshThread = new Thread(RefreshFrameFromThread);
                    m_RefreshThread.Start();
                }
            }
        }
        private Thread m_RefreshThread;
        /// <summary>
        /// Polling loop. Each pass takes a snapshot of the settings, rebuilds the hierarchies, and
        /// notifies the UI; requests made during a pass are handled on the next wake-up.
        /// </summary>
        private void RefreshFrameFromThread()
        {
            while (true)
            {
                try
                {
                    // The 150 ms wait groups bursts of setter changes into one rebuild; an
                    // interrupt from Clear ends the loop.
                    Thread.Sleep(150);
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }

                if (m_RefreshRequest > ERefreshRequest.None)
                {
                    int frameStart;
                    int frameEnd;
                    int activePeriod;
                    // Holding the data lock for the whole rebuild keeps frames and categories
                    // stable and makes ClearData wait.
                    lock (Data.DataLock)
                    {
                        m_bThreadRefreshingData = true;

                        uint netPeriod;
                        ERefreshRequest refreshRequest;
                        // Settings are copied and the request is reset under m_VMLock, so a setter
                        // that runs later in the pass raises a new request instead of being lost.
                        lock (m_VMLock)
                        {
                            SearchRegex = null;
                            if (m_SearchExpression != null && m_SearchExpression.Length > 0)
                            {
                                try
                                {
                                    SearchRegex = new Regex(SearchExpression);
                                }
                                catch { }
                            }
                            SearchTagRegex = null;
                            if (m_SearchTagExpression != null && m_SearchTagExpression.Length > 0)
                            {
                                try
                                {
                                    SearchTagRegex = new Regex(m_SearchTagExpression);
                                }
                                catch { }
                            }
                            frameStart = CustomSliceFrameStart;
                            frameEnd = CustomSliceFrameEnd;
                            activePeriod = ActivePeriod;
                            netPeriod = NetPeriod;
                            refreshRequest = m_RefreshRequest;
                            m_RefreshRequest = ERefreshRequest.None;
                        }

                        // A different category count makes the existing period items unusable, so
                        // all periods are dropped and one empty timeline list is made per
                        // category; RefreshAllPeriodsCategories then recreates them.
                        if (AllCategoriesTimeline.Count != Data.Categories.Count)
                        {
                            AllPeriodsCategories.Clear();
                            AllCategoriesTimeline.Clear();
                            for (int iCategory = 0; iCategory < Data.Categories.Count; ++iCategory)
                                AllCategoriesTimeline.Add(new List<NBCategoryItemViewModel>());
                        }

                        bool bForceRefresh = refreshRequest == ERefreshRequest.Force;

                        bool bValidSlice = IsSliceValid(frameStart, frameEnd);

                        // With a valid slice and only a Soft request, the periods are left as they
                        // are, because only the slice moved.
                        if (!bValidSlice || bForceRefresh)
                            RefreshAllPeriodsCategories(bForceRefresh, netPeriod, activePeriod);

                        if (bValidSlice)
                        {
                            RefreshCustomSliceCategories(frameStart, frameEnd, bForceRefresh);
                            RefreshActivePeriods(frameStart, frameEnd, bForceRefresh);
                        }
                        else if (IsValidPeriod(activePeriod))
                        {
                            // Without a custom slice, the recorder list covers the active period's
                            // own frame range.
                            NBHierarchyItemViewModel activePeriodVM = AllPeriodsCategories[activePeriod];
                            int activePeriodFrameStart = activePeriodVM.FrameStart;
                            int activePeriodFrameEnd = activePeriodVM.FrameEnd;
                            if (IsSliceValid(activePeriodFrameStart, activePeriodFrameEnd))
                                RefreshActivePeriods(activePeriodFrameStart, activePeriodFrameEnd, bForceRefresh);
                        }
                    }

                    // Notifies only when there is a period or slice to show; Dispatcher.Invoke
                    // blocks this thread until the UI thread has run the callback.
                    if (IsValidPeriod(activePeriod) || IsSliceValid(frameStart, frameEnd))
                    {
                        try
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                OnRefreshFramePropChanged();
                            });
                        }
                        catch (ThreadInterruptedException)
                        {
                            break; //returning here on NotifyPropertyChanged causes some weird application hang on exit
                        }
                    }
                    // The flag is cleared before the status is recomputed, so a request that
                    // arrived during the pass keeps the status busy.
                    lock (m_VMLock)
                    {
                        m_bThreadRefreshingData = false;
                    }
                    try
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            UpdateRefreshingData();
                        });
                    }
                    catch (ThreadInterruptedException)
                    {
                        break; //returning here on NotifyPropertyChanged causes some weird application hang on exit
                    }
                }
            }
        }
        /// <summary>
        /// Raises every property whose value depends on the rebuilt hierarchies, then refreshes the
        /// timeline view model.
        /// </summary>
        private void OnRefreshFramePropChanged()
        {
            PropertyChanged(this, new PropertyChangedEventArgs("ActiveNetworkTime"));
            PropertyChanged(this, new PropertyChangedEventArgs("ActivePeriodCategoriesView"));
            PropertyChanged(this, new PropertyChangedEventArgs("ActivePeriodRecordersView"));
            PropertyChanged(this, new PropertyChangedEventArgs("ActivePeriodCurrentBits"));
            PropertyChanged(this, new PropertyChangedEventArgs("ActivePeriodDuration"));
            TimelineVM.Refresh();
        }
        /// <summary>
        /// When SetFrame returns true, the recorder children are replaced with new items for this
        /// range; in both cases the hierarchy is refreshed with the given force flag.
        /// </summary>
        private void RefreshActivePeriods(int frameStart, int frameEnd, bool bForceRefresh)
        {
            if (m_ActivePeriodRecorders.SetFrame(frameStart, frameEnd))
            {
                m_ActivePeriodRecorders.ClearChildren(true);
                m_ActivePeriodRecorders.AddChildren(Data.Recorders.Select(recorder => new NBRecorderItemViewModel(this, recorder, frameStart, frameEnd)));
            }
            m_ActivePeriodRecorders.Refresh(bForceRefresh);
        }
        /// <summary>
        /// Walks the frames, closing a period when the elapsed network time passes netPeriod or the
        /// last frame is reached. Items are reused by index and missing ones are appended, and
        /// surplus items are trimmed. Example with netPeriod 1000 and six frames at 0, 400, 800,
        /// 1100, 1500 and 1700: at frame 3, 1100 exceeds 1000, so period 0 is frames 0..3. Frame 4
        /// then opens a period starting at 1500, and frame 5 is the last frame, so period 1 is
        /// frames 4..5.
        /// </summary>
        private void RefreshAllPeriodsCategories(bool bForceRefresh, uint netPeriod, int activePeriod)
        {
            int frameCount = Data.FrameCount;
            if (frameCount == 0)
                return;

            int iPeriod = -1;
            int frameStart = 0;
            // frameCount is at least 1 here, so index 0 exists; with a single frame the loop never
            // runs and iPeriod stays -1.
            uint netTimeStart = Data.FrameToNetworkTime[frameStart];
            for(int iFrame = 1; iFrame < frameCount; ++iFrame)
            {
                uint elapsedNetTime = Data.FrameToNetworkTime[iFrame] - netTimeStart;
                if (elapsedNetTime > netPeriod || iFrame == frameCount - 1)
                {
                    ++iPeriod;
                    int frameEnd = iFrame;
                    uint lastElapsedNetTime = Data.FrameToNetworkTime[iFrame - 1] - netTimeStart;
                    // Ends the period on whichever frame is nearer the netPeriod boundary. With
                    // netPeriod 1000 and elapsed times 950 and 1200, 50 < 200, so the 950 frame
                    // closes the period. With 900 and 1100 it is a tie, so the 1100 frame stays
                    // in. A last frame still inside netPeriod always stays in.
                    if (elapsedNetTime > netPeriod && netPeriod - lastElapsedNetTime < elapsedNetTime - netPeriod) //is the previous frame closer?
                        frameEnd = iFrame - 1; //remove the last frame of the period

                    NBHierarchyItemViewModel period = null;
                    // An existing period at this index is moved to the new frame range instead of
                    // being recreated.
                    if (iPeriod < AllPeriodsCategories.Count)
                    {
                        period = AllPeriodsCategories[iPeriod];
                        period.SetFrame(frameStart, frameEnd);
                    }
                    else
                    {
                        period = new NBHierarchyItemViewModel(this, frameStart, frameEnd);
                        // Periods are appended in order, so AllCategoriesTimeline[c] gains its
                        // entry at the same index, iPeriod, as the period's child c.
                        period.AddChildren(Data.Categories.Select(category => new NBCategoryItemViewModel(this, category, frameStart, frameEnd)));
                        AllPeriodsCategories.Add(period);

                        for (int iCategory = 0; iCategory < Data.Categories.Count; ++iCategory)
                            AllCategoriesTimeline[iCategory].Add(period.Children[iCategory] as NBCategoryItemViewModel);
                    }

                    //Set the next period
                    frameStart = frameEnd + 1;
                    if (frameStart >= frameCount)
                        break;
                    netTimeStart = Data.FrameToNetworkTime[frameStart];
                    // The loop's ++ runs next, so the first frame tested for the new period is
                    // frameStart + 1, and every period has frameEnd >= frameStart.
                    iFrame = frameStart;
                }
            }
            // Removes periods left over from a previous, longer split; with iPeriod at -1 every
            // period and timeline entry is removed.
            AllPeriodsCategories.RemoveRange(iPeriod + 1, AllPeriodsCategories.Count - (iPeriod + 1));
            foreach (var period in AllCategoriesTimeline)
                period.RemoveRange(iPeriod + 1, period.Count - (iPeriod + 1));

            // Period items are refreshed only when the active period index is valid.
            if (IsValidPeriod(activePeriod))
            {
                try
                {
                    foreach (var period in AllPeriodsCategories)
                        period.Refresh(bForceRefresh);
                }
                catch (InvalidOperationException) { } //throws when collection changed during enumeration
            }
        }
        /// <summary>
        /// The children are rebuilt only when the category count differs, and they are created with
        /// -1 frames. The slice hierarchy's own frame range is set on every pass before the
        /// refresh.
        /// </summary>
        private void RefreshCustomSliceCategories(int frameStart, int frameEnd, bool bForceRefresh)
        {
            if (IsSliceValid(frameStart, frameEnd))
            {
                if (m_CustomSliceCategories.ChildCount != Data.Categories.Count)
                {
                    m_CustomSliceCategories.ClearChildren(true);
                    m_CustomSliceCategories.SetFrame(frameStart, frameEnd);
                    m_CustomSliceCategories.AddChildren(Data.Categories.Select(category => new NBCategoryItemViewModel(this, category, -1, -1)));
                }
                m_CustomSliceCategories.SetFrame(frameStart, frameEnd);
                m_CustomSliceCategories.Refresh(bForceRefresh);
            }
        }

        //UTILS
        public double FrameToCaptureTimeSec(int frame) { return Data.IsValidFrame(frame) ? NetTimeToCaptureTime(Data.FrameToNetworkTime[frame]) : 0; }
        public double NetTimeToCaptureTime(uint netTime)
        {
            return (netTime - NetTimeStart) / 1000.0;
        }
        /// <summary>
        /// Inverse of NetTimeToCaptureTime, truncated to a whole millisecond: 2.5 s with
        /// NetTimeStart 5000 gives 7500.
        /// </summary>
        public uint CaptureTimeToNetTime(double captureTime)
        {
            return (uint)(captureTime * 1000.0 + NetTimeStart);
        }
        /// <summary>
        /// Finds the first frame at or after netTime, then steps back when the previous frame is
        /// strictly closer. With frames at 100 and 200, a time of 140 gives frame 0 and a tie at
        /// 150 gives frame 1. A time before the first frame gives frame 0, and a time after the
        /// last frame gives -1.
        /// </summary>
        public int NetTimeToFrame(uint netTime)
        {
            for (int iFrame = 0; iFrame < Data.FrameCount; ++iFrame)
            {
                uint frameNetTime = Data.FrameToNetworkTime[iFrame];
                if(netTime <= frameNetTime)
                {
                    if (iFrame > 0)
                    {
                        uint lastFrameNetTime = Data.FrameToNetworkTime[iFrame-1];
                        if (netTime - lastFrameNetTime < frameNetTime - netTime)
                            return iFrame - 1;
                    }
                    return iFrame;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the period whose range contains netTime, moving to the following period when the
        /// time is nearer the end. With a period spanning 1000..2000, a time of 1600 gives the next
        /// period if one exists, because 400 &lt; 600. Returns -1 when no period matches.
        /// </summary>
        public int NetTimeToPeriod(uint netTime)
        {
            for (int iPeriod = 0; iPeriod < AllPeriodsCategories.Count; ++iPeriod)
            {
                var period = AllPeriodsCategories[iPeriod];
                if(netTime >= period.NetTimeStart && netTime <= period.NetTimeEnd)
                {
                    if (iPeriod + 1 < AllPeriodsCategories.Count && period.NetTimeEnd - netTime < netTime - period.NetTimeStart)
                        return iPeriod + 1;
                    return iPeriod;
                }
            }
            return -1;
        }
    }
}
