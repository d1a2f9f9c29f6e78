namespace zendeDex.ViewModels.AccountSetup;

/// <summary>Outcome when closing first-company setup.</summary>
public enum FirstCompanySetupCloseAction
{
    /// <summary>Remind later — show Add Company page.</summary>
    RemindLater,

    /// <summary>Open Add Company page directly.</summary>
    AddCompany,

    /// <summary>Open company folder scan for .txt files.</summary>
    ScanDevice,

    /// <summary>Open restore company backup flow.</summary>
    RestoreBackup,
}
