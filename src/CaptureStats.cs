/*
 * Holds the per-capture statistics that a view binds to, and loads them off the UI thread. Calc
 * gathers every event description on the group's board that matches a full name and category. It
 * builds one function history over all of them, with the first match as the main entry, and loads
 * it on a worker task. LoadBudgets builds and loads the budgets pack once. Both set IsBusy before
 * the work and clear it through the dispatcher afterwards, and Group must be set before either
 * call because both read it.
 */
using Profiler.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Profiler
{
    public class CaptureStats : INotifyPropertyChanged
    {
        public FrameGroup Group { get; set; }

        public FunctionHistory History { get; set; }

        public Profiler.BudgetsPack Budgets { get; set; }

        private bool isBusy;
        public bool IsBusy { get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBusy"));
            } }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public void Calc(string name,string category)
        {
            List<EventDescription> eventlist = new List<EventDescription>();

            foreach (EventDescription desc in Group.Board.Board)
            {
                if (desc.FullName == name && desc.Category.Name == category)
                    eventlist.Add(desc);
            }

            // With no match nothing happens: IsBusy is left as it was and History keeps its
            // previous value.
            if (eventlist.Count > 0)
            {
                IsBusy = true;


                // History is assigned here without a change notice; listeners are told of the new
                // history only after Load has finished on the worker task.
                History = FunctionHistory.Create(Group, eventlist[0], null, null, eventlist);
                Task.Run(() => {
                    History.Load(true);

                    // Cleared through the dispatcher so the busy flag changes on the UI thread,
                    // where the row hears of the loaded history.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => {
                            IsBusy = false;
                            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("History"));
                        }));
                       });
            }
        }

        public async Task LoadBudgets()
        {
            IsBusy = true;
            await Task.Run(() => {
                // The null check means the pack is built and loaded only once; later calls reuse
                // it and only toggle the busy flag.
                if (Budgets == null)
                {
                    Budgets = new BudgetsPack();

                    Budgets.LoadData(Group, null);
                }
            
                Application.Current.Dispatcher.BeginInvoke(
            new Action(() => {
                IsBusy = false;
            }));
            }) ;
        }
    }
}
