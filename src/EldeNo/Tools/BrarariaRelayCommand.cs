/*
 * ICommand that forwards CanExecute to an optional predicate and Execute to a required action, by
 * default run on a thread-pool task. Execute is async void, so the caller can't await it or catch
 * exceptions thrown by the action. When enabled, CanExecuteChanged is raised after each run so
 * bound controls query CanExecute again. Destroy detaches all CanExecuteChanged listeners.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EldeNo.Tools
{
    public class BrarariaRelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        private readonly bool _executeInSepTask;
        private readonly bool _canExecuteChangedRaiseCommand;

        /// <summary>
        /// A null canExecute means always executable; by default execution goes to the thread pool.
        /// With canExecuteChangedRaiseCommand the command raises CanExecuteChanged after each run.
        /// </summary>
        public BrarariaRelayCommand(Action<object> execute, Predicate<object> canExecute, bool executeInSepTask = true, bool canExecuteChangedRaiseCommand = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _executeInSepTask = executeInSepTask;
            _canExecuteChangedRaiseCommand = canExecuteChangedRaiseCommand;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is passed to the predicate unchanged.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        public async void Execute(object parameter)
        {
            if (_executeInSepTask)
            {
                // When the caller has a synchronization context, such as a UI thread, the await
                // resumes on it, so the CanExecuteChanged raise below runs there once the
                // background work has finished.
                await Task.Run(() =>
                {
                    _execute(parameter);
                });
            }
            else
            {
                // This path runs synchronously on the calling thread; if the action throws,
                // CanExecuteChanged is not raised.
                _execute(parameter);
            }

            if (_canExecuteChangedRaiseCommand)
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Destroy()
        {
            if (CanExecuteChanged is null)
            {
                return;
            }

            // Iterates over a snapshot of the subscribers, so removing each one inside the loop
            // leaves the iteration unaffected; a failed removal is only logged.
            foreach (var sub in CanExecuteChanged.GetInvocationList())
                try
                {
                    var asEvFlow = (EventHandler)sub;
                    CanExecuteChanged -= asEvFlow;
                }
                catch (System.Exception err)
                {
                    DebugUtil.LogError("BrarariaRelayCommand->Destroy, exception:" + err.Message + ", stack:" + err.StackTrace);
                }
        }
    }
}
