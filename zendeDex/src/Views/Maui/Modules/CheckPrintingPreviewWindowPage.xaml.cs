/*
 * Shows a check-printing preview on its own page, binding the page and its PreviewView to a
 * viewmodel supplied by the caller, and closes by popping itself from navigation.
 */
using zendeDex.Resources.Strings;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CheckPrintingPreviewWindowPage : ContentPage
{
    /// <summary>
    /// Initializes a detached preview window that reuses the shared page viewmodel.
    /// </summary>
    public CheckPrintingPreviewWindowPage(CheckPrintingViewModel viewModel, string title)
    {
        InitializeComponent();
        Title = title;
        BindingContext = viewModel;
        PreviewView.BindingContext = viewModel;
    }

    private async void OnCloseClicked(object? sender, EventArgs e)
    {
        // Pops only when another page lies beneath, so on a root page the close button does
        // nothing.
        if (Navigation.NavigationStack.Count > 1)
            await Navigation.PopAsync();
    }
}
