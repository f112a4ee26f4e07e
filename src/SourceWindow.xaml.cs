namespace Profiler
{
    /// <summary>
    /// Shows a SourceView (its DataContext): the file's lines with the cost put on each.
    /// </summary>
    public partial class SourceWindow : RockyWindow
    {
        public SourceWindow()
        {
            InitializeComponent();
        }
    }
}
