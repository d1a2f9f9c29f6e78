/*
 * Wraps an async delegate that takes a typed parameter as a WPF ICommand, and refuses to start it
 * again while a run is still in progress. Execute sets a busy flag that CanExecute checks. Each
 * time that flag changes, CommandManager is asked to requery, so bound controls disable and then
 * re-enable.
 */
using System.Windows.Input;

namespace zendeDex.ViewModels.Expenses;

internal sealed class AsyncRelayCommand<T> : ICommand
{
    private readonly Func<T, Task> _execute;
    private readonly Predicate<T>? _canExecute;
    /// <summary>
    /// True from the start of a run until its delegate completes, so CanExecute reports false
    /// during that time.
    /// </summary>
    private bool _isExecuting;

    public AsyncRelayCommand(Func<T, Task> execute, Predicate<T>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public bool CanExecute(object? parameter)
    {
        if (_isExecuting)
        {
            return false;
        }

        // With no predicate, the command is enabled whenever it is not already running.
        return _canExecute is null || _canExecute((T)parameter!);
    }

    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        _isExecuting = true;
        CommandManager.InvalidateRequerySuggested();

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the finally block runs
            // there too.
            await _execute((T)parameter!).ConfigureAwait(true);
        }
        finally
        {
            // Cleared in finally, so a delegate that throws still leaves the command enabled
            // again.
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public event EventHandler? CanExecuteChanged
    {
        // Handlers attach to the global RequerySuggested event, so the invalidations above reach
        // every control bound to this command.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
