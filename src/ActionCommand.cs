using System;
using System.Windows.Input;

namespace Profiler
{
    /// <summary>
    /// A command that runs an action; it can always execute.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action action;

        public ActionCommand(Action action)
        {
            this.action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            action();
        }

        /// <summary>
        /// Never raised: the command is always enabled.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
