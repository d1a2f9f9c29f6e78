/*
 * Runs an asynchronous delegate as a command and reports itself not executable while a run is in
 * progress, so one command cannot overlap itself. CanExecuteChanged is routed through
 * CommandManager.RequerySuggested, so the invalidation calls before and after each run refresh
 * bound controls. An exception is written to the crash log and shown in an alert without being
 * awaited.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels;

public sealed class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Predicate<object>? _canExecute;
    private bool _isExecuting;

    /// <summary>
    /// With no predicate, the command can execute whenever it is not already running.
    /// </summary>
    public AsyncRelayCommand(Func<Task> execute, Predicate<object>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public bool CanExecute(object? parameter)
    {
        if (_isExecuting)
            return false;
        return _canExecute?.Invoke(parameter) ?? true;
    }

    public async void Execute(object? parameter)
    {
        // Checked again here because Execute can be called without the binding asking CanExecute
        // first.
        if (!CanExecute(parameter))
            return;

        _isExecuting = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            // The code after this await resumes on the captured UI context.
            await _execute();

        }
        catch (Exception ex)
        {
            CrashLog.Write(nameof(AsyncRelayCommand), ex);
            // Discarded so the finally block runs without waiting for the alert to close.
            _ = ShowCommandErrorAsync(ex);
        }
        finally
        {
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Does nothing when no dialog service is registered. Failures while showing the alert are
    /// swallowed.
    /// </summary>
    private static async Task ShowCommandErrorAsync(Exception ex)
    {
        try
        {
            if (UiServiceLocator.Dialog != null)
                await UiServiceLocator.Dialog.ShowAlertAsync("Error", ex.Message, "OK").ConfigureAwait(false);
        }
        catch
        {
        }
    }
}
