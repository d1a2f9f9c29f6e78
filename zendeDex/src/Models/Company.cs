namespace zendeDex.Models;

/// <summary>
/// System-wide pay stub defaults. Every property except PayStubLayout has a Stub-prefixed twin on
/// Company with the same default, so a new employer starts with the system stub. Change both
/// together.
/// </summary>
public sealed class PayStubDesignSystemDefault
{
    /// <summary>
    /// This flag is off by default, unlike the other Show flags. That matches
    /// Company.StubShowCheckNumber.
    /// </summary>
    public bool ShowCheckNumber { get; set; }
    public bool ShowHours { get; set; } = true;
    public bool ShowRate { get; set; } = true;
    public bool ShowYtd { get; set; } = true;
    public bool ShowTaxes { get; set; } = true;
    public bool ShowDeductions { get; set; } = true;
    public bool ShowPoweredByLabel { get; set; } = true;
    /// <summary>
    /// This is non-null here, but Company.StubEmployerMessage is nullable, so copying between them
    /// must turn null into an empty string.
    /// </summary>
    public string EmployerMessage { get; set; } = string.Empty;
    public bool LockProfileAcrossRuns { get; set; }
    /// <summary>
    /// Keep this equal to the default of Company.StubDefaultProfile.
    /// </summary>
    public string DefaultProfile { get; set; } = "EmployeeCopy";
    public string PayStubLayout { get; set; } = "Single";
}

/// <summary>
/// Employer profile entity. Non-nullable DateTime and enum properties without an initializer start
/// at DateTime.MinValue and the enum's zero member. A record saved without setting them stores
/// those values.
/// </summary>
public class Company
{
    // ── Core identity ─────────────────────────────────────────────────────────
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;

    /// <summary>Employer EIN (TIN).</summary>
    public string? EIN { get; set; }

    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string State { get; set; } = "NC";

    public DateTime? StartDate { get; set; }

    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string LegalName { get; set; } = string.Empty;
    public string? PayrollAccountStoreId { get; set; }

    // ── Display / criteria ─────────────────────────────────────────────────────
    public string? AvatarImagePath { get; set; }
    public bool IsActive { get; set; } = true;
    public string? DBAName { get; set; }
    public string? LegalEntityType { get; set; }
    public string? BusinessType { get; set; }
    public string? BusinessCategory { get; set; }
    public string? NAICSCode { get; set; }
    public string? Website { get; set; }

    // ── Owner / principal ──────────────────────────────────────────────────────
    public string? OwnerPrincipalName { get; set; }
    public string? OwnerPrincipalTitle { get; set; }
    public string? OwnerPrincipalEmail { get; set; }
    public string? OwnerPrincipalPhone { get; set; }
    public string? OwnerPrincipalHomeAddress { get; set; }
    public DateTime? OwnerPrincipalDateOfBirth { get; set; }
    public string? OwnerPrincipalSsnEncrypted { get; set; }

    // ── Federal / state / local accounts (enterprise identifiers) ──────────────
    public string? FederalEIN { get; set; }
    public string? StateWithholdingAccount { get; set; }
    public string? LocalTaxJurisdictionCode { get; set; }
    public string? SUTAAccount { get; set; }
    public string? SUTAState { get; set; }

    // ── Workers comp policy header ─────────────────────────────────────────────
    public string? WorkersCompCarrierName { get; set; }
    public string? WorkersCompPolicyNumber { get; set; }
    public DateTime? WorkersCompPolicyEffectiveDate { get; set; }
    public DateTime? WorkersCompPolicyExpirationDate { get; set; }

    public string? WorkersCompSubscriberId { get; set; }
    public decimal SUTARate { get; set; }

    // ── Filing / pay frequency defaults ────────────────────────────────────────
    public CompanyFilingFrequency FilingFrequency { get; set; } = CompanyFilingFrequency.Quarterly;
    public CompanyPaySchedule PaySchedule { get; set; } = CompanyPaySchedule.Biweekly;
    /// <summary>
    /// Unlike FilingFrequency and PaySchedule, this has no initializer, so it defaults to the
    /// enum's zero member. AccountType and Form8655Status behave the same way.
    /// </summary>
    public CompanyDepositFrequency DepositFrequency { get; set; }
    public int? FirstPayrollYear { get; set; }
    public DateTime? FirstPayrollDate { get; set; }

    // ── Payroll processing defaults ────────────────────────────────────────────
    public string? DefaultPayType { get; set; }
    public string? DefaultOvertimeRules { get; set; }
    public string? PTOAccrualMethod { get; set; }
    public string? SickAccrualMethod { get; set; }
    public bool AutoCreateDraftOnRunDate { get; set; } = true;
    public bool RequirePayrollApprovalBeforeFinalize { get; set; } = true;

