/*
 * Backs a provider admin screen for one company. It loads and saves platform credentials and IRS
 * identity values through the credential vault, switches e-file endpoints through the settings
 * service, and fills dashboard lists of filings, ACH transfers, alerts and audit events from the
 * platform repository. Each command handler catches its own exceptions and reports them through
 * StatusMessage; the three loaders run only from InitializeAsync (and
 * RefreshFilingEndpointsSummaryAsync) rely on their callers to catch. The payroll batch ACH flow
 * is ordered: select a batch, build a preview into _batchAchPreview and BatchAchPreviewRows, and
 * only then does CanSubmitBatchAch allow submission. Several actions end by rerunning the
 * readiness check or reloading lists.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Models.EFile;
using zendeDex.Models.Provider;
using zendeDex.Modules;
using Strings = zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.ACH;
using zendeDex.Services.Compliance;
using zendeDex.Services.Provider;
using zendeDex.Services.Security;

namespace zendeDex.ViewModels.Provider;

public sealed class ProviderAdminCenterViewModel : ViewModelBase
{
    /// <summary>
    /// Scopes every repository, vault, readiness and money movement call made by this view model.
    /// </summary>
    private readonly Guid _companyId;
    private readonly ProviderPlatformServices _platform;
    private readonly CredentialVaultService _credentialVault;
    private readonly ISettingsService _settingsService;
    private string _statusMessage = string.Empty;
    private string _readinessSummary = string.Empty;
    private string _dwollaKey = string.Empty;
    /// <summary>
    /// Never filled from the vault. It only holds a newly typed secret, which SaveCredentialsAsync
    /// encrypts and then clears, so leaving it blank keeps the stored secret.
    /// </summary>
    private string _dwollaSecret = string.Empty;
    private string _employerFundingSourceId = string.Empty;
    private string _settlementFundingSourceId = string.Empty;
    private string _irsEfin = string.Empty;
    private string _irsSoftwareId = string.Empty;
    private string _irisClientId = string.Empty;
    /// <summary>
    /// Like DwollaSecret, this is input only: it is encrypted on save and then cleared, and it is
    /// never loaded back.
    /// </summary>
    private string _irisClientSecret = string.Empty;
    private string _filingEndpointsSummary = string.Empty;
    /// <summary>
    /// Starts as Production and is not read from settings during initialization.
    /// FilingEndpointsSummary shows settings.CurrentEFileEnvironment instead, so the picker and the
    /// summary can differ until ApplyProductionEndpointsAsync runs.
    /// </summary>
    private EFileEnvironment _selectedFilingEnvironment = EFileEnvironment.Production;
    private ProviderFilingSubmission? _selectedFiling;
    private AchProviderTransfer? _selectedTransfer;
    private ProviderComplianceAlert? _selectedAlert;
    private PayrollBatchAchBatchSummary? _selectedPayrollBatch;
    /// <summary>
    /// The last preview built for the selected batch, or null when there is none. CanSubmitBatchAch
    /// requires it, and selection changes and submission reset it.
    /// </summary>
    private PayrollBatchAchPreview? _batchAchPreview;
    private string _batchAchSummary = string.Empty;

    public IReadOnlyList<EFileEnvironment> FilingEnvironmentOptions { get; } =
        [EFileEnvironment.Production, EFileEnvironment.Test];

    public ProviderAdminCenterViewModel(
        Guid companyId,
        ProviderPlatformServices platform,
        CredentialVaultService credentialVault,
        ISettingsService settingsService)
    {
        _companyId = companyId;
        _platform = platform;
        _credentialVault = credentialVault;
        _settingsService = settingsService;

        ReadinessItems = new ObservableCollection<ProviderReadinessItem>();
        RecentFilings = new ObservableCollection<ProviderFilingSubmission>();
        RecentAchTransfers = new ObservableCollection<AchProviderTransfer>();
        OpenAlerts = new ObservableCollection<ProviderComplianceAlert>();
        RecentAuditEvents = new ObservableCollection<ProviderAuditEvent>();
        EligiblePayrollBatches = new ObservableCollection<PayrollBatchAchBatchSummary>();
        BatchAchPreviewRows = new ObservableCollection<PayrollBatchAchPreviewRow>();

        RunReadinessCheckCommand = new AsyncRelayCommand(RunReadinessCheckAsync);
        RunEmployerOnboardingCommand = new AsyncRelayCommand(RunEmployerOnboardingAsync);
        RefreshDashboardCommand = new AsyncRelayCommand(RefreshDashboardAsync);
        SaveCredentialsCommand = new AsyncRelayCommand(SaveCredentialsAsync);
        LoadPayrollBatchesCommand = new AsyncRelayCommand(LoadPayrollBatchesAsync);
        // Preview and provisioning need only a selected batch. Submit uses CanSubmitBatchAch,
        // which also needs a loaded, unsubmitted preview with rows.
        LoadBatchAchPreviewCommand = new AsyncRelayCommand(LoadBatchAchPreviewAsync, _ => SelectedPayrollBatch is not null);
        SubmitBatchAchCommand = new AsyncRelayCommand(SubmitBatchAchAsync, _ => CanSubmitBatchAch);
        ProvisionBatchFundingSourcesCommand = new AsyncRelayCommand(ProvisionBatchFundingSourcesAsync, _ => SelectedPayrollBatch is not null);
        SaveIrsIdentityCommand = new AsyncRelayCommand(SaveIrsIdentityAsync);
        ApplyProductionEndpointsCommand = new AsyncRelayCommand(ApplyProductionEndpointsAsync);
        SaveIrisCredentialsCommand = new AsyncRelayCommand(SaveIrisCredentialsAsync);

        // The constructor cannot await, so loading starts here and its task is discarded. Each
        // step below runs in order; LoadCredentialsAsync, LoadIrsIdentityAsync and
        // RefreshFilingEndpointsSummaryAsync have no try/catch, so a failure in any of them stops
        // the later steps and is shown in StatusMessage by InitializeAsync's catch.
        _ = InitializeAsync();
    }

    public ObservableCollection<ProviderReadinessItem> ReadinessItems { get; }

    public ObservableCollection<ProviderFilingSubmission> RecentFilings { get; }

    public ObservableCollection<AchProviderTransfer> RecentAchTransfers { get; }

    public ObservableCollection<ProviderComplianceAlert> OpenAlerts { get; }

    public ObservableCollection<ProviderAuditEvent> RecentAuditEvents { get; }

    public ObservableCollection<PayrollBatchAchBatchSummary> EligiblePayrollBatches { get; }

    public ObservableCollection<PayrollBatchAchPreviewRow> BatchAchPreviewRows { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public string ReadinessSummary
    {
        get => _readinessSummary;
        set => SetProperty(ref _readinessSummary, value);
    }

    /// <summary>
    /// Computed on each read from _platform.Options, so it shows whatever options the platform
    /// holds when the view reads it.
    /// </summary>
    public string PlatformSummary =>
        $"{Strings.AppResources.ProviderAdmin_AchProvider}: {_platform.Options.AchProvider} · " +
        $"IRIS: {_platform.Options.IrisApiEndpoint}";

    public string DwollaKey
    {
        get => _dwollaKey;
        set => SetProperty(ref _dwollaKey, value);
    }

    public string DwollaSecret
    {
        get => _dwollaSecret;
        set => SetProperty(ref _dwollaSecret, value);
    }

    public string EmployerFundingSourceId
    {
        get => _employerFundingSourceId;
        set => SetProperty(ref _employerFundingSourceId, value);
    }

    public string SettlementFundingSourceId
    {
        get => _settlementFundingSourceId;
        set => SetProperty(ref _settlementFundingSourceId, value);
    }

    public string IrsEfin
    {
        get => _irsEfin;
        set => SetProperty(ref _irsEfin, value);
    }

    public string IrsSoftwareId
    {
        get => _irsSoftwareId;
        set => SetProperty(ref _irsSoftwareId, value);
    }

    public string IrisClientId
    {
        get => _irisClientId;
        set => SetProperty(ref _irisClientId, value);
    }

    public string IrisClientSecret
    {
        get => _irisClientSecret;
        set => SetProperty(ref _irisClientSecret, value);
    }

    public string FilingEndpointsSummary
    {
        get => _filingEndpointsSummary;
        set => SetProperty(ref _filingEndpointsSummary, value);
    }

    public EFileEnvironment SelectedFilingEnvironment
    {
        get => _selectedFilingEnvironment;
        set => SetProperty(ref _selectedFilingEnvironment, value);
    }

    public ProviderFilingSubmission? SelectedFiling
    {
        get => _selectedFiling;
        set => SetProperty(ref _selectedFiling, value);
    }

    public AchProviderTransfer? SelectedTransfer
    {
        get => _selectedTransfer;
        set => SetProperty(ref _selectedTransfer, value);
    }

    public ProviderComplianceAlert? SelectedAlert
    {
        get => _selectedAlert;
        set => SetProperty(ref _selectedAlert, value);
    }

    public PayrollBatchAchBatchSummary? SelectedPayrollBatch
    {
        get => _selectedPayrollBatch;
        set
        {
            // SetProperty reports no change when the same batch is set again, and the preview is
            // then kept. Any other value, including null, drops the old preview, summary and rows
            // so rows built for one batch are never submitted under another batch's BatchId.
            // CanSubmitBatchAch is computed, so its change is raised by hand.
            if (!SetProperty(ref _selectedPayrollBatch, value)) return;
            _batchAchPreview = null;
            BatchAchSummary = string.Empty;
            BatchAchPreviewRows.Clear();
            OnPropertyChanged(nameof(CanSubmitBatchAch));
        }
    }

    public string BatchAchSummary
    {
        get => _batchAchSummary;
        set => SetProperty(ref _batchAchSummary, value);
    }

    /// <summary>
    /// All five conditions must hold. For example, a preview with 3 rows whose AlreadySubmitted is
    /// false still gives false if the selected batch summary has AchAlreadySubmitted set.
    /// </summary>
    public bool CanSubmitBatchAch =>
        _batchAchPreview is not null &&
        !_batchAchPreview.AlreadySubmitted &&
        BatchAchPreviewRows.Count > 0 &&
        SelectedPayrollBatch is not null &&
        !SelectedPayrollBatch.AchAlreadySubmitted;

    public ICommand RunReadinessCheckCommand { get; }

    public ICommand RunEmployerOnboardingCommand { get; }

    public ICommand RefreshDashboardCommand { get; }

    public ICommand SaveCredentialsCommand { get; }

    public ICommand LoadPayrollBatchesCommand { get; }

    public ICommand LoadBatchAchPreviewCommand { get; }

    public ICommand SubmitBatchAchCommand { get; }

    public ICommand ProvisionBatchFundingSourcesCommand { get; }

    public ICommand SaveIrsIdentityCommand { get; }

    public ICommand ApplyProductionEndpointsCommand { get; }

    public ICommand SaveIrisCredentialsCommand { get; }

    /// <summary>
    /// The steps run in a fixed order: credentials, IRS identity, endpoint summary, dashboard
    /// lists, payroll batches. The last two catch their own errors, so only the first three can
    /// reach the catch below.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            await LoadCredentialsAsync();
            await LoadIrsIdentityAsync();
            await RefreshFilingEndpointsSummaryAsync();
            await RefreshDashboardAsync();
            await LoadPayrollBatchesAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_RefreshFailed}: {ex.Message}";
        }
    }

    private async Task LoadIrsIdentityAsync()
    {
        // Null values from the mapping become empty strings so the bound text fields never hold
        // null.
        var (efin, softwareId) = await _platform.EndpointMapping.LoadIrsIdentityAsync(_credentialVault, _companyId);
        IrsEfin = efin ?? string.Empty;
        IrsSoftwareId = softwareId ?? string.Empty;

        // Reads the company's own record first and falls back to the overload without a company id
        // when that returns null. LoadCredentialsAsync and both save methods use the same lookup.
        var credentials = await _credentialVault.LoadProviderPlatformCredentialsAsync(_companyId)
            ?? await _credentialVault.LoadProviderPlatformCredentialsAsync();
        if (credentials is not null)
        {
            IrisClientId = credentials.IrisA2aClientId;
        }
    }

    private async Task LoadCredentialsAsync()
    {
        var credentials = await _credentialVault.LoadProviderPlatformCredentialsAsync(_companyId)
            ?? await _credentialVault.LoadProviderPlatformCredentialsAsync();
        // With no stored record, the fields keep their empty defaults.
        if (credentials is null)
        {
            return;
        }

        // Only the key and funding source ids are shown. The stored secret is encrypted and is not
        // put back into DwollaSecret.
        DwollaKey = credentials.DwollaKey;
        EmployerFundingSourceId = credentials.EmployerFundingSourceId ?? string.Empty;
        SettlementFundingSourceId = credentials.ProviderSettlementFundingSourceId ?? string.Empty;
    }

    private async Task SaveCredentialsAsync()
    {
        try
        {
            // The existing record is loaded first so that fields this form does not edit, such as
            // the IRIS values, survive the save. A record found only through the fallback is then
            // saved under _companyId. With no record at all, a new one is created.
            var credentials = await _credentialVault.LoadProviderPlatformCredentialsAsync(_companyId)
                ?? await _credentialVault.LoadProviderPlatformCredentialsAsync()
                ?? new ProviderPlatformCredentials();

            credentials.DwollaKey = DwollaKey.Trim();
            // A blank secret field leaves the stored DwollaSecretEncrypted unchanged.
            if (!string.IsNullOrWhiteSpace(DwollaSecret))
            {
                credentials.DwollaSecretEncrypted = _credentialVault.EncryptSecret(DwollaSecret.Trim());
            }

            // Blank or whitespace ids are stored as null rather than as empty strings.
            credentials.EmployerFundingSourceId = string.IsNullOrWhiteSpace(EmployerFundingSourceId)
                ? null
                : EmployerFundingSourceId.Trim();
            credentials.ProviderSettlementFundingSourceId = string.IsNullOrWhiteSpace(SettlementFundingSourceId)
                ? null
                : SettlementFundingSourceId.Trim();

            await _credentialVault.SaveProviderPlatformCredentialsAsync(_companyId, credentials);
            // The typed secret is cleared only after a successful save, so after a failure it is
            // still in the field for a retry.
            DwollaSecret = string.Empty;
            StatusMessage = Strings.AppResources.ProviderAdmin_CredentialsSaved;
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_CredentialsSaveFailed}: {ex.Message}";
        }
    }

    private async Task RunReadinessCheckAsync()
    {
        try
        {
            // The evaluator receives a delegate that runs the onboarding check, not an onboarding
            // result.
            var report = await _platform.Readiness.EvaluateAsync(
                _companyId,
                () => _platform.Onboarding.RunEmployerOnboardingCheckAsync(_companyId));

            // The list is replaced, not merged, so items from an earlier check do not linger.
            ReadinessItems.Clear();
            foreach (var item in report.Items)
            {
                ReadinessItems.Add(item);
            }

            ReadinessSummary = report.IsReady
                ? Strings.AppResources.ProviderAdmin_ReadinessReady
                : Strings.AppResources.ProviderAdmin_ReadinessBlocked;
            StatusMessage = Strings.AppResources.ProviderAdmin_ReadinessComplete;
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_ReadinessFailed}: {ex.Message}";
        }
    }

    private async Task RunEmployerOnboardingAsync()
    {
        try
        {
            // OpenAlerts is refilled from the onboarding result. RefreshDashboardAsync later
            // refills the same list from the repository's open alerts.
            var result = await _platform.Onboarding.RunEmployerOnboardingCheckAsync(_companyId);
            OpenAlerts.Clear();
            foreach (var alert in result.Alerts)
            {
                OpenAlerts.Add(alert);
            }

            StatusMessage = result.IsReady
                ? Strings.AppResources.ProviderAdmin_OnboardingReady
                : Strings.AppResources.ProviderAdmin_OnboardingIssues;

            // The readiness check writes its own StatusMessage, which replaces the onboarding
            // message set just above. Its failures are caught inside it and never reach the catch
            // below.
            await RunReadinessCheckAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_OnboardingFailed}: {ex.Message}";
        }
    }

    private async Task RefreshDashboardAsync()
    {
        try
        {
            // Each list is capped: 25 filings, 25 transfers, 50 alerts and 50 audit events, taken
            // in the order the repository returns them.
            var filings = await _platform.Repository.ListFilingSubmissionsAsync(_companyId);
            RecentFilings.Clear();
            foreach (var filing in filings.Take(25))
            {
                RecentFilings.Add(filing);
            }

            var transfers = await _platform.Repository.ListAchTransfersAsync(_companyId);
            RecentAchTransfers.Clear();
            foreach (var transfer in transfers.Take(25))
            {
                RecentAchTransfers.Add(transfer);
            }

            var alerts = await _platform.Repository.ListOpenComplianceAlertsAsync(_companyId);
            OpenAlerts.Clear();
            foreach (var alert in alerts.Take(50))
            {
                OpenAlerts.Add(alert);
            }

            // Audit events are requested from 30 days before the current UTC time.
            var audit = await _platform.Repository.ListAuditEventsAsync(
                _companyId,
                DateTime.UtcNow.AddDays(-30));
            RecentAuditEvents.Clear();
            foreach (var evt in audit.Take(50))
            {
                RecentAuditEvents.Add(evt);
            }

            // If any call above throws, the lists already refilled keep their new contents and the
            // later ones keep their old contents.
            StatusMessage = Strings.AppResources.ProviderAdmin_Refreshed;
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_RefreshFailed}: {ex.Message}";
        }
    }

    private async Task LoadPayrollBatchesAsync()
    {
        try
        {
            // The eligible list is rebuilt each time. Batches no longer returned by the service
            // disappear from it.
            var batches = await _platform.MoneyMovement.PayrollBatchAch.ListEligibleBatchesAsync(_companyId);
            EligiblePayrollBatches.Clear();
            foreach (var batch in batches)
            {
                EligiblePayrollBatches.Add(batch);
            }

            // An existing selection is kept as the same object even though the list was rebuilt.
            // Only when nothing is selected is the first batch chosen, and that assignment runs
            // the setter, which clears any preview.
            if (SelectedPayrollBatch is null && EligiblePayrollBatches.Count > 0)
            {
                SelectedPayrollBatch = EligiblePayrollBatches[0];
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_BatchListFailed}: {ex.Message}";
        }
    }

    private async Task LoadBatchAchPreviewAsync()
    {
        // This guard matters because the method is also called directly from submit and
        // provisioning, not only through the command.
        if (SelectedPayrollBatch is null)
        {
            return;
        }

        try
        {
            var preview = await _platform.MoneyMovement.PayrollBatchAch.BuildPreviewAsync(
                _companyId,
                SelectedPayrollBatch.BatchId);
            // The preview is stored before the rows are filled, so the CanSubmitBatchAch notice
            // below sees both.
            _batchAchPreview = preview;

            BatchAchPreviewRows.Clear();
            foreach (var row in preview.Rows)
            {
                BatchAchPreviewRows.Add(row);
            }

            // An already-submitted preview gets a fixed message. Otherwise the format receives the
            // row count, DirectDepositTotal and a ready or not-ready text chosen by
            // preview.CanSubmit. In the already-submitted case, CanSubmitBatchAch stays false
            // because of AlreadySubmitted.
            BatchAchSummary = preview.AlreadySubmitted
                ? Strings.AppResources.ProviderAdmin_BatchAchAlreadySubmitted
                : string.Format(
                    CultureInfo.CurrentCulture,
                    Strings.AppResources.ProviderAdmin_BatchAchPreviewFormat,
                    preview.Rows.Count,
                    preview.DirectDepositTotal,
                    preview.CanSubmit
                        ? Strings.AppResources.ProviderAdmin_BatchAchReady
                        : Strings.AppResources.ProviderAdmin_BatchAchNotReady);

            OnPropertyChanged(nameof(CanSubmitBatchAch));
            StatusMessage = Strings.AppResources.ProviderAdmin_BatchAchPreviewLoaded;
        }
        catch (Exception ex)
        {
            // Only the summary is cleared here. A preview and rows loaded earlier stay as they
            // were.
            BatchAchSummary = string.Empty;
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_BatchAchPreviewFailed}: {ex.Message}";
        }
    }

    private async Task SubmitBatchAchAsync()
    {
        if (SelectedPayrollBatch is null)
        {
            return;
        }

        try
        {
            // A snapshot list of the previewed rows is sent, so the submission uses exactly the
            // rows the user saw.
            var rows = BatchAchPreviewRows.ToList();
            var result = await _platform.MoneyMovement.PayrollBatchAch.SubmitBatchAsync(
                _companyId,
                SelectedPayrollBatch.BatchId,
                rows,
                true);

            // The submitted preview is dropped at once so it cannot be submitted again, even if
            // the rebuild below fails.
            _batchAchPreview = null;
            BatchAchPreviewRows.Clear();
            OnPropertyChanged(nameof(CanSubmitBatchAch));

            // The transfer reference is ProviderTransferId, or EmployerDebitTransferId formatted
            // with "N" when that is null.
            StatusMessage = string.Format(
                CultureInfo.CurrentCulture,
                Strings.AppResources.ProviderAdmin_BatchAchSubmittedFormat,
                result.EmployeeCreditCount,
                result.TotalAmount,
                result.ProviderTransferId ?? result.EmployerDebitTransferId.ToString("N"));

            // Batches are reloaded first, then the preview is rebuilt for the still-selected
            // batch, then the dashboard. Both of the last two set StatusMessage on success, so the
            // submitted message above is replaced.
            await LoadPayrollBatchesAsync();
            await LoadBatchAchPreviewAsync();
            await RefreshDashboardAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_BatchAchSubmitFailed}: {ex.Message}";
        }
    }

    private async Task ProvisionBatchFundingSourcesAsync()
    {
        if (SelectedPayrollBatch is null)
        {
            return;
        }

        try
        {
            // The service returns the number of funding sources it provisioned, which goes into
            // the status text. The preview is then rebuilt so its readiness reflects them.
            var provisioned = await _platform.MoneyMovement.PayrollBatchAch.ProvisionMissingFundingSourcesAsync(
                _companyId,
                SelectedPayrollBatch.BatchId);
            StatusMessage = string.Format(
                CultureInfo.CurrentCulture,
                Strings.AppResources.ProviderAdmin_ProvisionedFundingSourcesFormat,
                provisioned);

            await LoadBatchAchPreviewAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_ProvisionFundingSourcesFailed}: {ex.Message}";
        }
    }

    private async Task SaveIrsIdentityAsync()
    {
        try
        {
            // EFIN and software id are passed as typed, without trimming. How they are merged into
            // stored credentials is up to EndpointMapping.
            await _platform.EndpointMapping.MergeIrsIdentityAsync(
                _credentialVault,
                _companyId,
                IrsEfin,
                IrsSoftwareId);
            StatusMessage = Strings.AppResources.ProviderAdmin_IrsIdentitySaved;
            // The readiness check's own status message replaces the saved message just set.
            await RunReadinessCheckAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_IrsIdentitySaveFailed}: {ex.Message}";
        }
    }

    private async Task SaveIrisCredentialsAsync()
    {
        try
        {
            // Same lookup and fallback as SaveCredentialsAsync. Only IRIS fields are changed, so
            // the loaded ACH fields are saved back unchanged.
            var credentials = await _credentialVault.LoadProviderPlatformCredentialsAsync(_companyId)
                ?? await _credentialVault.LoadProviderPlatformCredentialsAsync()
                ?? new ProviderPlatformCredentials();

            // Unlike the funding source ids, a blank client id is saved as an empty string, not
            // null.
            credentials.IrisA2aClientId = IrisClientId.Trim();
            if (!string.IsNullOrWhiteSpace(IrisClientSecret))
            {
                credentials.IrisA2aClientSecretEncrypted = _credentialVault.EncryptSecret(IrisClientSecret.Trim());
            }

            await _credentialVault.SaveProviderPlatformCredentialsAsync(_companyId, credentials);
            IrisClientSecret = string.Empty;
            StatusMessage = Strings.AppResources.ProviderAdmin_IrisCredentialsSaved;
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_IrisCredentialsSaveFailed}: {ex.Message}";
        }
    }

    private async Task ApplyProductionEndpointsAsync()
    {
        try
        {
            // The order is: record the chosen environment, write its official endpoints into the
            // settings, persist them, then resolve live options from the saved settings and push
            // them into the platform so later calls use the new endpoints.
            var settings = await _settingsService.LoadAsync();
            settings.CurrentEFileEnvironment = SelectedFilingEnvironment;
            _platform.EndpointMapping.ApplyOfficialEndpoints(settings, SelectedFilingEnvironment);
            await _settingsService.SaveAsync(settings);

            var resolved = _platform.EndpointMapping.ResolveLiveOptions(settings, _platform.Options);
            _platform.RefreshOptions(resolved);

            await RefreshFilingEndpointsSummaryAsync();
            StatusMessage = string.Format(
                CultureInfo.CurrentCulture,
                Strings.AppResources.ProviderAdmin_EndpointsAppliedFormat,
                SelectedFilingEnvironment);
            // Readiness is rerun against the refreshed options, and its status message replaces
            // the endpoints-applied message.
            await RunReadinessCheckAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Strings.AppResources.ProviderAdmin_EndpointsApplyFailed}: {ex.Message}";
        }
    }

    /// <summary>
    /// Has no try/catch. InitializeAsync and ApplyProductionEndpointsAsync catch its failures.
    /// </summary>
    private async Task RefreshFilingEndpointsSummaryAsync()
    {
        var settings = await _settingsService.LoadAsync();
        var resolved = _platform.EndpointMapping.ResolveLiveOptions(settings, _platform.Options);
        // Shows the persisted environment together with the resolved MeF production and IRIS
        // endpoints, which may differ from the raw settings once ResolveLiveOptions merges them
        // with _platform.Options.
        FilingEndpointsSummary = string.Format(
            CultureInfo.CurrentCulture,
            Strings.AppResources.ProviderAdmin_FilingEndpointsSummaryFormat,
            settings.CurrentEFileEnvironment,
            resolved.MefProductionEndpoint,
            resolved.IrisApiEndpoint);
    }
}
