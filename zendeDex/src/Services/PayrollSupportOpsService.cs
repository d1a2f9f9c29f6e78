/*
 * Records payroll support operations in the recovery log and exports a JSON support bundle
 * describing one company's payroll over a period. ExportSupportBundleAsync gathers company
 * details, liabilities, payment history, recent batches, paychecks, audit logs and recovery logs,
 * then writes them as one indented JSON file in the user's Documents folder. After a successful
 * write it calls LogOperationAsync, which serializes the operation details into a payload and
 * sends them to the recovery log service under a "PayrollOps:" source name.
 */
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Recovery;
using zendeDex.Services.Recovery;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services;

public sealed class PayrollSupportOpsService : IPayrollSupportOpsService
{
    private readonly ICompanyService _companyService;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly IPayrollLiabilityService _payrollLiabilityService;
    private readonly IRecoveryLogService _recoveryLogService;

    public PayrollSupportOpsService(
        ICompanyService companyService,
        ICompanyDbContextFactory companyDbFactory,
        ITaxPaymentService taxPaymentService,
        IPayrollLiabilityService payrollLiabilityService,
        IRecoveryLogService recoveryLogService)
    {
        _companyService = companyService;
        _companyDbFactory = companyDbFactory;
        _taxPaymentService = taxPaymentService;
        _payrollLiabilityService = payrollLiabilityService;
        _recoveryLogService = recoveryLogService;
    }

    /// <summary>
    /// The payload carries the caller's context object as given, with a UTC timestamp taken at call
    /// time.
    /// </summary>
    public async Task LogOperationAsync(Guid companyId, string operation, string result, object? context = null, CancellationToken cancellationToken = default)
    {
        var payload = JsonSerializer.Serialize(new
        {
            CompanyId = companyId,
            Operation = operation,
            Result = result,
            TimestampUtc = DateTime.UtcNow,
            Context = context
        });

        // Only a result of "error", in any letter case, is logged as Critical. Any other value,
        // including "failed", is logged as Info.
        var severity = string.Equals(result, "error", StringComparison.OrdinalIgnoreCase)
            ? RecoverySeverity.Critical
            : RecoverySeverity.Info;

        // The source name joins the prefix and the operation, for example
        // "PayrollOps:support_bundle_export" for the bundle export below.
        await _recoveryLogService.WriteAsync($"PayrollOps:{operation}",
            severity,
            payload,
            false,
            false,
            cancellationToken);
    }

    public async Task<string> ExportSupportBundleAsync(Guid companyId, DateTime periodStart, DateTime periodEnd, CancellationToken cancellationToken = default)
    {
        // The company may come back null; the bundle then still exports, with every Company field
        // null.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        var liabilities = await _payrollLiabilityService.GetLiabilitiesAsync(companyId, new DateRange(periodStart, periodEnd), cancellationToken);
        var paymentHistory = await _taxPaymentService.GetPaymentHistoryAsync(companyId, cancellationToken);
        // The context is bound to this company and is disposed when the method returns or throws.
        await using var context = _companyDbFactory.CreateDbContext(companyId);

        // Batches are not filtered by the requested period; only the five most recently created
        // are taken.
        var batches = await context.PayrollBatches.AsNoTracking()
            .OrderByDescending(x => x.CreatedAt)
            .Take(5)
            .ToListAsync(cancellationToken);
        // Only the date parts are compared, so both ends are inclusive: a check paid at 23:59 on
        // periodEnd's date is included. At most the 500 latest are kept.
        var checks = await context.Paychecks.AsNoTracking()
            .Where(x => x.PayDate.Date >= periodStart.Date && x.PayDate.Date <= periodEnd.Date)
            .OrderByDescending(x => x.PayDate)
            .Take(500)
            .ToListAsync(cancellationToken);
        // Audit logs ignore the period and keep the 500 newest by timestamp.
        var auditLogs = await context.EmployeeAuditLogs.AsNoTracking()
            .OrderByDescending(x => x.Timestamp)
            .Take(500)
            .ToListAsync(cancellationToken);
        // This call passes no company id, so the recovery logs are the 500 most recent the service
        // returns.
        var recoveryLogs = await _recoveryLogService.GetRecentAsync(500, cancellationToken);

        // PaymentHistory is capped at 500 entries in memory, in the order the payment service
        // returned them.
        var root = new
        {
            ExportedAt = DateTime.UtcNow,
            Company = new
            {
                company?.Id,
                company?.Name,
                company?.LegalName,
                company?.State,
                company?.DepositFrequency,
                company?.FilingFrequency
            },
            Period = new { Start = periodStart.Date, End = periodEnd.Date },
            PayrollBatches = batches.Select(x => new
            {
                x.BatchId,
                x.Status,
                x.PayPeriodStart,
                x.PayPeriodEnd,
                x.PayDate,
                x.TotalGross,
                x.TotalTaxes,
                x.TotalNet
            }),
            Paychecks = checks.Select(x => new
            {
                x.Id,
                x.EmployeeId,
                x.PeriodStart,
                x.PeriodEnd,
                x.PayDate,
                x.GrossPay,
                x.NetPay,
                x.FederalWithholding,
                x.StateWithholding,
                x.SocialSecurityTax,
                x.MedicareTax,
                x.IsVoid,
                x.IsCorrection,
                x.PayrollBatchId
            }),
            Liabilities = liabilities,
            PaymentHistory = paymentHistory.Take(500),
            AuditLogs = auditLogs.Select(x => new
            {
                x.Id,
                x.EmployeeId,
                x.Action,
                x.ChangedBy,
                x.Timestamp,
                x.Details
            }),
            RecoveryLogs = recoveryLogs
        };

        // CreateDirectory creates any missing folders and does nothing if the path already exists.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "SupportBundles");
        Directory.CreateDirectory(folder);
        // The name holds the company id as 32 hex digits without hyphens, plus the UTC time to the
        // second. Two exports for one company within the same second get the same path, and the
        // later write replaces the file.
        var filePath = Path.Combine(folder, $"payroll_support_{companyId:N}_{DateTime.UtcNow:yyyyMMdd_HHmmss}.json");
        var json = JsonSerializer.Serialize(root, new JsonSerializerOptions { WriteIndented = true });
        await File.WriteAllTextAsync(filePath, json, cancellationToken);
        // The export is logged only after the file is written. If serialization or writing throws,
        // no success entry is recorded.
        await LogOperationAsync(companyId, "support_bundle_export", "success", new { FilePath = filePath }, cancellationToken);
        // Returns the full path of the written file.
        return filePath;
    }
}
