using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Profiler
{
    /// <summary>
    /// Lists chart lines with their average cost, grouped by their GroupID. Choosing a group shows
    /// only its lines, in the list and on the chart; choosing a line in the list highlights it.
    /// </summary>
    public partial class FilteredFunctionList : UserControl
    {
        /// <summary>
        /// The cost of one group: the sum of its lines' averages, and its budget when a scope
        /// gives one.
        /// </summary>
        public class GroupCost
        {
            public object Key { get; set; }
            public string Name { get; set; }
            public double Duration { get; set; }
            public double Budget { get; set; }
        }

        private List<ChartLine> functions = new List<ChartLine>();
        private BudgetProvider budgets;
        private object group;

        /// <summary>
        /// The GroupID whose lines are shown; null shows every line.
        /// </summary>
        public object Group
        {
            get { return group; }
            set
            {
                group = value;
                ApplyGroupFilter();
            }
        }

        public FilteredFunctionList()
        {
            InitializeComponent();
            GroupsList.SelectionChanged += GroupsList_SelectionChanged;
            FunctionsList.SelectionChanged += FunctionsList_SelectionChanged;
        }

        /// <summary>
        /// Lists the lines and their groups, with every line shown.
        /// </summary>
        public void SetFunctions(IEnumerable<ChartLine> lines)
        {
            functions = new List<ChartLine>(lines);
            group = null;
            FunctionsList.ItemsSource = functions;

            GroupsList.ItemsSource = functions
                .GroupBy(line => line.GroupID)
                .Select(members => new GroupCost()
                {
                    Key = members.Key,
                    Name = members.Key != null ? members.Key.ToString() : string.Empty,
                    Duration = members.Sum(line => line.AverageTime),
                    Budget = (budgets != null) ? budgets.GetBudget(members.Key, true) : 0.0
                })
                .ToList();
            ApplyGroupFilter();
        }

        /// <summary>
        /// Lists a budget scope's functions with the budget of each category.
        /// </summary>
        public void SetScope(BudgetView.ThreadScope scope)
        {
            budgets = scope;
            BudgetColumn.Visibility = Visibility.Visible;
            DescriptionPanel.Visibility = Visibility.Visible;
            SetFunctions(scope.Functions);
        }

        private void ApplyGroupFilter()
        {
            foreach (ChartLine line in functions)
            {
                line.Line.Visibility = IsShown(line) ? Visibility.Visible : Visibility.Collapsed;
            }

            ICollectionView view = CollectionViewSource.GetDefaultView(FunctionsList.ItemsSource);
            if (view != null)
            {
                view.Filter = (group == null) ? null : (object item) => IsShown(item as ChartLine);
            }
        }

        private bool IsShown(ChartLine line)
        {
            return group == null || Equals(line.GroupID, group);
        }

        private void GroupsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GroupCost cost = GroupsList.SelectedItem as GroupCost;
            Group = (cost != null) ? cost.Key : null;
        }

        private void FunctionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ChartLine line in e.RemovedItems.OfType<ChartLine>())
            {
                line.IsSelected = false;
            }
            foreach (ChartLine line in e.AddedItems.OfType<ChartLine>())
            {
                line.IsSelected = true;
            }
        }
    }
}
