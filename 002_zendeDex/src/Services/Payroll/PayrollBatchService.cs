using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IEmployeeService _employeeService;
    private readonly ITaxTableReader? _taxTableReader;
    private readonly ICompanyService? _companyService;

    public PayrollBatchService(
        ICompanyDbContextFactory companyDbFactory,
        IEmployeeService employeeService,
        ITaxTableReader? taxTableReader = null,
        ICompanyService? companyService = null)
    {
        _companyDbFactory = companyDbFactory;
        _employeeService = employeeService;
        _taxTableReader = taxTableReader;
        _companyService = companyService;
    }

    // ─── U.1 — Draft save ────────────────────────────────────────────────────

    public async Task<PayrollBatch> SaveDraftAsync(
        Guid companyId,
        PayrollBatch batch,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var existing = await db.PayrollBatches
            .FirstOrDefaultAsync(x => x.Id == batch.Id, cancellationToken);

        // A matching id updates the header fields only. Status, totals and the approval stamps are
        // never changed here.
        if (existing != null)
        {
            // Update header fields; do NOT archive prior checks here
            // (archival happens only at FinalizeBatchAsync)
            existing.PayDate = batch.PayDate;
            existing.PeriodFrom = batch.PeriodFrom;
            existing.PeriodTo = batch.PeriodTo;
            existing.VoucherNumber = batch.VoucherNumber;
            existing.IncludeQuarterlyPrint = batch.IncludeQuarterlyPrint;
            existing.CalendarQuarter = batch.CalendarQuarter;
            existing.CalendarYear = batch.CalendarYear;
            existing.Notes = batch.Notes;
            existing.ImportSourceFileName = batch.ImportSourceFileName;
            existing.ImportedBy = batch.ImportedBy;
            existing.ImportedOnUtc = batch.ImportedOnUtc;
            existing.UpdatedOnUtc = DateTime.UtcNow;

            db.PayrollBatches.Update(existing);
        }
        else
        {
            // A new batch is always bound to the given company, whatever CompanyId the caller set.
            batch.CompanyId = companyId;
            batch.CreatedOnUtc = DateTime.UtcNow;
            await db.PayrollBatches.AddAsync(batch, cancellationToken);
        }

        await db.SaveChangesAsync(cancellationToken);
        // On an update, this returns the caller's object, not the tracked row, so it lacks
        // CompanyId and CreatedOnUtc.
        return batch;
    }

    // ─── U.6 — Draft cancel ──────────────────────────────────────────────────

    public async Task DeleteDraftAsync(
        Guid companyId,
        Guid payrollBatchId,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var batch = await db.PayrollBatches
            .FirstOrDefaultAsync(x => x.Id == payrollBatchId, cancellationToken)
            ?? throw new KeyNotFoundException("Payroll batch not found.");

        // Only Draft batches can be removed. Reviewed or later batches are rejected before
        // anything is deleted.
        if (batch.Status != PayrollBatchStatus.Draft)
            throw new InvalidOperationException(
                $"Cannot delete batch '{payrollBatchId}' with status '{batch.Status}'. Only Draft batches may be deleted.");

        // Hard delete: let FK ON DELETE CASCADE handle child rows
        db.PayrollBatches.Remove(batch);
        await db.SaveChangesAsync(cancellationToken);
    }

    // ─── U.2 — Mark Reviewed ─────────────────────────────────────────────────

    public async Task<PayrollBatch> MarkReviewedAsync(
        Guid companyId,
        Guid payrollBatchId,
        string? reviewedBy,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var batch = await db.PayrollBatches
            .FirstOrDefaultAsync(x => x.Id == payrollBatchId, cancellationToken)
            ?? throw new KeyNotFoundException("Payroll batch not found.");

        // Status moves only Draft, then Reviewed, then Approved, then Locked. Each step requires
        // the exact prior status, so no step can be skipped or repeated.
        if (batch.Status != PayrollBatchStatus.Draft)
            throw new InvalidOperationException(
                $"Mark Reviewed requires batch status Draft. Current status: {batch.Status}.");

        batch.Status = PayrollBatchStatus.Reviewed;
        batch.ReviewedBy = reviewedBy;
        batch.ReviewedOnUtc = DateTime.UtcNow;
        batch.UpdatedOnUtc = DateTime.UtcNow;

        await db.SaveChangesAsync(cancellationToken);
        return batch;
    }

    // ─── U.3 — Approve ───────────────────────────────────────────────────────

    public async Task<PayrollBatch> ApproveBatchAsync(
        Guid companyId,
        Guid payrollBatchId,
        string? approvedBy,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var batch = await db.PayrollBatches
            .FirstOrDefaultAsync(x => x.Id == payrollBatchId, cancellationToken)
            ?? throw new KeyNotFoundException("Payroll batch not found.");

        if (batch.Status != PayrollBatchStatus.Reviewed)
            throw new InvalidOperationException(
                $"Approve Batch requires batch status Reviewed. Current status: {batch.Status}.");

        batch.Status = PayrollBatchStatus.Approved;
        batch.ApprovedBy = approvedBy;
        batch.ApprovedOnUtc = DateTime.UtcNow;
        batch.UpdatedOnUtc = DateTime.UtcNow;

        await db.SaveChangesAsync(cancellationToken);
        return batch;
    }

    // ─── U.4 — Lock Period ───────────────────────────────────────────────────

    public async Task<PayrollBatch> LockPayrollPeriodAsync(
        Guid companyId,
        Guid payrollBatchId,
        string? lockedBy,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var batch = await db.PayrollBatches
            .FirstOrDefaultAsync(x => x.Id == payrollBatchId, cancellationToken)
            ?? throw new KeyNotFoundException("Payroll batch not found.");

        if (batch.Status != PayrollBatchStatus.Approved)
            throw new InvalidOperationException(
                $"Lock Payroll Period requires batch status Approved. Current status: {batch.Status}.");

        batch.Status = PayrollBatchStatus.Locked;
        batch.LockedBy = lockedBy;
        batch.LockedOnUtc = DateTime.UtcNow;
        batch.UpdatedOnUtc = DateTime.UtcNow;

        await db.SaveChangesAsync(cancellationToken);
        return batch;
    }

    // ─── U.5 — Finalize (archive checks) ─────────────────────────────────────

    public async Task<PayrollBatch> FinalizeBatchAsync(
        Guid companyId,
        PayrollBatch batch,
        IReadOnlyList<Paycheck> paychecks,
        string? changedBy,
        bool requireApproval = true,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        // The approval check is skipped for a batch with an empty id. A missing row is reported as
        // Draft.
        if (requireApproval && batch.Id != Guid.Empty)
        {
            var existing = await db.PayrollBatches
                .FirstOrDefaultAsync(x => x.Id == batch.Id, cancellationToken);

            if (existing?.Status != PayrollBatchStatus.Approved)
                throw new InvalidOperationException(
                    $"Finalize requires batch status Approved. Current status: {existing?.Status ?? PayrollBatchStatus.Draft}.");
        }

        // Archive all current non-superseded paychecks for this company
        var existingChecks = await db.Paychecks
            .Where(x => !x.IsSupersededByNewBatch)
            .ToListAsync(cancellationToken);

        foreach (var prior in existingChecks)
        {
            prior.IsSupersededByNewBatch = true;
            // Prior checks point at the new batch id, even if that batch row does not exist.
            prior.SupersededByBatchId = batch.Id;
            db.Paychecks.Update(prior);
        }

        // Attach new checks to this batch and clear the archived flag
        foreach (var check in paychecks)
        {
            check.CompanyId = companyId;
            check.PayrollBatchId = batch.Id;
            check.IsSupersededByNewBatch = false;
            check.SupersededByBatchId = null;
        }

        // Update the batch record
        var existing2 = await db.PayrollBatches
            .FirstOrDefaultAsync(x => x.Id == batch.Id, cancellationToken);

        // When the batch row is not found, only the archival above is saved and the batch status
        // stays unchanged.
        if (existing2 != null)
        {
            existing2.Status = PayrollBatchStatus.Finalized;
            existing2.FinalizedBy = changedBy;
            existing2.FinalizedOnUtc = DateTime.UtcNow;
            existing2.FinalizedImportCode = batch.FinalizedImportCode;
            existing2.TotalGross = batch.TotalGross;
            existing2.TotalNet = batch.TotalNet;
            existing2.TotalEmployerTax = batch.TotalEmployerTax;
            existing2.TotalDirectDeposit = batch.TotalDirectDeposit;
            existing2.UpdatedOnUtc = DateTime.UtcNow;
            db.PayrollBatches.Update(existing2);
        }

        await db.SaveChangesAsync(cancellationToken);
        // This returns the caller's object, which has none of the finalized fields set on it.
        return batch;
    }

    // ─── U.7 — Batch list ────────────────────────────────────────────────────

    public async Task<IReadOnlyList<PayrollBatch>> GetBatchesAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        return await db.PayrollBatches
            .AsNoTracking()
            .OrderByDescending(x => x.PayDate)
            .ToListAsync(cancellationToken);
    }

    // ─── U.8 — Single batch load ─────────────────────────────────────────────

    public async Task<PayrollBatch?> GetBatchByIdAsync(
        Guid companyId,
        Guid payrollBatchId,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        return await db.PayrollBatches
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == payrollBatchId, cancellationToken);
    }

    public async Task<IReadOnlyList<PrintedCheckHistory>> GetPrintedChecksAsync(
        Guid companyId,
        Guid? payrollBatchId = null,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var query = db.PrintedCheckHistories
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId);

        if (payrollBatchId.HasValue)
            query = query.Where(x => x.PayrollBatchId == payrollBatchId.Value);

        return await query
            .OrderByDescending(x => x.PrintedOnUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<PrintedPayStubHistory>> GetPrintedPayStubsAsync(
        Guid companyId,
        Guid? payrollBatchId = null,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var query = db.PrintedPayStubHistories
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId);

        if (payrollBatchId.HasValue)
            query = query.Where(x => x.PayrollBatchId == payrollBatchId.Value);

        return await query
            .OrderByDescending(x => x.PrintedOnUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task RecordBatchPrintedAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<Paycheck> checks,
        CancellationToken cancellationToken = default)
    {
        // An empty list returns before a database context is opened, so no history rows are
        // written.
        if (checks.Count == 0) return;

        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        foreach (var check in checks)
        {
            await db.PrintedCheckHistories.AddAsync(new PrintedCheckHistory
            {
                CompanyId = companyId,
                PayrollBatchId = payrollBatchId,
                PaycheckId = check.Id,
                EmployeeId = check.EmployeeId,
                EmployeeNumber = check.EmployeeNumberSnapshot,
                EmployeeName = check.GetSafeEmployeeName(),
                CheckNumber = ResolveCheckNumberSnapshot(check),
                PayDate = check.PayDate,
                NetAmount = check.NetAmount,
                PrintMode = EffectiveCheckPrintMode(check),
                PrintedOnUtc = DateTime.UtcNow
            }, cancellationToken);
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task RecordPayStubPrintedAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<Paycheck> stubs,
        string layout,
        CancellationToken cancellationToken = default)
    {
        if (stubs.Count == 0) return;

        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        foreach (var stub in stubs)
        {
            await db.PrintedPayStubHistories.AddAsync(new PrintedPayStubHistory
            {
                CompanyId = companyId,
                PayrollBatchId = payrollBatchId,
                PaycheckId = stub.Id,
                EmployeeId = stub.EmployeeId,
                EmployeeNumber = stub.EmployeeNumberSnapshot,
                EmployeeName = stub.GetSafeEmployeeName(),
                PayDate = stub.PayDate,
                NetAmount = stub.NetAmount,
                Layout = string.IsNullOrWhiteSpace(layout) ? "Classic" : layout,
                PrintedOnUtc = DateTime.UtcNow
            }, cancellationToken);
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    private static string? ResolveCheckNumberSnapshot(Paycheck check)
    {
        if (!string.IsNullOrWhiteSpace(check.CheckNumberSnapshot))
            return check.CheckNumberSnapshot;

        // Without a stored snapshot, only direct deposit gets a label. Other modes store a null
        // check number.
        return check.PrintMode switch
        {
            CheckPrintMode.DirectDeposit => "Direct Deposit",
            _ => null
        };
    }

    private static CheckPrintMode EffectiveCheckPrintMode(Paycheck check)
    {
        // An Unknown mode falls back to the disbursement type. Anything other than direct deposit
        // counts as a printed check.
        if (check.PrintMode != CheckPrintMode.Unknown)
            return check.PrintMode;

        return check.DisbursementType == PayDisbursementType.DirectDeposit
            ? CheckPrintMode.DirectDeposit
            : CheckPrintMode.PrintedCheck;
    }

    // ─── V.4 — Void / Reprint ────────────────────────────────────────────────

    public async Task MarkCheckVoidAsync(
        Guid companyId,
        Guid checkId,
        string? changedBy,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var check = await db.Paychecks
            .FirstOrDefaultAsync(x => x.Id == checkId, cancellationToken)
            ?? throw new KeyNotFoundException("Paycheck not found.");

        if (check.IsVoid)
            throw new InvalidOperationException("Check is already void.");

        check.IsVoid = true;
        check.VoidedOnUtc = DateTime.UtcNow;
        check.VoidedBy = changedBy;
        // The amount paid is reduced by net and floored at zero. Example: paid 500, net 500 gives
        // 0.
        check.AmountPaid = Math.Max(0m, check.AmountPaid - check.NetAmount);

        // The 0.005 tolerance treats sub-cent leftovers as fully reversed. Only the Printed,
        // PartiallyPaid and Paid statuses move to Voided.
        if (check.AmountPaid <= 0.005m && check.PaymentStatus is
            PaycheckPaymentStatus.Printed or PaycheckPaymentStatus.PartiallyPaid or PaycheckPaymentStatus.Paid)
        {
            check.PaymentStatus = PaycheckPaymentStatus.Voided;
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task RevertCheckVoidAsync(
        Guid companyId,
        Guid checkId,
        string? changedBy,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var check = await db.Paychecks
            .FirstOrDefaultAsync(x => x.Id == checkId, cancellationToken)
            ?? throw new KeyNotFoundException("Paycheck not found.");

        if (!check.IsVoid)
            throw new InvalidOperationException("Check is not void.");

        check.IsVoid = false;
        check.VoidedOnUtc = null;
        // The reverting user is stored in VoidedBy even though the void itself is cleared.
        check.VoidedBy = changedBy;

        // The status is restored from the print count, since the status held before the void is
        // not kept. AmountPaid stays as it was after the void.
        if (check.PaymentStatus == PaycheckPaymentStatus.Voided)
        {
            check.PaymentStatus = check.PrintCount > 0
                ? PaycheckPaymentStatus.Printed
                : PaycheckPaymentStatus.NotPrinted;
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task MarkCheckReprintedAsync(
        Guid companyId,
        Guid checkId,
        string? changedBy,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var check = await db.Paychecks
            .FirstOrDefaultAsync(x => x.Id == checkId, cancellationToken)
            ?? throw new KeyNotFoundException("Paycheck not found.");

        // The print count is incremented even on a voided check. Only NotPrinted moves to Printed.
        check.PrintCount++;
        check.LastPrintedOnUtc = DateTime.UtcNow;

        if (check.PaymentStatus == PaycheckPaymentStatus.NotPrinted)
            check.PaymentStatus = PaycheckPaymentStatus.Printed;

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task MarkPayStubReprintedAsync(
        Guid companyId,
        Guid paycheckId,
        string? changedBy,
        CancellationToken cancellationToken = default)
    {
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        var check = await db.Paychecks
            .FirstOrDefaultAsync(x => x.Id == paycheckId, cancellationToken)
            ?? throw new KeyNotFoundException("Paycheck not found.");

        check.PayStubPrintCount++;
        check.LastPayStubPrintedOnUtc = DateTime.UtcNow;

        await db.SaveChangesAsync(cancellationToken);
    }

    private static void MutateTaxDeferralLedgerForChecks(
        CompanyDbContext db,
        Guid companyId,
        IReadOnlyList<Paycheck> paychecks,
        string? changedBy,
        bool reverse,
        Guid? auditBatchId)
    {
        if (paychecks.Count == 0) return;
        // Each employee's balances are loaded once. Rows are keyed by employee id in N format plus
        // the tax type, ignoring case.
        var employeeIds = paychecks.Select(x => x.EmployeeId).Distinct().ToList();
        var balances = db.PayrollTaxDeferralBalances
            .Where(x => employeeIds.Contains(x.EmployeeId))
            .ToList();

        var index = balances.ToDictionary(
            x => $"{x.EmployeeId:N}:{x.TaxType}",
            x => x,
            StringComparer.OrdinalIgnoreCase);

        var now = DateTime.UtcNow;
        var batchLabel = auditBatchId?.ToString() ?? "unknown";
        foreach (var check in paychecks)
        {
            MutateBalance("Federal", check.DeferredFederalWithholdingAccrued, check.CatchUpFederalWithholdingApplied);
            MutateBalance("State", check.DeferredStateWithholdingAccrued, check.CatchUpStateWithholdingApplied);
            MutateBalance("FederalCf", check.FederalCarryforwardAccrued, check.FederalCarryforwardRecoveryApplied);
            // For SS and Medicare, the consumed amount is catch-up plus surplus recovery, rounded
            // as one value.
            MutateBalance("SocialSecurity", check.SocialSecurityShortfallAccrued, Round2(check.CatchUpSocialSecurityApplied + check.SocialSecuritySurplusRecoveryApplied));
            MutateBalance("Medicare", check.MedicareShortfallAccrued, Round2(check.CatchUpMedicareApplied + check.MedicareSurplusRecoveryApplied));

            void MutateBalance(string taxType, decimal accrued, decimal consumed)
            {
                // A tax type with nothing accrued and nothing consumed creates no balance row and
                // no audit line.
                if (accrued == 0m && consumed == 0m) return;

                PayrollTaxDeferralBalance balance;
                var key = $"{check.EmployeeId:N}:{taxType}";
                if (index.TryGetValue(key, out var existing))
                {
                    balance = existing;
                }
                else
                {
                    // A new balance is added and indexed at once, so a second check for the same
                    // employee updates it rather than adding a duplicate.
                    balance = new PayrollTaxDeferralBalance
                    {
                        CompanyId = companyId,
                        EmployeeId = check.EmployeeId,
                        TaxType = taxType
                    };
                    db.PayrollTaxDeferralBalances.Add(balance);
                    index[key] = balance;
                }

                if (!reverse)
                {
                    balance.AccruedAmount = Round2(balance.AccruedAmount + accrued);
                    balance.ConsumedAmount = Round2(balance.ConsumedAmount + consumed);
                }
                else
                {
                    // A reversal floors each total at zero. Reversing more than was recorded
                    // leaves 0, not a negative balance.
                    balance.AccruedAmount = Round2(Math.Max(0m, balance.AccruedAmount - accrued));
                    balance.ConsumedAmount = Round2(Math.Max(0m, balance.ConsumedAmount - consumed));
                }

                // The "Before" fields are taken after the update, so they hold the resulting
                // totals, not the prior ones.
                balance.AuditLines.Add(new PayrollTaxDeferralAuditLine
                {
                    CompanyId = companyId,
                    EmployeeId = check.EmployeeId,
                    Source = reverse ? $"void-or-reversal|{check.Id:N}" : $"finalize|{batchLabel}",
                    AccruedBefore = Round2(balance.AccruedAmount),
                    ConsumedBefore = Round2(balance.ConsumedAmount),
                    AccruedDelta = Round2(accrued),
                    ConsumedDelta = Round2(consumed),
                    ChangedBy = changedBy,
                    ChangedOnUtc = now
                });
            }
        }
    }

    private async Task<TaxSnapshotCaptureResult> BuildTaxSnapshotCaptureAsync(
        CompanyDbContext db,
        Guid companyId,
        PayrollBatch batch,
        IReadOnlyList<Paycheck> paychecks,
        CancellationToken cancellationToken)
    {
        var settings = await db.PayrollSettings.FirstOrDefaultAsync(cancellationToken);
        var snapshots = new List<PayrollTaxComputationSnapshot>();
        var rulesetsByKey = new Dictionary<string, PayrollTaxRulesetVersion>(StringComparer.OrdinalIgnoreCase);
        var accrualsBySignature = new Dictionary<string, PayrollTaxLiabilityAccrual>(StringComparer.OrdinalIgnoreCase);
        var year = batch.CalendarYear > 0 ? batch.CalendarYear : batch.PayDate.Year;
        var payPeriodsPerYear = ResolvePayPeriodsPerYear(settings?.DefaultPayFrequency ?? PayFrequency.Biweekly);

        var employeeIds = paychecks.Select(x => x.EmployeeId).Distinct().ToList();
        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => employeeIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        // Ensure tables with rows in an earlier save (e.g. ruleset versions already committed by a prior
        // part of this logical operation) do not also exist in the change tracker with pending inserts.
        // Those duplicates were causing EF 10 auto-insert ordering conflicts against the snapshot FKs.
        DropPendingPayrollTaxArtifacts(db);

        // With no company service, or a null year list, the only config year is the batch year.
        var configYears = (_companyService != null ? await _companyService.GetTaxYearsAsync(companyId, cancellationToken) : null)
            ?? new[] { year };
        var federalConfigsByYear = new Dictionary<int, zendeDex.Models.Tax.FederalTaxConfig?>();
        // Configs are loaded newest year first. For each year, the most recently updated row wins
        // and CreatedOnUtc breaks ties. A year with no row stores null, which still counts as
        // cached.
        foreach (var configYear in configYears.Distinct().OrderByDescending(x => x))
        {
            federalConfigsByYear[configYear] = await db.FederalTaxConfigs
                .AsNoTracking()
                .Where(x => x.TaxYear == configYear)
                .OrderByDescending(x => x.UpdatedOnUtc)
                .ThenByDescending(x => x.CreatedOnUtc)
                .FirstOrDefaultAsync(cancellationToken);
        }
        var stateConfigsByYearJurisdiction = new Dictionary<(int, string), zendeDex.Models.Tax.StateIncomeTaxConfig?>();
        var resolvedFederal = new Dictionary<string, (zendeDex.Models.Tax.FederalTaxConfig? Config, string VersionKey)>(StringComparer.OrdinalIgnoreCase);
        var resolvedStateByCheckId = new Dictionary<Guid, (zendeDex.Models.Tax.StateIncomeTaxConfig? Config, string VersionKey, PayrollTaxRulesetVersion? Ruleset)>();
        var companyProfile = _companyService != null ? await _companyService.GetCompanyAsync(companyId, cancellationToken) : null;
        var profiles = new Dictionary<Guid, WithholdingProfileProjection>();
        var companyIsZeroingProfile = companyProfile?.IsZeroingProfile == true;
        foreach (var check in paychecks)
        {
            if (!employees.TryGetValue(check.EmployeeId, out var employee))
                continue;

            // The effective year can differ from the batch year, so each employee-year pair
            // resolves its own federal config and version key.
            var effectiveYear = ResolveEffectiveSelectionYear(employee, check.PayDate, year, configYears);
            if (!resolvedFederal.TryGetValue($"{employee.Id:N}:{effectiveYear}", out var federalResolved))
            {
                // A null stored for a year counts as a hit, so a year with no config is queried
                // only once.
                if (!federalConfigsByYear.TryGetValue(effectiveYear, out var federalVersionKey))
                {
                    federalVersionKey = await db.FederalTaxConfigs
                        .AsNoTracking()
                        .Where(x => x.TaxYear == effectiveYear)
                        .OrderByDescending(x => x.UpdatedOnUtc)
                        .ThenByDescending(x => x.CreatedOnUtc)
                        .FirstOrDefaultAsync(cancellationToken);
                    federalConfigsByYear[effectiveYear] = federalVersionKey;
                }
                var resolvedFederalVersionKey = BuildFederalVersionKey(federalVersionKey, effectiveYear);
                federalResolved = (federalVersionKey, resolvedFederalVersionKey);
                resolvedFederal[$"{employee.Id:N}:{effectiveYear}"] = federalResolved;
            }
            var jurisdictionCode = ResolveMdLocalJurisdictionCode(employee, companyProfile);
            zendeDex.Models.Tax.StateIncomeTaxConfig? stateConfig = null;
            // A blank jurisdiction skips the lookup entirely, leaving stateConfig null. The "??"
            // placeholder then stands in for the code in keys and rows.
            if (!string.IsNullOrWhiteSpace(jurisdictionCode) &&
                !stateConfigsByYearJurisdiction.TryGetValue((effectiveYear, jurisdictionCode), out stateConfig))
            {
                stateConfig = null;
                if (_taxTableReader != null)
                {
                    // Any failure in the tax table reader is swallowed and treated as "not found",
                    // so the database query below becomes the fallback.
                    try
                    {
                        stateConfig = await _taxTableReader.GetMdCountyTaxConfigAsync(effectiveYear, jurisdictionCode, cancellationToken);
                    }
                    catch
                    {
                        stateConfig = null;
                    }
                }

                stateConfig ??= await db.StateIncomeTaxConfigs
                    .AsNoTracking()
                    .Where(x => x.StateCode == jurisdictionCode)
                    .Where(x => x.TaxYear == effectiveYear)
                    .OrderByDescending(x => x.UpdatedOnUtc)
                    .ThenByDescending(x => x.CreatedOnUtc)
                    .FirstOrDefaultAsync(cancellationToken);
                // A null result is cached as well, so a missing jurisdiction-year pair is not
                // queried again for later checks.
                stateConfigsByYearJurisdiction[(effectiveYear, jurisdictionCode)] = stateConfig;
            }
            var resolvedVersionKey = BuildStateVersionKey(stateConfig, jurisdictionCode ?? "??", effectiveYear);
            var rulesetKey = BuildRulesetIdentityKey(companyId, jurisdictionCode ?? "??", effectiveYear, resolvedVersionKey);
            // This queries the database first. Only when no row is found does it check the
            // in-memory map of rulesets created earlier in this loop.
            var ruleset = await db.PayrollTaxRulesetVersions
                .FirstOrDefaultAsync(x => x.CompanyId == companyId &&
                                         x.JurisdictionCode == (jurisdictionCode ?? "??") &&
                                         x.TaxYear == effectiveYear &&
                                         x.VersionKey == resolvedVersionKey,
                                     cancellationToken);
            if (ruleset == null &&
                !rulesetsByKey.TryGetValue(rulesetKey, out ruleset))
            {
                ruleset = new PayrollTaxRulesetVersion
                {
                    CompanyId = companyId,
                    JurisdictionCode = jurisdictionCode ?? "??",
                    TaxYear = effectiveYear,
                    VersionKey = resolvedVersionKey,
                    StateCalculationMethod = stateConfig?.CalculationMethod ?? zendeDex.Models.Tax.StateTaxCalculationMethod.None,
                    Active = true,
                    PublishedOnUtc = DateTime.UtcNow
                };
                rulesetsByKey[rulesetKey] = ruleset;
                await db.PayrollTaxRulesetVersions.AddAsync(ruleset, cancellationToken);
                // The ruleset is saved right away so later checks find it by query and it gets a
                // committed Id. A failure here throws before any snapshot is saved.
                await db.SaveChangesAsync(cancellationToken);
            }

            // The first resolution for a check id is kept if the same check appears twice in the
            // list.
            if (!resolvedStateByCheckId.ContainsKey(check.Id))
            {
                resolvedStateByCheckId[check.Id] = (stateConfig, resolvedVersionKey, ruleset);
            }

            // The profiles dictionary is never filled here, so profile is always null. Every
            // prior-wage and count argument below falls back to 0.
            profiles.TryGetValue(check.EmployeeId, out var profile);
            // A negative gross always counts as blank-W-4, so it is computed as married filing
            // jointly with no prior wages.
            var treatAsBlank = check.UseBlankW4 ||
                               profile?.IsBlankW4 == true ||
                               companyIsZeroingProfile ||
                               check.GrossAmount < 0;
            decimal taxableWages;
            if (check.GrossAmount < 0)
            {
                var supplementalRate = federalResolved.Config?.SupplementalRate;
                // Example: gross -1000 at the 0.22 fallback gives 220.00 federal tax to reverse.
                var totalNegativeFedTax = Round2(Math.Abs(check.GrossAmount) * (supplementalRate ?? 0.22m));
                const decimal ssRate = 0.062m, medRate = 0.0145m, vacSuppRate = 0.05m;
                // The reversed federal tax is split in proportion to the rates, 0.062 / (0.05 +
                // 0.062 + 0.0145) = 0.062 / 0.1265. With 220.00 reversed, the SS share is about
                // 107.83, and this subtracts that share from the check's recorded SS tax.
                var clawbackSS = Round2(check.SocialSecurityTax - totalNegativeFedTax * (ssRate / (vacSuppRate + ssRate + medRate)));
                var clawbackMed = Round2(check.MedicareTax - totalNegativeFedTax * (medRate / (vacSuppRate + ssRate + medRate)));
                // For a negative check, taxable wages come from the recorded federal withholding
                // plus the SS and Medicare shares, not from gross.
                taxableWages = Round2(check.FederalWithholding + check.SocialSecurityTax - clawbackSS + check.MedicareTax - clawbackMed);
            }
            else
            {
                taxableWages = Round2(check.GrossAmount + check.MaritalStatusAdjustment);
            }
            decimal federalWithholding;
            decimal socialSecurityTax;
            decimal medicareTax;
            if (treatAsBlank)
            {
                (federalWithholding, socialSecurityTax, medicareTax) = check.GrossAmount < 0
                    ? ComputeNonAccruingWithholding(taxableWages, federalResolved.Config, FilingStatus.MarriedFilingJointly, payPeriodsPerYear, employee.FederalWithholdingAllowances, 0m, 0)
                    : ComputePerCheckWithholding(taxableWages, federalResolved.Config, FilingStatus.MarriedFilingJointly, payPeriodsPerYear, employee.FederalWithholdingAllowances, 0m, 0);
            }
            else
            {
                var filingStatus = employee.FederalFilingStatus;
                (federalWithholding, socialSecurityTax, medicareTax) = check.GrossAmount < 0
                    ? ComputeNonAccruingWithholding(taxableWages, federalResolved.Config, filingStatus, payPeriodsPerYear, employee.FederalWithholdingAllowances, profile?.PriorCumulativeWages ?? 0m, profile?.PriorNonVoidPaycheckCount ?? 0)
                    : ComputePerCheckWithholding(taxableWages, federalResolved.Config, filingStatus, payPeriodsPerYear, employee.FederalWithholdingAllowances, profile?.PriorCumulativeWages ?? 0m, profile?.PriorNonVoidPaycheckCount ?? 0);
            }
            var stateWithholding = employee.IsIndependentContractor
                ? 0m
                : CalculateStateReplay(
                    taxableWages,
                    stateConfig,
                    employee.FederalFilingStatus.ToString(),
                    payPeriodsPerYear,
                    employee.StateWithholdingAllowances,
                    profile?.PriorCumulativeWages ?? 0m,
                    profile?.PriorNonVoidPaycheckCount ?? 0);

            var priorYtdGross = profile?.PriorCumulativeWages ?? 0m;
            var priorCheckCount = profile?.PriorNonVoidPaycheckCount ?? 0;

            // A check already in the database for this employee and calendar year (from a prior non-void finalized batch).
            var priorCheck = db.Paychecks
                .Where(x => x.EmployeeId == check.EmployeeId &&
                            x.TaxYear == year &&
                            !x.IsVoid &&
                            x.Id != check.Id &&
                            x.GrossAmount >= 0)
                .OrderByDescending(x => x.PayDate)
                .ThenByDescending(x => x.PaycheckNumber)
                .Select(x => new
                {
                    x.GrossAmount,
                    x.FederalTaxableWages,
                    x.FederalWithholding
                })
                .FirstOrDefault();

            var currentGrossAmount = Round2(check.GrossAmount);
            var priorYtdFedGross = profile?.PriorCumulativeFederalWages ?? 0m;
            var priorYtdWithheld = profile?.PriorCumulativeFederalWithholding ?? 0m;

            // True only for a 1099 employee at a zeroing-profile company. These checks skip the
            // year-to-date recompute at 850.
            var isTest1PayrollContractor = employee.TaxType == TaxType.Employee1099 && companyIsZeroingProfile;
            if (isTest1PayrollContractor)
            {
                // Zeroing company: withhold in-house for W-4/3402 test paychecks and keep IC+1099 accruals
                // in operating books. W-2 zeroing checks do not behave like contractor AP lines.
                if (check.GrossAmount < 0)
                {
                    var supplementalRate = federalResolved.Config?.SupplementalRate;
                    var totalNegativeFedTax = Round2(Math.Abs(check.GrossAmount) * (supplementalRate ?? 0.22m));
                    const decimal ssRate = 0.062m, medRate = 0.0145m, vacSuppRate = 0.05m;
                    var clawbackSS = Round2(check.SocialSecurityTax - totalNegativeFedTax * (ssRate / (vacSuppRate + ssRate + medRate)));
                    var clawbackMed = Round2(check.MedicareTax - totalNegativeFedTax * (medRate / (vacSuppRate + ssRate + medRate)));
                    taxableWages = Round2(check.FederalWithholding + check.SocialSecurityTax - clawbackSS + check.MedicareTax - clawbackMed);
                    // Here the negative check's federal withholding is the full reversed
                    // supplemental amount, not a recomputed value.
                    federalWithholding = Round2(totalNegativeFedTax);
                    socialSecurityTax = clawbackSS;
                    medicareTax = clawbackMed;
                }
                else
                {
                    taxableWages = Round2(check.GrossAmount + check.MaritalStatusAdjustment);
                    // This branch runs only when TaxType is Employee1099, because of the condition
                    // at 762, so the else below is never reached.
                    if (employee.TaxType == TaxType.Employee1099)
                    {
                        (federalWithholding, socialSecurityTax, medicareTax) = ComputeContractorZeroingWithholdingCumulative(
                            currentGrossAmount,
                            federalResolved.Config,
                            payPeriodsPerYear,
                            employee.FederalWithholdingAllowances,
                            priorYtdFedGross,
                            priorYtdWithheld);
                    }
                    else
                    {
                        (federalWithholding, socialSecurityTax, medicareTax) = ComputePerCheckWithholding(
                            taxableWages,
                            federalResolved.Config,
                            ResolveThreeHundredFourTwoFilingStatus(employee.FederalFilingStatus),
                            payPeriodsPerYear,
                            employee.FederalWithholdingAllowances,
                            priorYtdGross,
                            priorCheckCount);
                    }
                }
            }
            else if (currentGrossAmount < 0)
            {
                // For a negative check that is not a contractor, the amounts already stored on the
                // check are kept, overriding the values computed above.
                federalWithholding = check.FederalWithholding;
                socialSecurityTax = check.SocialSecurityTax;
                medicareTax = check.MedicareTax;
            }
            else if (treatAsBlank)
            {
                taxableWages = Round2(currentGrossAmount + check.MaritalStatusAdjustment);
                // The cumulative contractor method applies only to once-a-year pay with a known
                // federal config. All other blank-W-4 checks use the per-check method as married
                // filing jointly.
                if (employee.TaxType == TaxType.Employee1099
                    && payPeriodsPerYear == 1
                    && federalResolved.Config != null)
                {
                    (federalWithholding, socialSecurityTax, medicareTax) = ComputeContractorZeroingWithholdingCumulative(
                        currentGrossAmount,
                        federalResolved.Config,
                        payPeriodsPerYear,
                        employee.FederalWithholdingAllowances,
                        priorYtdFedGross,
                        priorYtdWithheld);
                }
                else
                {
                    (federalWithholding, socialSecurityTax, medicareTax) = ComputePerCheckWithholding(
                        taxableWages,
                        federalResolved.Config,
                        FilingStatus.MarriedFilingJointly,
                        payPeriodsPerYear,
                        employee.FederalWithholdingAllowances,
                        priorYtdGross,
                        priorCheckCount);
                }
            }
            else
            {
                // A zeroing company maps the employee's filing status through
                // ResolveThreeHundredFourTwoFilingStatus. Other companies use the stored status.
                var filingStatus = companyIsZeroingProfile ? ResolveThreeHundredFourTwoFilingStatus(employee.FederalFilingStatus) : employee.FederalFilingStatus;
                (federalWithholding, socialSecurityTax, medicareTax) = ComputePerCheckWithholding(
                    taxableWages,
                    federalResolved.Config,
                    filingStatus,
                    payPeriodsPerYear,
                    employee.FederalWithholdingAllowances,
                    priorYtdGross,
                    priorCheckCount);
            }

            // Because priorYtdFedGross comes from profile, which is always null here, this block
            // never runs as written.
            if (!isTest1PayrollContractor && priorCheck != null && priorYtdFedGross > 0)
            {
                var ytdGrossIncludingCurrent = Round2(priorYtdFedGross + currentGrossAmount);
                var (ytdFederalWithholding, ytdSocialSecurity, ytdMedicare) = ComputePerCheckWithholding(
                    Round2(ytdGrossIncludingCurrent + check.MaritalStatusAdjustment),
                    federalResolved.Config,
                    FilingStatus.MarriedFilingJointly,
                    payPeriodsPerYear,
                    employee.FederalWithholdingAllowances,
                    priorYtdGross,
                    priorCheckCount);

                // Each tax is clamped between 0 and twice the per-check figure, so a year-to-date
                // catch-up can at most double one check's tax. Example: per-check federal tax 100
                // with a year-to-date difference of 350 gives 200.
                federalWithholding = Round2(
                    Math.Clamp(ytdFederalWithholding - priorYtdWithheld, 0m, federalWithholding * 2m));
                socialSecurityTax = Round2(
                    Math.Clamp(ytdSocialSecurity - (priorCheck.GrossAmount * 0.062m), 0m, socialSecurityTax * 2m));
                medicareTax = Round2(
                    Math.Clamp(ytdMedicare - (priorCheck.GrossAmount * 0.0145m), 0m, medicareTax * 2m));
            }

            var totalDeductions = Round2(check.VoluntaryDeductionTotal + check.LegallyRequiredTotal);
            // Net can go negative when taxes and deductions exceed gross. No floor is applied.
            var netAmount = Round2(check.GrossAmount - federalWithholding - socialSecurityTax - medicareTax - stateWithholding - totalDeductions);

            check.FederalTaxableWages = taxableWages;
            check.FederalWithholding = federalWithholding;
            check.SocialSecurityTax = socialSecurityTax;
            check.MedicareTax = medicareTax;
            // State taxable wages always use gross plus the marital adjustment, even for negative
            // checks where federal taxable wages were derived differently.
            check.StateTaxable = Round2(check.GrossAmount + check.MaritalStatusAdjustment);
            check.StateWithholding = stateWithholding;
            check.NetAmount = netAmount;

            // Snapshots are only collected in this list and never added to the context, so only
            // their count is returned.
            snapshots.Add(new PayrollTaxComputationSnapshot
            {
                CompanyId = companyId,
                PayrollBatchId = batch.Id,
                PaycheckId = check.Id,
                EmployeeId = check.EmployeeId,
                JurisdictionCode = jurisdictionCode ?? "??",
                TaxYear = effectiveYear,
                VersionKey = resolvedVersionKey,
                StateCalculationMethod = stateConfig?.CalculationMethod ?? zendeDex.Models.Tax.StateTaxCalculationMethod.None,
                FederalTaxableWages = taxableWages,
                FederalWithholding = federalWithholding,
                SocialSecurityTax = socialSecurityTax,
                MedicareTax = medicareTax,
                StateTaxableWages = Round2(check.GrossAmount + check.MaritalStatusAdjustment),
                StateWithholding = stateWithholding,
                BaselinePrimaryTaxWithheld = ComputeBaselinePrimaryTaxWithheld(taxableWages, stateConfig, year),
                OptimizationSavings = Round2(
                    ComputeBaselinePrimaryTaxWithheld(taxableWages, stateConfig, year) -
                    (federalWithholding + socialSecurityTax + medicareTax + stateWithholding)),
                OptimizerMode = TaxWithholdingOptimizerMode.Standard,
                PolicyMode = TaxWithholdingPolicyMode.Disabled,
                RetainedTaxDelta = 0m,
                EffectiveDelta = 0m,
                DebtChange = 0m,
                Finalized = false,
                ComputedOnUtc = DateTime.UtcNow
            });
        }

        // Tax liability accrual capture (one row per jurisdiction + year + pay date).
        var groupedByDate = paychecks.GroupBy(x => new { x.PayDate.Year, x.PaymentDate });
        foreach (var group in groupedByDate)
        {
            var groupTaxYear = group.Key.Year;
            // The most common pay-periods value among the group's checks wins. A tie goes to
            // whichever value appears first, and an empty group uses the default frequency.
            var fedFrequency = group.Select(check => employees.TryGetValue(check.EmployeeId, out var employee)
                    ? ResolveFederalFrequencyForConfig(employee, check.PayDate, groupTaxYear) ?? settings?.DefaultPayFrequency ?? PayFrequency.Biweekly
                    : settings?.DefaultPayFrequency ?? PayFrequency.Biweekly)
                .Select(ResolvePayPeriodsPerYear)
                .DefaultIfEmpty(ResolvePayPeriodsPerYear(settings?.DefaultPayFrequency ?? PayFrequency.Biweekly))
                .GroupBy(x => x)
                .OrderByDescending(x => x.Count())
                .Select(x => x.Key)
                .FirstOrDefault();
            // This overwrites the batch-wide value used in the check loop. The check loop has
            // already finished at this point.
            payPeriodsPerYear = fedFrequency;
            var federalConfig = federalConfigsByYear.TryGetValue(groupTaxYear, out var cachedFederalConfig)
                ? cachedFederalConfig
                : await db.FederalTaxConfigs
                    .AsNoTracking()
                    .Where(x => x.TaxYear == groupTaxYear)
                    .OrderByDescending(x => x.UpdatedOnUtc)
                    .ThenByDescending(x => x.CreatedOnUtc)
                    .FirstOrDefaultAsync(cancellationToken);
            federalConfigsByYear[groupTaxYear] = federalConfig;
            // The rows are loaded into memory before ordering, then the newest UpdatedOnUtc wins.
            // A blank or unmatched zone leads to a "missing" version key.
            var defaultStateConfig = db.StateIncomeTaxConfigs
                .AsNoTracking()
                .Where(x => x.StateCode == batch.StatePayrollZone)
                .Where(x => x.TaxYear == groupTaxYear)
                .ToList()
                    .OrderByDescending(x => x.UpdatedOnUtc)
                .ThenByDescending(x => x.CreatedOnUtc)
                .FirstOrDefault();
            var defaultVersionKey = BuildStateVersionKey(defaultStateConfig, batch.StatePayrollZone, groupTaxYear);

            // Negative checks are excluded from gross wages, but their taxes still count in the
            // sums below.
            var grossFromWork = group.Where(x => x.GrossAmount >= 0).Sum(x => x.GrossAmount);
            // These sums read the check fields that the check loop above has just overwritten, so
            // accruals reflect the recomputed taxes.
            var fedTax = group.Sum(x => x.FederalWithholding);
            var ssTax = group.Sum(x => x.SocialSecurityTax);
            var medTax = group.Sum(x => x.MedicareTax);
            var stateTax = group.Sum(x => x.StateWithholding);

            void AddAccrual(string jurisdictionCode, PayrollTaxRulesetVersion? ruleset, string versionKey, decimal amountTotal)
            {
                // The signature's year comes from the pay-date year, while the accrual row's
                // TaxYear stores the batch-level year. These can differ.
                var signature = $"{group.Key.Year}|{group.Key.PaymentDate:n}|{jurisdictionCode}|{versionKey}";
                // The first call for a signature creates the row with all the group totals. A
                // repeat call only adds to AmountTotal, and the per-tax totals keep their first
                // values.
                if (!accrualsBySignature.ContainsKey(signature)) {
                    accrualsBySignature[signature] = new PayrollTaxLiabilityAccrual
                    {
                        CompanyId = companyId,
                        PayrollBatchId = batch.Id,
                        JurisdictionCode = jurisdictionCode,
                        TaxYear = year,
                        PayDate = group.Key.PaymentDate,
                        VersionKey = versionKey,
                        ApplyPolicyMode = settings == null
                            ? TaxLiabilityApplyPolicyMode.BatchFinalization
                            : TaxLiabilityApplyPolicyMode.Manual,
                        FederalWithholdingTotal = fedTax,
                        SocialSecurityTotal = ssTax,
                        MedicareTotal = medTax,
                        StateWithholdingTotal = stateTax,
                        AmountTotal = amountTotal,
                        GrossWagesTotal = Round2(grossFromWork),
                        PayPeriodsPerYearForFtd = fedFrequency,
                        CreatedOnUtc = DateTime.UtcNow,
                        UpdatedOnUtc = DateTime.UtcNow
                    };
                    // Both calls pass a null ruleset, so the accrual's ruleset id is always null
                    // here.
                    accrualsBySignature[signature].PayrollTaxRulesetVersionId = ruleset?.Id;
                    _ = db.PayrollTaxLiabilityAccruals.Add(accrualsBySignature[signature]);
                    return;
                }

                var existing = accrualsBySignature[signature];
                existing.AmountTotal = Round2(existing.AmountTotal + amountTotal);
                existing.UpdatedOnUtc = DateTime.UtcNow;
            }

            // The federal line combines federal, SS and Medicare. Example: 100 + 62 + 14.50 =
            // 176.50.
            var federalAccrual = Round2(fedTax + ssTax + medTax);
            AddAccrual("Federal", ruleset: null, defaultVersionKey, federalAccrual);
            AddAccrual("StateTax", ruleset: null, defaultVersionKey, stateTax);
        }

        // This single save writes all accruals. Ruleset rows were already committed one at a time
        // at 683.
        await db.SaveChangesAsync(cancellationToken);
        return new TaxSnapshotCaptureResult(snapshots.Count, accrualsBySignature.Count);
    }

    private static string BuildFederalVersionKey(zendeDex.Models.Tax.FederalTaxConfig? config, int year)
    {
        if (config is null)
        {
            // A missing config gets a fixed key per year, so every check without a federal config
            // for that year groups under one ruleset.
            return $"fed:{year}:missing";
        }

        // Brackets are sorted by Min before joining, so the same bracket set always yields the
        // same key whatever order it was loaded in. A config with no brackets still hashes, using
        // an empty bracket part.
        var bracketSig = string.Join(
            ",",
            config.Brackets
                .OrderBy(x => x.Min)
                .Select(x => $"{x.Min}-{x.Max}:{x.Rate}"));

        var signature = $"{year}|{config.StandardDeduction}|{config.SupplementalRate}|{config.SocialSecurityWageBase}|{config.MedicareAdditionalThreshold}|{config.WithholdingAllowanceAnnualValue}|{bracketSig}";
        // The key changes whenever any listed field or bracket changes. Two configs for one year
        // with identical values share a key, so they map to the same ruleset row.
        return $"fed:{year}:{StableHash(signature)}";
    }

    private static string BuildStateVersionKey(zendeDex.Models.Tax.StateIncomeTaxConfig? config, string stateCode, int year)
    {
        // The state code is trimmed and upper-cased before use, so " md", "MD" and "Md" all give
        // the same key. A blank code becomes "??".
        var normalizedState = string.IsNullOrWhiteSpace(stateCode) ? "??" : stateCode.Trim().ToUpperInvariant();
        if (config is null)
        {
            return $"{normalizedState.ToLowerInvariant()}:{year}:missing";
        }

        var state = $"{normalizedState}";
        var brackets = config.Brackets.Count == 0
            ? string.Empty
            : string.Join(",", config.Brackets.OrderBy(x => x.Min).Select(x => $"{x.Min}-{x.Max}:{x.Rate}"));
        // Local jurisdictions are sorted by code, ignoring case, so their load order does not
        // change the hash.
        var jurisdictions = config.LocalJurisdictions.Count == 0
            ? string.Empty
            : string.Join(",", config.LocalJurisdictions.OrderBy(x => x.Code, StringComparer.OrdinalIgnoreCase).Select(x => $"{x.Code}:{x.Rate}"));
        // Any change to the method, flat rate, deductions, allowance credit, brackets or local
        // rates yields a new version key, and so a new ruleset row.
        var signature = $"{year}|{config.CalculationMethod}|{config.FlatRate}|{config.StandardDeductionSingle}|{config.StandardDeductionMarried}|{config.AllowanceAnnualCredit}|{brackets}|{jurisdictions}";
        return $"{state.ToLowerInvariant()}:{year}:{StableHash(signature)}";
    }

    private static int ResolvePayPeriodsPerYear(PayFrequency frequency)
    {
        return frequency switch
        {
            PayFrequency.Weekly => 52,
            PayFrequency.Biweekly => 26,
            PayFrequency.SemiMonthly => 24,
            PayFrequency.Monthly => 12,
            _ => 26
        };
    }

    private static decimal Round2(decimal value)
    {
        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    private static string? ResolveMdLocalJurisdictionCode(
        Employee? employee,
        zendeDex.Models.Company? company)
    {
        if (!string.IsNullOrWhiteSpace(employee?.LocalTaxJurisdictionCode))
            return employee.LocalTaxJurisdictionCode.Trim().ToUpperInvariant();

        if (!string.IsNullOrWhiteSpace(company?.LocalTaxJurisdictionCode))
            return company.LocalTaxJurisdictionCode.Trim().ToUpperInvariant();

        return null;
    }

    private static decimal CalculateStateReplay(
        decimal taxableWages,
        zendeDex.Models.Tax.StateIncomeTaxConfig? config,
        string filingStatus,
        int payPeriodsPerYear,
        decimal stateWithholdingAllowances,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount)
    {
        if (config == null)
            return 0m;

        var normalizedTaxableWages = Math.Max(0m, taxableWages);
        return StateWithholdingEngine.CalculatePerPayPeriodWithholding(
            config,
            normalizedTaxableWages,
            filingStatus,
            payPeriodsPerYear,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount,
            0m,
            stateWithholdingAllowances);
    }

    private static string BuildRulesetIdentityKey(Guid companyId, string jurisdictionCode, int taxYear, string versionKey)
    {
        // The company id is written without dashes (format N), and the code is upper-cased. The
        // cache key therefore matches a ruleset regardless of the jurisdiction's casing. The
        // database lookup at 662 compares the raw code instead.
        return $"{companyId:N}|{jurisdictionCode.Trim().ToUpperInvariant()}|{taxYear}|{versionKey.Trim()}";
    }

    private static void DropPendingPayrollTaxArtifacts(CompanyDbContext db)
    {
        // Only entities still in the Added state are detached. Rows already saved, or loaded as
        // Unchanged or Modified, stay tracked.
        foreach (var entry in db.ChangeTracker.Entries<PayrollTaxComputationSnapshot>()
            .Where(x => x.State == EntityState.Added)
            .ToList())
        {
            entry.State = EntityState.Detached;
        }

        // Pending ruleset inserts are dropped so a ruleset committed earlier is not inserted a
        // second time when this method saves.
        foreach (var entry in db.ChangeTracker.Entries<PayrollTaxRulesetVersion>()
            .Where(x => x.State == EntityState.Added)
            .ToList())
        {
            entry.State = EntityState.Detached;
        }

        foreach (var entry in db.ChangeTracker.Entries<PayrollTaxLiabilityAccrual>()
            .Where(x => x.State == EntityState.Added)
            .ToList())
        {
            entry.State = EntityState.Detached;
        }
    }
}
