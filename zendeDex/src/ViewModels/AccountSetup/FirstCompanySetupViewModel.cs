/*
 * Backs the first-company setup prompt. Each of the four commands passes its
 * FirstCompanySetupCloseAction, together with the current DontShowAgain value, to the complete
 * callback supplied by the caller. The view model acts on none of the choices itself, and closing
 * without choosing is reported as RemindLater.
 */
using System;
using System.Windows.Input;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels.AccountSetup;

public sealed class FirstCompanySetupViewModel : ViewModelBase
{
    private bool _dontShowAgain;
    /// <summary>
    /// Receives every outcome; the tuple lets the caller handle both the choice and the
    /// don't-show-again setting in one call.
    /// </summary>
    private readonly Action<(FirstCompanySetupCloseAction Action, bool DontShowAgain)> _complete;

    public FirstCompanySetupViewModel(
        string accountSummary,
        Action<(FirstCompanySetupCloseAction Action, bool DontShowAgain)> complete)
    {
        AccountSummary = accountSummary;
        _complete = complete;
        AddCompanyCommand = new RelayCommand(() => Finish(FirstCompanySetupCloseAction.AddCompany));
        ScanDeviceCommand = new RelayCommand(() => Finish(FirstCompanySetupCloseAction.ScanDevice));
        RestoreBackupCommand = new RelayCommand(() => Finish(FirstCompanySetupCloseAction.RestoreBackup));
        CloseCommand = new RelayCommand(() => Finish(FirstCompanySetupCloseAction.RemindLater));
    }

    public string AccountSummary { get; }

    public string Title => AppResources.FirstCompanySetup_Title;

    public string Subtitle => AppResources.FirstCompanySetup_Subtitle;

    public string AccountLabel => AppResources.FirstCompanySetup_AccountLabel;

    public string AddCompanyText => AppResources.FirstCompanySetup_AddCompany;

    public string ScanDeviceText => AppResources.FirstCompanySetup_ScanDevice;

    public string RestoreBackupText => AppResources.FirstCompanySetup_RestoreBackup;

    public string DontShowAgainText => AppResources.FirstCompanySetup_DontShowAgain;

    public string CloseText => AppResources.FirstCompanySetup_RemindLater;

    public bool DontShowAgain
    {
        get => _dontShowAgain;
        // The setter is public so the view can bind two-way; the value is read only when a command
        // runs, not when it changes.
        set => SetProperty(ref _dontShowAgain, value);
    }

    public ICommand AddCompanyCommand { get; }

    public ICommand ScanDeviceCommand { get; }

    public ICommand RestoreBackupCommand { get; }

    public ICommand CloseCommand { get; }

    private void Finish(FirstCompanySetupCloseAction action)
    {
        _complete((action, DontShowAgain));
    }
}
