/*
 * Implements a search window over one profiling FrameGroup: the user picks event descriptions, the
 * window charts each one's per-frame duration history and lists the individual function
 * occurrences inside the current frame range. A selection in DescriptionTable goes through Select,
 * which rebuilds the history chart (UpdateChart) and the function table (UpdateFunctionTable). The
 * function table's filtered view then feeds the visible FunctionMode through UpdateFunctionChart.
 * Shared state is Range (the focused time span), Descriptions (the last selection),
 * ActiveTagFilter (built from the board's filtered tags) and FunctionHistoryList. Clicks and
 * selections raise focus and highlight routed events on ParentWindow, and closing the window
 * detaches the handlers and disposes the modes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
using Microsoft.Research.DynamicDataDisplay;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;
using System.IO;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using RSG.Base.Extensions;
using Profiler.Controls;
using System.Text.RegularExpressions;
using Profiler.Data;


namespace Profiler
{
    /// <summary>
    /// Interaction logic for FrameSearch.xaml
    /// </summary>
    public partial class FrameSearch : RockyWindow
    {
        /// <summary>
        /// Theme brushes are looked up once in the constructor and applied to every chart by
        /// ApplyChartSettings, so they must be loaded before its first call.
        /// </summary>
        private Brush ContentBackgroundBrush;
        private Brush ContentTextBrush;
        /// <summary>
        /// Vertical marker on the history chart; UpdateFunctionTable sets its X value to the index
        /// of the frame that contains Range.Start.
        /// </summary>
        private VerticalLine ActiveFrameLine;

        /// <summary>
        /// Target for highlight and focus routed events; the constructor sets it to the
        /// application's main window, and ShowOnTimeLine does nothing while it is null.
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        /// Setting Range refreshes nothing by itself, so callers follow it with
        /// UpdateFunctionTable.
        /// </summary>
        public Durable Range
        {
            get { return range; }
            set { range = value; }
        }

        public FrameGroup Group { get; set; }

        /// <summary>
        /// Step Range one frame back or forward, or widen it to the whole group; each command
        /// rebuilds the function table for the current Descriptions.
        /// </summary>
        public ICommand PreviousRange { get; private set; }
        public ICommand NextRange { get; private set; }
        public ICommand AllRange { get; private set; }

        /// <summary>
        /// Function occurrences for the current Range; UpdateFunctionTable clears and refills it.
        /// </summary>
        public ObservableCollection<FunctionEntry> Functions { get; set; }
        /// <summary>
        /// Alternative views of the function entries; each mode owns a chart placed in row 5 of
        /// MainGrid, and only the one selected in FunctionModeList is visible.
        /// </summary>
        public ObservableCollection<FunctionMode> Modes { get; set; }

        private Durable range = new Durable();

        public FrameSearch(FrameGroup group)
        {
            ParentWindow = Application.Current.MainWindow;
            Group = group;

            // Falls back to "FrameSearch" when the group has no description.
            Title = !String.IsNullOrEmpty(group.Description) ? group.Description : "FrameSearch";
            InitializeComponent();
            FilterDescription.DelayedTextChanged += FilterDescription_DelayedTextChanged;
            FilterFunctions.DelayedTextChanged += FilterFunctions_DelayedTextChanged;

            Functions = new ObservableCollection<FunctionEntry>();

            ContentBackgroundBrush = FindResource(RSG.Editor.Controls.Themes.ThemeBrushes.ContentBackgroundKey) as Brush;
            ContentTextBrush = FindResource(RSG.Editor.Controls.Themes.ThemeBrushes.ContentTextKey) as Brush;
            
            ApplyChartSettings(Chart);
            // Viewport restrictions with a minimum height of 2 and a MinY of -0.25 constrain how
            // the history chart can be zoomed and panned.
            Chart.Viewport.Restrictions.Add(new ChartMinHeightRestriction() { MinHeight = 2 });
            Chart.Viewport.Restrictions.Add(new ChartPositiveRestriction() { MinY = -0.25 });
            ActiveFrameLine = new VerticalLine()
            {
                Stroke = ContentTextBrush
            };
            Chart.Children.Add(ActiveFrameLine);

            Modes = new ObservableCollection<FunctionMode>();
            Modes.Add(new FunctionChartMode());
            Modes.Add(new FunctionMapMode<FunctionTimeFilter>(EFunctionMapType.Default));
            Modes.Add(new FunctionMapMode<FunctionTimeFilter>(EFunctionMapType.Satellite));

            // Add the modes and hookup events.
            foreach (var mode in Modes)
            {
                ApplyChartSettings(mode.Chart);
                Grid.SetRow(mode.Chart, 5);
                mode.Chart.Visibility = Visibility.Collapsed;
                MainGrid.Children.Add(mode.Chart);

                mode.SelectionChanged += mode_SelectionChanged;
            }

            // Setup the selection box and default to chart.
            FunctionModeList.ItemsSource = Modes;
            FunctionModeList.SelectionChanged += FunctionModeList_SelectionChanged;
            // Setting SelectedIndex raises FunctionModeList_SelectionChanged, which sets
            // ActiveFunctionMode and shows the first mode's chart; UpdateFunctionChart
            // dereferences ActiveFunctionMode, so this has to happen before any table update.
            FunctionModeList.SelectedIndex = 0;

            PreviousRange = new ActionCommand(() => { UpdateRange(-1); });
            NextRange = new ActionCommand(() => { UpdateRange(+1); });
            AllRange = new ActionCommand(() =>
            {
                Range = Group.Range;
                UpdateFunctionTable(Descriptions);
            });

            // Starts empty so that the range commands, used before any selection, produce an empty
            // table.
            Descriptions = new List<EventDescription>();
            DataContext = group;

            // Removed again in FrameSearch_Closed.
            group.Board.FilteredTags.CollectionChanged += FilteredTags_CollectionChanged;
            // Builds the initial tag filter from any tags already filtered on the board.
            ApplyTagFilter();
            FilteredTagsList.DataContext = group.Board.FilteredTags;

            ToolBarTray.ItemsSource = BugstarToolBarCollection;
            this.Loaded += FrameSearch_Loaded;
            this.Closed += FrameSearch_Closed;
            DescriptionTable.Functions.SelectionChanged += DescriptionTable_SelectionChanged;
            UpdateDescriptions();
        }

        /// <summary>
        /// Fills the description table with every board description, plus a TagEventDescription for
        /// each tag that is not private and has a non-empty GroupName. ApplyDescriptionFilter
        /// filters the default view of this list.
        /// </summary>
        void UpdateDescriptions()
        {
            var descs = new List<EventDescription>(Group.Board.Board);

            // Merge in tag descriptions.
            foreach (var tag in Group.Board.Tags)
            {
                if (tag.IsPrivate)
                {
                    continue;
                }
                if (String.IsNullOrEmpty(tag.GroupName))
                {
                    continue;
                }
                descs.Add(new TagEventDescription(tag));
            }
            DescriptionTable.DataContext = descs;
        }

        /// <summary>
        /// Tears the window down: it unsubscribes from the board, drops Group, FilteredFunctions
        /// and DataContext, resets the history lines, detaches and disposes each mode, and empties
        /// the history chart.
        /// </summary>
        void FrameSearch_Closed(object sender, EventArgs e)
        {
            if (Group != null)
            {
                Group.Board.FilteredTags.CollectionChanged -= FilteredTags_CollectionChanged;
                Group = null;
            }

            FunctionModeList.SelectionChanged -= FunctionModeList_SelectionChanged;

            FilteredFunctions.Group = null;
            FilteredFunctions = null;
            DataContext = null;
            
            ClearFunctions();

            Modes.ForEach(mode =>
            {
                mode.SelectionChanged -= mode_SelectionChanged;
                mode.Dispose();
            });
            Modes.Clear();

            Chart.Children.Clear();
            Chart = null;
        }

        /// <summary>
        /// BeginInvoke defers focusing the description box until the dispatcher has finished the
        /// work queued ahead of it during loading.
        /// </summary>
        void FrameSearch_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the focus on the description box.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                FilterDescription.StartFocus();
            }));
        }

        protected override FrameGroup CurrentGroup
        {
            get { return Group; }
        }

        /// <summary>
        /// A null ActiveTagFilter means that no tag filtering applies, and ApplyDescriptionFilter,
        /// UpdateFunctionTable and UpdateChart each test for that case; otherwise the filter is
        /// built from the group and its filtered tags.
        /// </summary>
        void ApplyTagFilter()
        {
            if (Group.Board.FilteredTags.Count == 0)
            {
                ActiveTagFilter = null;
            }
            else
            {
                ActiveTagFilter = new EventFilter(Group, Group.Board.FilteredTags);
            }
        }

        /// <summary>
        /// Set while TagFilterTable_ToggleSelectedTags flips several tags, so
        /// FilteredTags_CollectionChanged ignores the notifications during the batch and the
        /// filters are rebuilt once at the end.
        /// </summary>
        private bool IsTagFilterMute { get; set; }

        void FilteredTags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsTagFilterMute)
            {
                // Setting the DataContext to null and back makes the list's bindings re-read the
                // tag collection.
                FilteredTagsList.DataContext = null;
                FilteredTagsList.DataContext = Group.Board.FilteredTags;
                ApplyTagFilter();
                ApplyDescriptionFilter();
            }
        }


        /// <summary>
        /// Modes only receive FunctionMapEntry points from UpdateFunctionChart, so the cast holds;
        /// the matching row is selected in FunctionTable and scrolled into view.
        /// </summary>
        void mode_SelectionChanged(IMapEntry e)
        {
            FunctionEntry function = (e as FunctionMapEntry).Function;
            FunctionTable.SelectedItem = function;
            FunctionTable.ScrollIntoView(function);
        }

        /// <summary>
        /// Finds the index of the frame at Range.Start, moves it by diff and clamps it to the valid
        /// range. For example, with 10 frames and Range on frame 9, a diff of +1 gives 10, which is
        /// clamped to 9, so Range is unchanged and nothing is rebuilt.
        /// </summary>
        void UpdateRange(int diff)
        {
            int currentindex = Profiler.Data.FrameUtils.BinarySearchClosestLeftIndex(Group.Frames, Range.Start);
            currentindex += diff;
            currentindex = Math.Max(0, Math.Min(currentindex, Group.Frames.Count - 1));
            Durable newrange = Group.Frames[currentindex].Header;
            // Skips the rebuild when clamping leaves the same frame, as happens when stepping past
            // either end.
            if (Range != newrange)
            {
                Range = newrange;
                UpdateFunctionTable(Descriptions);
            }
        }

        public FunctionMode ActiveFunctionMode { get; set; }
        
        /// <summary>
        /// Records the chosen mode, shows only its chart and rebuilds that chart from the current
        /// table.
        /// </summary>
        void FunctionModeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActiveFunctionMode = FunctionModeList.SelectedItem as FunctionMode;
            foreach (var mode in Modes)
            {
                mode.Chart.Visibility = ActiveFunctionMode == mode ? Visibility.Visible : Visibility.Collapsed;
            }
            UpdateFunctionChart();
        }

        /// <summary>
        /// Draws the aggregate history of groupDesc over the given functions as a thickness-3 line,
        /// then one thickness-1.25 line per function, grouped by category. The aggregate line is
        /// not added to FunctionHistoryList, so ClearFunctions does not reset it and
        /// FilteredFunctions never sees it.
        /// </summary>
        public void SelectGroup(EventDescription groupDesc, IList<FunctionHistory> functions)
        {
            ClearFunctions();
            // Removes the previous history lines before new ones are added.
            Chart.Children.RemoveAll(typeof(LineGraph));

            var lines = new List<ChartLine>();

            // add the group.
            FunctionHistory group = FunctionHistory.Create(Group, groupDesc, functions);
            AddFunctionToChart(new ChartLine(group, ChartLine.MappingType.Duration) { Thickness = 3 });

            foreach (var function in functions)
            {
                // map the child to the group for filtering.
                ChartLine history = new ChartLine(function, ChartLine.MappingType.Duration)
                {
                    GroupID = function.Description.Category,
                    Thickness = 1.25
                };

                FunctionHistoryList.Add(history);
                lines.Add(history);
                AddFunctionToChart(history);
            }
            // FilteredFunctions receives a copy of the per-function lines.
            FilteredFunctions.SetFunctions(new List<ChartLine>(lines));
            Chart.FitToView();
        }

        /// <summary>
        /// Rebuilds the chart first and then the table for the same descriptions, and records one
        /// search statistic per description name.
        /// </summary>
        public void Select(List<EventDescription> descriptions)
        {
            UpdateChart(descriptions);
            UpdateFunctionTable(descriptions);
            descriptions.ForEach(desc =>
            {
                RSG.Rocky.Controls.RockySettings.AddSearchStat(desc.Name);
            });
        }

        /// <summary>
        /// Iterates the table's default view rather than Functions, so the text filter from
        /// FilterFunctions also limits what the mode draws. It returns early until the table has an
        /// ItemsSource.
        /// </summary>
        void UpdateFunctionChart()
        {
            // Should we update the function chart?
            if (FunctionTable == null || FunctionTable.ItemsSource == null)
            {
                return;
            }
            var view = CollectionViewSource.GetDefaultView(FunctionTable.ItemsSource);
            if (view == null)
            {
                return;
            }

            // Construct the set of points to give to the mode.
            List<IMapEntry> points = new List<IMapEntry>();
            foreach (FunctionEntry entry in view)
            {
                points.Add(new FunctionMapEntry(entry));
            }

            // Set up the chart and build it.
            ActiveFunctionMode.Chart.LegendVisible = false;
            ActiveFunctionMode.Chart.Legend.AutoShowAndHide = false;
            // The mode gets the points together with Group and Range, so it can relate them to the
            // focused span.
            ActiveFunctionMode.Build(points, Group, Range);
        }
        
        void ApplyChartSettings(ChartPlotter plotter)
        {
            plotter.Background = ContentBackgroundBrush;
            plotter.Foreground = ContentTextBrush;

            plotter.LegendVisible = false;
            plotter.Legend.AutoShowAndHide = false;
        }

        EventFilter ActiveTagFilter { get; set; }

        /// <summary>
        /// Combines the tag filter with the text filter. For example, with the text "render" and a
        /// tag filter listing only description A, only A is shown, and only if its FullName
        /// contains "render" in any letter case.
        /// </summary>
        void ApplyDescriptionFilter()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(DescriptionTable.Functions.ItemsSource);
            // The text part counts as absent when the box isn't filtering or holds only
            // whitespace.
            bool bnullstringfilter = (!FilterDescription.IsFiltering) || string.IsNullOrWhiteSpace(FilterDescription.Text);
            bool bnullset = ActiveTagFilter == null || ActiveTagFilter.EventDescriptions.Count == 0;
            if (bnullstringfilter && bnullset)
            {
                // With neither filter active, a null Filter shows every row.
                view.Filter = null;
            }
            else
            {
                // The lambda keeps bnullstringfilter as it was computed here, but it reads
                // FilterDescription.Text and ActiveTagFilter again each time the view evaluates
                // it.
                view.Filter = ((object item) =>
                {
                    if (!(item is EventDescription))
                    {
                        return false;
                    }
                    EventDescription description = item as EventDescription;

                    if ((ActiveTagFilter != null && ActiveTagFilter.EventDescriptions.Count > 0) &&
                        !ActiveTagFilter.EventDescriptions.Contains(description))
                    {
                        return false;
                    }
                    if (bnullstringfilter)
                    {
                        return true;
                    }
                    return description.FullName.IndexOf(FilterDescription.Text, StringComparison.OrdinalIgnoreCase) != -1;
                });
            }
        }

        void FilterDescription_DelayedTextChanged(string text)
        {
            ApplyDescriptionFilter();
        }

        /// <summary>
        /// Both toggle handlers simply reapply the description filter.
        /// </summary>
        private void ShowOnlyCategoriesButton_Checked(object sender, RoutedEventArgs e)
        {
            ApplyDescriptionFilter();
        }

        private void ShowOnlyCategoriesButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ApplyDescriptionFilter();
        }

        /// <summary>
        /// Turns the wildcard text into a regex and keeps only entries whose Tags contain a match;
        /// entries with null Tags are hidden while a filter is active. The mode chart is rebuilt
        /// afterwards so it follows the filtered view.
        /// </summary>
        void FilterFunctions_DelayedTextChanged(string text)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(FunctionTable.ItemsSource);
            if (String.IsNullOrWhiteSpace(text))
            {
                view.Filter = null;
            }
            else
            {
                string searchTextRegex = Utils.WildcardToRegex(text);
                view.Filter = (object item) =>
                {
                    if (item is FunctionEntry)
                    {
                        FunctionEntry entry = (FunctionEntry)item;
                        if (entry.Tags != null && entry.Tags.ContainsRegex(searchTextRegex))
                        {
                            return true;
                        }
                        return false;
                    }
                    return true;
                };
            }
            UpdateFunctionChart();
        }

        void DescriptionTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With an empty selection, the chart and the table keep their previous contents.
            if (DescriptionTable.Functions.SelectedItems.Count > 0)
            {
                List<EventDescription> descriptions = new List<EventDescription>();
                foreach (EventDescription description in 
                    DescriptionTable.Functions.SelectedItems)
                {
                    descriptions.Add(description);
                }
                Select(descriptions);
            }
        }

        /// <summary>
        /// Sends a single highlight event for all selected rows, each item carrying the row's entry
        /// and thread index, and raises it on ParentWindow.
        /// </summary>
        void FunctionTable_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FunctionTable.SelectedItems.Count > 0)
            {
                FrameLine.HighlightEventArgs args = new FrameLine.HighlightEventArgs();
                args.Group = Group;
                args.Items = new List<FrameLine.HighlightEventArgs.Item>();

                foreach (FunctionEntry function in FunctionTable.SelectedItems)
                {
                    args.Items.Add(new FrameLine.HighlightEventArgs.Item()
                    {
                        Entry = function.Entry,
                        ThreadIndex = function.ThreadIndex
                    });
                }
                ParentWindow.RaiseEvent(args);
            }
        }

        /// <summary>
        /// Before searching, the thread index is checked against Group.Threads. The thread's events
        /// are then binary-searched by the entry's start time, and a subtree focus event is raised
        /// for the frame that is found.
        /// </summary>
        void ShowOnTimeLine(FunctionEntry function)
        {
            if (ParentWindow == null || function == null || function.Entry == null)
            {
                return;
            }
            if (Group.Threads.Count <= function.ThreadIndex)
            {
                return;
            }

            EventFrame frame = FrameUtils.BinarySearch(Group.Threads[function.ThreadIndex].Events, function.Entry.Start);
            if (frame != null)
            {
                ParentWindow.RaiseEvent(FrameLine.FocusFrameEventArgs.CreateSubtree(frame, function.Entry, true));
            }
        }

        void ShowOnTimeLineMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowOnTimeLine(FunctionTable.SelectedItem as FunctionEntry);
        }

        void FunctionTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowOnTimeLine(FunctionTable.SelectedItem as FunctionEntry);
        }

        /// <summary>
        /// Moves the frame marker, stores the descriptions for the range commands and rebuilds
        /// Functions. Entries are only gathered when there is no tag filter or exactly one filtered
        /// tag, so with two or more filtered tags the table stays empty.
        /// </summary>
        void UpdateFunctionTable(List<EventDescription> descriptions)
        {// Show the frame in the chart.
            int currentindex = Profiler.Data.FrameUtils.BinarySearchClosestLeftIndex(Group.Frames, Range.Start);
            ActiveFrameLine.Value = currentindex;

            Descriptions = descriptions;
            Functions.Clear();
            foreach (EventDescription description in descriptions)
            {
                List<FunctionEntry> entries = new List<FunctionEntry>();

                if (ActiveTagFilter == null || ActiveTagFilter.TagDescriptions.Count == 1)
                {
                    FunctionEntry.Populate(Group, description, entries, Range, ActiveTagFilter);
                }

                if (entries.Count <= 0)
                {
                    continue;
                }
                // Weights are normalised within each description. For example, times 2, 5 and 8
                // give min 2 and delta 6, so the weights are 0, 0.5 and 1.
                double max = entries.Max(x => x.Time);
                double min = entries.Min(x => x.Time);
                double delta = max - min;
                if (delta > 0)
                {
                    foreach (FunctionEntry entry in entries)
                    {
                        entry.Weight = (entry.Time - min) / delta;
                    }
                }
                else
                {
                    // If we only have one event, it's weight will be 1. Instead, let's just use the middle of the range.
                    entries.ForEach(x => { x.Weight = 0.5; });
                }

                Functions.AddMany(entries);
            }

            UpdateFunctionChart();
        }

        /// <summary>
        /// History lines built by the last UpdateChart or SelectGroup; ClearFunctions resets them.
        /// </summary>
        public ObservableCollection<ChartLine> FunctionHistoryList { get; set; }
        // Clear the chart and functions.
        public void ClearFunctions()
        {
            var list = FunctionHistoryList;
            if (list != null)
            {
                // Clear out the history.
                list.ForEach(line => line.Reset());
            }
            // A new collection is created rather than clearing the old one, so anything still
            // holding the old collection keeps its reset lines.
            FunctionHistoryList = new ObservableCollection<ChartLine>();
        }
        // Update the chart.
        void UpdateChart(List<EventDescription> descriptions)
        {
            ClearFunctions();
            Chart.Children.RemoveAll(typeof(LineGraph));

            // Only update if we have descriptions to update to.
            if (descriptions.Count > 0)
            {
                foreach (EventDescription description in descriptions)
                {

                    // Do we have a tag filter?
                    if (ActiveTagFilter != null)
                    {
                        foreach (TagDescription tag in ActiveTagFilter.TagDescriptions)
                        {
                            FunctionHistory history = FunctionHistory.Create(
                                Group, description, tag, ActiveTagFilter);
                            history.Load(false);

                            // Only add things that have data.
                            if (history.TotalCount > 0)
                            {
                                // map the child to the group for filtering.
                                ChartLine historyline = new ChartLine(history, ChartLine.MappingType.Duration)
                                {
                                    GroupID = tag
                                };
                                
                                FunctionHistoryList.Add(historyline);

                                if (ActiveTagFilter.TagDescriptions.Count == 1)
                                {
                                    AddFunctionToChart(historyline);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only load the current event.
                        FunctionHistory history = FunctionHistory.Create(Group, description,
                            description is TagEventDescription ? (description as TagEventDescription).Tag : null);
                        history.Load(false);
                        var line = new ChartLine(history, ChartLine.MappingType.Duration)
                        {
                            GroupID = description
                        };
                        AddFunctionToChart(line);
                        FunctionHistoryList.Add(line);
                    }
                }
            }
            // Unlike in SelectGroup, FilteredFunctions receives the collection itself rather than
            // a copy.
            FilteredFunctions.SetFunctions(FunctionHistoryList);
            Chart.FitToView();
        }

        void OnCloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// A line with no colour gets its description's ForceBrush. Clicking the line focuses a
        /// frame, and hovering over it marks the line as selected.
        /// </summary>
        void AddFunctionToChart(ChartLine line)
        {
            if (line.ColorBrush == null)
            {
                line.ColorBrush = line.Function.Description.ForceBrush;
            }

            Chart.Children.Add(line.Line);
            line.Line.PreviewMouseDown += Line_FocusOnFrame;
            line.Line.IsMouseDirectlyOverChanged += Line_IsMouseDirectlyOverChanged;
        }
        
        public List<EventDescription> Descriptions { get; set; }

        /// <summary>
        /// The line's group is held through a weak reference, and the handler returns when that
        /// reference no longer resolves. The click's X value is rounded to a frame index and
        /// clamped; for example, 3.4 gives frame 3 and 3.6 gives frame 4.
        /// </summary>
        void Line_FocusOnFrame(object sender, MouseButtonEventArgs e)
        {
            // Get the group of lines we have here.
            ChartLine line = (sender as FrameworkElement).DataContext as ChartLine;
            FrameGroup group = null;
            if (!line.Function.Group.TryGetTarget(out group))
            {
                return;
            }

            // Find the point at which we clicked.
            Point screen = e.GetPosition(Chart.MouseNavigation);
            Point point = Chart.Transform.ScreenToData(screen);

            // Evaluate the frame.
            int frameindex = Math.Min(Math.Max((int)(point.X + 0.5), 0), group.Frames.Count - 1);
            EventFrame frame = group.Frames[frameindex];
            
            // focus on that frame.
            Range = frame.Header;
            
            // Update the chart.
            List<EventDescription> descriptions =
                (line.Function.ShadowDescriptions != null) ?
                line.Function.ShadowDescriptions :
                new List<EventDescription>() { line.Function.Description };
            UpdateFunctionTable(descriptions);

            // Show the event on the timeline.
            FunctionEntry function = Functions.Max();
            if (function != null)
            {
                ShowOnTimeLine(function);
            }
            else // Selection set to root of the frame if no function is in the range.
            {
                ParentWindow.RaiseEvent(new FrameLine.FocusFrameEventArgs(frame, null, false));
            }
        }

        /// <summary>
        /// The hovered line is marked selected, and leaving it clears the mark.
        /// </summary>
        void Line_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext
                as ChartLine)
                .IsSelected = (bool)e.NewValue;
        }

        void AddFilterTags_OnClick(object sender, RoutedEventArgs e)
        {
            AddTagsPopupMenu.DataContext = Group;
            AddTagsPopupMenu.IsOpen = true;
        }

        void ClearFilterTags_OnClick(object sender, RoutedEventArgs e)
        {
            // The tags are copied first because clearing empties the board collection; clearing
            // also raises CollectionChanged, which rebuilds the filters.
            var tags = new List<TagDescription>(Group.Board.FilteredTags);
            Group.Board.FilteredTags.Clear();
            tags.ForEach(tag => tag.IsFilter = false);
        }

        /// <summary>
        /// Keeps tags whose FullName matches the wildcard pattern; items that are not tags always
        /// pass.
        /// </summary>
        void FilterTags_OnDelayedTextChanged(string text)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(FilterTagTable.ItemsSource);
            if (String.IsNullOrWhiteSpace(text))
            {
                view.Filter = null;
            }
            else
            {
                string searchTextRegex = Utils.WildcardToRegex(text);
                view.Filter = (object tag) =>
                {
                    if (tag is TagDescription)
                    {
                        if (Regex.IsMatch((tag as TagDescription).FullName, searchTextRegex))
                        {
                            return true;
                        }
                        return false;
                    }
                    return true;
                };
            }
        }

        /// <summary>
        /// The tags are flipped with notifications muted and the list unbound, then rebound, and
        /// both filters are rebuilt once.
        /// </summary>
        void TagFilterTable_ToggleSelectedTags(object sender, RoutedEventArgs e)
        {
            IsTagFilterMute = true;
            FilteredTagsList.DataContext = null;
            foreach (TagDescription tag in FilterTagTable.SelectedItems)
            {
                tag.IsFilter = !tag.IsFilter;
            }
            FilteredTagsList.DataContext = Group.Board.FilteredTags;
            IsTagFilterMute = false;
            ApplyTagFilter();
            ApplyDescriptionFilter();
        }

        static Random random = new Random();

        /// <summary>
        /// Adapts a FunctionEntry to IMapEntry by forwarding every member to Function; Weight
        /// returns 0 when Function is null, and the other members do not check for it.
        /// </summary>
        public class FunctionMapEntry : IMapEntry
        {
            public string Clipboard
            {
                get
                {
                    return Function.TagsClipboardString;
                }
            }
            public Nullable<Vector> Extents
            {
                get { return Function.GetExtents(); }
            }
            public string Name
            {
                get { return Function.Name; }
            }
            public Nullable<Point> Position
            {
                get { return Function.GetPosition(); }
            }
            public string Tooltip
            {
                get
                {
                    // Time and Wait are shown in milliseconds with one to three decimals.
                    return String.Format("Time:{0:0.0##}ms\nWait:{1:0.0##}ms\nTags:{2}", Function.Time, Function.Wait, Function.TagsClipboardString);
                }
            }
            public double Value
            {
                get
                {
                    return Function.Time;
                }
            }
            
            public double Weight
            {
                get
                {
                    if (Function == null)
                    {
                        return 0.0;
                    }
                    return Function.Weight;
                }
            }
            public FunctionEntry Function { get; set; }

            public FunctionMapEntry(FunctionEntry entry)
            {
                this.Function = entry;
            }
        }

        // A class for filtering time in different ways.
        public class FunctionTimeFilter : IFunctionMapFilter, INotifyPropertyChanged
        {
            public string Name { get; set; }
            
            public string Total
            {
                get { return total.ToString("N3"); }
            }
            public string Work
            {
                get { return (total - wait).ToString("N3"); }
            }
            public string Wait
            {
                get { return wait.ToString("N3"); }
            }
            public string Count
            {
                get { return count.ToString("N3"); }
            }

            double total = 0.0;
            double wait = 0.0;
            double count = 0.0;

            /// <summary>
            /// Reset raises no notifications, so the displayed values only change after Refresh.
            /// </summary>
            public override void Reset()
            {
                total = 0.0;
                wait = 0.0;
                count = 0.0;
            }
            /// <summary>
            /// Add assumes the entry is a FunctionMapEntry in order to read its wait time.
            /// </summary>
            public override void Add(IMapEntry entry)
            {
                // Add the value
                total += entry.Value;
                // Add the time to wait.
                wait += (entry as FunctionMapEntry).Function.Wait;
                // handle activity count.
                count += 1.0;
            }
            public override void SetName(string name)
            {
                Name = name;
            }
            // Refresh the displayed values.
            public override void Refresh()
            {
                // Raises a change for each displayed property, so the bindings re-read all four
                // values after a batch of Add calls.
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Total"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Wait"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Work"));
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Count"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
