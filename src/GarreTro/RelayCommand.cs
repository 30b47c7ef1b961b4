/*
 * Wraps a parameterless action as a WPF command that can always run.
 */
using System;
using System.Windows.Input;

namespace GarreTro
{
    public class RelayCommand : ICommand
    {
        readonly Action m_execute;

        public RelayCommand(Action execute)
        {
            m_execute = execute;
        }

        /// <summary>
        /// Availability never changes, so handlers are neither stored nor raised.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The command parameter is ignored.
            m_execute();
        }
    }
}
