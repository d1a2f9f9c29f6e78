/*
 * Records employee work shifts in a per-company database, covering clock-in and clock-out, break
 * and lunch timing, manual corrections, approval or rejection, and an offline-sync flag. Each
 * public method builds its own context from the factory for the given company id and disposes it
 * when done. An employee's shift is "open" while its entry has a null ClockOut, and clock-out,
 * break and lunch calls all find it that way. Break and lunch starts are recorded on the open
 * entry as named markers, then read, converted to minutes and removed when they end. Closing or
 * editing an entry splits its hours into regular and overtime in ApplyHourBreakdownAsync.
 * Approving a PTO or Sick entry then charges its regular hours to the employee's leave balances.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.TimeTracking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.TimeTracking;

/// <summary>
/// The service keeps no state beyond its injected dependencies, and every call opens a fresh
/// context, so entities it returns are no longer tracked once the method ends.
/// </summary>
public sealed class TimeTrackingService : ITimeTrackingService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IOvertimeCalculationService _overtimeCalculationService;
    private readonly IEmployeeService _employeeService;

    public TimeTrackingService(
        ICompanyDbContextFactory companyDbFactory,
        IOvertimeCalculationService overtimeCalculationService,
        IEmployeeService employeeService)
    {
        _companyDbFactory = companyDbFactory;
        _overtimeCalculationService = overtimeCalculationService;
        _employeeService = employeeService;
    }

    /// <summary>
    /// Both bounds are inclusive and only ClockIn is tested, so a shift that started before from is
    /// left out even if it ended inside the range.
    /// </summary>
    public async Task<IReadOnlyList<TimeEntry>> GetByEmployeeAsync(Guid companyId, Guid employeeId, DateTime from, DateTime to, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.TimeEntries
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId && x.ClockIn >= from && x.ClockIn <= to)
            .OrderBy(x => x.ClockIn)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns pending entries for every employee of the company, with the oldest clock-in first.
    /// </summary>
    public async Task<IReadOnlyList<TimeEntry>> GetPendingApprovalsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.TimeEntries
            .AsNoTracking()
            .Where(x => x.Status == TimeEntryStatus.Pending)
            .OrderBy(x => x.ClockIn)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// If more than one open entry exists, the one with the latest ClockIn is returned.
    /// </summary>
    public async Task<TimeEntry?> GetOpenShiftAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.TimeEntries
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId && x.ClockOut == null)
            .OrderByDescending(x => x.ClockIn)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Calling this twice is harmless: when a shift is already open, that entry is returned and the
    /// given storeId and notes are ignored.
    /// </summary>
    public async Task<TimeEntry> ClockInAsync(Guid companyId, Guid employeeId, string storeId, string? notes = null, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // When the company has no settings row, defaults are saved here so later reads, such as
        // the hour breakdown, find the same values.
        var settings = await db.TimeTrackingSettings.FirstOrDefaultAsync(cancellationToken) ?? new TimeTrackingSettings();
        var existing = await db.TimeTrackingSettings.AnyAsync(cancellationToken);
        if (!existing)
        {
            db.TimeTrackingSettings.Add(settings);
            await db.SaveChangesAsync(cancellationToken);
        }

        // Any open entry for the employee counts here, and no ordering is applied.
        var existingOpen = await db.TimeEntries
            .FirstOrDefaultAsync(x => x.EmployeeId == employeeId && x.ClockOut == null, cancellationToken);

        if (existingOpen is not null)
            return existingOpen;

        // Break and lunch flags are copied from settings at clock-in, so later settings changes
        // leave this shift's deductions alone. A blank storeId becomes "Main", and "  S1 " becomes
        // "S1".
        var entry = new TimeEntry
        {
            EntryId = Guid.NewGuid(),
            EmployeeId = employeeId,
            StoreId = string.IsNullOrWhiteSpace(storeId) ? "Main" : storeId.Trim(),
            ClockIn = DateTime.UtcNow,
            Notes = notes,
            IsBreakPaid = settings.BreakPaidByDefault,
            AutoDeductBreak = settings.AutoDeductBreak,
            AutoDeductLunch = settings.AutoDeductLunch,
            Status = TimeEntryStatus.Pending,
            IsSynced = true
        };

        db.TimeEntries.Add(entry);
        await db.SaveChangesAsync(cancellationToken);

        return entry;
    }

    /// <summary>
    /// Returns null when the employee has no open shift. New notes are appended after a space, so
    /// "late start" plus "left early" becomes "late start left early".
    /// </summary>
    public async Task<TimeEntry?> ClockOutAsync(Guid companyId, Guid employeeId, string? notes = null, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var entry = await db.TimeEntries
            .FirstOrDefaultAsync(x => x.EmployeeId == employeeId && x.ClockOut == null, cancellationToken);

        if (entry is null)
            return null;

        entry.ClockOut = DateTime.UtcNow;
        if (!string.IsNullOrWhiteSpace(notes))
            entry.Notes = string.IsNullOrWhiteSpace(entry.Notes) ? notes.Trim() : $"{entry.Notes} {notes.Trim()}";

        // ClockOut is set first so the breakdown measures up to it rather than to the current
        // time, and both are stored by the single save that follows.
        await ApplyHourBreakdownAsync(db, entry, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);

        return entry;
    }

    /// <summary>
    /// Does nothing when the employee has no open shift.
    /// </summary>
    public async Task StartBreakAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await TouchSessionMomentAsync(companyId, employeeId, "BreakStartUtc", cancellationToken);
    }

    public async Task EndBreakAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var entry = await db.TimeEntries.FirstOrDefaultAsync(x => x.EmployeeId == employeeId && x.ClockOut == null, cancellationToken);
        if (entry is null)
            return;

        // Without a start marker there is no running break, so this call does nothing. A second
        // EndBreak after the marker is removed is therefore harmless.
        var start = entry.NotesMarkerToDate("BreakStartUtc");
        if (start is null)
            return;

        // Elapsed time is floored at zero, and the cast truncates, so a break of 14.9 minutes adds
        // 14.
        var minutes = Math.Max(0, (DateTime.UtcNow - start.Value).TotalMinutes);
        entry.BreakMinutes += (int)minutes;
        entry.RemoveMarker("BreakStartUtc");
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task StartLunchAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await TouchSessionMomentAsync(companyId, employeeId, "LunchStartUtc", cancellationToken);
    }

    /// <summary>
    /// Works the same way as EndBreakAsync, but uses the lunch marker and adds to LunchMinutes.
    /// </summary>
    public async Task EndLunchAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var entry = await db.TimeEntries.FirstOrDefaultAsync(x => x.EmployeeId == employeeId && x.ClockOut == null, cancellationToken);
        if (entry is null)
            return;

        var start = entry.NotesMarkerToDate("LunchStartUtc");
        if (start is null)
            return;

        var minutes = Math.Max(0, (DateTime.UtcNow - start.Value).TotalMinutes);
        entry.LunchMinutes += (int)minutes;
        entry.RemoveMarker("LunchStartUtc");
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Creates or updates an entry, matched by EntryId. A new entry keeps whatever Status and break
    /// flags the caller set. The audit log is written only after the entry is saved, so if logging
    /// fails the entry change still stands.
    /// </summary>
    public async Task<TimeEntry> AddOrUpdateEntryAsync(Guid companyId, TimeEntry entry, string changedBy, string reason, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.TimeEntries.FirstOrDefaultAsync(x => x.EntryId == entry.EntryId, cancellationToken);

        if (existing is null)
        {
            // An empty id gets a new Guid, and a caller-supplied id that isn't in the database is
            // kept as given.
            entry.EntryId = entry.EntryId == Guid.Empty ? Guid.NewGuid() : entry.EntryId;
            entry.UpdatedAt = DateTime.UtcNow;
            await ApplyHourBreakdownAsync(db, entry, cancellationToken);
            db.TimeEntries.Add(entry);
            await db.SaveChangesAsync(cancellationToken);

            await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
            {
                Id = Guid.NewGuid(),
                EmployeeId = entry.EmployeeId,
                Action = "TimesheetCorrection",
                ChangedBy = changedBy,
                Details = $"Created manual time entry ({entry.ClockIn:g} - {entry.ClockOut:g}). Reason: {reason}"
            }, cancellationToken);

            return entry;
        }

        // Only these fields are copied. EmployeeId, Status, approval fields and the break flags
        // keep their stored values, so editing an approved entry leaves it approved.
        existing.ClockIn = entry.ClockIn;
        existing.ClockOut = entry.ClockOut;
        existing.StoreId = entry.StoreId;
        existing.BreakMinutes = entry.BreakMinutes;
        existing.LunchMinutes = entry.LunchMinutes;
        existing.Notes = entry.Notes;
        existing.EntryType = entry.EntryType;
        existing.IsSynced = entry.IsSynced;
        existing.UpdatedAt = DateTime.UtcNow;

        await ApplyHourBreakdownAsync(db, existing, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);

        await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = existing.EmployeeId,
            Action = "TimesheetCorrection",
            ChangedBy = changedBy,
            Details = $"Updated time entry {existing.EntryId}. Reason: {reason}"
        }, cancellationToken);

        return existing;
    }

    /// <summary>
    /// The status is still saved when the entry was already approved. The wasApproved check stops a
    /// second approval from charging leave twice or adding a second performance note.
    /// </summary>
    public async Task ApproveAsync(Guid companyId, Guid entryId, string approvedBy, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var entry = await db.TimeEntries.FirstOrDefaultAsync(x => x.EntryId == entryId, cancellationToken);
        if (entry is null)
            return;

        var wasApproved = entry.Status == TimeEntryStatus.Approved;
        entry.Status = TimeEntryStatus.Approved;
        entry.ApprovedBy = approvedBy;
        entry.ApprovedAt = DateTime.UtcNow;
        entry.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);

        // Apply to leave balances if PTO or Sick
        if (!wasApproved && (entry.EntryType == TimeEntryType.PTO || entry.EntryType == TimeEntryType.Sick))
        {
            // Both remaining balances are recalculated whichever type changed. For example, with
            // PTOAccrued 40, PTOTaken 8 and an 8-hour entry, PTOTaken becomes 16 and PTORemaining
            // becomes 24.
            var balances = await _employeeService.GetLeaveBalancesAsync(companyId, entry.EmployeeId, cancellationToken);
            if (entry.EntryType == TimeEntryType.PTO)
                balances.PTOTaken += entry.RegularHours;
            else
                balances.SickTaken += entry.RegularHours;

            balances.PTORemaining = balances.PTOAccrued - balances.PTOTaken;
            balances.SickRemaining = balances.SickAccrued - balances.SickTaken;

            await _employeeService.SaveLeaveBalancesAsync(companyId, balances, cancellationToken);
        }

        // Create performance note if overtime is 2 hours or more
        if (!wasApproved && entry.OvertimeHours >= 2)
        {
            await _employeeService.AddPerformanceNoteAsync(companyId, new EmployeePerformanceNote
            {
                NoteId = Guid.NewGuid(),
                EmployeeId = entry.EmployeeId,
                Date = DateTime.UtcNow,
                EnteredBy = "TimeTracking",
                Category = EmployeePerformanceCategory.Attendance,
                NoteText = $"Shift approved with {entry.OvertimeHours:N2} overtime hours at store {entry.StoreId}."
            }, cancellationToken);
        }
    }

    /// <summary>
    /// The rejecter is stored in the approval fields. Trim tidies the note when there were no
    /// earlier notes, so "late" alone becomes "Rejected: late".
    /// </summary>
    public async Task RejectAsync(Guid companyId, Guid entryId, string approvedBy, string? note, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var entry = await db.TimeEntries.FirstOrDefaultAsync(x => x.EntryId == entryId, cancellationToken);
        if (entry is null)
            return;

        entry.Status = TimeEntryStatus.Rejected;
        entry.ApprovedBy = approvedBy;
        entry.ApprovedAt = DateTime.UtcNow;
        entry.Notes = string.IsNullOrWhiteSpace(note) ? entry.Notes : $"{entry.Notes} Rejected: {note}".Trim();
        entry.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Marks every unsynced entry as synced and saves them all at once, with no other processing.
    /// </summary>
    public async Task SyncOfflineAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var entries = await db.TimeEntries
            .Where(x => !x.IsSynced)
            .ToListAsync(cancellationToken);

        foreach (var entry in entries)
            entry.IsSynced = true;

        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// When the company has no settings row, a default instance is returned but not saved, unlike
    /// in ClockInAsync.
    /// </summary>
    public async Task<TimeTrackingSettings> GetSettingsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var settings = await db.TimeTrackingSettings.AsNoTracking().FirstOrDefaultAsync(cancellationToken);
        return settings ?? new TimeTrackingSettings();
    }

    /// <summary>
    /// Measures up to now while the entry is still open. A paid break is never deducted. The
    /// automatic deductions apply only when no minutes were recorded: 15 minutes for an unpaid
    /// break and 30 for lunch. For example, a shift from 9:00 to 17:30 with both auto-deductions on
    /// and an unpaid break gives 8.5 − 0.25 − 0.5 = 7.75 net hours.
    /// </summary>
    private async Task ApplyHourBreakdownAsync(CompanyDbContext db, TimeEntry entry, CancellationToken cancellationToken)
    {
        var settings = await db.TimeTrackingSettings.FirstOrDefaultAsync(cancellationToken) ?? new TimeTrackingSettings();
        var clockOut = entry.ClockOut ?? DateTime.UtcNow;

        var totalHoursRaw = Math.Max(0m, (decimal)(clockOut - entry.ClockIn).TotalHours);
        var breakHours = entry.IsBreakPaid ? 0m : entry.BreakMinutes / 60m;
        var lunchHours = entry.LunchMinutes / 60m;

        if (entry.AutoDeductBreak && entry.BreakMinutes == 0)
            breakHours = entry.IsBreakPaid ? 0m : 0.25m;

        if (entry.AutoDeductLunch && entry.LunchMinutes == 0)
            lunchHours = 0.5m;

        var netHours = Math.Max(0m, totalHoursRaw - breakHours - lunchHours);

        // PTO, Sick and Holiday entries count all their net hours as regular, rounded to 2 places,
        // with no overtime.
        if (entry.EntryType is TimeEntryType.PTO or TimeEntryType.Sick or TimeEntryType.Holiday)
        {
            entry.RegularHours = decimal.Round(netHours, 2);
            entry.OvertimeHours = 0m;
            return;
        }

        // The week begins at midnight on the Sunday on or before ClockIn, since Sunday's DayOfWeek
        // is 0; a Wednesday clock-in goes back 3 days. Earlier hours include this employee's
        // non-rejected entries from that week, pending ones too. Entries later in the week are not
        // recalculated here.
        var weekStart = entry.ClockIn.Date.AddDays(-(int)entry.ClockIn.DayOfWeek);
        var workedExisting = await db.TimeEntries
            .AsNoTracking()
            .Where(x => x.EmployeeId == entry.EmployeeId && x.EntryId != entry.EntryId && x.ClockIn >= weekStart && x.ClockIn < entry.ClockIn && x.Status != TimeEntryStatus.Rejected)
            .SumAsync(x => x.RegularHours + x.OvertimeHours, cancellationToken);

        // The overtime service receives this shift's net hours, the week's earlier hours and the
        // settings, and returns the regular and overtime split that is stored on the entry.
        var calc = _overtimeCalculationService.Calculate(netHours, workedExisting, settings);
        entry.RegularHours = calc.RegularHours;
        entry.OvertimeHours = calc.OvertimeHours;
    }

    /// <summary>
    /// Shared by StartBreakAsync and StartLunchAsync; it sets the named marker to the current UTC
    /// time, and does nothing when there is no open shift.
    /// </summary>
    private async Task TouchSessionMomentAsync(Guid companyId, Guid employeeId, string markerName, CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var entry = await db.TimeEntries.FirstOrDefaultAsync(x => x.EmployeeId == employeeId && x.ClockOut == null, cancellationToken);
        if (entry is null)
            return;

        entry.SetMarker(markerName, DateTime.UtcNow);
        await db.SaveChangesAsync(cancellationToken);
    }
}
