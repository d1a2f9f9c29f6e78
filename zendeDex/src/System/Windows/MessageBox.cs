using zendeDex.Services.Ui;
using zendeDex.Services.Ui.Compat;

namespace System.Windows;

/// <summary>
/// MessageBox compat WPF — API sync gọi IDialogService của nền tảng và chờ người dùng đóng dialog.
/// </summary>
public static class MessageBox
{
    /// <summary>
    /// OK shows an alert and returns OK. YesNo/YesNoCancel ask with Yes/No and OKCancel with
    /// OK/Cancel; declining returns No or Cancel. The image is not shown.
    /// </summary>
    public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
    {
        IDialogService dialog = UiServiceLocator.Dialog;
        switch (button)
        {
            case MessageBoxButton.YesNo:
            case MessageBoxButton.YesNoCancel:
                return UiSyncRunner.Run(() => dialog.ShowConfirmAsync(caption, messageBoxText, "Yes", "No"))
                    ? MessageBoxResult.Yes
                    : MessageBoxResult.No;
            case MessageBoxButton.OKCancel:
                return UiSyncRunner.Run(() => dialog.ShowConfirmAsync(caption, messageBoxText, "OK", "Cancel"))
                    ? MessageBoxResult.OK
                    : MessageBoxResult.Cancel;
            default:
                UiSyncRunner.Run(() => dialog.ShowAlertAsync(caption, messageBoxText, "OK"));
                return MessageBoxResult.OK;
        }
    }
}
