using zendeDex.Ui;

namespace zendeDex.Views.Maui;

/// <summary>New account: name, store, phone and passcode, then the texted code.</summary>
public partial class AccountRegistrationPageView : MacSafeContentView
{
    public AccountRegistrationPageView()
    {
        InitializeComponent();
    }
}
