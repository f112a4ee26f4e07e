/*
 * Wraps an Action as a WPF ICommand that can always execute and ignores its parameter. A null
 * action makes Execute do nothing.
 */
using System;
using System.Windows.Input;

namespace Profiler.NetworkBandwidth
{
    class RelayCommand : ICommand
    {
        public event EventHandler CanExecuteChanged = delegate { };
        Action m_Action;

        public RelayCommand(Action action)
        {
            m_Action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_Action?.Invoke();
        }
    }
}
