using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Sync;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Settings;

namespace zendeDex.ViewModels.CompanyProfiles;

/// <summary>
/// The company card: a new company (no id) or an existing one. It edits the profile tabs, saves
/// through CompanyService with an audit entry, and holds the card's side actions: avatar,
/// passcode, archive, delete, the data file and backup folder shortcuts, backup freshness and
/// the record lock of the card.
/// </summary>
public partial class CompanyCardViewModel : ViewModelBase
{
    private const string LockEntityName = "CompanyCard";

    private readonly INavigationService _navigation;
    private readonly ICompanyService _companyService;
    private readonly ILocalBackupService _localBackupService;
    private readonly IFilePickerService _filePicker;

    private Company _company;
    private bool _isNewCompany;
    private int _selectedTabIndex;
    private string _newPasscode = string.Empty;
    private string _statusMessage = string.Empty;
    private string _backupFreshnessDisplay = string.Empty;
    private string _storesInput = string.Empty;
    private bool _isReadOnlyLockMode;
    private string _lockBannerMessage = string.Empty;
    private RecordLock? _activeLock;

    public CompanyCardViewModel(
        INavigationService navigation,
        ICompanyService companyService,
        ILocalBackupService localBackupService,
        IFilePickerService filePicker,
        Guid? companyId = null)
    {
        _navigation = navigation;
        _companyService = companyService;
        _localBackupService = localBackupService;
        _filePicker = filePicker;
        _isNewCompany = companyId is null || companyId == Guid.Empty;
        _company = new Company { Id = companyId ?? Guid.Empty };

        ReadinessIssues = new ObservableCollection<SimpleReadinessIssue>();
        Documents = new ObservableCollection<CompanyDocument>();
        AuditLogs = new ObservableCollection<CompanyAuditLog>();

        SelectTabCommand = new RelayCommand(p =>
        {
            if (p is int i) SelectedTabIndex = i;
            else if (p != null && int.TryParse(p.ToString(), out var parsed)) SelectedTabIndex = parsed;
        });
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        ArchiveCommand = new AsyncRelayCommand(ArchiveAsync);
        DeleteCompanyCommand = new AsyncRelayCommand(DeleteAsync);
        ResetPasscodeCommand = new AsyncRelayCommand(ResetPasscodeAsync);
        PickCompanyAvatarCommand = new AsyncRelayCommand(() => SetAvatarFromAsync(CameraCaptureService.PickPhotoFromFileAsync()));
        CaptureCompanyAvatarCommand = new AsyncRelayCommand(() => SetAvatarFromAsync(CapturePhotoAsync()));
        ClearCompanyAvatarCommand = new AsyncRelayCommand(ClearAvatarAsync);
        UploadDocumentCommand = new AsyncRelayCommand(UploadDocumentAsync);
        OpenCompanyDataFileCommand = new RelayCommand(OpenCompanyDataFile);
        OpenCompanyBackupsFolderCommand = new RelayCommand(OpenCompanyBackupsFolder);
        RefreshBackupFreshnessCommand = new AsyncRelayCommand(RefreshBackupFreshnessAsync);
        OpenWorkspaceCommand = new RelayCommand(() => _navigation.NavigateTo<CompanyDetailViewModel>(_company.Id));
        OpenSetupGuideCommand = new RelayCommand(() => _navigation.NavigateTo<EFilePayrollGuideViewModel>(
            IsNewCompany ? EFilePayrollGuideContext.ForMainMenu() : EFilePayrollGuideContext.ForCompanyWorkspace(_company.Id)));
        RequestLockCommand = new AsyncRelayCommand(() => AcquireRecordLockAsync(requestOverrideIfExpired: true));
        InitializeBackupCommands();

        _ = LoadAsync();
    }

    /// <summary>The company being edited; the tabs bind its fields directly.</summary>
    public Company Company
    {
        get => _company;
        private set => SetProperty(ref _company, value);
    }

