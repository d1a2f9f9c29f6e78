/*
 * Shows the EFTPS home page either inside the embedded web view or in the system's default
 * browser, and reports success or failure as a status message through the view model, which may be
 * null.
 */
using zendeDex.Models;
using zendeDex.Ui;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using zendeDex.Resources.Strings;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

public partial class PayTaxModuleView : MacSafeContentView
{
    private async Task InitEftpsInAppAsync()
    {
        // Let the first navigation/layout pass complete.
        await Task.Yield();

        // A failure to set the source is turned into a status message instead of being thrown to
        // the caller.
        try
        {
            EftpsWebView.Source = EftpsHomeUrl;
            _vm?.SetStatusMessage(AppResources.PayTax_EftpsInAppReady);
        }
        catch (Exception ex)
        {
            _vm?.SetStatusMessage(string.Format(AppResources.PayTax_EftpsInAppInitFailed, ex.Message));
        }
    }

    /// <summary>
    /// This is an async void event handler, so any exception it does not catch would escape to the
    /// UI thread.
    /// </summary>
    private async void OnOpenEftpsInBrowserClicked(object? sender, EventArgs e)
    {
        try
        {
            await Launcher.Default.OpenAsync(EftpsHomeUrl);
        }
        catch (Exception ex)
        {
            _vm?.SetStatusMessage(AppResources.PayTax_OpenEftpsFailed + ": " + ex.Message);
        }
    }
}
