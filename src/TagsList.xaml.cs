using System.Windows.Controls;

namespace Profiler
{
    /// <summary>
    /// Shows the tag descriptions of its DataContext (the tags a search is filtered by).
    /// </summary>
    public partial class TagsList : UserControl
    {
        public TagsList()
        {
            InitializeComponent();
        }
    }
}
