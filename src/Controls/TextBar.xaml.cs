using System.Windows.Controls;

namespace Profiler.Controls
{
    /// <summary>
    /// A bar that shows a line of text.
    /// </summary>
    public partial class TextBar : UserControl
    {
        public TextBar()
        {
            InitializeComponent();
        }
    }
}
