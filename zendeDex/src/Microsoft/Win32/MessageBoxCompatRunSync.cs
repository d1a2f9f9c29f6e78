/*
 * Runs async work synchronously by handing it to UiSyncRunner.Run.
 */
using zendeDex.Services.Ui;
using zendeDex.Services.Ui.Compat;

namespace Microsoft.Win32;

internal static class MessageBoxCompatRunSync
{
    internal static T Run<T>(Func<Task<T>> work) => UiSyncRunner.Run(work);
}
