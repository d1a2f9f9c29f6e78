/*
 * Wires a responsive tab chip bar after the XAML loads, and copies passcode entry edits into the
 * bound company card view model.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.CompanyProfiles;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui;

public partial class CompanyCardPageView : MacSafeContentView
{
    public CompanyCardPageView()
    {
        InitializeComponent();
        ResponsiveCardTabBarHelper.Wire(TabChipBarHost, TabChipBarRoot, TabChipBar, TabChipBarScroll);
    }

    private void OnNewPasscodeTextChanged(object sender, TextChangedEventArgs e)
    {
        if (BindingContext is not CompanyCardViewModel vm)
        {
            return;
        }

        // A null new text is stored as an empty string.
        vm.NewPasscode = e.NewTextValue ?? string.Empty;
    }
}
