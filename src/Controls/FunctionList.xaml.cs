using System.Windows.Controls;

namespace Profiler.Controls
{
    /// <summary>
    /// The event descriptions of its DataContext, in a grid the owner selects from.
    /// </summary>
    public partial class FunctionList : UserControl
    {
        public FunctionList()
        {
            InitializeComponent();
        }
    }
}
