/*
 * Code-behind for a preview view that passes each new binding context and its OverlayPreview
 * element to a shared helper.
 */
using zendeDex.Ui;
using zendeDex.ViewModels;
using Microsoft.Maui.Graphics;
using System.ComponentModel;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class Form941PreviewModuleView : MacSafeContentView
{
    private ViewModelBase? _viewModel;
    private PropertyChangedEventHandler? _handler;

    public Form941PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Passing both fields by ref lets the helper replace the stored view model and handler on
        // every change; a context that is not a ViewModelBase arrives as null.
        OfficialFormPreviewModuleViewHelper.Attach(BindingContext as ViewModelBase, OverlayPreview, ref _viewModel, ref _handler);
    }
}
