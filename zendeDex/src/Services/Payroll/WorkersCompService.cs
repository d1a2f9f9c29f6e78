/*
 * Keeps a per-company catalog of worker's comp class codes, computes the employer premium for one
 * paycheck, and builds a premium report from paychecks. Every method opens and disposes its own
 * database context from the factory, keyed by company id. No state is shared between calls. Saving
 * normalises the key fields. Deleting a code first clears it from any assigned employees. The
 * premium calculation looks up the assigned code through GetClassCodeByIdAsync. The report reads
 * the premium already stored on each paycheck and joins in the class code and employee name.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

/// <summary>
/// Worker's comp: assignable class codes per company and recording / reporting
/// of the employer's WC premium on each paycheck. Class codes are catalog
/// data; the report reads the premium stored on each paycheck.
/// </summary>
public sealed class WorkersCompService : IWorkersCompService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public WorkersCompService(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    /// <summary>
    /// Returns only codes marked Active, sorted by state and then by class code. The results are
    /// untracked, so editing them persists nothing unless they are passed to SaveClassCodeAsync.
    /// </summary>
    public async Task<IReadOnlyList<WorkersCompClassCode>> GetActiveClassCodesAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.WorkersCompClassCodes
            .AsNoTracking()
            .Where(x => x.Active)
            .OrderBy(x => x.StateCode)
            .ThenBy(x => x.ClassCode)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Uses the same ordering as GetActiveClassCodesAsync but includes inactive codes.
    /// </summary>
    public async Task<IReadOnlyList<WorkersCompClassCode>> GetAllClassCodesAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.WorkersCompClassCodes
            .AsNoTracking()
            .OrderBy(x => x.StateCode)
            .ThenBy(x => x.ClassCode)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when the company's context has no code with this id.
    /// </summary>
    public async Task<WorkersCompClassCode?> GetClassCodeByIdAsync(
        Guid companyId,
        Guid id,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.WorkersCompClassCodes
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    public async Task SaveClassCodeAsync(
        Guid companyId,
        WorkersCompClassCode code,
        CancellationToken cancellationToken = default)
    {
        // Normalise keys before saving.
        code.CompanyId = companyId;
        // A blank state defaults to "NC". Otherwise the state is trimmed and upper-cased, so " nc
        // " becomes "NC".
        code.StateCode = string.IsNullOrWhiteSpace(code.StateCode) ? "NC"
            : code.StateCode.Trim().ToUpperInvariant();
        // ClassCode must be non-null here, because it is trimmed without a null check.
        code.ClassCode = code.ClassCode.Trim();
        // A null or empty description falls back to the already-trimmed class code.
        if (string.IsNullOrEmpty(code.Description)) code.Description = code.ClassCode;

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.WorkersCompClassCodes
            .FirstOrDefaultAsync(x => x.Id == code.Id, cancellationToken);
        // The upsert is keyed on code.Id. No match means an insert, and a match means an update.
        if (existing is null)
        {
            db.WorkersCompClassCodes.Add(code);
        }
        else
        {
            // Copies the normalised values onto the tracked row, so the caller's object never
            // becomes tracked by this context.
            db.Entry(existing).CurrentValues.SetValues(code);
        }
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task DeleteClassCodeAsync(
        Guid companyId,
        Guid id,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.WorkersCompClassCodes
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
        // An unknown id is a silent no-op.
        if (existing is null) return;

        // Unassign from any employees first so soft references stay clean.
        var assignedEmployees = await db.Employees
            .Where(e => e.WorkersCompClassCodeId == id)
            .ToListAsync(cancellationToken);
        // Clearing runs in the same context, so the single SaveChangesAsync commits the
        // unassignments and the removal together.
        foreach (var emp in assignedEmployees)
            emp.WorkersCompClassCodeId = null;

        db.WorkersCompClassCodes.Remove(existing);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<(decimal EmployerPremium, Guid? ClassCodeId)> ComputeEmployerPremiumAsync(
        Guid companyId,
        Guid? assignedClassCodeId,
        decimal grossPay,
        CancellationToken cancellationToken = default)
    {
        // A null ClassCodeId in the result always comes with a zero premium. That happens when no
        // code is assigned, gross pay is not positive, or the code is missing, inactive or has no
        // positive rate.
        if (assignedClassCodeId is null || grossPay <= 0m)
            return (0m, null);

        var code = await GetClassCodeByIdAsync(companyId, assignedClassCodeId.Value, cancellationToken);
        if (code is null || !code.Active || code.RatePerHundred <= 0m)
            return (0m, null);

        // RatePerHundred is per $100 of payroll, so divide by 100.
        var premium = Math.Round(grossPay * (code.RatePerHundred / 100m), 2, MidpointRounding.AwayFromZero);
        // For example, gross 1234.56 at rate 2.35 gives 1234.56 × 0.0235 = 29.01216, which rounds
        // to 29.01.
        return (Math.Max(0m, premium), code.Id);
    }

    public async Task<IReadOnlyList<WorkersCompPremiumExportRow>> GetPremiumHistoryAsync(
        Guid companyId,
        DateTime payDateStart,
        DateTime payDateEnd,
        CancellationToken cancellationToken = default)
    {
        // Both bounds are cut to midnight. A PayDate on the end day that carries a time of day
        // later than midnight falls outside the range.
        var start = payDateStart.Date;
        var end = payDateEnd.Date;

        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Voided paychecks and paychecks with no positive stored premium are left out. Rows come
        // ordered by pay date and then by employee.
        var paychecks = await db.Paychecks
            .AsNoTracking()
            .Where(p => !p.IsVoid
                     && p.PayDate >= start
                     && p.PayDate <= end
                     && p.EmployerWorkersCompPremium > 0m)
            .OrderBy(p => p.PayDate)
            .ThenBy(p => p.EmployeeId)
            .ToListAsync(cancellationToken);

        // An empty range returns early and skips both lookups.
        if (paychecks.Count == 0)
            return Array.Empty<WorkersCompPremiumExportRow>();

        // Resolve class codes and employees in two batched lookups so each row
        // carries the readable code and the employee name.
        var classIds = paychecks
            .Select(p => p.WorkersCompClassCodeId)
            .Where(x => x.HasValue)
            .Select(x => x!.Value)
            .Distinct()
            .ToList();

        // This lookup ignores Active, so deactivated codes still label their rows. Deleted codes
        // no longer resolve.
        var codes = await db.WorkersCompClassCodes
            .AsNoTracking()
            .Where(c => classIds.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, cancellationToken);

        var employeeIds = paychecks.Select(p => p.EmployeeId).Distinct().ToList();
        var employees = await db.Employees
            .AsNoTracking()
            .Where(e => employeeIds.Contains(e.Id))
            .ToDictionaryAsync(e => e.Id, e => e.FullName, cancellationToken);

        var rows = new List<WorkersCompPremiumExportRow>(paychecks.Count);
        foreach (var p in paychecks)
        {
            // An employee missing from the lookup is shown by their id string.
            employees.TryGetValue(p.EmployeeId, out var name);
            name ??= p.EmployeeId.ToString();

            // A paycheck with no class code, or with a code that no longer exists, gets blank text
            // fields and a zero rate.
            var state = "";
            var code = "";
            var desc = "";
            var rate = 0m;
            if (p.WorkersCompClassCodeId is { } cid && codes.TryGetValue(cid, out var wc))
            {
                state = wc.StateCode;
                code = wc.ClassCode;
                desc = wc.Description;
                // The rate is the code's current value. EmployerPremium is the amount stored when
                // the paycheck was recorded.
                rate = wc.RatePerHundred;
            }

            rows.Add(new WorkersCompPremiumExportRow(
                PayDate: p.PayDate,
                PeriodStart: p.PeriodStart,
                PeriodEnd: p.PeriodEnd,
                EmployeeName: name,
                EmployeeId: p.EmployeeId,
                StateCode: state,
                ClassCode: code,
                Description: desc,
                GrossPay: p.GrossPay,
                RatePerHundred: rate,
                EmployerPremium: p.EmployerWorkersCompPremium));
        }
        // Rows keep the paycheck order set by the query.
        return rows;
    }
}
