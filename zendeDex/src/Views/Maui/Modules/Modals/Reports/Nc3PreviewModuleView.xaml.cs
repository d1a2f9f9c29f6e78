/*
 * Passes each new binding context and the OverlayPreview element to a shared attach helper.
 */
using System.ComponentModel;
using zendeDex.Resources.Strings;
using zendeDex.ViewModels;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class Nc3PreviewModuleView : Ui.MacSafeContentView
{
    private ViewModelBase? _viewModel;
    private PropertyChangedEventHandler? _handler;

    public Nc3PreviewModuleView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Ref fields let the helper replace the stored view model and handler; a context that is
        // not a ViewModelBase is passed as null.
        Ui.OfficialFormPreviewModuleViewHelper.Attach(BindingContext as ViewModelBase, OverlayPreview, ref _viewModel, ref _handler);
    }
}
