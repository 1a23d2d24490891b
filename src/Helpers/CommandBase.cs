/*
 * Exposes delegates as WPF commands. Handlers are kept in two lists so that both an explicit
 * InvalidateCanExecute and WPF's own requery can refresh button states.
 */
using System;
using System.Windows.Input;

namespace EvsaRio.WPF.Helpers
{
    /// <summary>
    /// A command that hands its parameter and itself to the execute and can-execute delegates.
    /// CanExecuteChanged is raised by InvalidateCanExecute and by CommandManager.RequerySuggested.
    /// </summary>
    public class CommandBase : ICommand
    {
        private readonly Action<object, ICommand> _execute;
        private readonly Func<object, ICommand, bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public CommandBase(Action<object, ICommand> execute, Func<object, ICommand, bool> canExecute = null, EventHandler canExecuteChanged = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            // A handler passed here is only in the private field, so InvalidateCanExecute raises
            // it but CommandManager's requeries do not.
            _canExecuteChanged = canExecuteChanged;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            // With no can-execute delegate the command is always enabled.
            return _canExecute == null || _canExecute(parameter, this);
        }

        public void Execute(object parameter)
        {
            _execute(parameter, this);
        }

        public void InvalidateCanExecute()
        {
            // Raises only the handlers still in the field; a handler removed through the event is
            // gone from both lists.
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
