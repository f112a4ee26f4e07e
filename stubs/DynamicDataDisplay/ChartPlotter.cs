// Stand-in for the DynamicDataDisplay chart library: a plain WPF panel that holds what is plotted.
using System.Windows.Controls;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : ContentControl
    {
    }
}
