/*
 * Copies display texts from a LoginViewModel binding context into the named labels and buttons of
 * the login view. Whenever the binding context changes or the view loads, HookViewModel detaches
 * from the previous view model, attaches to the new one and pushes every text at once. Each later
 * property change on that view model pushes all texts again. A change to IsOtpSent also calls
 * RefreshMacText.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.Onboarding;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui;

public partial class LoginPageView : MacSafeContentView
{
    /// <summary>
    /// The view model whose PropertyChanged this view is subscribed to. It is kept so the handler
    /// can be removed before a new context is hooked.
    /// </summary>
    private LoginViewModel? _vm;

    public LoginPageView()
    {
        InitializeComponent();

        // Loaded and OnBindingContextChanged can both hook the same view model. That is harmless
        // because HookViewModel unsubscribes before subscribing again.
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
            // Detaching first means a repeated hook never adds a second handler. It also keeps an
            // old view model from updating this view.
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // A context that is not a LoginViewModel leaves _vm null. The controls then keep whatever
        // text they last had.
        _vm = BindingContext as LoginViewModel;

        if (_vm == null)
        {
            return;
        }

        _vm.PropertyChanged += OnViewModelPropertyChanged;

        ApplyViewModelTexts();
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Every property change rewrites all texts, whichever property changed.
        ApplyViewModelTexts();

        if (e.PropertyName == nameof(LoginViewModel.IsOtpSent))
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

        SecureTitleLabel.Text = _vm.SecureTitle;
        SecureSubtitleLabel.Text = _vm.SecureSubtitle;
        SignInTitleLabel.Text = _vm.SignInTitle;
        SignInSubtitleLabel.Text = _vm.SignInSubtitle;

        ModeTitleLabel.Text = _vm.ModeTitle;
        PasscodeModeButton.Text = _vm.ModePasscode;
        OtpModeButton.Text = _vm.ModeOtp;

        UsernameLabel.Text = _vm.UsernameLabel;
        StoreIdLabel.Text = _vm.StoreIdLabel;
        PhoneLabel.Text = _vm.PhoneLabel;

        ModePasscodeTitleLabel.Text = _vm.ModePasscode;
        PasscodeHintLabel.Text = _vm.PasscodeModeHint;
        PasscodeLabel.Text = _vm.PasscodeLabel;

        SignInWithPasscodeButton.Text = _vm.SignInWithPasscodeText;
        ForgotPasscodeButton.Text = _vm.ForgotPasscodeText;

        ModeOtpTitleLabel.Text = _vm.ModeOtp;
        OtpHintLabel.Text = _vm.OtpModeHint;
        OtpNoPasscodeNoteLabel.Text = _vm.OtpModeNoPasscodeNote;

        ForgotUsernameStoreIdButton.Text = _vm.ForgotUsernameStoreIdText;
        EnterAccountManuallyButton.Text = _vm.EnterAccountManuallyText;

        AccountPickerLabel.Text = _vm.AccountPickerLabel;

        OtpCodeHintLabel.Text = _vm.OtpCodeHint;
        OtpCodeLabel.Text = _vm.OtpCodeLabel;
        SendOtpButton.Text = _vm.SendOtpText;
        VerifyOtpButton.Text = _vm.VerifyOtpSignInText;

        StatusMessageLabel.Text = _vm.StatusMessage;

        BackToLandingButton.Text = _vm.BackToLandingText;
    }
}
