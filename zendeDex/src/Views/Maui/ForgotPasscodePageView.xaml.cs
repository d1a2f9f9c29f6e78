/*
 * Copies display text from a ForgotPasscodeViewModel into the page's labels and buttons and keeps
 * that text current. Whenever the binding context changes or the view loads, the view drops its
 * PropertyChanged handler from the previous view model and attaches it to the new one. Any
 * property change then re-applies all the text, and a change to IsOtpSent also calls
 * RefreshMacText.
 */
using System.ComponentModel;
using zendeDex.Ui;
using zendeDex.ViewModels.Onboarding;

namespace zendeDex.Views.Maui;

public partial class ForgotPasscodePageView : MacSafeContentView
{
    private ForgotPasscodeViewModel? _vm;

    public ForgotPasscodePageView()
    {
        InitializeComponent();
        // Hooking again on Loaded never stacks handlers, because HookViewModel first detaches from
        // the view model it already holds.
        Loaded += (_, _) => HookViewModel();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        HookViewModel();
    }

    private void HookViewModel()
    {
        if (_vm != null)
        {
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // A context of any other type leaves _vm null, so ApplyViewModelTexts does nothing until a
        // matching view model arrives.
        _vm = BindingContext as ForgotPasscodeViewModel;
        if (_vm == null)
        {
            return;
        }

        _vm.PropertyChanged += OnViewModelPropertyChanged;
        ApplyViewModelTexts();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Every label and button is rewritten whichever property changed, so PropertyName is
        // checked only for the IsOtpSent case.
        ApplyViewModelTexts();
        if (e.PropertyName == nameof(ForgotPasscodeViewModel.IsOtpSent))
        {
            RefreshMacText();
        }
    }

    private void ApplyViewModelTexts()
    {
        if (_vm == null)
        {
            return;
        }

        TitleLabel.Text = _vm.Title;
        SubtitleLabel.Text = _vm.Subtitle;
        RecoveryTitleLabel.Text = _vm.RecoveryTitle;
        RecoveryHintLabel.Text = _vm.RecoveryHint;
        UsernameLabel.Text = _vm.UsernameLabel;
        StoreIdLabel.Text = _vm.StoreIdLabel;
        PhoneLabel.Text = _vm.PhoneLabel;
        ForgotUsernameStoreIdButton.Text = _vm.ForgotUsernameStoreIdText;
        EnterAccountManuallyButton.Text = _vm.EnterAccountManuallyText;
        AccountPickerLabel.Text = _vm.AccountPickerLabel;
        StatusMessageLabel.Text = _vm.StatusMessage;
        OtpCodeHintLabel.Text = _vm.OtpCodeHint;
        OtpCodeLabel.Text = _vm.OtpCodeLabel;
        SendOtpButton.Text = _vm.SendOtpText;
        VerifyOtpButton.Text = _vm.VerifyOtpText;
        BackToSignInButton.Text = _vm.BackToSignInText;
    }
}
