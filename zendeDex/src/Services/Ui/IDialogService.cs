namespace zendeDex.Services.Ui;

/// <summary>Maui-specific dialog abstraction for alerts and confirmations.</summary>
public interface IDialogService
{
    /// <summary>Show a simple alert with title and message.</summary>
    /// <param name="title">Dialog title.</param>
    /// <param name="message">Message body.</param>
    /// <param name="cancel">Cancel button text.</param>
    /// <returns>Task.</returns>
    Task ShowAlertAsync(string title, string message, string cancel = "OK");

    /// <summary>Show an OK/Cancel confirmation dialog.</summary>
    /// <param name="title">Dialog title.</param>
    /// <param name="message">Message body.</param>
    /// <param name="accept">Accept button text.</param>
    /// <param name="cancel">Cancel button text.</param>
    /// <returns>True if user selects accept.</returns>
    Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel");
}
