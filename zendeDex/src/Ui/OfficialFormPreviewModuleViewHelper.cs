/*
 * Keeps a form overlay's render spec in step with one view model; the caller stores the tracked
 * view model and handler in the ref arguments between calls.
 */
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using zendeDex.ViewModels;
using zendeDex.Views.Maui.Modules;

namespace zendeDex.Ui;

/// <summary>
/// Subscribes an overlay module view to <c>OverlayContent</c> updates for a tax-form preview.
/// </summary>
public static class OfficialFormPreviewModuleViewHelper
{
    public static void Attach(
        ViewModelBase? viewModel,
        FormOverlayPreviewContentView overlay,
        ref ViewModelBase? tracked,
        ref PropertyChangedEventHandler? handler)
    {
        // Unhooking the previous subscription first stops repeated Attach calls from stacking
        // handlers.
        if (tracked is not null && handler is not null)
            tracked.PropertyChanged -= handler;

        tracked = viewModel;

        if (tracked is null)
        {
            overlay.RenderSpec = null;
            return;
        }

        // A lambda cannot capture a ref parameter, so the view model is copied to a local.
        var current = tracked;
        handler = (_, e) =>
        {
            // A null name means all properties changed; posting keeps the overlay write on the UI
            // thread.
            if (e.PropertyName is null or "OverlayContent")
                MainThread.BeginInvokeOnMainThread(() => overlay.RenderSpec = FormOverlayPreviewHelper.Resolve(current));
        };

        tracked.PropertyChanged += handler;
        overlay.RenderSpec = FormOverlayPreviewHelper.Resolve(tracked);
    }
}
