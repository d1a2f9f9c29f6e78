/*
 * Compiled XAML view that, on each binding context change, passes its view model and
 * OverlayPreview element to a shared helper.
 */
using zendeDex.Ui;
using zendeDex.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using System.ComponentModel;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Nc5PreviewModuleView : MacSafeContentView
{
    private ViewModelBase? _viewModel;
    private PropertyChangedEventHandler? _handler;

    public Nc5PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Fields go by ref so the helper can read and replace them on each call; a context that is
        // not a ViewModelBase arrives as null.
        OfficialFormPreviewModuleViewHelper.Attach(BindingContext as ViewModelBase, OverlayPreview, ref _viewModel, ref _handler);
    }
}
