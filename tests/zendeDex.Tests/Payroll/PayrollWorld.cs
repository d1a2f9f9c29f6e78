using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Benefits;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Garnishments;
using zendeDex.Services.Payroll;
using zendeDex.Services.TimeTracking;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

/// <summary>
/// One NC company (app database, company database, synced 2026 tax tables) and the payroll services
/// wired as NavigationServiceRegistration wires them.
/// </summary>
internal sealed class PayrollWorld
{
    /// <summary>
    /// Every period here is the 14 days ending on this date: AddDays(-13) gives 2026-02-28 through
    /// 2026-03-13 inclusive, which fits the biweekly employees. The date has to stay in 2026
    /// because only the 2026 federal and NC tables are synced.
    /// </summary>
    public static readonly DateTime PayDate = new(2026, 3, 13);

    private PayrollWorld(zendeDex.Services.Diagnostics.AppDbContextFactory app, CompanyService companies, zendeDex.Models.Company company, TaxTableReader reader)
    {
        App = app;
        Companies = companies;
        Company = company;
        Reader = reader;
        // CompanyDb is ready here because property initializers run before the constructor body.
        // Employees and TimeTracking are built first because the later services take them as
        // arguments.
        Employees = new EmployeeService(CompanyDb);
        Paychecks = new PaycheckService(CompanyDb);
        TimeTracking = new TimeTrackingService(CompanyDb, new OvertimeCalculationService(), Employees);
        Calculator = new PayrollCalculator(reader, Paychecks, new TimesheetService(TimeTracking), companies, CompanyDb);
        Batches = new PayrollBatchService(CompanyDb, Employees, reader, companies);
        Benefits = new BenefitCalculationService(CompanyDb, companies, Employees);
        Garnishments = new GarnishmentCalculationService(CompanyDb, Employees);
    }

    public zendeDex.Services.Diagnostics.AppDbContextFactory App { get; }
    public CompanyDbContextFactory CompanyDb { get; } = new();
    public CompanyService Companies { get; }
    public zendeDex.Models.Company Company { get; }
    public Guid CompanyId => Company.Id;
    public TaxTableReader Reader { get; }
    public EmployeeService Employees { get; }
    public PaycheckService Paychecks { get; }
    public TimeTrackingService TimeTracking { get; }
    public PayrollCalculator Calculator { get; }
    public PayrollBatchService Batches { get; }
    public BenefitCalculationService Benefits { get; }
    public GarnishmentCalculationService Garnishments { get; }

    public static async Task<PayrollWorld> CreateAsync()
    {
        var app = TestDatabases.CreateAppFactory();
        var sync = new TaxSyncService(app);
        // The tax tables are synced before the TaxTableReader is built over the same sync service.
        // Only federal and NC are loaded, so an employee or company in any other state would find
        // no state table.
        await sync.SyncFederalAsync(2026);
        await sync.SyncStateAsync("NC", 2026);
        var companies = new CompanyService(app);
        var company = await companies.AddAsync(new zendeDex.Models.Company
        {
            Id = Guid.NewGuid(), Name = "Acme Nails", State = "NC", EIN = "12-3456789", FederalEIN = "12-3456789",
            StateWithholdingAccount = "NC-1234567", DirectDepositEnabled = true, OriginatingDFI = "053000196", CompanyIdentification = "1123456789"
        });
        return new PayrollWorld(app, companies, company, new TaxTableReader(sync));
    }

    /// <summary>An active hourly NC employee, biweekly, single with a 2020+ W-4 on file, ready for payroll.</summary>
    public async Task<Employee> AddEmployeeAsync(string name = "Ana Souza", decimal rate = 25m)
    {
        var employee = new Employee
        {
            Id = Guid.NewGuid(), CompanyId = CompanyId, FullName = name, Ssn = "123-45-6789", Status = EmployeeStatus.Active, IsActive = true,
            PayType = PayType.Hourly, PayRate = rate, PayFrequency = PayFrequency.Biweekly, HireDate = new DateTime(2025, 1, 6), Dob = new DateTime(1990, 5, 1), StoreAssignment = "Main",
            AddressStreet = "1 Main St", AddressCity = "Raleigh", AddressState = "NC", AddressZip = "27601"
        };
        await Employees.AddAsync(CompanyId, employee);
        // The tax setup goes straight into the company database after the employee row exists,
        // because it is keyed by EmployeeId.
        await using var db = CompanyDb.CreateDbContext(CompanyId);
        db.EmployeeTaxSetups.Add(new EmployeeTaxSetup { EmployeeId = employee.Id, FilingStatus = "Single", FederalW4Version = "2020OrLater", W4OnFile = true });
        await db.SaveChangesAsync();
        // This returns the stored employee read back from the service, not the local object.
        return (await Employees.GetByIdAsync(CompanyId, employee.Id))!;
    }

