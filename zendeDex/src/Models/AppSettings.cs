using zendeDex.Models.EFile;

namespace zendeDex.Models;

/// <summary>
/// Persisted user and machine settings. Keys of per-company dictionaries are company ids stored as
/// strings, so they must be written in the same string form as when read.
/// </summary>
public class AppSettings
{
    public string Theme { get; set; } = "Light";
    /// <summary>Global UI font scale: Default, Compact, Comfortable, Large, or ExtraLarge.</summary>
    public string UiFontScale { get; set; } = "Default";
    public string DefaultState { get; set; } = "NC";
    public bool RequireDualApprovalForTaxTableImport { get; set; } = false;
    public bool AutoUpdateTaxTables { get; set; } = true;
    public string DataFolderPath { get; set; } = string.Empty;
    /// <summary>
    /// Default count applies to any company without an entry in the per-company map below.
    /// </summary>
    public int CloudBackupRetentionCount { get; set; } = 10;
    /// <summary>Optional per-company retention override keyed by CompanyProfile Id.</summary>
    public Dictionary<string, int> CloudBackupRetentionByCompany { get; set; } = new();
    /// <summary>Base URL for Payroll Portal (no trailing slash).</summary>
    public string? PortalBackupApiBaseUrl { get; set; }
    public string? PortalBackupApiKey { get; set; }
    /// <summary>
    /// Held here as a plain string property alongside the API key.
    /// </summary>
    public string? PortalBackupApiPassword { get; set; }
    public string? PortalBackupUsername { get; set; }
    public string? PortalBackupStoreId { get; set; }

    /// <summary>Admin/staff portal passcode (3-digit numeral); used after portal login for upload/restore. Never uploaded.</summary>
    public string? PortalBackupUserPasscode { get; set; }

    /// <summary>
    /// When false, no automatic uploads; use manual Upload/Download in cloud backup.
    /// Toggle in Backup &amp; Restore when the portal is healthy.
    /// </summary>
    public bool OptInCloudBackupEnabled { get; set; } = false;

    /// <summary>Local folder for scheduled layered backups (PayrollCompanyData preferred on macOS, SQLite mirror on Windows).</summary>
    public string? AutoBackupFolderPath { get; set; }
    /// <summary>Security-scoped bookmark payload for <see cref="AutoBackupFolderPath"/> (mac App Store persistence).</summary>
    public string? AutoBackupFolderBookmark { get; set; }
    /// <summary>Include settings and internal cloud upload metadata in local auto backups.</summary>
    public bool AutoBackupIncludeSettings { get; set; } = false;
    /// <summary>Optional local-only AES-GCM passphrase for automatic verification/cloud backup artifacts.</summary>
    public string? BackupEncryptionPassphrase { get; set; }
    /// <summary>Optional home-folder path stored as ~/... for privacy.</summary>
    public string? DataMaintenanceManualBackupFolderPath { get; set; }
    /// <summary>Security-scoped bookmark payload for <see cref="DataMaintenanceManualBackupFolderPath"/>.</summary>
    public string? DataMaintenanceManualBackupFolderBookmark { get; set; }
    public bool AutoBackupEnabled { get; set; } = true;
    /// <summary>
    /// String-valued options such as this are compared by text, so values must match the listed
    /// names exactly.
    /// </summary>
    public string AutoBackupFrequency { get; set; } = "Daily"; // Daily, Weekly
    public bool AutoBackupBeforePayrollRun { get; set; } = true;
    public bool AutoBackupBeforeYearEndRun { get; set; } = true;
    public bool AutoBackupBeforeUpdates { get; set; } = true;
    public string AutoBackupEnvironmentScope { get; set; } = "CompanyOnly"; // AllEnvironments, CompanyOnly

