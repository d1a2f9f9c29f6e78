using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using System.Collections.Concurrent;
using System.Text.Json;
using zendeDex.Models.Garnishments;
using System.Security.Cryptography;

namespace zendeDex.Services.Reports
{
    public sealed partial class ReportDataService
    {
        /// <summary>
        /// Merges two sources of filing problems into one list, newest first, capped at 500. Dates
        /// compare by calendar day, so the whole end day is included.
        /// </summary>
        public async Task<IReadOnlyList<FilingGateExceptionRowDto>> GetPayrollFilingGateLogRowsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
        {
            var rows = new List<FilingGateExceptionRowDto>();
            var start = filter.StartDate.Date;
            var end = filter.EndDate.Date;

            await using (var ctx = _companyDbFactory.CreateDbContext(companyId))
            {
                var snapshots = await ctx.PayrollTaxComputationSnapshots
                    .AsNoTracking()
                    .Where(x => x.CompanyId == companyId && x.CapturedAtUtc.Date >= start && x.CapturedAtUtc.Date <= end)
                    .OrderByDescending(x => x.CapturedAtUtc)
                    .ToListAsync(cancellationToken);
                // Any status other than "Pass", compared case-insensitively, becomes a warning
                // row, including an empty or null status.
                foreach (var snapshot in snapshots)
                {
                    if (!string.Equals(snapshot.ValidationStatus, "Pass", StringComparison.OrdinalIgnoreCase))
                    {
                        rows.Add(new FilingGateExceptionRowDto(
                            snapshot.CapturedAtUtc,
                            "PayrollTaxSnapshot",
                            "Warning",
                            snapshot.PayrollBatchId.ToString(),
                            $"Snapshot status={snapshot.ValidationStatus}; paycheck={snapshot.PaycheckId}",
                            "Review",
                            ResolveCorrectionTarget("snapshot payroll tax variance")));
                    }
                }
            }

            var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
            // E-file submissions are checked only when the company is found; otherwise the result
            // holds snapshot rows alone.
            if (company is not null)
            {
                // An empty EIN set disables the payer filter below, so every submission in the
                // range is considered, not none.
                var eins = CandidateEins(company).ToHashSet(StringComparer.OrdinalIgnoreCase);
                await using var appDb = await _appDbFactory.CreateDbContextAsync(cancellationToken);
                // The date filter runs in the database, but the EIN and status filters run in
                // memory after all submissions in the range are loaded.
                var submissions = await appDb.EFileSubmissionRecords
                    .AsNoTracking()
                    .Where(x => x.SubmittedUtc.Date >= start && x.SubmittedUtc.Date <= end)
                    .OrderByDescending(x => x.SubmittedUtc)
                    .ToListAsync(cancellationToken);
                foreach (var submission in submissions
                             .Where(x => eins.Count == 0 || eins.Contains(x.PayerEin))
                             .Where(x => x.Status == "Rejected" || x.Status == "Failed" || x.Status == "NeedsCorrection")
                             .ToList())
                {
                    rows.Add(new FilingGateExceptionRowDto(
                        submission.SubmittedUtc,
                        "EFileSubmission",
                        "Critical",
                        $"{submission.Jurisdiction}:{submission.FormType}:{submission.Period}",
                        string.IsNullOrWhiteSpace(submission.ErrorSummary) ? "Submission rejected or failed." : submission.ErrorSummary!,
                        "CorrectAndResubmit",
                        ResolveCorrectionTarget(submission.ErrorSummary)));
                }
            }

            // Sorting happens again after merging because each source was ordered separately; the
            // 500-row cap applies to the combined list.
            return rows.OrderByDescending(x => x.DetectedAtUtc).Take(500).ToList();
        }

        /// <summary>
        /// Builds one row per garnishment transaction in the date range, newest pay date first.
        /// </summary>
        private async Task<IReadOnlyList<GarnishmentSummaryRowDto>> GetGarnishmentSummaryRowsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken)
        {
            await using var ctx = _companyDbFactory.CreateDbContext(companyId);
            var txs = await ctx.GarnishmentTransactions
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && x.PayDate >= filter.StartDate.Date && x.PayDate <= filter.EndDate.Date)
                .ToListAsync(cancellationToken);

            var orderIds = txs.Select(x => x.GarnishmentOrderId).Distinct().ToList();
            var employeeIds = txs.Select(x => x.EmployeeId).Distinct().ToList();

            var orders = await ctx.GarnishmentOrders
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && orderIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.Id, cancellationToken);
            var employees = await ctx.Employees
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && employeeIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.Id, cancellationToken);

            // With an employee key set, transactions whose employee is missing from the lookup are
            // dropped.
            return txs
                .Where(x => string.IsNullOrWhiteSpace(filter.EmployeeKey) || employees.TryGetValue(x.EmployeeId, out var e) && string.Equals(EmployeeKeyOrId(e), filter.EmployeeKey, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.PayDate)
                .Select(x =>
                {
                    // A missing order or employee still yields a row with empty text fields rather
                    // than being skipped.
                    orders.TryGetValue(x.GarnishmentOrderId, out var o);
                    employees.TryGetValue(x.EmployeeId, out var e);
                    return new GarnishmentSummaryRowDto(x.PayDate, e?.FullName ?? string.Empty, EmployeeKeyOrId(e), o?.OrderType ?? string.Empty, o?.CaseNumber, o?.AgencyName, x.TotalDeducted, x.Balance, x.FeeAmount ?? 0m);
                })
                .ToList();
        }
    }
}