    /// <summary>The employee's approved Chase account, taking the whole net pay by direct deposit.</summary>
    public Task AddApprovedAccountAsync(Employee employee) => Employees.SaveDirectDepositAccountAsync(CompanyId, new DirectDepositAccount
    {
        Id = Guid.NewGuid(), EmployeeId = employee.Id, BankName = "Chase", RoutingNumberEncrypted = "021000021",
        AccountNumberEncrypted = "123456789", PrenoteStatus = PrenoteStatus.Approved, DepositType = DepositAllocationType.Remainder
    });

    /// <summary>A paycheck from the calculator's result, as the run's employee row builds it.</summary>
    public async Task<Paycheck> CalculatePaycheckAsync(Employee employee, decimal hours, Guid batchId, bool directDeposit = false)
    {
        // Only the hours are non-zero; every other amount passed to the calculator is zero.
        var result = await Calculator.CalculatePayrollAsync(employee, hours, 0m, 0m, 0m, 0m, 0m, PayDate);
        return new Paycheck
        {
            Id = Guid.NewGuid(), EmployeeId = employee.Id, PayrollBatchId = batchId, PayDate = PayDate,
            PeriodStart = PayDate.AddDays(-13), PeriodEnd = PayDate, HoursWorked = hours, GrossPay = result.GrossPay,
            FederalWithholding = result.FederalWithholding, StateWithholding = result.StateWithholding, LocalWithholding = result.LocalWithholding,
            SocialSecurityTax = result.SocialSecurityTax, MedicareTax = result.MedicareTax, NetPay = result.NetPay,
            IsDirectDeposit = directDeposit, CreatedAt = DateTime.UtcNow
        };
    }

    public PayrollBatch NewBatch() => new()
    {
        BatchId = Guid.NewGuid(), CompanyId = CompanyId, PayPeriodStart = PayDate.AddDays(-13), PayPeriodEnd = PayDate, PayDate = PayDate, CreatedAt = DateTime.UtcNow
    };

    /// <summary>Draft, reviewed, approved and finalized, as RunPayrollViewModel drives the batch service.</summary>
    public async Task<PayrollBatch> RunAsync(params Paycheck[] paychecks)
    {
        // The paychecks are re-pointed to the saved batch's id, because callers may have built
        // them with another id (PaidAsync passes Guid.Empty).
        var batch = await Batches.SaveDraftAsync(CompanyId, NewBatch());
        foreach (var check in paychecks)
            check.PayrollBatchId = batch.BatchId;
        // The steps run in the screen's order: reviewed, then approved. The approved batch object,
        // not just its id, is what finalize takes.
        await Batches.MarkReviewedAsync(CompanyId, batch.BatchId, "tester");
        var approved = await Batches.ApproveBatchAsync(CompanyId, batch.BatchId, "tester");
        return await Batches.FinalizeBatchAsync(CompanyId, approved, paychecks, "tester");
    }
}

/// <summary>The save picker a user answers with the suggested name in the given folder.</summary>
internal sealed class SaveInFolderPicker(string folder) : zendeDex.Services.Ui.IFilePickerService
{
    public Task<string?> PickOpenFileAsync(string title, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes) => Task.FromResult<string?>(null);
    public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes, string? initialDirectory = null)
        => Task.FromResult<string?>(Path.Combine(folder, suggestedFileName));
    public Task<zendeDex.Services.Ui.FolderPickResult?> PickFolderAsync(string title, string? initialDirectory = null) => Task.FromResult<zendeDex.Services.Ui.FolderPickResult?>(null);
}

/// <summary>The user answers Yes to every question; the alerts shown are kept.</summary>
internal sealed class YesDialog : zendeDex.Services.Ui.IDialogService
{
    public List<string> Alerts { get; } = new();
    /// <summary>
    /// The list is locked because alerts may arrive from more than one thread.
    /// </summary>
    public Task ShowAlertAsync(string title, string message, string cancel = "OK") { lock (Alerts) Alerts.Add(message); return Task.CompletedTask; }
    public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
}
