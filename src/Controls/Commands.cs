using System.Windows.Input;

namespace Profiler.Controls
{
    /// <summary>
    /// The profiler's shared commands. RockyWindow binds them, so a menu item or button anywhere
    /// inside a RockyWindow runs them with its CommandParameter: an EventDescription, an EventNode
    /// or an EventBoardItem, as each command's CanExecute asks.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Opens the source file of an EventDescription.
        /// </summary>
        public static readonly RoutedUICommand ShowSourceCodeCmd = new RoutedUICommand("Show Source Code", "ShowSourceCode", typeof(Commands));

        /// <summary>
        /// Shows the callstacks sampled while one EventNode ran.
        /// </summary>
        public static readonly RoutedUICommand SampleFunctionBlockCmd = new RoutedUICommand("Sample Function (This Call)", "SampleFunctionBlock", typeof(Commands));

        /// <summary>
        /// Shows the callstacks sampled during every call of an EventDescription in the capture.
        /// </summary>
        public static readonly RoutedUICommand SampleFunctionCaptureCmd = new RoutedUICommand("Sample Function (Capture)", "SampleFunctionCapture", typeof(Commands));

        /// <summary>
        /// Shows the hardware counters over every call of an EventDescription.
        /// </summary>
        public static readonly RoutedUICommand SampleFunctionDetailedCmd = new RoutedUICommand("Hardware Counters Summary", "SampleFunctionDetailed", typeof(Commands));

        /// <summary>
        /// Shows the per-frame summary of an EventDescription.
        /// </summary>
        public static readonly RoutedUICommand ShowFunctionSummaryCmd = new RoutedUICommand("Function Summary", "ShowFunctionSummary", typeof(Commands));

        /// <summary>
        /// Opens a frame search for an EventDescription, EventNode or EventBoardItem (or an empty
        /// one without a parameter).
        /// </summary>
        public static readonly RoutedUICommand AnalyzeFunctionCmd = new RoutedUICommand("Analyze Function", "AnalyzeFunction", typeof(Commands));

        /// <summary>
        /// Plots an EventDescription in the live chart.
        /// </summary>
        public static readonly RoutedUICommand ShowLiveCmd = new RoutedUICommand("Show Live", "ShowLive", typeof(Commands));

        /// <summary>
        /// Fits the main timeline to its selected scope.
        /// </summary>
        public static readonly RoutedUICommand ZoomSelectedScope = new RoutedUICommand("Zoom to Selected Scope", "ZoomSelectedScope", typeof(Commands));

        /// <summary>
        /// Fits the main timeline to an EventNode.
        /// </summary>
        public static readonly RoutedUICommand ZoomToEvent = new RoutedUICommand("Zoom to Event", "ZoomToEvent", typeof(Commands));
    }
}
