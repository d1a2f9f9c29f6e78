using System.ComponentModel;
using zendeDex.Services.Printing;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class PaycheckViewerModuleView : Ui.MacSafeContentView
{
    private PaycheckViewerViewModel? _viewModel;

    public PaycheckViewerModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Unsubscribe from the old view model first, so it stops redrawing this view and cannot
        // keep it alive.
        if (_viewModel != null)
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;

        base.OnBindingContextChanged();

        _viewModel = BindingContext as PaycheckViewerViewModel;
        if (_viewModel != null)
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // Drawn right away as well, which clears the canvas when the new context is not a paycheck
        // view model.
        RenderPreview();
    }

    // The preview loads after the view is bound, so it is drawn again when it arrives.
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PaycheckViewerViewModel.CheckPreview))
            MainThread.BeginInvokeOnMainThread(RenderPreview);
    }

    /// <summary>Each check field's text at its position on the page, as the PDF places it.</summary>
    private void RenderPreview()
    {
        PreviewCanvas.Children.Clear();
        // Unless the preview's Tag is a CheckPrintRenderSpec, the canvas stays empty.
        if (_viewModel?.CheckPreview?.Tag is not CheckPrintRenderSpec spec)
            return;

        PreviewCanvas.WidthRequest = spec.Width;
        PreviewCanvas.HeightRequest = spec.Height;
        foreach (var (field, value) in spec.Values)
        {
            if (!spec.Positions.TryGetValue(field, out var pos))
                continue;

            var label = new Label
            {
                Text = value,
                FontSize = pos.FontSize,
                FontAttributes = pos.IsBold ? FontAttributes.Bold : FontAttributes.None,
                TextColor = Colors.Black
            };
            // Here each position carries its own width and height, and unlike the form overlay
            // preview the font size is not clamped.
            AbsoluteLayout.SetLayoutBounds(label, new Rect(pos.X, pos.Y, pos.Width, pos.Height));
            PreviewCanvas.Children.Add(label);
        }
    }
}
