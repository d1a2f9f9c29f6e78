/*
 * Shows the check-printing view model under a caller-supplied title, and its close handler pops
 * the page only when another page lies beneath it.
 */
using zendeDex.Resources.Strings;
using zendeDex.ViewModels.Payroll;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules;

public partial class CheckPrintingPayStubPreviewWindowPage : ContentPage
{
    public CheckPrintingPayStubPreviewWindowPage(CheckPrintingViewModel viewModel, string title)
    {
        InitializeComponent();

        Title = title;
        BindingContext = viewModel;
    }

    private async void OnCloseClicked(object? sender, EventArgs e)
    {
        if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync();
        }
    }
}
