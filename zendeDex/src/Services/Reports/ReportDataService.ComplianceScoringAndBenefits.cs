/*
 * Builds two lists of report rows, each from a per-company database context that _companyDbFactory
 * creates for the call. Compliance scoring reads score history for a date window, newest first.
 * Benefits summary loads contribution transactions, then joins them in memory with enrollments,
 * plans and employees held in dictionaries. Both compare date parts only, so the end day counts in
 * full, and each method disposes its context when it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Analytics;
using zendeDex.Models.Auditing;
using zendeDex.Models.Benefits;
using zendeDex.Models.Banking;
using zendeDex.Models.CostCenters;
using zendeDex.Models.Compliance;
using zendeDex.Models.Documents;
using zendeDex.Models.Geo;
using zendeDex.Models.Integrations;
using zendeDex.Models.Migration;
using zendeDex.Models.Notifications;
using zendeDex.Models.Ota;
using zendeDex.Models.PurchaseOrders;
using zendeDex.Models.Recruitment;
using zendeDex.Models.ServiceProvider;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public async Task<IReadOnlyList<ComplianceScoringRowDto>> GetComplianceScoringAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        // Time of day is dropped on both sides, so a filter that ends in the afternoon still keeps
        // rows calculated later that day. Only the 500 most recent matches are returned.
        var rows = await db.ComplianceScoreHistories.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.CalculatedAtUtc.Date >= start && x.CalculatedAtUtc.Date <= end)
            .OrderByDescending(x => x.CalculatedAtUtc)
            .Take(500)
            .ToListAsync(cancellationToken);
        return rows.Select(x => new ComplianceScoringRowDto(x.CalculatedAtUtc, x.OverallScore, x.PayrollMonth, x.PayrollYear, x.Notes)).ToList();
    }
    public async Task<IReadOnlyList<BenefitsSummaryRowDto>> GetBenefitsSummaryAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var tx = await db.BenefitContributionTransactions.AsNoTracking()
            .Where(t => t.PayDate.Date >= filter.StartDate.Date && t.PayDate.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);
        // Each whole table is loaded as a lookup by id, and ToDictionaryAsync throws if a key
        // repeats.
        var enrollments = await db.EmployeeBenefitEnrollments.AsNoTracking()
            .ToDictionaryAsync(e => e.EnrollmentId, cancellationToken);
        var plans = await db.BenefitPlans.AsNoTracking()
            .ToDictionaryAsync(p => p.BenefitPlanId, cancellationToken);
        var employees = await db.Employees.AsNoTracking()
            .ToDictionaryAsync(e => e.Id, cancellationToken);
        return tx.Select(t =>
        {
            // If the enrollment or its plan is missing, the enrollment id is used as the plan
            // label. If the employee is missing, the employee id is used instead of a name.
            var enrollment = enrollments.GetValueOrDefault(t.EnrollmentId);
            var plan = enrollment != null ? plans.GetValueOrDefault(enrollment.BenefitPlanId) : null;
            var emp = employees.GetValueOrDefault(t.EmployeeId);
            // Trim removes the extra space left when a first or last name is empty.
            var empName = emp != null ? $"{emp.FirstName} {emp.LastName}".Trim() : t.EmployeeId.ToString();
            return new BenefitsSummaryRowDto(empName, plan?.Name ?? t.EnrollmentId.ToString(), t.EmployeeAmount, t.EmployerAmount, t.Total);
        }).OrderBy(x => x.Employee).ThenBy(x => x.Plan).ToList();
    }
}
