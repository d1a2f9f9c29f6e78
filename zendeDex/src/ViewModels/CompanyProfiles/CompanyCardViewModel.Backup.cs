using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Backup;

namespace zendeDex.ViewModels.CompanyProfiles;

public partial class CompanyCardViewModel
{
    /// <summary>
    /// The backup center opens on this company's backups, the restore wizard on its restore tab;
    /// both are the backup and restore hub in a dialog.
    /// </summary>
    partial void InitializeBackupCommands()
    {
        // Index 0 opens the hub on this company's backups and 1 on its restore tab. The hub
        // receives it as initialTabIndex.
        OpenBackupCenterCommand = new RelayCommand(() => OpenBackupHub(0, AppResources.CompanyCard_StatusOpenedBackupCenter));
        OpenRestoreWizardCommand = new RelayCommand(() => OpenBackupHub(1, AppResources.CompanyCard_StatusOpenedRestoreWizard));
    }

    private void OpenBackupHub(int tabIndex, string status)
    {
        // A new company has no id yet, so there is nothing to back up or restore.
        if (IsNewCompany)
            return;

        var services = App.Services;
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.BackupRestore_WindowTitle,
            close => new BackupRestoreHubViewModel(
                _localBackupService,
                (ICloudBackupService)services.GetService(typeof(ICloudBackupService))!,
                _companyService,
                (ISettingsService)services.GetService(typeof(ISettingsService))!,
                (IRestoreService)services.GetService(typeof(IRestoreService))!,
                close,
                openedInModalDialog: true,
                companyId: Company.Id,
                company: Company,
                initialTabIndex: tabIndex));
        // The dialog task is discarded, so this status is set without waiting for the dialog to
        // close.
        StatusMessage = status;
    }
}
