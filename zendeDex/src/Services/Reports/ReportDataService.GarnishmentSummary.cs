/*
 * Builds garnishment summary report rows for one company by loading transactions within the
 * filter's date range, joining each in memory to its order and employee by id, filling
 * placeholders for missing data, and sorting rows by employee name.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Garnishments;
using zendeDex.Models.TimeTracking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
	public async Task<IReadOnlyList<GarnishmentSummaryRowDto>> GetGarnishmentSummaryAsync(
	ReportFilter filter,
	Guid companyId,
	CancellationToken cancellationToken = default)
	{
		await using var db = _companyDbFactory.CreateDbContext(companyId);

		// Comparing .Date on both sides makes the range inclusive of whole days, so a transaction
		// at any time on EndDate is kept.
		var transactions = await db.GarnishmentTransactions
			.AsNoTracking()
			.Where(t =>
				t.Timestamp.Date >= filter.StartDate.Date &&
				t.Timestamp.Date <= filter.EndDate.Date)
			.ToListAsync(cancellationToken);

		var orders = await db.GarnishmentOrders
			.AsNoTracking()
			.ToDictionaryAsync(o => o.Id, cancellationToken);

		var employees = await db.Employees
			.AsNoTracking()
			.ToDictionaryAsync(e => e.Id, cancellationToken);

		return transactions
			.Select(t =>
			{
				// A missing order leaves order null, giving an empty case number and type; a
				// missing employee yields "Employee " followed by the id.
				orders.TryGetValue(t.GarnishmentOrderId, out var order);
				employees.TryGetValue(t.EmployeeId, out var employee);

				return new GarnishmentSummaryRowDto
				{
					Date = t.Timestamp,
					Employee = employee?.Name ?? $"Employee {t.EmployeeId}",
					CaseNumber = order?.CaseNumber ?? string.Empty,
					DeductionType = order?.GarnishmentType ?? string.Empty,
					ShortfallReason = string.IsNullOrWhiteSpace(t.ShortfallReason)
						? "None"
						: t.ShortfallReason,
					ShortfallAmount = t.ShortfallAmount,
					CreatedByUser = string.IsNullOrWhiteSpace(t.CreatedBy)
						? "Unknown"
						: t.CreatedBy
				};
			})
			.OrderBy(x => x.Employee)
			.ToList();
	}
}
