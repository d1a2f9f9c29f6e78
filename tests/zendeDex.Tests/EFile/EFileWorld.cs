using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Onboarding;
using zendeDex.Services.StateTax;

namespace zendeDex.Tests.EFile;

using Company = zendeDex.Models.Company;

/// <summary>
/// One signed-in company with its app and company databases under the test's HOME, made by the
/// program's own CompanyService, and the report and year-end services wired as
/// NavigationServiceRegistration wires them.
/// </summary>
internal sealed class EFileWorld
{
    private EFileWorld(AppDbContextFactory app, CompanyService companies, Company company)
    {
        App = app;
        Companies = companies;
        Company = company;
        // The CompanyDb property initializer runs before the constructor body, so Reports and
        // YearEnd can already use it here.
        Reports = new ReportService(CompanyDb, new TaxTableReader(new TaxSyncService(app)));
        YearEnd = new YearEndSummaryService(CompanyDb, companies, new TaxTableReader(new TaxSyncService(app)));
        YearEnd1099 = new YearEnd1099SummaryService(CompanyDb, companies);
    }

    public AppDbContextFactory App { get; }
    public CompanyDbContextFactory CompanyDb { get; } = new();
    public CompanyService Companies { get; }
    public Company Company { get; }
    public ReportService Reports { get; }
    public YearEndSummaryService YearEnd { get; }
    public YearEnd1099SummaryService YearEnd1099 { get; }


    public static async Task<EFileWorld> CreateAsync(string ein = "12-3456789")
    {
        var app = global::zendeDex.Tests.Company.TestDatabases.CreateAppFactory();
        var states = new OnboardingStateService(new SettingsService());
        var state = await states.LoadAsync();
        // The onboarding state is saved before CompanyService is built on the same state service.
        state.StoreId = "HQ-1";
        await states.SaveAsync(state);
        var companies = new CompanyService(app, states);
        // The company is added through CompanyService, so its database is created the same way the
        // program creates it.
        var company = await companies.AddAsync(new Company
        {
            Id = Guid.NewGuid(), Name = "Acme Salon", EIN = ein, State = "NC",
            Address = "100 Main St, Raleigh, NC 27601", StateWithholdingAccount = "600123456",
            OwnerPrincipalName = "Dana Owner", OwnerPrincipalPhone = "919-555-0100"
        });
        return new EFileWorld(app, companies, company);
    }

    /// <summary>Posts one paycheck per gross amount for a new employee, with 10% federal and 4% state withholding.</summary>
    public async Task<Employee> PayAsync(string fullName, string ssn, DateTime payDate, params decimal[] grossAmounts)
    {
        await using var db = CompanyDb.CreateDbContext(Company.Id);
        // "Ann Lee" gives Ann and Lee. A one-word name becomes both first and last name.
        var parts = fullName.Split(' ');
        var employee = new Employee
        {
            Id = Guid.NewGuid(), CompanyId = Company.Id, FirstName = parts[0], LastName = parts[^1],
            FullName = fullName, Ssn = ssn, Address = "5 Oak Rd, Cary, NC 27511"
        };
        db.Employees.Add(employee);
        foreach (var gross in grossAmounts)
        {
            db.Paychecks.Add(new Paycheck
            {
                Id = Guid.NewGuid(), EmployeeId = employee.Id, PayrollBatchId = Guid.NewGuid(), PayDate = payDate,
                PeriodStart = payDate.AddDays(-13), PeriodEnd = payDate, GrossPay = gross,
                FederalWithholding = gross * 0.10m, StateWithholding = gross * 0.04m,
                SocialSecurityTax = gross * 0.062m, MedicareTax = gross * 0.0145m, NetPay = gross * 0.7935m
            });
        }

        await db.SaveChangesAsync();
        return employee;
    }

    /// <summary>The payroll run's tax snapshot of each paycheck, which the reconciliation gate replays.</summary>
    public async Task SnapshotPaychecksAsync()
    {
        await using var db = CompanyDb.CreateDbContext(Company.Id);
        // ToList reads the paychecks in full before snapshots are added to the same context.
        foreach (var check in db.Paychecks.ToList())
            db.PayrollTaxComputationSnapshots.Add(new zendeDex.Models.Payroll.PayrollTaxComputationSnapshot
            {
                Id = Guid.NewGuid(), CompanyId = Company.Id, PaycheckId = check.Id, EmployeeId = check.EmployeeId,
                PayDate = check.PayDate, FederalWithholding = check.FederalWithholding, SocialSecurityTax = check.SocialSecurityTax,
                MedicareTax = check.MedicareTax, StateWithholding = check.StateWithholding, ValidationStatus = "Pass"
            });
        await db.SaveChangesAsync();
    }

    public async Task<Vendor> AddVendorAsync(string name, string tin, DateTime payDate, decimal nonEmployeeCompensation, decimal rent = 0m)
    {
        await using var db = CompanyDb.CreateDbContext(Company.Id);
        // The address matches the one the vendor screen tests enter.
        var vendor = new Vendor { Id = Guid.NewGuid(), Name = name, Tin = tin, Address = "9 Elm St, Durham, NC 27701", IsContractor = true };
        db.Vendors.Add(vendor);
        // Each vendor gets one payment, and rent defaults to 0.
        db.Vendor1099Payments.Add(new Vendor1099Payment
        {
            Id = Guid.NewGuid(), VendorId = vendor.Id, PayDate = payDate,
            NonEmployeeCompensation = nonEmployeeCompensation, Rent = rent
        });
        await db.SaveChangesAsync();
        return vendor;
    }
}