    public bool IsNewCompany
    {
        get => _isNewCompany;
        private set
        {
            if (SetProperty(ref _isNewCompany, value))
            {
                OnPropertyChanged(nameof(ShowExistingCompanyActions));
                OnPropertyChanged(nameof(PageTitle));
            }
        }
    }

    public bool ShowExistingCompanyActions => !IsNewCompany;

    public string PageTitle => IsNewCompany ? AppResources.CompanyCard_NewCompanyCardTitle : AppResources.CompanyCard_PageTitle;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetProperty(ref _selectedTabIndex, value);
    }

    public string TabCompanyDetails => AppResources.CompanyCard_TabCompanyDetails;
    public string TabTaxRegistration => AppResources.CompanyCard_TabTaxRegistration;
    public string TabPayrollSettings => AppResources.CompanyCard_TabPayrollSettings;
    public string TabBanking => AppResources.CompanyCard_TabBanking;
    public string TabMultiStore => AppResources.CompanyCard_TabMultiStore;
    public string TabDocuments => AppResources.CompanyCard_TabDocuments;
    public string TabAuditLog => AppResources.CompanyCard_TabAuditLog;

    public IReadOnlyList<CompanyPaySchedule> PaySchedules { get; } = Enum.GetValues<CompanyPaySchedule>();
    public IReadOnlyList<CompanyFilingFrequency> FilingFrequencies { get; } = Enum.GetValues<CompanyFilingFrequency>();
    public IReadOnlyList<CompanyDepositFrequency> DepositFrequencies { get; } = Enum.GetValues<CompanyDepositFrequency>();
    public IReadOnlyList<CompanyAccountType> AccountTypes { get; } = Enum.GetValues<CompanyAccountType>();

    public string LegalNameDisplay => string.IsNullOrWhiteSpace(Company.LegalName)
        ? (string.IsNullOrWhiteSpace(Company.Name) ? AppResources.CompanyCard_NewCompany : Company.Name)
        : Company.LegalName;

    public string DbaNameInput
    {
        get => Company.DBAName ?? string.Empty;
        set
        {
            Company.DBAName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>The federal EIN; both EIN fields of the row carry it.</summary>
    public string EinInput
    {
        get => Company.FederalEIN ?? Company.EIN ?? string.Empty;
        set
        {
            Company.FederalEIN = value;
            Company.EIN = value;
            OnPropertyChanged();
            RunReadinessCheck();
        }
    }

    /// <summary>Store names, one per comma; the first is the default when none is chosen.</summary>
    public string StoresInput
    {
        get => _storesInput;
        set => SetProperty(ref _storesInput, value);
    }

    public string NewPasscode
    {
        get => _newPasscode;
        set => SetProperty(ref _newPasscode, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string StatusDisplay => Company.IsActive ? AppResources.CompanyCard_ActiveCompany : AppResources.CompanyCard_StatusArchived;

    public string PasscodeStatusDisplay => string.IsNullOrWhiteSpace(Company.PasscodeHash)
        ? AppResources.CompanyCard_PasscodeUnlocked
        : AppResources.CompanyCard_PasscodeLocked;

    public ImageSource? CompanyAvatarSource =>
        !string.IsNullOrWhiteSpace(Company.AvatarImagePath) && File.Exists(Company.AvatarImagePath)
            ? ImageSource.FromFile(Company.AvatarImagePath)
            : null;

    public string BackupFreshnessDisplay
    {
        get => _backupFreshnessDisplay;
        private set => SetProperty(ref _backupFreshnessDisplay, value);
    }

    public ObservableCollection<SimpleReadinessIssue> ReadinessIssues { get; }

    public bool ShowReadinessPanel => ReadinessIssues.Count > 0;

    public string ReadinessStatusText => ReadinessIssues.All(i => i.IsComplete)
        ? AppResources.AddCompany_StatusReadyToSave
        : AppResources.CompanyCard_TaxSetupChecklist_Needed;

    public ObservableCollection<CompanyDocument> Documents { get; }

    public ObservableCollection<CompanyAuditLog> AuditLogs { get; }

    public bool IsReadOnlyLockMode
    {
        get => _isReadOnlyLockMode;
        private set
        {
            if (SetProperty(ref _isReadOnlyLockMode, value))
            {
                OnPropertyChanged(nameof(IsEditEnabled));
                OnPropertyChanged(nameof(LockIndicatorText));
            }
        }
    }

    public bool IsEditEnabled => !IsReadOnlyLockMode;

    public string LockIndicatorText => IsReadOnlyLockMode ? AppResources.CompanyCard_LockIndicatorLocked : AppResources.CompanyCard_LockIndicatorFree;

    public string LockBannerMessage
    {
        get => _lockBannerMessage;
        private set => SetProperty(ref _lockBannerMessage, value);
    }

    public ICommand SelectTabCommand { get; }
    public ICommand SaveCommand { get; }
    public ICommand ArchiveCommand { get; }
    public ICommand DeleteCompanyCommand { get; }
    public ICommand ResetPasscodeCommand { get; }
    public ICommand PickCompanyAvatarCommand { get; }
    public ICommand CaptureCompanyAvatarCommand { get; }
    public ICommand ClearCompanyAvatarCommand { get; }
    public ICommand UploadDocumentCommand { get; }
    public ICommand OpenCompanyDataFileCommand { get; }
    public ICommand OpenCompanyBackupsFolderCommand { get; }
    public ICommand OpenBackupCenterCommand { get; private set; } = null!;
    public ICommand OpenRestoreWizardCommand { get; private set; } = null!;
    public ICommand RefreshBackupFreshnessCommand { get; }
    public ICommand OpenWorkspaceCommand { get; }
    public ICommand OpenSetupGuideCommand { get; }
    public ICommand RequestLockCommand { get; }

    /// <summary>The backup center and restore wizard dialogs (ModalModuleHost) assign their commands.</summary>
    partial void InitializeBackupCommands();

    private async Task LoadAsync()
    {
        try
        {
            if (!IsNewCompany)
            {
                var company = await _companyService.GetByIdAsync(_company.Id).ConfigureAwait(true);
                if (company is not null)
                    Company = company;
                await ReloadHistoryAsync().ConfigureAwait(true);
                await RefreshBackupFreshnessAsync().ConfigureAwait(true);
                await AcquireRecordLockAsync().ConfigureAwait(true);
            }

            StoresInput = string.Join(", ", Company.StoreList);
            RefreshCompanyDisplays();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.CompanyCard_StatusLoadFailedFormat, ex.Message);
        }
    }

    private async Task ReloadHistoryAsync()
    {
        Documents.Clear();
        foreach (var document in await _companyService.GetDocumentsAsync(Company.Id).ConfigureAwait(true))
            Documents.Add(document);

        AuditLogs.Clear();
        foreach (var log in (await _companyService.GetAuditLogsAsync(Company.Id).ConfigureAwait(true)).OrderByDescending(l => l.Timestamp))
            AuditLogs.Add(log);
    }

    private void RefreshCompanyDisplays()
    {
        OnPropertyChanged(nameof(Company));
        OnPropertyChanged(nameof(LegalNameDisplay));
        OnPropertyChanged(nameof(DbaNameInput));
        OnPropertyChanged(nameof(EinInput));
        OnPropertyChanged(nameof(StatusDisplay));
        OnPropertyChanged(nameof(PasscodeStatusDisplay));
        OnPropertyChanged(nameof(CompanyAvatarSource));
        RunReadinessCheck();
    }

    /// <summary>The tax setup checklist: what filing and paying payroll taxes needs on the card.</summary>
    private void RunReadinessCheck()
    {
        var checks = new[]
        {
            (AppResources.CompanyCard_TaxSetupChecklist_Ein, EinInput.Count(char.IsDigit) == 9),
            (AppResources.CompanyCard_TaxSetupChecklist_Address, !string.IsNullOrWhiteSpace(Company.Address)),
            (AppResources.CompanyCard_TaxSetupChecklist_StateWh, !string.IsNullOrWhiteSpace(Company.StateWithholdingAccount)),
            (AppResources.CompanyCard_TaxSetupChecklist_Suta, !string.IsNullOrWhiteSpace(Company.SUTAAccount)),
            (AppResources.CompanyCard_TaxSetupChecklist_Bank, !string.IsNullOrWhiteSpace(Company.BankName))
        };

        ReadinessIssues.Clear();
        foreach (var (label, complete) in checks)
        {
            ReadinessIssues.Add(new SimpleReadinessIssue
            {
                Label = label,
                IsComplete = complete,
                Message = complete ? AppResources.Common_Ok : AppResources.CompanyCard_TaxSetupChecklist_Needed
            });
        }

        OnPropertyChanged(nameof(ShowReadinessPanel));
        OnPropertyChanged(nameof(ReadinessStatusText));
    }

    private async Task SaveAsync()
    {
        if (IsReadOnlyLockMode)
        {
            StatusMessage = AppResources.CompanyCard_StatusRecordLocked;
            return;
        }

        if (string.IsNullOrWhiteSpace(Company.LegalName) && string.IsNullOrWhiteSpace(Company.Name))
        {
            StatusMessage = AppResources.CompanyCard_StatusLegalNameRequired;
            return;
        }

        if (string.IsNullOrWhiteSpace(EinInput))
        {
            StatusMessage = AppResources.CompanyCard_StatusEinRequired;
            return;
        }

        Company.StoreList = StoresInput.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        if (string.IsNullOrWhiteSpace(Company.DefaultStore) || !Company.StoreList.Contains(Company.DefaultStore))
            Company.DefaultStore = Company.StoreList.FirstOrDefault();
        Company.UpdatedAt = DateTime.UtcNow;

        if (IsNewCompany)
        {
            // A new company counts against the plan's company limit.
            var existing = await _companyService.GetAllAsync().ConfigureAwait(true);
            if (!await SubscriptionUiGate.EnsureCanAddCompanyAsync(existing.Count, AppResources.CompanyCard_NewCompanyCardTitle).ConfigureAwait(true))
                return;

            Company.Id = Guid.NewGuid();
            Company.CreatedAt = Company.UpdatedAt;
            Company = await _companyService.AddAsync(Company).ConfigureAwait(true);
            IsNewCompany = false;
            await AcquireRecordLockAsync().ConfigureAwait(true);
        }
        else
        {
            await _companyService.UpdateAsync(Company).ConfigureAwait(true);
            await AddAuditAsync(AppResources.CompanyCard_AuditActionCompanyCardSaved, AppResources.CompanyCard_AuditDetailsCompanyCardSaved).ConfigureAwait(true);
        }

        if (!string.IsNullOrWhiteSpace(NewPasscode))
            await ResetPasscodeAsync().ConfigureAwait(true);

        await ReloadHistoryAsync().ConfigureAwait(true);
        RefreshCompanyDisplays();
        StatusMessage = AppResources.CompanyCard_StatusSaved;
    }

    /// <summary>Stores the typed passcode as the company's and asks for it on every open.</summary>
    private async Task ResetPasscodeAsync()
    {
        if (IsNewCompany || string.IsNullOrWhiteSpace(NewPasscode))
            return;

        await _companyService.SetPasscodeAsync(Company.Id, NewPasscode.Trim(), requireOnOpen: true).ConfigureAwait(true);
        await AddAuditAsync(AppResources.CompanyCard_AuditActionPasscodeReset, AppResources.CompanyCard_AuditDetailsPasscodeReset).ConfigureAwait(true);
        NewPasscode = string.Empty;

        var fresh = await _companyService.GetByIdAsync(Company.Id).ConfigureAwait(true);
        if (fresh is not null)
        {
            Company.PasscodeHash = fresh.PasscodeHash;
            Company.PasscodeSalt = fresh.PasscodeSalt;
            Company.PasscodeLastUpdated = fresh.PasscodeLastUpdated;
            Company.RequirePasscodeOnOpen = fresh.RequirePasscodeOnOpen;
        }

        await ReloadHistoryAsync().ConfigureAwait(true);
        OnPropertyChanged(nameof(PasscodeStatusDisplay));
        StatusMessage = string.Format(AppResources.CompanyCard_StatusPasscodeResetFormat, Company.Name);
    }

    private async Task ArchiveAsync()
    {
        if (IsNewCompany)
            return;

        Company.IsActive = false;
        Company.UpdatedAt = DateTime.UtcNow;
        await _companyService.UpdateAsync(Company).ConfigureAwait(true);
        await AddAuditAsync(AppResources.CompanyCard_AuditActionCompanyArchived, AppResources.CompanyCard_AuditDetailsCompanyArchived).ConfigureAwait(true);
        await ReloadHistoryAsync().ConfigureAwait(true);
        OnPropertyChanged(nameof(StatusDisplay));
        StatusMessage = AppResources.CompanyCard_StatusArchived;
    }

    private async Task DeleteAsync()
    {
        if (IsNewCompany)
            return;

        if (!await UiServiceLocator.Dialog.ShowConfirmAsync(
                AppResources.CompanyCard_DeleteTitle,
                string.Format(AppResources.CompanyCard_DeleteConfirmFormat, Company.Name)).ConfigureAwait(true))
            return;

        await ReleaseLockAsync().ConfigureAwait(true);
        await _companyService.DeleteAsync(Company.Id).ConfigureAwait(true);
        _navigation.NavigateTo<CompanyListViewModel>();
    }

    /// <summary>
    /// The platform camera: where the device has none, the file picker stands in for it.
    /// </summary>
    private static async Task<string?> CapturePhotoAsync()
    {
        try
        {
            return await CameraCaptureService.CapturePhotoToTempFileAsync(CameraCaptureService.ResolveOwnerWindow()).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is NotSupportedException or NotImplementedException or Microsoft.Maui.ApplicationModel.FeatureNotSupportedException)
        {
            return await CameraCaptureService.PickPhotoFromFileAsync().ConfigureAwait(true);
        }
    }

    private async Task SetAvatarFromAsync(Task<string?> pickTask)
    {
        var source = await pickTask.ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(source) || IsNewCompany)
            return;

        var previous = Company.AvatarImagePath;
        Company.AvatarImagePath = AvatarImageStorage.CopyIntoCompanyAvatar(Company.Id, source);
        if (!string.Equals(previous, Company.AvatarImagePath, StringComparison.OrdinalIgnoreCase))
            AvatarImageStorage.TryDeleteIfUnderAvatarsRoot(previous);
        await _companyService.UpdateAsync(Company).ConfigureAwait(true);
        OnPropertyChanged(nameof(CompanyAvatarSource));
    }

    private async Task ClearAvatarAsync()
    {
        if (IsNewCompany || string.IsNullOrWhiteSpace(Company.AvatarImagePath))
            return;

        AvatarImageStorage.TryDeleteIfUnderAvatarsRoot(Company.AvatarImagePath);
        Company.AvatarImagePath = null;
        await _companyService.UpdateAsync(Company).ConfigureAwait(true);
        OnPropertyChanged(nameof(CompanyAvatarSource));
    }

    /// <summary>Copies a picked file into the company's documents folder and lists it on the card.</summary>
    private async Task UploadDocumentAsync()
    {
        if (IsNewCompany)
            return;

        var source = await _filePicker.PickOpenFileAsync(
            AppResources.CompanyCard_UploadCompanyDocument,
            new[] { (AppResources.CompanyCard_UploadCompanyDocumentFilter, (IReadOnlyList<string>)new[] { "pdf", "png", "jpg", "jpeg", "doc", "docx" }) }).ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(source))
            return;

        var folder = LocalBackupService.GetCompanyDocumentsFolder(Company.Id);
        Directory.CreateDirectory(folder);
        var fileName = Path.GetFileName(source);
        var target = Path.Combine(folder, $"{Guid.NewGuid():N}_{fileName}");
        File.Copy(source, target);

        await _companyService.AddDocumentAsync(new CompanyDocument
        {
            Id = Guid.NewGuid(),
            CompanyId = Company.Id,
            DocumentType = CompanyDocumentType.Other,
            FileName = fileName,
            FilePath = target,
            UploadedAt = DateTime.UtcNow,
            UploadedBy = Environment.UserName
        }).ConfigureAwait(true);
        await AddAuditAsync(AppResources.CompanyCard_AuditActionDocumentUploaded,
            string.Format(AppResources.CompanyCard_AuditDetailsDocumentUploadedFormat, fileName)).ConfigureAwait(true);
        await ReloadHistoryAsync().ConfigureAwait(true);
        StatusMessage = string.Format(AppResources.CompanyCard_StatusDocumentUploadedFormat, fileName);
    }

    private void OpenCompanyDataFile()
    {
        var path = DatabasePathHelper.GetCompanyDatabaseFilePath(Company.Id);
        if (!File.Exists(path))
        {
            StatusMessage = string.Format(AppResources.CompanyCard_StatusCompanyDataFileMissingFormat, path);
            return;
        }

        if (TryReveal(path, selectFile: true))
            StatusMessage = AppResources.CompanyCard_StatusOpenedCompanyDataFileLocation;
    }

    private void OpenCompanyBackupsFolder()
    {
        var folder = LocalBackupService.GetDefaultBackupFolder(Company.Id);
        Directory.CreateDirectory(folder);
        if (TryReveal(folder, selectFile: false))
            StatusMessage = AppResources.CompanyCard_StatusOpenedCompanyBackupsFolder;
    }

    private bool TryReveal(string path, bool selectFile)
    {
        try
        {
            MacPathReveal.OpenInFinder(path, selectFile);
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.CompanyCard_StatusOpenPathFailedFormat, ex.Message);
            return false;
        }
    }

    private async Task RefreshBackupFreshnessAsync()
    {
        if (IsNewCompany)
            return;

        var history = await _localBackupService.GetHistoryAsync(Company.Id).ConfigureAwait(true);
        var latest = history.OrderByDescending(b => b.CreatedAt).FirstOrDefault();
        BackupFreshnessDisplay = latest is null
            ? AppResources.CompanyCard_BackupFreshnessNever
            : string.Format(AppResources.CompanyCard_BackupFreshnessLastBackupFormat, latest.CreatedAt.ToLocalTime().ToString("g"));
    }

    private Task AddAuditAsync(string action, string details) =>
        _companyService.AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = Company.Id,
            Action = action,
            ChangedBy = Environment.UserName,
            Details = details,
            Timestamp = DateTime.UtcNow
        });

    /// <summary>
    /// Takes the card's edit lock; while another user or device holds it the card is read-only
    /// and the banner names the holder.
    /// </summary>
    private async Task AcquireRecordLockAsync(bool requestOverrideIfExpired = false)
    {
        if (App.LockService is null || IsNewCompany)
            return;

        var result = await App.LockService.AcquireLockAsync(
            Company.Id,
            entityName: LockEntityName,
            entityId: Company.Id.ToString("N"),
            lockType: RecordLockType.Record,
            requestOverrideIfExpired: requestOverrideIfExpired).ConfigureAwait(true);

        _activeLock = result.Lock;
        var heldHere = result.Lock is not null
            && string.Equals(result.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(result.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
        IsReadOnlyLockMode = !result.Granted || !heldHere;
        LockBannerMessage = IsReadOnlyLockMode && result.Lock is not null
            ? string.Format(AppResources.CompanyCard_LockBannerEditedByFormat, $"{result.Lock.LockedByUserId} ({result.Lock.LockedByDeviceId})")
            : string.Empty;
    }

    private async Task ReleaseLockAsync()
    {
        if (_activeLock is null || App.LockService is null || IsReadOnlyLockMode)
            return;

        await App.LockService.ReleaseLockAsync(Company.Id, _activeLock.LockId).ConfigureAwait(true);
        _activeLock = null;
    }
}
