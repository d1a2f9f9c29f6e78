/*
 * Keeps the overlay preview's render spec in step with the view model in the binding context,
 * resolving it again when the overlay content or selected copy changes.
 */
using System.ComponentModel;
using zendeDex.ViewModels;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class NEC1099PreviewModuleView : zendeDex.Ui.MacSafeContentView
{
    private ViewModelBase? _viewModel;
    private PropertyChangedEventHandler? _handler;

    public NEC1099PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Detach from the previous view model first, so a replaced context stops updating this
        // view.
        if (_viewModel is not null && _handler is not null)
        {
            _viewModel.PropertyChanged -= _handler;
        }

        base.OnBindingContextChanged();

        _viewModel = BindingContext as ViewModelBase;
        if (_viewModel is null)
        {
            // Without a view model, clear the preview and stay unsubscribed.
            OverlayPreview.RenderSpec = null;
            return;
        }

        _handler = (_, e) =>
        {
            // A null property name means all properties changed.
            if (e.PropertyName is null
                or "OverlayContent"
                or "SelectedCopy")
            {
                // The change may be raised off the UI thread, so the preview is updated on the
                // main thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OverlayPreview.RenderSpec = Ui.FormOverlayPreviewHelper.Resolve(_viewModel);
                });
            }
        };

        _viewModel.PropertyChanged += _handler;
        // Render once now, since the handler only catches later changes.
        OverlayPreview.RenderSpec = Ui.FormOverlayPreviewHelper.Resolve(_viewModel);
    }
}
