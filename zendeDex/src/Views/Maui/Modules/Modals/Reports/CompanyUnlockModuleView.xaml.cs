/*
 * Copies the passcode entry's text into the bound unlock view model as the user types and again on
 * unlock, doing nothing when the binding context is another type.
 */
using zendeDex.ViewModels.CompanyProfiles;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class CompanyUnlockModuleView : Ui.MacSafeContentView
{
    public CompanyUnlockModuleView()
    {
        InitializeComponent();
    }

    private void OnPasscodeTextChanged(object sender, TextChangedEventArgs e)
    {
        if (BindingContext is not CompanyUnlockViewModel viewModel)
            return;

        viewModel.Passcode = e.NewTextValue ?? string.Empty;
    }

    private void OnUnlockClicked(object sender, EventArgs e)
    {
        if (BindingContext is not CompanyUnlockViewModel viewModel)
            return;

        // Re-reads the entry on click so the view model holds its current text, with null stored
        // as an empty string.
        viewModel.Passcode = PasscodeEntry.Text ?? string.Empty;
    }
}