    /// <summary>
    /// 1095 days is three years; tax snapshots keep 365 days (one year) and rulesets 730 days (two
    /// years).
    /// </summary>
    public int DataMaintenanceAuditTrailRetentionDays { get; set; } = 1095;
    public int DataMaintenanceEmployeeAuditRetentionDays { get; set; } = 1095;
    public int DataMaintenancePrintedHistoryRetentionDays { get; set; } = 1095;
    public int DataMaintenanceTaxSnapshotRetentionDays { get; set; } = 365;
    public int DataMaintenanceTaxRulesetRetentionDays { get; set; } = 730;
    public bool DataMaintenanceVacuumAfterCleanup { get; set; } = true;

    /// <summary>
    /// Defaults are placeholder hosts; real endpoints must be set in settings before live use.
    /// </summary>
    public string IrsTestEndpoint { get; set; } = "https://mock-irs-efile.test/submit";
    public string IrsProductionEndpoint { get; set; } = "https://prod-irs-mef.example/submit";
    public string SsaTestEndpoint { get; set; } = "https://mock-ssa-bso.test/upload";
    public string SsaProductionEndpoint { get; set; } = "https://prod-ssa-bso.example/upload";
    public string NcTestEndpoint { get; set; } = "https://mock-nc-efile.test/submit";
    public string NcProductionEndpoint { get; set; } = "https://prod-ncdor.example/efile";
    public string NcTestTokenEndpoint { get; set; } = "https://mock-nc-efile.test/oauth/token";
    public string NcProductionTokenEndpoint { get; set; } = "https://prod-ncdor.example/oauth/token";
    public string NcOAuthScope { get; set; } = "efile.submit";
    /// <summary>
    /// When true, all IRS MeF, SSA BSO, and NCDOR e-file submission attempts route through the
    /// configured managed API relay instead of calling government endpoints directly.
    /// </summary>
    public bool UseManagedEFileApiRelay { get; set; } = false;
    /// <summary>Base URL for the vendor-managed e-file API relay (production transmission API restoration plan).</summary>
    public string? ManagedEFileApiBaseUrl { get; set; }
    /// <summary>Bearer token for <see cref="ManagedEFileApiBaseUrl"/> (Keychain/env preferred when available).</summary>
    public string? ManagedEFileApiKey { get; set; }
    /// <summary>Active EFile environment for all provider-first submissions and manifest diagnostics.</summary>
    public EFileEnvironment CurrentEFileEnvironment { get; set; }
    /// <summary>
    /// Percent, not a fraction: 20 means a 20% change from the previous payroll.
    /// </summary>
    public decimal PayrollDeltaAnomalyThresholdPercent { get; set; } = 20m;
    public string PayrollChangeChartPreferredMetric { get; set; } = "Gross";
    public string CompanyListViewMode { get; set; } = "Cards"; // Cards, Table
    public string CompanyListSearchText { get; set; } = string.Empty;
    public string CompanyListBusinessTypeFilter { get; set; } = "All";
    public string CompanyListBusinessCategoryFilter { get; set; } = "All";
    public string EmployeeListViewMode { get; set; } = "Cards"; // Cards, Table
    public string EmployeeListSearchText { get; set; } = string.Empty;
    public string EmployeeListStatusFilter { get; set; } = "All"; // All, Active, Terminated
    public string ClientConsoleRole { get; set; } = "Accountant"; // Accountant, Bookkeeper, ReadOnlyAuditor
    public bool StrictLoginModeEnabled { get; set; } = true;
    public string PreferredLanguage { get; set; } = "en-US";
    /// <summary>Run Payroll: Simple (wizard-style) or Advanced — dropdown-first assistance vs full manual entry.</summary>
    public string RunPayrollUiMode { get; set; } = "Simple";
    /// <summary>Startup update authority timeout when portal <c>/api/pos-version</c> is slow or unavailable.</summary>
    public int StartupUpdateCheckTimeoutSeconds { get; set; } = 8;

    /// <summary>HTTPS URL for native macOS sideload swap + VersionTracking.plist (synthetic operator releases).</summary>
    public string? SideloadUpdateManifestUrl { get; set; } = null;

    public CheckPrintSystemDefaults CheckPrintDefaults { get; set; } = new();

