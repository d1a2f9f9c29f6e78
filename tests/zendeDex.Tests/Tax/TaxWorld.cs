using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.StateTax;

namespace zendeDex.Tests.Tax;

using Company = zendeDex.Models.Company;

/// <summary>
/// One company with its app and company SQLite files under the test's HOME, and the tax services
/// wired the way NavigationServiceRegistration wires them.
/// </summary>
internal sealed class TaxWorld
{
    public TaxWorld(string state = "NC")
    {
        // The app keeps its files under Documents, which a fresh HOME does not have yet.
        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "Documents"));
        // Built from the app's connection string, so code that opens the app database itself finds
        // this same file.
        var options = new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(DatabasePathHelper.GetSqliteConnectionString())
            .Options;
        // Creates the schema from the model; this context is disposed before the factory hands out
        // new ones.
        using (var db = new AppDbContext(options))
            db.Database.EnsureCreated();
        App = new AppDbContextFactory(options);
        Company = new Company
        {
            Id = Guid.NewGuid(), Name = "Acme Salon", State = state, EIN = "12-3456789",
            SUTARate = 2.7m, DepositFrequency = CompanyDepositFrequency.Monthly, AutoPayEnabled = true
        };
        Companies = new OneCompany(Company);
        // Services are built in dependency order, each from those above it; CompanyDb is ready
        // here because property initializers run before the constructor body.
        Engine = new DepositFrequencyEngine(CompanyDb, Companies);
        Reports = new ReportService(CompanyDb, new TaxTableReader(new TaxSyncService(App)));
        Liabilities = new PayrollLiabilityService(Reports, App, CompanyDb, Companies, Engine, null!);
        // NC, SC and VA payment services plus a generic one for GA.
        Payments = new TaxPaymentService(App, new EftpsAutomationService(), new EftpsCredentialStore(), new StatePortalCredentialStore(),
            [new NcDorPaymentService(), new ScDorPaymentService(), new VaTaxPaymentService(), new GenericStateTaxPaymentService("GA")]);
        Reminders = new ReminderEngineService(Liabilities, Engine, App, CompanyDb);
    }

    public AppDbContextFactory App { get; }
    public CompanyDbContextFactory CompanyDb { get; } = new();
    public Company Company { get; }
    public Guid CompanyId => Company.Id;
    public ICompanyService Companies { get; }
    public DepositFrequencyEngine Engine { get; }
    public ReportService Reports { get; }
    public PayrollLiabilityService Liabilities { get; }
    public TaxPaymentService Payments { get; }
    public ReminderEngineService Reminders { get; }

    /// <summary>Posts one paycheck per gross amount on the pay date, with 10% federal and 4% state withholding.</summary>
    public async Task PostPaychecksAsync(DateTime payDate, params decimal[] grossAmounts)
    {
        // One context and one SaveChangesAsync, so all the paychecks are written together or none
        // are.
        await using var db = CompanyDb.CreateDbContext(CompanyId);
        foreach (var gross in grossAmounts)
        {
            // Each paycheck gets its own new employee, so n amounts make n employees; the filing
            // test's EmployeeCount of 1 matches its single amount.
            var employee = new Employee { Id = Guid.NewGuid(), CompanyId = CompanyId, FirstName = "Pat", LastName = "Lee", FullName = "Pat Lee" };
            db.Employees.Add(employee);
            // Each paycheck also gets its own batch id; the pay period spans 14 days, PeriodStart
            // being 13 days before the pay date with both ends included.
            db.Paychecks.Add(new Paycheck
            {
                Id = Guid.NewGuid(), EmployeeId = employee.Id, PayrollBatchId = Guid.NewGuid(), PayDate = payDate,
                PeriodStart = payDate.AddDays(-13), PeriodEnd = payDate, GrossPay = gross,
                FederalWithholding = gross * 0.10m, StateWithholding = gross * 0.04m,
                SocialSecurityTax = gross * 0.062m, MedicareTax = gross * 0.0145m, NetPay = gross * 0.7935m
            });
        }

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Serves the one company; every call that writes companies or reads their documents fails with
    /// NotSupportedException.
    /// </summary>
    private sealed class OneCompany(Company company) : ICompanyService
    {
        public Task<IReadOnlyList<Company>> GetAllAsync(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<Company>>([company]);
        /// <summary>
        /// Any other id yields null despite the non-nullable return type.
        /// </summary>
        public Task<Company> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) => Task.FromResult(id == company.Id ? company : null!);
        public Task<Company> AddAsync(Company c, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task UpdateAsync(Company c, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SaveCheckSignaturePngAsync(Guid companyId, byte[] png, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task UpdateCheckPrintAppearanceAsync(Guid companyId, int a, int b, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> ValidatePasscodeAsync(Guid id, string passcode, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SetPasscodeAsync(Guid id, string passcode, bool requireOnOpen, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<CompanyDocument>> GetDocumentsAsync(Guid companyId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<CompanyAuditLog>> GetAuditLogsAsync(Guid companyId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task AddDocumentAsync(CompanyDocument document, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task AddAuditLogAsync(CompanyAuditLog log, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> AttachToCurrentAccountAsync(Guid id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<Company> RegisterOrphanDatabaseAsync(Guid id, string displayName, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}
