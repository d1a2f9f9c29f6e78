using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models.Provider;
using zendeDex.Modules;
using zendeDex.Services;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Payments;
using zendeDex.Services.Security;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;

namespace zendeDex.Tests.Provider;

using Company = zendeDex.Models.Company;

/// <summary>
/// One signed-in company and the provider platform registered the way AppServiceStaticsBootstrap
/// registers it; the e-file generators the readiness and ACH jobs never reach are left out.
/// </summary>
internal sealed class ProviderWorld
{
    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static ProviderWorld() => InlineMainThread.Use();

    /// <summary>
    /// CompanyDb and Settings are property initializers, so they are already set when this body
    /// runs.
    /// </summary>
    private ProviderWorld(CompanyService companies, Company company, ProviderPlatformOptions? options)
    {
        Companies = companies;
        Company = company;
        Vault = new CredentialVaultService(new EFileComplianceLogger());
        Employees = new EmployeeService(CompanyDb);
        var app = global::zendeDex.Tests.Company.TestDatabases.CreateAppFactory();
        var taxSync = new TaxSyncService(app);
        var reports = new ReportService(CompanyDb, new TaxTableReader(taxSync));
        var taxPayments = new TaxPaymentService(app, new EftpsAutomationService(), new EftpsCredentialStore(), new StatePortalCredentialStore(),
            [new zendeDex.Services.StateTax.NcDorPaymentService(), new ScDorPaymentService()]);
        // The registration is kept as a closure so Restart can run it again with the same
        // services. AppSettings is reloaded inside it on every run, which is how a restart sees
        // endpoints saved since the last one.
        _register = () => ProviderPlatformHost.Register(new ProviderPlatformRegistration
        {
            CompanyDbFactory = CompanyDb,
            CompanyService = companies,
            EmployeeService = Employees,
            PrenoteService = new PrenoteService(CompanyDb, Employees),
            SettingsService = Settings,
            PayrollReadinessService = new zendeDex.Services.Payroll.PayrollReadinessService(),
            ReportService = reports,
            TaxSyncService = taxSync,
            TaxPaymentService = taxPayments,
            EftpsPaymentService = new EftpsPaymentService(app, taxPayments, companies),
            Efw2GeneratorService = null!,
            W3SummaryService = null!,
            LegacyIrisXmlGenerator = new zendeDex.Services.Forms1099.Iris.IrisXmlGenerator(
                new zendeDex.Services.Forms1099.Forms1099DataMapper(companies, new YearEnd1099SummaryService(CompanyDb, companies))),
            LegacyIrisSubmissionService = new zendeDex.Services.Forms1099.Iris.IrisSubmissionService(),
            MefProductionSubmissionService = null!,
            NcDorFilingService = new NcDorFilingService(),
            ScDorFilingService = new ScDorFilingService(),
            NcDorPaymentService = new zendeDex.Services.StateTax.NcDorPaymentService(),
            ScDorPaymentService = new ScDorPaymentService(),
            StateTaxPaymentServices = [],
            CredentialVaultService = Vault,
            AppSettings = Settings.LoadAsync().GetAwaiter().GetResult(),
            Options = options
        });
        // Platform is set here and replaced only by Restart.
        Platform = _register();
    }

    private readonly Func<ProviderPlatformServices> _register;

    public CompanyDbContextFactory CompanyDb { get; } = new();
    public SettingsService Settings { get; } = new();
    public CompanyService Companies { get; }
    public EmployeeService Employees { get; }
    public Company Company { get; }
    public CredentialVaultService Vault { get; }
    public ProviderPlatformServices Platform { get; private set; }

    /// <summary>Registers the platform again from the saved settings, as the next start of the app does.</summary>
    public void Restart() => Platform = _register();

    /// <summary>
    /// The onboarding state gets a store id and is saved before the company service that reads it
    /// is built.
    /// </summary>
    public static async Task<ProviderWorld> CreateAsync(ProviderPlatformOptions? options = null)
    {
        var app = global::zendeDex.Tests.Company.TestDatabases.CreateAppFactory();
        var states = new OnboardingStateService(new SettingsService());
        var state = await states.LoadAsync();
        state.StoreId = "HQ-1";
        await states.SaveAsync(state);
        var companies = new CompanyService(app, states);
        var company = await companies.AddAsync(new Company
        {
            Id = Guid.NewGuid(), Name = "Acme Salon", LegalName = "Acme Salon LLC", EIN = "12-3456789", State = "NC",
            Address = "100 Main St, Raleigh, NC 27601", StateWithholdingAccount = "600123456", SUTARate = 1m,
            DirectDepositEnabled = true
        });
        return new ProviderWorld(companies, company, options);
    }

    /// <summary>Runs a bound command the way a button does and waits until it has finished (or until done holds).</summary>
    public static async Task RunAsync(ICommand command, Func<bool>? done = null)
    {
        command.Execute(null);
        // Polls up to 500 × 20 ms = 10 s. Without done, it waits for CanExecute to turn true
        // again, so it only waits for commands that disable themselves while running. A command
        // that never disables ends the wait at once.
        for (var i = 0; i < 500 && !(done?.Invoke() ?? command.CanExecute(null)); i++)
            await Task.Delay(20);
    }
}
