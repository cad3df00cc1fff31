/*
 * Minimal command object that runs a parameterless action through TaskUtil.Run. CanExecute
 * evaluates an optional predicate, and callers report state changes by calling
 * RaiseCanExecuteChanged themselves.
 */
using System;

namespace EldeNo.Tools
{
    public class Command
    {
        public event EventHandler CanExecuteChanged;

        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public Command(Action execute, Func<bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            _execute = execute;
            // A missing predicate is replaced with one that always returns true.
            _canExecute = canExecute ?? (() => true);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {           
            // The parameter is ignored; only the stored action is passed on.
            TaskUtil.Run(_execute);           
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
