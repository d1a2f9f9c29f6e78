using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Accounting;
using zendeDex.Services.Accounting.Exports;

namespace zendeDex.Services.Accounting;

/// <summary>
/// Builds a batch's journal, hands it to the exporter whose FormatKey was chosen, and records the
/// file in the export history.
/// </summary>
public sealed class PayrollJournalExportService : IPayrollJournalExportService
{
    private readonly IPayrollJournalBuilder _builder;
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;
    private readonly ICompanyService _companyService;
    private readonly IReadOnlyList<IPayrollJournalExporter> _exporters;

    public PayrollJournalExportService(
        IPayrollJournalBuilder builder,
        IDbContextFactory<AppDbContext> appDbFactory,
        ICompanyService companyService,
        IEnumerable<IPayrollJournalExporter> exporters)
    {
        _builder = builder;
        _appDbFactory = appDbFactory;
        _companyService = companyService;
        // The exporter list is copied once, so Formats lists the keys in registration order.
        _exporters = exporters.ToList();
    }

    public IReadOnlyList<string> Formats => _exporters.Select(x => x.FormatKey).ToList();

    public async Task<string> ExportAsync(
        Guid companyId,
        Guid payrollBatchId,
        AccountingBasis basis,
        string formatKey,
        string outputDirectory,
        CancellationToken cancellationToken = default)
    {
        // The key is matched ignoring case, and when two exporters share a key, the first
        // registered wins.
        var exporter = _exporters.FirstOrDefault(x => string.Equals(x.FormatKey, formatKey, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Unknown export format '{formatKey}'.");

        var entries = await _builder.BuildAsync(companyId, payrollBatchId, basis, cancellationToken);
        // The file is written before the history row is saved, so a failed save leaves the file on
        // disk with no history or export audit entry.
        var filePath = await exporter.ExportAsync(companyId, payrollBatchId, entries, outputDirectory, cancellationToken);

        await using (var db = await _appDbFactory.CreateDbContextAsync(cancellationToken))
        {
            db.PayrollExportHistory.Add(new PayrollExportHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                PayrollBatchId = payrollBatchId,
                ExportFormat = exporter.FormatKey,
                FilePath = filePath,
                ExportedAt = DateTime.Now,
                ExportedBy = Environment.UserName,
                EntryCount = entries.Count
            });
            await db.SaveChangesAsync(cancellationToken);
        }

        await _companyService.AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "PayrollJournalExported",
            ChangedBy = Environment.UserName,
            Details = $"Exported payroll journal for batch {payrollBatchId} as {exporter.FormatKey} ({entries.Count} entries, {basis}) to {filePath}."
        }, cancellationToken);

        return filePath;
    }

    /// <summary>
    /// Newest export first.
    /// </summary>
    public async Task<IReadOnlyList<PayrollExportHistory>> GetExportHistoryAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        return await db.PayrollExportHistory.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.ExportedAt)
            .ToListAsync(cancellationToken);
    }
}
