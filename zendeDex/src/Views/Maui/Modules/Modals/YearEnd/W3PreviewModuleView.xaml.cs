/*
 * Keeps the OverlayPreview's RenderSpec in step with the bound view model: each binding-context
 * change swaps the PropertyChanged handler and resolves the spec at once, and later relevant
 * changes re-resolve it on the main thread.
 */
using System.ComponentModel;
using zendeDex.Ui;
using zendeDex.ViewModels;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class W3PreviewModuleView : MacSafeContentView
{
    private ViewModelBase? _viewModel;
    private PropertyChangedEventHandler? _handler;

    public W3PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Detaching first stops an earlier view model from updating this view after the context
        // changes.
        if (_viewModel is not null && _handler is not null)
            _viewModel.PropertyChanged -= _handler;

        base.OnBindingContextChanged();
        _viewModel = BindingContext as ViewModelBase;
        if (_viewModel is null)
        {
            OverlayPreview.RenderSpec = null;
            return;
        }

        _handler = (_, e) =>
        {
            // A null property name means every property changed, so it also triggers a refresh.
            if (e.PropertyName is null or "OverlayContent" or "SelectedCopy")
                MainThread.BeginInvokeOnMainThread(() =>
                    OverlayPreview.RenderSpec = FormOverlayPreviewHelper.Resolve(_viewModel));
        };
        _viewModel.PropertyChanged += _handler;
        OverlayPreview.RenderSpec = FormOverlayPreviewHelper.Resolve(_viewModel);
    }
}
