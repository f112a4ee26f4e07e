using System.Windows.Controls;

namespace Profiler.Controls
{
    /// <summary>
    /// The map's filter panel: the radius of the filter ring, and the cost of each filter of its
    /// DataContext (a function map mode's FunctionCost).
    /// </summary>
    public partial class MapSettings : UserControl
    {
        public MapSettings()
        {
            InitializeComponent();
        }
    }
}
