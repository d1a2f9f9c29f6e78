/*
 * Supports payroll batch processing against a per-company database. It lists batches, decides how
 * each paycheck is disbursed, and applies or reverses a paycheck's deferred-tax amounts against
 * per-employee, per-tax-type balances, writing one audit line per change. Federal and state tax
 * configurations are reduced to version keys that change whenever a listed rate, limit, bracket or
 * jurisdiction changes. The ledger and detach helpers work on a context the caller supplies and
 * never call SaveChanges, so their edits last only if that context is saved later.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IEmployeeService _employeeService;
    /// <summary>
    /// Both optional dependencies default to null in the constructor, so any member that uses them
    /// has to handle their absence.
    /// </summary>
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

    // ─── Batch list ──────────────────────────────────────────────────────────

    public async Task<IReadOnlyList<PayrollBatch>> GetBatchesAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        // Each call opens its own context for the given company and disposes it on return. Because
        // of AsNoTracking, edits to the returned batches are never saved through this context.
        using var db = await _companyDbFactory.CreateDbContextAsync(companyId, cancellationToken);

        return await db.PayrollBatches
            .AsNoTracking()
            .OrderByDescending(x => x.PayDate)
            .ToListAsync(cancellationToken);
    }

    private static string? ResolveCheckNumberSnapshot(Paycheck check)
    {
        // A stored snapshot wins unless it is null or whitespace. Otherwise only DirectDeposit
        // gets a label. This reads PrintMode directly rather than EffectiveCheckPrintMode, so a
        // check whose mode is Unknown gets null here.
        if (!string.IsNullOrWhiteSpace(check.CheckNumberSnapshot))
            return check.CheckNumberSnapshot;

        return check.PrintMode switch
        {
            CheckPrintMode.DirectDeposit => "Direct Deposit",
            _ => null
        };
    }

    private static CheckPrintMode EffectiveCheckPrintMode(Paycheck check)
    {
        // An explicit mode is kept as it is. For Unknown, the disbursement type decides, and every
        // disbursement type other than DirectDeposit falls back to PrintedCheck.
        if (check.PrintMode != CheckPrintMode.Unknown)
            return check.PrintMode;

        return check.DisbursementType == PayDisbursementType.DirectDeposit
            ? CheckPrintMode.DirectDeposit
            : CheckPrintMode.PrintedCheck;
    }

    private static void MutateTaxDeferralLedgerForChecks(
        CompanyDbContext db,
        Guid companyId,
        IReadOnlyList<Paycheck> paychecks,
        string? changedBy,
        bool reverse,
        Guid? auditBatchId)
    {
        // An empty list returns before the balance query is run.
        if (paychecks.Count == 0) return;
        var employeeIds = paychecks.Select(x => x.EmployeeId).Distinct().ToList();
        // A single query loads the existing balances for every distinct employee on these checks,
        // instead of one query per check.
        var balances = db.PayrollTaxDeferralBalances
            .Where(x => employeeIds.Contains(x.EmployeeId))
            .ToList();

        // Keys take the form "<employee id without dashes>:<tax type>" and are compared
        // case-insensitively. ToDictionary throws if two loaded rows share the same employee and
        // tax type.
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
            // Social Security and Medicare count two amounts as consumed: catch-up plus surplus
            // recovery. For example, 3.10 and 1.90 give 5.00 consumed.
            MutateBalance("SocialSecurity", check.SocialSecurityShortfallAccrued, Round2(check.CatchUpSocialSecurityApplied + check.SocialSecuritySurplusRecoveryApplied));
            MutateBalance("Medicare", check.MedicareShortfallAccrued, Round2(check.CatchUpMedicareApplied + check.MedicareSurplusRecoveryApplied));

            void MutateBalance(string taxType, decimal accrued, decimal consumed)
            {
                // A pair with nothing accrued and nothing consumed creates no balance row and no
                // audit line.
                if (accrued == 0m && consumed == 0m) return;

                PayrollTaxDeferralBalance balance;
                var key = $"{check.EmployeeId:N}:{taxType}";
                if (index.TryGetValue(key, out var existing))
                {
                    balance = existing;
                }
                else
                {
                    balance = new PayrollTaxDeferralBalance
                    {
                        CompanyId = companyId,
                        EmployeeId = check.EmployeeId,
                        TaxType = taxType
                    };
                    db.PayrollTaxDeferralBalances.Add(balance);
                    // A new balance is added to the index as well as the context, so a later check
                    // for the same employee and tax type in this call updates it instead of adding
                    // a duplicate row.
                    index[key] = balance;
                }

                if (!reverse)
                {
                    balance.AccruedAmount = Round2(balance.AccruedAmount + accrued);
                    balance.ConsumedAmount = Round2(balance.ConsumedAmount + consumed);
                }
                else
                {
                    // On reversal, each running total is clamped at zero. For example, accrued 4
                    // minus 10 gives 0, not -6.
                    balance.AccruedAmount = Round2(Math.Max(0m, balance.AccruedAmount - accrued));
                    balance.ConsumedAmount = Round2(Math.Max(0m, balance.ConsumedAmount - consumed));
                }
                // The stored column is what the paycheck service reads back as outstanding.
                balance.OutstandingAmount = Round2(balance.OutstandingAmount + (reverse ? consumed - accrued : accrued - consumed));
                // The timestamp is updated on reversals too, not only on accruals.
                balance.LastAccruedAtUtc = now;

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

    private static string BuildFederalVersionKey(zendeDex.Models.Tax.FederalTaxConfig? config, int year)
    {
        if (config is null)
        {
            return $"fed:{year}:missing";
        }

        // Brackets are sorted by Min before joining, so the same brackets listed in a different
        // order produce the same key.
        var bracketSig = string.Join(
            ",",
            config.Brackets
                .OrderBy(x => x.Min)
                .Select(x => $"{x.Min}-{x.Max}:{x.Rate}"));

        var signature = $"{year}|{config.StandardDeduction}|{config.SupplementalRate}|{config.SocialSecurityWageBase}|{config.MedicareAdditionalThreshold}|{config.WithholdingAllowanceAnnualValue}|{bracketSig}";
        // A missing config gets the fixed key "fed:<year>:missing" instead of a hash.
        return $"fed:{year}:{StableHash(signature)}";
    }

    private static string BuildStateVersionKey(zendeDex.Models.Tax.StateIncomeTaxConfig? config, string stateCode, int year)
    {
        // A blank code becomes "??". Otherwise the code is trimmed and upper-cased here, then
        // lower-cased in the key. For example, " ny " becomes "ny:<year>:…".
        var normalizedState = string.IsNullOrWhiteSpace(stateCode) ? "??" : stateCode.Trim().ToUpperInvariant();
        if (config is null)
        {
            return $"{normalizedState.ToLowerInvariant()}:{year}:missing";
        }

        var brackets = config.Brackets.Count == 0
            ? string.Empty
            : string.Join(",", config.Brackets.OrderBy(x => x.Min).Select(x => $"{x.Min}-{x.Max}:{x.Rate}"));
        // Jurisdictions are ordered by code, ignoring case, so their listing order does not change
        // the hash.
        var jurisdictions = config.LocalJurisdictions.Count == 0
            ? string.Empty
            : string.Join(",", config.LocalJurisdictions.OrderBy(x => x.Code, StringComparer.OrdinalIgnoreCase).Select(x => $"{x.Code}:{x.Rate}"));
        var signature = $"{year}|{config.CalculationMethod}|{config.FlatRate}|{config.StandardDeductionSingle}|{config.StandardDeductionMarried}|{config.AllowanceAnnualCredit}|{brackets}|{jurisdictions}";
        return $"{normalizedState.ToLowerInvariant()}:{year}:{StableHash(signature)}";
    }

    private static int ResolvePayPeriodsPerYear(PayFrequency frequency)
    {
        // An unlisted frequency falls back to 26 periods per year, the same as Biweekly.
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
        // Rounds halves away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35, instead of
        // banker's rounding to the even digit.
        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    private static string? ResolveMdLocalJurisdictionCode(
        Employee? employee,
        zendeDex.Models.Company? company)
    {
        // The employee's code takes precedence over the company's. Either one is trimmed and
        // upper-cased, so " abc " becomes "ABC". Null is returned only when both are blank.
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
        // With no state config, the replayed withholding is zero.
        if (config == null)
            return 0m;

        // Negative taxable wages are clamped to zero before the engine is called. The allowances
        // argument is passed after the literal 0m, in the engine's parameter order.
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
        // database lookup in FinalizeBatchAsync compares the raw code instead.
        return $"{companyId:N}|{jurisdictionCode.Trim().ToUpperInvariant()}|{taxYear}|{versionKey.Trim()}";
    }

    private static void DropPendingPayrollTaxArtifacts(CompanyDbContext db)
    {
        // Each query is materialized with ToList before any state is changed, so the change
        // tracker's entries are not altered while they are being enumerated. Detaching an Added
        // entity means SaveChanges will not insert it.
        foreach (var entry in db.ChangeTracker.Entries<PayrollTaxComputationSnapshot>()
            .Where(x => x.State == EntityState.Added)
            .ToList())
        {
            entry.State = EntityState.Detached;
        }

        // Only Added entries are dropped. Rulesets already loaded or saved keep whatever state
        // they have.
        foreach (var entry in db.ChangeTracker.Entries<PayrollTaxRulesetVersion>()
            .Where(x => x.State == EntityState.Added)
            .ToList())
        {
            entry.State = EntityState.Detached;
        }

        // Accruals are dropped in the same way, so none of the three artifact types from a failed
        // attempt can be saved through this context.
        foreach (var entry in db.ChangeTracker.Entries<PayrollTaxLiabilityAccrual>()
            .Where(x => x.State == EntityState.Added)
            .ToList())
        {
            entry.State = EntityState.Detached;
        }
    }
}
