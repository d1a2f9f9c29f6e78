using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;

namespace zendeDex.Tests.Reports;

using Company = zendeDex.Models.Company;

/// <summary>
/// One company with its app and company SQLite files under the test's HOME, one employee and one
/// paycheck; the audit log the services write is kept in memory.
/// </summary>
internal sealed class ReportWorld
{
    public ReportWorld()
    {
        // Make sure HOME's Documents folder exists before the app SQLite database is opened.
        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "Documents"));
        var options = new DbContextOptionsBuilder<AppDbContext>().UseSqlite(DatabasePathHelper.GetSqliteConnectionString()).Options;
        using (var db = new AppDbContext(options))
            db.Database.EnsureCreated();
        App = new AppDbContextFactory(options);
        Company = new Company { Id = Guid.NewGuid(), Name = "Acme Salon", State = "NC", EIN = "12-3456789", DefaultStore = "Main" };
        Companies = new OneCompany(Company);
    }

    public AppDbContextFactory App { get; }
    public CompanyDbContextFactory CompanyDb { get; } = new();
    public Company Company { get; }
    public Guid CompanyId => Company.Id;
    public OneCompany Companies { get; }

    /// <summary>Pat Lee in Styling, paid 1,000.00 gross with 10% federal and 4% state withholding.</summary>
    public async Task<(Employee Employee, Paycheck Paycheck)> PostPaycheckAsync(DateTime payDate, Guid batchId)
    {
        await using var db = CompanyDb.CreateDbContext(CompanyId);
        // The SSN ends in 6789, the digits the masked reports show. Styling is the department the
        // payroll summary groups under.
        var employee = new Employee
        {
            Id = Guid.NewGuid(), CompanyId = CompanyId, FirstName = "Pat", LastName = "Lee", FullName = "Pat Lee",
            Department = "Styling", Ssn = "123-45-6789", Address = "1 Main St", HireDate = payDate.AddYears(-1)
        };
        // Net 783.50 is 1,000 minus 100 federal, 40 state, 62 Social Security and 14.50 Medicare.
        // The period spans 14 days and ends on the pay date.
        var paycheck = new Paycheck
        {
            Id = Guid.NewGuid(), EmployeeId = employee.Id, PayrollBatchId = batchId, PayDate = payDate,
            PeriodStart = payDate.AddDays(-13), PeriodEnd = payDate, HoursWorked = 80m, GrossPay = 1000m,
            FederalWithholding = 100m, StateWithholding = 40m, SocialSecurityTax = 62m, MedicareTax = 14.5m, NetPay = 783.5m
        };
        db.Employees.Add(employee);
        db.Paychecks.Add(paycheck);
        await db.SaveChangesAsync();
        return (employee, paycheck);
    }

    /// <summary>
    /// This gives just enough ICompanyService for the report paths. Lookups return the one company,
    /// audit logs go to a list, and every other member throws NotSupportedException so an
    /// unexpected call fails the test.
    /// </summary>
    internal sealed class OneCompany(Company company) : ICompanyService
    {
        public List<CompanyAuditLog> AuditLogs { get; } = [];
        public Task<IReadOnlyList<Company>> GetAllAsync(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<Company>>([company]);
        /// <summary>
        /// Any other id yields null; the null-forgiving operator only silences the nullable
        /// warning.
        /// </summary>
        public Task<Company> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) => Task.FromResult(id == company.Id ? company : null!);
        public Task AddAuditLogAsync(CompanyAuditLog log, CancellationToken cancellationToken = default) { AuditLogs.Add(log); return Task.CompletedTask; }
        public Task<Company> AddAsync(Company c, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task UpdateAsync(Company c, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SaveCheckSignaturePngAsync(Guid companyId, byte[] png, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task UpdateCheckPrintAppearanceAsync(Guid companyId, int a, int b, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> ValidatePasscodeAsync(Guid id, string passcode, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SetPasscodeAsync(Guid id, string passcode, bool requireOnOpen, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<CompanyDocument>> GetDocumentsAsync(Guid companyId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<CompanyAuditLog>> GetAuditLogsAsync(Guid companyId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task AddDocumentAsync(CompanyDocument document, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> AttachToCurrentAccountAsync(Guid id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<Company> RegisterOrphanDatabaseAsync(Guid id, string displayName, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}
