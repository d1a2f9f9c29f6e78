/*
 * Hands each new binding context, as a ViewModelBase or null, and the OverlayPreview element to a
 * shared attach helper.
 */
using zendeDex.Ui;
using zendeDex.ViewModels;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class Form940PreviewModuleView : MacSafeContentView
{
    /// <summary>
    /// The helper updates these fields through ref, so they hold its state from one binding context
    /// change to the next.
    /// </summary>
    private ViewModelBase? _viewModel;
    private System.ComponentModel.PropertyChangedEventHandler? _handler;

    public Form940PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        OfficialFormPreviewModuleViewHelper.Attach(BindingContext as ViewModelBase, OverlayPreview, ref _viewModel, ref _handler);
    }
}
