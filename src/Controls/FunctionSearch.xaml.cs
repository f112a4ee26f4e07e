using Profiler.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Profiler.Controls
{
    /// <summary>
    /// A search box over the functions of a capture. The functions come from the DataContext:
    /// a FrameGroup (its board's descriptions) or a list of descriptions.
    /// </summary>
    public partial class FunctionSearch : UserControl
    {
        public delegate void DescriptionSelectedHandler(EventDescription description);

        /// <summary>
        /// Raised when a function of the list is chosen.
        /// </summary>
        public event DescriptionSelectedHandler DescriptionSelected;

        private IEnumerable<EventDescription> Board = Enumerable.Empty<EventDescription>();

        public FunctionSearch()
        {
            InitializeComponent();
        }

        private void FunctionSearch_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameGroup group = DataContext as FrameGroup;
            Board = (group != null) ? group.Board.Board : (DataContext as IEnumerable<EventDescription> ?? Enumerable.Empty<EventDescription>());
            UpdateList();
        }

        private void SearchText_DelayedTextChanged(string text)
        {
            UpdateList();
        }

        /// <summary>
        /// Lists the functions whose full name matches the search text, with * as a wildcard and
        /// ignoring case, ordered by name.
        /// </summary>
        private void UpdateList()
        {
            string text = SearchText.Text;
            string regex = string.IsNullOrEmpty(text) ? null : Utils.WildcardToRegex(text);
            Descriptions.ItemsSource = Board.Where(description => regex == null || Utils.RegexMatch(description.FullName, regex))
                                            .OrderBy(description => description.FullName, StringComparer.OrdinalIgnoreCase)
                                            .ToList();
        }

        private void Descriptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EventDescription description = Descriptions.SelectedItem as EventDescription;
            if (description != null && DescriptionSelected != null)
            {
                DescriptionSelected(description);
            }
        }
    }
}
