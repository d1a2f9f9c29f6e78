/*
 * Forwards info and yes/no prompts to UiServiceLocator.Dialog; with no dialog service, info
 * completes at once and yes/no answers false.
 */
using zendeDex.Services.Ui;

namespace zendeDex.Services.Ui;

public static class UiDialogHelper
{
    public static Task ShowInfoAsync(string title, string message)
        => UiServiceLocator.Dialog?.ShowAlertAsync(title, message, "OK") ?? Task.CompletedTask;

    public static Task<bool> ShowYesNoAsync(string title, string message, string accept = "Yes", string cancel = "No")
        => UiServiceLocator.Dialog?.ShowConfirmAsync(title, message, accept, cancel) ?? Task.FromResult(false);
}
