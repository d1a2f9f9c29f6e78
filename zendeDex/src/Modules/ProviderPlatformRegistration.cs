/*
 * Carries every dependency that ProviderPlatformHost.Register needs. The required members must be
 * set in the object initializer, while the last three are optional and change how registration
 * behaves.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Provider;
using zendeDex.Services;
using zendeDex.Services.EFile.MeF;
using zendeDex.Services.EFW2;
using zendeDex.Services.Forms1099.Iris;
using zendeDex.Services.Payroll;
using zendeDex.Services.Security;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;
using zendeDex.Services.DirectDeposit;

namespace zendeDex.Modules;

/// <summary>Dependencies required to register provider-first platform modules.</summary>
public sealed class ProviderPlatformRegistration
{
    public required ICompanyDbContextFactory CompanyDbFactory { get; init; }
    public required ICompanyService CompanyService { get; init; }
    public required IEmployeeService EmployeeService { get; init; }
    public required IPrenoteService PrenoteService { get; init; }
    public required ISettingsService SettingsService { get; init; }
    public required IPayrollReadinessService PayrollReadinessService { get; init; }
    public required IReportService ReportService { get; init; }
    public required ITaxSyncService TaxSyncService { get; init; }
    public required ITaxPaymentService TaxPaymentService { get; init; }
    public required Services.Payments.IEftpsPaymentService EftpsPaymentService { get; init; }
    public required Efw2GeneratorService Efw2GeneratorService { get; init; }
    public required W3SummaryService W3SummaryService { get; init; }
    public required IrisXmlGenerator LegacyIrisXmlGenerator { get; init; }
    /// <summary>
    /// Has the same type as the submission service the host builds, and is handed to it as the
    /// legacy submission path.
    /// </summary>
    public required IrisSubmissionService LegacyIrisSubmissionService { get; init; }
    public required MeFProductionSubmissionService MefProductionSubmissionService { get; init; }
    public required NcDorFilingService NcDorFilingService { get; init; }
    public required ScDorFilingService ScDorFilingService { get; init; }
    public required NcDorPaymentService NcDorPaymentService { get; init; }
    public required ScDorPaymentService ScDorPaymentService { get; init; }
    public required IReadOnlyList<IStateTaxPaymentService> StateTaxPaymentServices { get; init; }
    /// <summary>
    /// Optional in type only: Register throws InvalidOperationException when it is null, after it
    /// has already chosen the stub ACH client.
    /// </summary>
    public CredentialVaultService? CredentialVaultService { get; init; }
    /// <summary>
    /// When set, it feeds the options loader if Options is null, and it always triggers live
    /// endpoint resolution; when null, endpoint resolution is skipped.
    /// </summary>
    public AppSettings? AppSettings { get; init; }
    /// <summary>
    /// When supplied, these options are used instead of loading them from AppSettings, but live
    /// endpoint resolution may still rewrite them.
    /// </summary>
    public ProviderPlatformOptions? Options { get; init; }
}
