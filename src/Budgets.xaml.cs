/*
 * Shows four budget views (main, helper, GPU and lazy cores) for one frame group and an optional
 * frame. A selection in any view becomes a highlight request sent to the parent window. LoadData
 * builds the pack off the UI thread and queues its filling and the binding of each view on the
 * dispatcher. Selection handling reads the view's scope on the UI thread, gathers matching entries
 * on a worker, and raises the result back on the UI thread. Closing raises an empty highlight for
 * the same group.
 */
using Profiler.Controls;
using Profiler.Data;
using RSG.Editor;
using RSG.Rocky;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static Profiler.FrameLine;

namespace Profiler
{
    public partial class Budgets : RockyWindow
    {
        FrameGroup Group { get; set; }
        EventFrame Frame { get; set; }
        public Window ParentWindow { get; set; }
        public BudgetsPack Pack { get; set; }

        public void LoadData()
        {
            // Only the BudgetsPack constructor runs on the worker, and every step that touches
            // views or pack contents is queued to the dispatcher. BeginInvoke calls at one
            // priority run in queue order. The pack is therefore filled before the views are
            // bound, and the handler is unhooked before and rehooked after the data contexts
            // change, so BudgetView_SelectionChanged does not see those changes.
            System.Threading.Tasks.Task.Run(() =>
            {
                Pack = new BudgetsPack();
                var dispatcher = System.Windows.Application.Current.Dispatcher;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    Pack.LoadData(Group, Frame);
                }));
                dispatcher.BeginInvoke(new Action(() =>
                {
                    views.ForEach(budgetView => { budgetView.SelectionChanged -= BudgetView_SelectionChanged; });
                }));
                dispatcher.BeginInvoke(new Action(() =>
                {
                    MainCoreView.DataContext = Pack.MainCore;
                }));
                dispatcher.BeginInvoke(new Action(() =>
                {
                    HelperCoreView.DataContext = Pack.HelperCore;
                }));
                dispatcher.BeginInvoke(new Action(() =>
                {
                    GPUCoreView.DataContext = Pack.GPUCore;
                }));
                dispatcher.BeginInvoke(new Action(() =>
                {
                    LazyCoreView.DataContext = Pack.LazyCore;
                }));
                dispatcher.BeginInvoke(new Action(() =>
                {
                    views.ForEach(budgetView => { budgetView.SelectionChanged += BudgetView_SelectionChanged; });
                }));
            });
        }

        protected override FrameGroup CurrentGroup
        {
            get { return Group; }
        }

        /// <summary>
        /// Holds the four views in the pack's scope order; LoadData uses it to unhook and rehook
        /// the selection handler.
        /// </summary>
        List<BudgetView> views = new List<BudgetView>();

        public Budgets(FrameGroup group, EventFrame frame)
        {
            Group = group;
            Frame = frame;
            InitializeComponent();
            // The named views exist only after InitializeComponent, so the list is filled here.
            views.Add(MainCoreView);
            views.Add(HelperCoreView);
            views.Add(GPUCoreView);
            views.Add(LazyCoreView);
            new BitmapImage(new Uri("pack://application:,,,/RSG.Rocky;component/Icons/sandclock_16.png"));
            this.Closing += Budgets_Closing;
            
            // Runs last so Group, Frame and the views list are set before the queued work reads
            // them.
            LoadData();
            // Export uses the current Pack, and does nothing while it is still loading on the
            // dispatcher.
            ExportToExcelCommand = new ActionCommand(() => { if (Pack != null && Pack.Count > 0) BudgetsPack.ExportToExcel(new List<BudgetsPack>() {Pack}); });
        }
        public System.Windows.Input.ICommand ExportToExcelCommand { get; private set; }
        /// <summary>
        /// Does nothing without a ParentWindow. A frame matches a selected line when its ShortBoard
        /// has the function's description as a key. Each node of the matching Board entry then adds
        /// its Entry with the thread's index. One line found in three frames with two nodes each
        /// yields six items.
        /// </summary>
        private void BudgetView_SelectionChanged(BudgetView view, IList<ChartLine> items)
        {
            if (ParentWindow == null)
            {
                return;
            }
            System.Threading.Tasks.Task.Run(() =>
            {
                BudgetView.ThreadScope scope = null;
                {
                    // DataContext belongs to a WPF element, so it is read with a blocking Invoke
                    // before the search continues on the worker.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        scope = view.DataContext as BudgetView.ThreadScope;
                    }));
                }

                HighlightEventArgs args = new HighlightEventArgs();
                args.Group = Group;
                args.Items = new List<HighlightEventArgs.Item>();

                foreach (ChartLine line in items)
                {
                    foreach (var thread in scope.Threads)
                    {
                        foreach (var frame in thread.Events)
                        {
                            // The keyed ShortBoard check means the linear Find over Board runs
                            // only for frames that hold the function.
                            if (frame.ShortBoard.Items.ContainsKey(line.Function.Description))
                            {
                                var item = frame.Board.Find(x => x.Description == line.Function.Description);
                                if (item != null)
                                {
                                    foreach (var event_node in item.Nodes)
                                    {
                                        args.Items.Add(new HighlightEventArgs.Item() { Entry = event_node.Entry, ThreadIndex = thread.Description.ThreadIndex });
                                    }
                                }
                            }
                        }
                    }
                }

                // ParentWindow is owned by the UI thread, so the event is raised there.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ParentWindow.RaiseEvent(args);
                }));
            });
        }

        private void Budgets_Closing(object sender, CancelEventArgs e)
        {
            if (ParentWindow != null)
            {
                // The item list is empty but carries this window's group.
                ParentWindow.RaiseEvent(new HighlightEventArgs() { Items = new List<FrameLine.HighlightEventArgs.Item>(), Group = Group });
            }
        }
    }
}
