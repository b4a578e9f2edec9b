using System;
using System.Windows.Input;

namespace iBuildNavigator
{
    /// <summary>
    /// A command built from an execute action and an optional can-execute test.
    /// </summary>
    public class CommandExecuter : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public CommandExecuter(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        // WPF asks again whenever its command manager suggests it, so a bound button follows
        // the can-execute test.
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (_execute != null) _execute();
        }
    }
}
