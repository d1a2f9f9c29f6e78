/*
 * Wraps an async delegate that takes a typed parameter as a WPF command that refuses a second run
 * while one is still awaiting. Execute sets a busy flag and asks CommandManager to requery, so
 * bound controls disable. It then awaits the delegate and clears the flag in finally, so a thrown
 * exception cannot leave the command stuck disabled.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace zendeDex.ViewModels.Audit;

internal sealed class AsyncRelayCommand<T> : ICommand
{
    private readonly Func<T?, Task> _execute;
    private readonly Predicate<T?>? _canExecute;
    private bool _isExecuting;

    public AsyncRelayCommand(Func<T?, Task> execute, Predicate<T?>? canExecute = null)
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

        // With no predicate, the command is enabled whenever it is not running; the cast throws if
        // the parameter is not a T.
        return _canExecute?.Invoke((T?)parameter) ?? true;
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
            await _execute((T?)parameter).ConfigureAwait(true);
        }
        finally
        {
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public event EventHandler? CanExecuteChanged
    {
        // Subscribers are routed to the global RequerySuggested event, which is why Execute calls
        // InvalidateRequerySuggested rather than raising its own event.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
