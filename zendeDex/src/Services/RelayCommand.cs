using System.Windows.Input;

namespace zendeDex.Services;

/// <summary>
/// Synchronous command. Like <see cref="zendeDex.ViewModels.AsyncRelayCommand"/>, it re-queries
/// CanExecute only through CommandManager.InvalidateRequerySuggested.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;
    private readonly Predicate<object?>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        ArgumentNullException.ThrowIfNull(execute);
        // The parameterless delegates are wrapped to share the parameterized shape, and the
        // command parameter is discarded.
        _execute = _ => execute();
        _canExecute = canExecute is null ? null : _ => canExecute();
    }

    public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void Execute(object? parameter)
    {
        // Execute repeats the CanExecute test, so a direct call while disabled does nothing and
        // raises no error.
        if (CanExecute(parameter))
            _execute(parameter);
    }
}