    /// <summary>Number of pays over which a federal income tax carryforward is spread.</summary>
    public int FederalIncomeTaxCarryforwardSpreadPays { get; set; } = 4;

    // ── Banking / ACH defaults ─────────────────────────────────────────────────
    public string? BankName { get; set; }
    public string? RoutingNumberEncrypted { get; set; }
    public string? AccountNumberEncrypted { get; set; }
    public CompanyAccountType AccountType { get; set; }
    public bool AutoPayEnabled { get; set; }

    // ── Form 8655 (third-party payer authorization) ────────────────────────────
    public Form8655AuthorizationStatus Form8655Status { get; set; }
    public string? Form8655ReferenceNumber { get; set; }
    public DateTime? Form8655SignedAtUtc { get; set; }
    public DateTime? Form8655ApprovedAtUtc { get; set; }

    /// <summary>
    /// Together with CompanyIdentification and CompanyDiscretionaryData, this fills the NACHA batch
    /// header. The originating DFI identification is 8 digits, company identification is 10
    /// characters and discretionary data is 20. No length is checked here, so values must already
    /// fit.
    /// </summary>
    public string? OriginatingDFI { get; set; }

    public string? CompanyIdentification { get; set; }
    public string? CompanyDiscretionaryData { get; set; }
    public bool DirectDepositEnabled { get; set; }

    /// <summary>Employer signature image for check printing (encrypted). When set, printed at employer signature region. Employers may specify password so only they can print.</summary>
    public string? CheckSignatureImageEncrypted { get; set; }
    /// <summary>When true, employer requires password to print with signature. Only employer can print. When false, anyone can print with signature (employer already selected that option).</summary>
    public bool RequirePasswordForSignaturePrint { get; set; }
    /// <summary>Scale percentage for the employer signature image when printing.</summary>
    public int CheckSignatureScalePercent { get; set; } = 100;
    /// <summary>Scale percentage for printed check face text.</summary>
    public int CheckFaceFontScalePercent { get; set; } = 100;
    /// <summary>
    /// Laser/preprint mode: employer stationery supplies voucher, stub, and MICR regions.
    /// </summary>
    public bool CheckThreeUpPreprintLayout { get; set; }

    /// <summary>
    /// Saved Pay Stub Designer defaults for this employer.
    /// </summary>
    public bool StubShowCheckNumber { get; set; }

    public string? StubEmployerMessage { get; set; }
    public bool StubLockProfileAcrossRuns { get; set; }

    public string CheckTemplateName { get; set; } = "StandardThreeCheck";

    public string CheckPaperSize { get; set; } = "Letter";

    // ── Collections / snapshots stored as JSON ─────────────────────────────────
    public List<string> StoreList { get; set; } = new();

    public string? DefaultStore { get; set; }

    /// <summary>
    /// These start as empty lists rather than null, so a new company can add keys without a null
    /// check.
    /// </summary>
    public List<string> EnabledTaxFieldKeys { get; set; } = new();
    public List<string> EnabledPayrollFieldKeys { get; set; } = new();
    public string? TimeTrackingSettings { get; set; }
    /// <summary>
    /// These defaults must stay equal to the matching ones in PayStubDesignSystemDefault.
    /// </summary>
    public bool StubShowHours { get; set; } = true;
    public bool StubShowRate { get; set; } = true;
    public bool StubShowYtd { get; set; } = true;
    public bool StubShowTaxes { get; set; } = true;
    public bool StubShowDeductions { get; set; } = true;
    public bool StubShowPoweredByLabel { get; set; } = true;
    public string StubDefaultProfile { get; set; } = "EmployeeCopy";
    public bool PortalEnabled { get; set; }
    public string? PortalCompanyId { get; set; }
    public bool UsedForPayroll { get; set; } = true;
    public bool UsedForTaxPayments { get; set; } = true;

    /// <summary>ACH NACHA Company Entry Description (max 10 chars by spec).</summary>
    public string CompanyEntryDescription { get; set; } = "PAYROLL";

    // ── Employer base portal / ecosystem ───────────────────────────────────────
    public string? PasscodeHash { get; set; }
    /// <summary>
    /// Salt and hash form one pair. Replace both together, or the stored passcode no longer
    /// verifies.
    /// </summary>
    public string? PasscodeSalt { get; set; }
    public DateTime? PasscodeLastUpdated { get; set; }
    public bool RequirePasscodeOnOpen { get; set; }
    public string? SalonManagementBaseUrl { get; set; }
    public string? SalonManagementStaffApiKey { get; set; }
}