    /// <summary>Optional per-company override for printed pay stub layout. Keys are company IDs as strings.</summary>
    public Dictionary<string, string> CheckPayStubLayoutByCompany { get; set; } = new();

    /// <summary>Optional per-company preferred check printer. Keys are company IDs as strings.</summary>
    public Dictionary<string, string> CheckPrintSelectedPrinterByCompany { get; set; } = new();

    public string ServiceBureauEroLegalName { get; set; } = string.Empty;
    public string ServiceBureauEroId { get; set; } = string.Empty;
    public string ServiceBureauTransmissionSoftwareId { get; set; } = string.Empty;
    public List<Models.ReportFieldPreset> ReportFieldPresets { get; set; } = new();
    /// <summary>Per-company remember preference for Payroll Check Tracker simple mode (key: company profile id string).</summary>
    public Dictionary<string, bool> TrackerSimpleModeByCompany { get; set; } = new();

    /// <summary>Per-company Income entry: when on, never prefill amount/withholding from payroll history (manual-only feel).</summary>
    public Dictionary<string, bool> IncomeDisablePaycheckFallbackByCompany { get; set; } = new();

    /// <summary>Per-company Expense entry: when on, disable payroll attach/auto-match UI and apply.</summary>
    public Dictionary<string, bool> ExpenseDisablePayrollAutoByCompany { get; set; } = new();

    /// <summary>Per-company General Ledger basis: Unspecified, Cash, Accrual.</summary>
    public Dictionary<string, string> FinanceAccountingBasisByCompany { get; set; } = new();

    /// <summary>Per-company toggle: when on, employer payroll-tax observations may split onto Tax Liabilities remittance lines.</summary>
    public Dictionary<string, bool> FinanceSplitEmployerPayrollTaxOnRemittanceByCompany { get; set; } = new();

    /// <summary>Per-company toggle: when on, Analytics may allocate modeled payroll labor proportionally by Sales ledger share.</summary>
    public Dictionary<string, bool> FinanceAllocatePayrollLaborByStoreByCompany { get; set; } = new();
    /// <summary>Per-company plain-English default for Analytics; builders may still toggle per view.</summary>
    public Dictionary<string, bool> AnalyticsSimpleModeByScope { get; set; } = new();

    /// <summary>Optional AI assistant: API key stored with application settings (plaintext in local profile file).</summary>
    public string? OpenAiApiKey { get; set; }

    /// <summary>Chat completions URL (override for proxies or Azure OpenAI).</summary>
    public string? OpenAiApiUrl { get; set; }

    public string? OpenAiModel { get; set; }

    public string? AskAiPosApiBaseUrl { get; set; }

    /// <summary>True unless all dashboard company cards include Pay Stub and Check filing profiles.</summary>
    public bool DashboardSimpleModeDefault { get; set; }

    /// <summary>Onboarding completion state keyed by employer / store identity.</summary>
    public zendeDex.Models.Onboarding.OnboardingState Onboarding { get; set; } = new();

    /// <summary>First-company setup overlay dismissed per store.</summary>
    public Dictionary<string, bool> FirstCompanySetupDismissedByStore { get; set; } = new();

    /// <summary>Same flag as <see cref="OptInCloudBackupEnabled"/>, under the name the backup screen reads.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool OptInCloudBackup { get => OptInCloudBackupEnabled; set => OptInCloudBackupEnabled = value; }

    /// <summary>Bulk pay stub reprint pagination: Single or ThreePerPage.</summary>
    public string BulkPayStubPaginationLayout { get; set; } = "Single";

    /// <summary>Expense Tracker preferences; the basis is Cash or Accrual.</summary>
    public bool ExpenseTrackerSimpleMode { get; set; }
    public bool IncomeTrackerSimpleMode { get; set; }
    public bool ExpenseIncludePayrollAutoFeed { get; set; } = true;
    public string ExpenseFinanceAccountingBasis { get; set; } = "Accrual";
    public bool SplitEmployerTaxOnRemittance { get; set; }
    public bool ExpenseAllocatePayrollLaborByStore { get; set; }
}
