/*
 * Hosts the network bandwidth view: a chart of captured bits against capture time, with a line for
 * each category timeline, an optional "All" line, a vertical marker for the active period and a
 * shaded band for a custom frame slice. The constructor builds the view model, adds the marker and
 * band to the chart, subscribes to chart mouse events and view-model events, and draws the lines
 * once. A plain left click picks the active period, while a drag with Left Alt held selects a
 * custom slice, previewed live and committed on release. UpdateUILines decides which overlay is
 * visible, and two WPF converters format bit counts and integers for bindings.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using RSG.Rocky.Controls;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Profiler.NetworkBandwidth
{
    public partial class NBControl : UserControl, IDisposable
    {
        VerticalLine m_ActivePeriodLine = null;
        RectangleHighlight m_CustomSliceHighlight = null;
        NBViewModel m_NBViewModel = null;
        bool m_bDraggingCustomSlice = false;
        /// <summary>
        /// Frames under the mouse when the Alt-drag began and at the latest valid move; -1 in the
        /// move field means no valid move has happened yet.
        /// </summary>
        int m_CustomSliceFrameMouseDown = 0;
        int m_CustomSliceFrameMouseMove = 0;
        /// <summary>
        /// Set on any move with the left button held, letting button-up tell a plain click apart
        /// from a drag.
        /// </summary>
        bool m_bMovedMouseSinceLeftClickDownOnTimeline = false;

        public NBControl(NBData data)
        {
            InitializeComponent();

            m_NBViewModel = new NBViewModel(data);

            m_ActivePeriodLine = new VerticalLine();
            m_ActivePeriodLine.Stroke = Brushes.Blue;
            m_ActivePeriodLine.StrokeThickness = 1;
            TimelineChart.Children.Add(m_ActivePeriodLine);

            m_CustomSliceHighlight = new RectangleHighlight();
            m_CustomSliceHighlight.Stroke = Brushes.Blue;
            m_CustomSliceHighlight.StrokeThickness = 1;
            // Translucent blue fill so the chart stays readable beneath the slice band.
            m_CustomSliceHighlight.Fill = new SolidColorBrush(Color.FromArgb(0x19, 0, 0, 0xFF));
            TimelineChart.Children.Add(m_CustomSliceHighlight);

            TimelineChart.LegendVisible = true;

            TimelineChart.MouseLeftButtonDown += OnTimelineRight_MouseLeftButtonDown;
            TimelineChart.MouseLeftButtonUp += OnTimelineRight_MouseLeftButtonUp;
            TimelineChart.MouseMove += OnTimelineRight_MouseMove;

            // Attached before ActivePeriod is first assigned, so any change event from that
            // assignment reaches the handler.
            m_NBViewModel.EventActivePeriod_OnChanged += OnActivePeriod_Changed;
            m_NBViewModel.ActivePeriod = 0;

            DataContext = m_NBViewModel;
            m_NBViewModel.TimelineVM.EventTimeline_OnChanged += OnTimelineChanged;
            // Called directly because the subscription above only covers later timeline changes;
            // this call draws the initial lines.
            OnTimelineChanged(m_NBViewModel.TimelineVM);
            m_NBViewModel.Event_OnRefreshDataStatusChanged += OnRefreshDataStatusChanged;
            if (UILoadingData != null)
            {
                UILoadingData.StatusText.Text = "Loading...";
            }

            Application application = Application.Current;
            if (null != application)
            {
                // Clear removes this handler again, so the exit hook does not outlive the control
                // once its tab is closed or it is disposed.
                application.Exit += OnApplicationExit;
            }
        }

        void OnRefreshDataStatusChanged(bool bRefreshingData)
        {
            if (UILoadingData != null)
            {
                UILoadingData.Visibility = bRefreshingData ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        void OnApplicationExit(object sender, ExitEventArgs e)
        {
            Clear();
        }

        public void OnAttachToCloseableTabItem(RSG.Rocky.CloseableTabItem closeableTabItem)
        {
            closeableTabItem.CloseTab += OnClosed;
        }

        void OnClosed(object sender, RoutedEventArgs ev)
        {
            Clear();
        }

		/// <summary>
		/// Reached from application exit, tab close and Dispose, possibly more than once; removing
		/// the exit handler a second time is harmless in .NET.
		/// </summary>
		public void Clear()
		{
			if (m_NBViewModel != null)
			{
				m_NBViewModel.Clear();
			}

			Application application = Application.Current;
			if (null != application)
			{
				application.Exit -= OnApplicationExit;
			}
		}

		private void OnTimelineChanged(NBTimelineViewModel timelineVM)
        {
            // With no valid active period nothing is redrawn, and the old lines stay on the chart.
            if (!m_NBViewModel.IsActivePeriodValid)
                return;

            // Removing only LineGraph children keeps the period marker and slice band, which the
            // constructor added once.
            TimelineChart.Children.RemoveAll(typeof(LineGraph));

            if (timelineVM.bIncludeTotalRecordersLine)
            {
                // Add line for the total recorders
                EnumerableDataSource<NBHierarchyItemViewModel> totalRecorderLine = new EnumerableDataSource<NBHierarchyItemViewModel>(m_NBViewModel.AllPeriodsCategories);
                // Each point is one view-model entry: x is its capture time in seconds and y its
                // current bit count.
                totalRecorderLine.SetXYMapping(s =>
                {
                    return new Point(s.CaptureTimeSec, s.CurrentBits);
                });

                var lineTotalRecorders = new LineGraph(totalRecorderLine);
                lineTotalRecorders.Stroke = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                lineTotalRecorders.Description = new PenDescription("All");
                TimelineChart.Children.Add(lineTotalRecorders);
            }

            // Add lines one for each category on the hierarchy line
            foreach (var categoryTimelineForAllPeriods in m_NBViewModel.AllCategoriesTimeline)
            {
                // Empty timelines are skipped because the colour and legend name are read from the
                // first entry.
                if (categoryTimelineForAllPeriods.Count > 0)
                {
                    EnumerableDataSource<NBHierarchyItemViewModel> source = new EnumerableDataSource<NBHierarchyItemViewModel>(categoryTimelineForAllPeriods);
                    source.SetXYMapping(s =>
                    {
                        return new Point(s.CaptureTimeSec, s.CurrentBits);
                    });

                    var line = new LineGraph(source);
                    line.Stroke = categoryTimelineForAllPeriods[0].ColorBrush;
                    line.Description = new PenDescription(categoryTimelineForAllPeriods[0].Name);
                    TimelineChart.Children.Add(line);
                }
            }

            // Re-applies overlay visibility after the chart children were rebuilt.
            UpdateUILines();
        }

        void CancelDragCustomSlice()
        {
            // Clearing the flag makes UpdateUILines fall back to the committed slice or the
            // active-period marker, discarding the preview.
            m_bDraggingCustomSlice = false;
            UpdateUILines();
        }

        void OnTimelineRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bMovedMouseSinceLeftClickDownOnTimeline = false;
            // Only Left Alt starts a slice; a plain press just resets the moved flag so button-up
            // can treat it as a click.
            if (Keyboard.IsKeyDown(Key.LeftAlt))
            {
                var mousePosScreen = e.GetPosition(TimelineChart.MouseNavigation);
                Point mousePosData = TimelineChart.Transform.ScreenToData(mousePosScreen);

                // The screen position is mapped to chart data, capture seconds to net time and net
                // time to a frame; the drag only begins if that frame is valid.
                uint netTime = m_NBViewModel.CaptureTimeToNetTime(mousePosData.X);
                m_CustomSliceFrameMouseDown = m_NBViewModel.NetTimeToFrame(netTime);
                m_CustomSliceFrameMouseMove = -1;
                m_bDraggingCustomSlice = m_NBViewModel.Data.IsValidFrame(m_CustomSliceFrameMouseDown);
            }
        }

        void OnTimelineRight_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                m_bMovedMouseSinceLeftClickDownOnTimeline = true;

            }

            // Releasing Alt or the button mid-drag cancels the slice, while moves landing on an
            // invalid frame keep the last valid preview.
            if (m_bDraggingCustomSlice && (Keyboard.IsKeyDown(Key.LeftAlt) && (e.LeftButton == MouseButtonState.Pressed)))
            {
                var mousePosScreen = e.GetPosition(TimelineChart.MouseNavigation);
                Point mousePosData = TimelineChart.Transform.ScreenToData(mousePosScreen);

                uint netTime = m_NBViewModel.CaptureTimeToNetTime(mousePosData.X);
                int frame = m_NBViewModel.NetTimeToFrame(netTime);
                if (m_NBViewModel.Data.IsValidFrame(frame))
                {
                    m_CustomSliceFrameMouseMove = frame;
                    UpdateUILines();
                }
            }
            else
            {
                // Also runs on every ordinary move, where it only clears an already false flag and
                // refreshes the overlays.
                CancelDragCustomSlice();
            }
        }

        void OnTimelineRight_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_bDraggingCustomSlice)
            {
                m_bDraggingCustomSlice = false;

                int frameStart;
                int frameEnd;
                // The two frames are ordered so that dragging leftwards works: pressing at frame
                // 40 and moving to 25 gives the slice 25 to 40.
                if (m_CustomSliceFrameMouseDown > m_CustomSliceFrameMouseMove)
                {
                    frameStart = m_CustomSliceFrameMouseMove;
                    frameEnd = m_CustomSliceFrameMouseDown;
                }
                else
                {
                    frameStart = m_CustomSliceFrameMouseDown;
                    frameEnd = m_CustomSliceFrameMouseMove;
                }
                m_NBViewModel.SetCustomSliceFrames(frameStart, frameEnd);
                m_CustomSliceFrameMouseDown = -1;
                m_CustomSliceFrameMouseMove = -1;
            }
            else if (!m_bMovedMouseSinceLeftClickDownOnTimeline)
            {
                // Update active period based on mouse position
                var mousePosScreen = e.GetPosition(TimelineChart.MouseNavigation);
                Point mousePosData = TimelineChart.Transform.ScreenToData(mousePosScreen);

                // A click without movement maps the x position to a net time and then to a period,
                // which becomes active only if it is valid.
                uint netTime = m_NBViewModel.CaptureTimeToNetTime(mousePosData.X);
                int activePeriod = m_NBViewModel.NetTimeToPeriod(netTime);
                if (m_NBViewModel.IsValidPeriod(activePeriod))
                {
                    m_NBViewModel.ActivePeriod = activePeriod;
                }
            }

            // Runs after either branch so the band or marker reflects the committed slice or the
            // new period.
            UpdateUILines();
        }

        void UpdateUILines()
        {
            // Three states are handled here: a live drag preview, a committed custom slice, and
            // otherwise the active-period marker.
            if (m_bDraggingCustomSlice)
            {
                // Both ends must be valid frames; otherwise the overlays are left as they were.
                if (m_NBViewModel.Data.IsValidFrame(m_CustomSliceFrameMouseDown) && m_NBViewModel.Data.IsValidFrame(m_CustomSliceFrameMouseMove))
                {
                    int frameStart;
                    int frameEnd;
                    if (m_CustomSliceFrameMouseDown > m_CustomSliceFrameMouseMove)
                    {
                        frameStart = m_CustomSliceFrameMouseMove;
                        frameEnd = m_CustomSliceFrameMouseDown;
                    }
                    else
                    {
                        frameStart = m_CustomSliceFrameMouseDown;
                        frameEnd = m_CustomSliceFrameMouseMove;
                    }

                    double captureTimeStart = m_NBViewModel.FrameToCaptureTimeSec(frameStart);
                    double captureTimeEnd = m_NBViewModel.FrameToCaptureTimeSec(frameEnd);

                    // Some large number to cover data range, it could be anything as long on y-axis isn't included
                    double largeNumber = 0.099999999E9;
                    // The band spans the slice in capture seconds horizontally and is centred on
                    // zero vertically, from -largeNumber/2 up to +largeNumber/2.
                    m_CustomSliceHighlight.Bounds = new Rect(captureTimeStart, -largeNumber * 0.5, captureTimeEnd - captureTimeStart, largeNumber);
                    m_CustomSliceHighlight.Visibility = Visibility.Visible;
                    m_ActivePeriodLine.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (m_NBViewModel.IsCustomSliceValid)
                {
                    double captureTimeStart = m_NBViewModel.FrameToCaptureTimeSec(m_NBViewModel.CustomSliceFrameStart);
                    double captureTimeEnd = m_NBViewModel.FrameToCaptureTimeSec(m_NBViewModel.CustomSliceFrameEnd);

                    // Some large number to cover data range, it could be anything as long on y-axis isn't included
                    double largeNumber = 0.099999999E9;
                    m_CustomSliceHighlight.Bounds = new Rect(captureTimeStart, -largeNumber * 0.5, captureTimeEnd - captureTimeStart, largeNumber);
                    m_CustomSliceHighlight.Visibility = Visibility.Visible;
                    m_ActivePeriodLine.Visibility = Visibility.Hidden;
                }
                else
                {
                    // If the active period is invalid, the marker keeps its previous value and
                    // visibility.
                    if (m_NBViewModel.IsActivePeriodValid)
                    {
                        m_ActivePeriodLine.Value = m_NBViewModel.ActiveCaptureTimeSec;
                        m_ActivePeriodLine.Visibility = Visibility.Visible;
                    }
                    m_CustomSliceHighlight.Visibility = Visibility.Hidden;
                }
            }
        }

        void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Input containing any non-digit is marked handled and goes no further, so a "-" or
            // "." is rejected just like a letter.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        void OnActivePeriod_Changed(int newActivePeriod)
        {
            // Only moves the marker; visibility is left to UpdateUILines, so the marker stays
            // hidden while a custom slice is shown.
            if (m_NBViewModel.IsActivePeriodValid)
            {
                m_ActivePeriodLine.Value = m_NBViewModel.ActiveCaptureTimeSec;
            }
        }

        #region IDisposable Implementation
        public void Dispose()
        {
            Clear();
		}
		#endregion
	} // NBControl

    [ValueConversion(typeof(uint), typeof(string))]
    public class PrettyBitConverter : IValueConverter
    {
        /// <summary>
        /// Uses decimal thresholds: 0 gives "0" with no unit, 999 gives "999 bits", 1500 gives
        /// "1.50 Kbits" and 2500000 gives "2.50 Mbits"; the decimal separator follows the current
        /// culture.
        /// </summary>
        public static string Convert(uint bits)
        {
            if (bits == 0)
            {
                return "0";
            }
            else if (bits < 1000)
            {
                return String.Format("{0} bits", bits);
            }
            else if (bits < 1000000)
            {
                double kba = (double)bits * 0.001;
                return String.Format("{0:0.00} Kbits", kba);
            }
            else
            {
                double mbs = (double)bits * 0.000001;
                return String.Format("{0:0.00} Mbits", mbs);
            }
		}

		public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
			// Unboxes straight to uint, so the bound value must be a boxed uint.
			return Convert((uint)value);
		}

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    } // PrettyBitConverter

    [ValueConversion(typeof(int), typeof(string))]
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            // Null becomes "0"; any other value uses its own ToString.
            if (value != null)
            {
                return value.ToString();
            }

            return "0";
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            String strValue = value as string;
            int resultInt;
            // Non-string values, unparsable text such as "12a" and out-of-range numbers all
            // convert back to 0.
            if (strValue != null && Int32.TryParse(strValue, out resultInt))
            {
                return resultInt;
            }
            return 0;
        }
    } // IntToStringConverter
} // Profiler.NetworkBandwidth
