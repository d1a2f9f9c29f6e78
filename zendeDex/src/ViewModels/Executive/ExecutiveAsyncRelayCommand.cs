/*
 * Wraps an asynchronous delegate as a WPF command that will not start a second run while one is
 * still awaiting. Whether the command is enabled is re-evaluated on CommandManager's requery
 * cycle.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace zendeDex.ViewModels.Executive
{
    internal sealed class ExecutiveAsyncRelayCommand<T> : ICommand
    {
        private readonly Func<T?, Task> _execute;
        private readonly Predicate<T?>? _canExecute;
        private bool _isExecuting;

        public ExecutiveAsyncRelayCommand(Func<T?, Task> execute, Predicate<T?>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter)
        {
            // While a run is in progress, the command reports disabled whatever the predicate
            // says, so repeated clicks cannot start overlapping runs.
            if (_isExecuting)
            {
                return false;
            }

            return _canExecute == null || _canExecute((T?)parameter);
        }

        public async void Execute(object? parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            _isExecuting = true;
            // Asks WPF to requery right away, so bound controls grey out now rather than at the
            // next input event.
            CommandManager.InvalidateRequerySuggested();

            try
            {
                await _execute((T?)parameter).ConfigureAwait(true);
            }
            finally
            {
                // Runs in finally, so the command becomes usable again even when the delegate
                // throws.
                _isExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
