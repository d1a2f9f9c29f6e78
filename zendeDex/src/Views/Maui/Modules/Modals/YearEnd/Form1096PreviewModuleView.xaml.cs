/*
 * Keeps the OverlayPreview control's RenderSpec in step with the bound view model by swapping its
 * PropertyChanged subscription whenever the binding context changes and re-resolving the spec on
 * the main thread after relevant property changes.
 */
using zendeDex.ViewModels;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class Form1096PreviewModuleView : zendeDex.Ui.MacSafeContentView
{
    private ViewModelBase? _viewModel;
    private System.ComponentModel.PropertyChangedEventHandler? _handler;

    public Form1096PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Unsubscribing first keeps a replaced view model from still updating this view.
        if (_viewModel is not null && _handler is not null)
            _viewModel.PropertyChanged -= _handler;

        base.OnBindingContextChanged();
        _viewModel = BindingContext as ViewModelBase;

        if (_viewModel is null)
        {
            // A context that is not a ViewModelBase clears the preview and leaves no handler
            // attached.
            OverlayPreview.RenderSpec = null;
            return;
        }

        _handler = (_, e) =>
        {
            // A null property name means every property may have changed, so it also triggers a
            // refresh.
            if (e.PropertyName is null
                    or "OverlayContent"
                    or "SelectedCopy")
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    OverlayPreview.RenderSpec = zendeDex.Ui.FormOverlayPreviewHelper.Resolve(_viewModel);
                });
            }
        };
        _viewModel.PropertyChanged += _handler;
        OverlayPreview.RenderSpec = zendeDex.Ui.FormOverlayPreviewHelper.Resolve(_viewModel);
    }
}
