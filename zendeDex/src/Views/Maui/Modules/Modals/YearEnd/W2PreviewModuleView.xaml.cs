/*
 * Keeps the overlay preview's render spec matched to the bound view model, resolving it on each
 * context change and again when OverlayContent, SelectedCopy or all properties change.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class W2PreviewModuleView : zendeDex.Ui.MacSafeContentView
{
    private zendeDex.ViewModels.ViewModelBase? _viewModel;
    private System.ComponentModel.PropertyChangedEventHandler? _handler;

    public W2PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Detach from the old view model so a replaced context stops updating this view.
        if (_viewModel != null && _handler != null)
            _viewModel.PropertyChanged -= _handler;

        base.OnBindingContextChanged();
        _viewModel = BindingContext as zendeDex.ViewModels.ViewModelBase;
        if (_viewModel == null)
        {
            OverlayPreview.RenderSpec = null;
            return;
        }

        _handler = (_, e) =>
        {
            if (e.PropertyName is null or "OverlayContent" or "SelectedCopy")
            {
                // Marshalled to the main thread because the event may be raised elsewhere.
                MainThread.BeginInvokeOnMainThread(() => OverlayPreview.RenderSpec = zendeDex.Ui.FormOverlayPreviewHelper.Resolve(_viewModel));
            }
        };
        _viewModel.PropertyChanged += _handler;
        // Initial resolve; the handler covers only later changes.
        OverlayPreview.RenderSpec = zendeDex.Ui.FormOverlayPreviewHelper.Resolve(_viewModel);
    }
}
