using System.Windows.Controls;

namespace Profiler.Controls
{
    /// <summary>
    /// A running progress bar with a status text over it.
    /// </summary>
    public partial class ProgressBar : UserControl
    {
        public string Text
        {
            get { return StatusText.Text; }
            set { StatusText.Text = value; }
        }

        public ProgressBar()
        {
            InitializeComponent();
        }
    }
}
