using Microsoft.Maui.ApplicationModel;

namespace System.Windows;

/// <summary>
/// Clipboard compat WPF — API sync (UWP cũ) gọi async Maui Clipboard.
/// </summary>
public static class Clipboard
{
    public static void SetText(string text)
    {
        // Null or empty text does nothing and leaves the clipboard unchanged.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        // This returns before the text reaches the clipboard. Errors in the posted work are
        // swallowed.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(text);
            }
            catch
            {
                // Ignore clipboard errors
            }
        });
    }
}
