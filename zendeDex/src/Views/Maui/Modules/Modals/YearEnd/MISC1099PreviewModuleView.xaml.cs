/*
 * Keeps the overlay preview in step with the bound view model, re-resolving its render spec when
 * the binding changes and when the model reports relevant property changes.
 */
using zendeDex.Ui;
using zendeDex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using System.ComponentModel;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class MISC1099PreviewModuleView : MacSafeContentView
{
    private ViewModelBase? _viewModel;
    private PropertyChangedEventHandler? _handler;

    public MISC1099PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Detaching from the previous model first stops it from still driving this preview after
        // the binding moves on.
        if (_viewModel is not null && _handler is not null)
        {
            _viewModel.PropertyChanged -= _handler;
        }

        base.OnBindingContextChanged();

        _viewModel = BindingContext as ViewModelBase;
        if (_viewModel is null)
        {
            OverlayPreview.RenderSpec = null;
            return;
        }

        _handler = (_, e) =>
        {
            // A null property name is treated as a change to every property, so it also triggers a
            // refresh.
            if (e.PropertyName is null
                or "OverlayContent"
                or "SelectedCopy")
            {
                MainThread.BeginInvokeOnMainThread(() =>
                    OverlayPreview.RenderSpec = FormOverlayPreviewHelper.Resolve(_viewModel));
            }
        };

        _viewModel.PropertyChanged += _handler;
        // Render once now, because subscribing alone raises no event for the model's current
        // state.
        OverlayPreview.RenderSpec = FormOverlayPreviewHelper.Resolve(_viewModel);
    }
}
