/*
 * Wraps a delegate as a WPF ICommand that can always run and passes the command parameter straight
 * to that delegate.
 */
using System;
using System.Windows.Input;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// A command that runs the action it is given.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> m_action;

        public ActionCommand(Action<object> action)
        {
            m_action = action;
        }

        /// <summary>
        /// Handlers are dropped rather than stored, since CanExecute never changes and the event is
        /// never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_action(parameter);
        }
    }
}
