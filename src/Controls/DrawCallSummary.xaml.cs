using System.Windows.Controls;

namespace Profiler.Controls
{
    /// <summary>
    /// Shows the DrawCallSummaryEntry of its DataContext.
    /// </summary>
    public partial class DrawCallSummary : UserControl
    {
        public DrawCallSummary()
        {
            InitializeComponent();
        }
    }
}
