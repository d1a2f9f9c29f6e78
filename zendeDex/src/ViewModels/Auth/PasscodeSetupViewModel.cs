/*
 * Holds the state for a dialog that sets a new passcode, using the onboarding API and state
 * services it is given. It exposes two passcode fields, a status line and a busy flag, and its
 * captions come from AppResources. Save runs SaveAsync; Cancel raises CloseRequested with false to
 * tell the view to close without saving.
 */
using System;
using System.Windows.Input;
using zendeDex.Resources.Strings;
using zendeDex.Services.Onboarding;

namespace zendeDex.ViewModels.Auth;

public sealed partial class PasscodeSetupViewModel : ViewModelBase
{
    private readonly IOnboardingApiService _apiService;
    private readonly OnboardingStateService _stateService;

    /// <summary>
    /// The Save predicate reads this field, so SaveAsync must update it through IsBusy to notify
    /// the view.
    /// </summary>
    private bool _isBusy;
    private string _newPasscode = string.Empty;
    private string _confirmPasscode = string.Empty;
    private string _statusMessage = string.Empty;

    public PasscodeSetupViewModel(
        IOnboardingApiService apiService,
        OnboardingStateService stateService)
    {
        _apiService = apiService;
        _stateService = stateService;

        // Save is enabled only while _isBusy is false; the parameter is ignored.
        SaveCommand = new AsyncRelayCommand(SaveAsync, _ => !_isBusy);
        CancelCommand = new RelayCommand(() => CloseRequested?.Invoke(this, false));
    }

    /// <summary>
    /// The bool tells the view the outcome; Cancel always sends false.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>
    /// Each caption is read from AppResources on every get and raises no change notification.
    /// </summary>
    public string Title => AppResources.PasscodeSetup_DialogTitle;
    public string NewLabel => AppResources.PasscodeSetup_NewLabel;
    public string ConfirmLabel => AppResources.PasscodeSetup_ConfirmLabel;
    public string DigitsHint => AppResources.PasscodeSetup_DigitsHint;
    public string SaveText => AppResources.PasscodeSetup_SaveButton;
    public string CancelText => AppResources.PasscodeSetup_CancelButton;

    public string NewPasscode
    {
        get => _newPasscode;
        set => SetProperty(ref _newPasscode, value);
    }

    public string ConfirmPasscode
    {
        get => _confirmPasscode;
        set => SetProperty(ref _confirmPasscode, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }
}
