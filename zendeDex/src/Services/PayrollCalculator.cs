/*
 * Computes one employee's paycheck, covering gross pay, federal income tax withholding, Social
 * Security, Medicare, state and local withholding, and net pay, either for a regular run or for a
 * supplemental-only payment. Both public methods load the same inputs before any tax math: the
 * federal config for the pay date's year, the employee's tax setup from the company database, a
 * year-to-date taxable wage snapshot and the company. They then pass these to the private
 * calculators and to the federal, state and local withholding engines. When a federal table or
 * state rules are unavailable in a regular run, that withholding is zero, a note is added, and a
 * deferred amount is accrued from the employee's historical rates. Outstanding deferral balances
 * are recovered on later checks as capped catch-up amounts. Amounts are rounded to cents with
 * Round2 at each stage before they reach the PayrollResult.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.Benefits;
using zendeDex.Models.Payroll;
using zendeDex.Models.Tax;
using zendeDex.Database;
using zendeDex.Services.Benefits;
using zendeDex.Services.Payroll;
using zendeDex.Services.TimeTracking;

namespace zendeDex.Services;

public class PayrollCalculator : IPayrollCalculator
{
    /// <summary>
    /// Employee-side FICA rates: 6.2% Social Security up to the wage base, 1.45% Medicare on all
    /// FICA wages, and 0.9% Additional Medicare on wages above the threshold from
    /// ResolveMedicareAdditionalThreshold.
    /// </summary>
    private const decimal SocialSecurityRate = 0.062m;
    private const decimal MedicareRate = 0.0145m;
    private const decimal MedicareAdditionalRate = 0.009m;
    /// <summary>
    /// Used only when the employee has no explicit OvertimeRate above zero.
    /// </summary>
    private const decimal OvertimeMultiplier = 1.5m;
    /// <summary>
    /// Fallback for the flat supplemental method when the federal config's SupplementalRate is zero
    /// or negative.
    /// </summary>
    private const decimal FlatSupplementalFederalRate = 0.22m;
    /// <summary>
    /// Caps each catch-up on a check at this share of that check's taxable wages. Example: 1,000
    /// outstanding against 2,000 taxable wages recovers min(1,000, 300) = 300, leaving 700 for
    /// later checks.
    /// </summary>
    private const decimal CatchUpCapRate = 0.15m;

    private readonly ITaxTableReader _taxReader;
    private readonly IPaycheckService _paycheckService;
    private readonly ICompanyService _companyService;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    public const string MdLocalJurisdictionMissingNote = "MD county/Baltimore City not set; local wage tax withheld as $0.";
    public const string PaLocalJurisdictionMissingNote =
        "PA resident earned income tax (EIT) municipality not set; local wage tax withheld as $0.";
    public const string InCountyMissingNote =
        "IN county of residence not set; county wage tax withheld as $0.";
    public const string OhLocalJurisdictionMissingNote =
        "OH city/school district not set; local wage tax withheld as $0.";

    public PayrollCalculator(
        ITaxTableReader taxReader,
        IPaycheckService paycheckService,
        ITimesheetService timesheetService,
        ICompanyService companyService,
        ICompanyDbContextFactory companyDbFactory)
    {
        _taxReader = taxReader;
        _paycheckService = paycheckService;
        _companyService = companyService;
        _companyDbFactory = companyDbFactory;
    }

    /// <summary>
    /// Regular paycheck. Gross is computed first and the exclusions second, which gives separate
    /// federal-income and FICA taxable bases; every tax below reads from one of these two bases.
    /// Adjustments are both part of gross and the supplemental slice of federal wages.
    /// </summary>
    public async Task<PayrollResult> CalculatePayrollAsync(
        Employee employee,
        decimal hoursWorked,
        decimal overtimeHours,
        decimal adjustments,
        decimal otherDeductions,
        decimal preTaxDeductions,
        decimal additionalPostTaxDeductions,
        DateTime payDate,
        BenefitTaxTreatmentCharacterization? benefitTaxSplit = null,
        CancellationToken cancellationToken = default)
    {
        // The tax year comes from the pay date. It selects the federal and state tables and bounds
        // the year-to-date snapshot.
        var year = payDate.Year;
        var gross = CalculateGross(employee, hoursWorked, overtimeHours, adjustments);
        // Negative pre-tax input becomes zero. This clamped value is what net pay later subtracts.
        preTaxDeductions = Round2(Math.Max(0m, preTaxDeductions));

        // Imputed income raises taxable wages but not gross, so it increases tax without adding
        // cash to net pay.
        var imputedIncomeSubjectToTax = Round2(Math.Max(0m, benefitTaxSplit?.ImputedIncomeSubjectToTax ?? 0m));
        // With no split, pre-tax deductions are excluded from both the federal-income and FICA
        // bases. A split lets the two exclusions differ, for example a deduction excludable from
        // income tax but still subject to FICA.
        var federalIncomeExcludableAmount = Round2(Math.Max(
            0m,
            benefitTaxSplit?.FederalIncomeExcludableAmount ?? preTaxDeductions));
        var ficaExcludableAmount = Round2(Math.Max(
            0m,
            benefitTaxSplit?.FicaExcludableAmount ?? preTaxDeductions));

        // Example: gross 3,000, exclusion 400 and imputed 50 give 2,650. A result below zero is
        // floored at 0.
        var federalTaxableWages = Round2(Math.Max(0m, gross - federalIncomeExcludableAmount + imputedIncomeSubjectToTax));
        var ficaTaxableWages = Round2(Math.Max(0m, gross - ficaExcludableAmount + imputedIncomeSubjectToTax));
        var supplementalFedWages = Math.Min(Math.Max(0m, adjustments), federalTaxableWages);
        // Adjustments are treated as supplemental wages, and the regular part is whatever taxable
        // wages remain. Example: gross 2,500 with a 500 adjustment and 200 pre-tax gives federal
        // taxable 2,300, supplemental 500 and regular 1,800. When exclusions exceed the base pay,
        // the supplemental part is limited to the whole taxable total.
        var regularFedWages = Math.Max(0m, federalTaxableWages - supplementalFedWages);

        // Any frequency not listed in ResolvePayPeriodsPerYear is treated as 26 periods.
        var payPeriodsPerYear = ResolvePayPeriodsPerYear(employee.PayFrequency);
        // Zero means no override. Any positive value replaces the table-based federal calculation
        // entirely.
        var configuredFederalRate = NormalizePercent(employee.FederalWithholdingPercent);
        var company = await _companyService.GetByIdAsync(employee.CompanyId, cancellationToken);
        var fed = await _taxReader.GetFederalConfigAsync(year, cancellationToken);
        var taxSetup = await GetEmployeeTaxSetupAsync(employee.CompanyId, employee.Id, cancellationToken);
        // These year-to-date figures drive annualization in the engines and the Social Security
        // wage-base and Additional Medicare thresholds.
        var (priorYtdFederal, priorYtdFica, priorPaycheckCount) =
            await _paycheckService.GetTaxableWagesYtdSnapshotAsync(employee.CompanyId, employee.Id, year, payDate, cancellationToken);
        // The threshold only matters on the table path. Without a table, Medicare below is a flat
        // rate.
        var medicareAdditionalThreshold = fed == null
            ? 200_000m
            : ResolveMedicareAdditionalThreshold(fed, taxSetup);

        var taxFallbackNotes = new List<string>();

        decimal federalIncome;
        // Priority order: a configured percent first, then a missing table (which gives 0), then
        // the combined same-check method when adjustments exist, and otherwise the plain table.
        // Example at 10%: regular 1,800 and supplemental 500 give 180 + 50 = 230, each part
        // rounded separately.
        if (configuredFederalRate > 0)
        {
            federalIncome = Round2(regularFedWages * configuredFederalRate);
            if (supplementalFedWages > 0)
                federalIncome += Round2(supplementalFedWages * configuredFederalRate);
        }
        else if (fed == null)
        {
            // Nothing is withheld here. The deferral block below accrues an amount from historical
            // rates instead.
            federalIncome = 0m;
        }
        else if (supplementalFedWages > 0)
        {
            // When supplemental wages are on the same check, withholding is the regular wages' table
            // tax plus the increase caused by adding them, rather than a flat supplemental rate.
            federalIncome = CalculateFederalIncomeTaxCombinedRegularAndSupplementalSameCheck(
                regularFedWages,
                supplementalFedWages,
                fed,
                taxSetup,
                payPeriodsPerYear,
                priorYtdFederal,
                priorPaycheckCount);
        }
        else
        {
            // Exempt employees get 0 inside this method before the engine is called.
            federalIncome = CalculateFederalIncomeTax(
                regularFedWages,
                fed,
                taxSetup,
                payPeriodsPerYear,
                priorYtdFederal,
                priorPaycheckCount);
        }

        // Without a federal table, Social Security has no wage-base cap and Medicare has no
        // additional tax. Both are flat rates on this period's FICA wages.
        var socialSecurity = fed == null
            ? Round2(ficaTaxableWages * SocialSecurityRate)
            : CalculateSocialSecurityTax(ficaTaxableWages, priorYtdFica, fed.SocialSecurityWageBase);
        var medicare = fed == null
            ? Round2(ficaTaxableWages * MedicareRate)
            : CalculateMedicareTax(ficaTaxableWages, priorYtdFica, medicareAdditionalThreshold);

        // State and local both use federal taxable wages as their base, not FICA wages.
        var (state, hasStateFallback, stateFallbackNote) = await CalculateStateTaxAsync(
            employee,
            year,
            federalTaxableWages,
            company,
            taxSetup,
            payPeriodsPerYear,
            priorYtdFederal,
            priorPaycheckCount,
            cancellationToken);
        var local = await CalculateLocalWithholdingAsync(
            employee,
            year,
            federalTaxableWages,
            company,
            taxSetup,
            payPeriodsPerYear,
            priorYtdFederal,
            priorPaycheckCount,
            cancellationToken);
        // A note is produced only when the work state has local wage tax but neither the employee
        // nor the company has a jurisdiction code.
        var mdLocalMissingNote = BuildMdLocalMissingNote(employee, company, taxSetup);
        if (!string.IsNullOrWhiteSpace(mdLocalMissingNote))
            taxFallbackNotes.Add(mdLocalMissingNote!);

        // Notes join with spaces in this order: local, federal, state.
        if (fed == null)
            taxFallbackNotes.Add($"Federal table missing for {year}; withholding deferred.");
        if (hasStateFallback)
        {
            var noteText = string.IsNullOrWhiteSpace(stateFallbackNote)
                ? $"State withholding rules unavailable for {year}; withholding deferred."
                : stateFallbackNote!;
            taxFallbackNotes.Add(noteText);
        }

        // Historical rates are only used to size deferral accruals when a table or state rules are
        // missing.
        var (historyFederalRate, historyStateRate) = await ResolveHistoricalWithholdingRatesAsync(
            employee.CompanyId,
            employee.Id,
            cancellationToken);
        var deferrals = await GetOutstandingDeferralsAsync(
            employee.CompanyId,
            employee.Id,
            cancellationToken);
        var deferredFederalWithholdingAccrued = 0m;
        var deferredStateWithholdingAccrued = 0m;
        var catchUpFederalWithholdingApplied = 0m;
        var catchUpStateWithholdingApplied = 0m;
        var catchUpSocialSecurityApplied = 0m;
        var catchUpMedicareApplied = 0m;

        // On one check, each of federal and state either accrues a deferral or recovers a
        // catch-up, never both. Example accrual: 2,000 taxable at a historical 0.12 records 240,
        // which is neither withheld nor subtracted from net pay.
        if (fed == null)
        {
            deferredFederalWithholdingAccrued = Round2(federalTaxableWages * historyFederalRate);
        }
        else if (deferrals.federalOutstanding > 0m)
        {
            // The catch-up is folded into federalIncome, so it reduces net pay, and is also
            // reported on its own. Example: 500 outstanding and 2,300 taxable gives a cap of 345,
            // so 345 is applied.
            catchUpFederalWithholdingApplied = Round2(Math.Min(
                deferrals.federalOutstanding,
                federalTaxableWages * CatchUpCapRate));
            federalIncome += catchUpFederalWithholdingApplied;
        }

        // Same pattern as federal, keyed on the state fallback flag. It also uses federal taxable
        // wages as the base for both accrual and cap.
        if (hasStateFallback)
        {
            deferredStateWithholdingAccrued = Round2(federalTaxableWages * historyStateRate);
        }
        else if (deferrals.stateOutstanding > 0m)
        {
            catchUpStateWithholdingApplied = Round2(Math.Min(
                deferrals.stateOutstanding,
                federalTaxableWages * CatchUpCapRate));
            state += catchUpStateWithholdingApplied;
        }

        // FICA catch-ups apply whether or not the federal table exists. They are capped against
        // FICA wages, and this method never accrues FICA deferrals.
        if (deferrals.socialSecurityOutstanding > 0m)
        {
            catchUpSocialSecurityApplied = Round2(Math.Min(
                deferrals.socialSecurityOutstanding,
                ficaTaxableWages * CatchUpCapRate));
        }

        if (deferrals.medicareOutstanding > 0m)
        {
            catchUpMedicareApplied = Round2(Math.Min(
                deferrals.medicareOutstanding,
                ficaTaxableWages * CatchUpCapRate));
        }

        // The reported totals include catch-ups, while the PeriodComputed fields keep this
        // period's amounts alone.
        var socialSecurityTax = Round2(socialSecurity + catchUpSocialSecurityApplied);
        var medicareTax = Round2(medicare + catchUpMedicareApplied);
        var additionalDeductions = Round2(otherDeductions + additionalPostTaxDeductions);
        // Net pay subtracts the clamped pre-tax deductions (not the split exclusions) and all
        // withholding, including catch-ups. Deferred accruals are not subtracted, and the result
        // is not floored at zero.
        var netPay = Round2(gross - preTaxDeductions - socialSecurityTax - medicareTax - federalIncome - state - local - additionalDeductions);

        // TaxFallbackNote is an empty string when no notes were collected.
        return new PayrollResult
        {
            GrossPay = Round2(gross),
            TaxableWages = Round2(federalTaxableWages),
            SocialSecurityTaxPeriodComputed = socialSecurity,
            MedicareTaxPeriodComputed = medicare,
            SocialSecurityTax = socialSecurityTax,
            MedicareTax = medicareTax,
            FederalWithholding = federalIncome,
            StateWithholding = state,
            LocalWithholding = local,
            AdditionalDeductions = additionalDeductions,
            NetPay = netPay,
            DeferredFederalWithholdingAccrued = deferredFederalWithholdingAccrued,
            DeferredStateWithholdingAccrued = deferredStateWithholdingAccrued,
            CatchUpFederalWithholdingApplied = catchUpFederalWithholdingApplied,
            CatchUpStateWithholdingApplied = catchUpStateWithholdingApplied,
            CatchUpSocialSecurityApplied = catchUpSocialSecurityApplied,
            CatchUpMedicareApplied = catchUpMedicareApplied,
            TaxFallbackNote = string.Join(" ", taxFallbackNotes)
        };
    }

    /// <summary>
    /// Supplemental-only payment. The whole amount is gross and taxable for every tax, with no
    /// pre-tax deductions or imputed income.
    /// </summary>
    public async Task<PayrollResult> CalculateSupplementalPayrollAsync(
        Employee employee,
        decimal supplementalAmount,
        decimal otherDeductions,
        DateTime payDate,
        SupplementalTaxMethod method,
        CancellationToken cancellationToken = default)
    {
        // A zero or negative amount returns an empty result before any lookups.
        supplementalAmount = Round2(Math.Max(0m, supplementalAmount));
        if (supplementalAmount <= 0)
            return new PayrollResult();

        var year = payDate.Year;
        // Unlike the regular run, a missing federal table throws here instead of deferring
        // withholding.
        var fed = await _taxReader.GetFederalConfigAsync(year, cancellationToken)
                  ?? throw new InvalidOperationException($"No federal tax table for {year}.");

        var configuredFederalRate = NormalizePercent(employee.FederalWithholdingPercent);
        var payPeriodsPerYear = ResolvePayPeriodsPerYear(employee.PayFrequency);
        var taxSetup = await GetEmployeeTaxSetupAsync(employee.CompanyId, employee.Id, cancellationToken);
        var (priorYtdFederal, priorYtdFica, priorPaycheckCount) =
            await _paycheckService.GetTaxableWagesYtdSnapshotAsync(employee.CompanyId, employee.Id, year, payDate, cancellationToken);
        var medicareAdditionalThreshold = ResolveMedicareAdditionalThreshold(fed, taxSetup);
        // Prior supplemental wages for the year matter only to the mandatory high-bracket method.
        var priorSupplementalWagesYtd = await _paycheckService.GetSupplementalWagesYtdAsync(
            employee.CompanyId,
            employee.Id,
            year,
            payDate,
            cancellationToken);

        // The config's supplemental rate is used when positive, otherwise the 22% constant.
        var supplementalFlatRate = fed.SupplementalRate > 0 ? fed.SupplementalRate : FlatSupplementalFederalRate;
        // A configured percent overrides the method. Otherwise FlatSupplementalRate uses the flat
        // rate, the mandatory method splits at one million, and any other method value falls to
        // the aggregate calculation.
        var federalIncome = configuredFederalRate > 0
            ? Round2(supplementalAmount * configuredFederalRate)
            : method switch
            {
                SupplementalTaxMethod.FlatSupplementalRate =>
                    Round2(supplementalAmount * supplementalFlatRate),
                SupplementalTaxMethod.MandatoryFlat37OnExcessOverOneMillionThisPayment =>
                    CalculateSupplementalFederalMandatoryHighBracket(supplementalAmount, supplementalFlatRate, priorSupplementalWagesYtd),
                _ => CalculateFederalIncomeTaxSupplementalAggregate(
                    supplementalAmount,
                    fed,
                    taxSetup,
                    payPeriodsPerYear,
                    priorYtdFederal,
                    priorPaycheckCount)
            };

        // With a table guaranteed, the wage-base cap and Additional Medicare always apply on this
        // path.
        var socialSecurity = CalculateSocialSecurityTax(supplementalAmount, priorYtdFica, fed.SocialSecurityWageBase);
        var medicare = CalculateMedicareTax(supplementalAmount, priorYtdFica, medicareAdditionalThreshold);
        var company = await _companyService.GetByIdAsync(employee.CompanyId, cancellationToken);
        // With supplementalPay set, a flat-rate state withholds directly on the amount instead of
        // running it through the bracket engine.
        var (state, hasStateFallback, stateFallbackNote) = await CalculateStateTaxAsync(
            employee,
            year,
            supplementalAmount,
            company,
            taxSetup,
            payPeriodsPerYear,
            priorYtdFederal,
            priorPaycheckCount,
            cancellationToken,
            supplementalPay: true);
        var local = await CalculateLocalWithholdingAsync(
            employee,
            year,
            supplementalAmount,
            company,
            taxSetup,
            payPeriodsPerYear,
            priorYtdFederal,
            priorPaycheckCount,
            cancellationToken);

        var supplementalTaxNotes = new List<string>();
        decimal supplementalDeferredState = 0m;
        // Only a state deferral can accrue here, sized at the historical state rate on the whole
        // amount. Federal and state catch-ups are not recovered on supplemental checks.
        if (hasStateFallback)
        {
            var (_, histState) = await ResolveHistoricalWithholdingRatesAsync(employee.CompanyId, employee.Id, cancellationToken);
            supplementalDeferredState = Round2(supplementalAmount * histState);
            supplementalTaxNotes.Add(string.IsNullOrWhiteSpace(stateFallbackNote)
                ? $"State withholding rules unavailable for {year}; withholding deferred."
                : stateFallbackNote!);
        }
        var supMdLocalNote = BuildMdLocalMissingNote(employee, company, taxSetup);
        if (!string.IsNullOrWhiteSpace(supMdLocalNote))
            supplementalTaxNotes.Add(supMdLocalNote!);

        var deferrals = await GetOutstandingDeferralsAsync(
            employee.CompanyId,
            employee.Id,
            cancellationToken);
        var catchUpSocialSecurityApplied = 0m;
        var catchUpMedicareApplied = 0m;

        // FICA catch-ups are capped at 15% of the supplemental amount itself.
        if (deferrals.socialSecurityOutstanding > 0m)
        {
            catchUpSocialSecurityApplied = Round2(Math.Min(
                deferrals.socialSecurityOutstanding,
                supplementalAmount * CatchUpCapRate));
        }

        if (deferrals.medicareOutstanding > 0m)
        {
            catchUpMedicareApplied = Round2(Math.Min(
                deferrals.medicareOutstanding,
                supplementalAmount * CatchUpCapRate));
        }

        var socialSecurityTax = Round2(socialSecurity + catchUpSocialSecurityApplied);
        var medicareTax = Round2(medicare + catchUpMedicareApplied);
        var additionalDeductions = Round2(otherDeductions);
        // Not floored at zero. Catch-ups reduce net pay just as in the regular run.
        var netPay = Round2(supplementalAmount - socialSecurityTax - medicareTax - federalIncome - state - local - additionalDeductions);

        // Federal deferral and the federal and state catch-up fields stay at their defaults on
        // this path.
        return new PayrollResult
        {
            GrossPay = supplementalAmount,
            TaxableWages = supplementalAmount,
            SocialSecurityTaxPeriodComputed = socialSecurity,
            MedicareTaxPeriodComputed = medicare,
            SocialSecurityTax = socialSecurityTax,
            MedicareTax = medicareTax,
            FederalWithholding = federalIncome,
            StateWithholding = state,
            LocalWithholding = local,
            AdditionalDeductions = additionalDeductions,
            NetPay = netPay,
            DeferredStateWithholdingAccrued = supplementalDeferredState,
            CatchUpSocialSecurityApplied = catchUpSocialSecurityApplied,
            CatchUpMedicareApplied = catchUpMedicareApplied,
            TaxFallbackNote = string.Join(" ", supplementalTaxNotes)
        };
    }

    /// <summary>
    /// Salary adds SalaryAmount per check regardless of hours, and hybrid adds salary plus hourly
    /// and overtime pay. Piece work and unknown pay types contribute 0 base pay. Adjustments are
    /// always added, even when negative. Example hourly: 40 hours at 20 plus 5 overtime hours at 30
    /// gives 950.
    /// </summary>
    private static decimal CalculateGross(
        Employee employee,
        decimal hoursWorked,
        decimal overtimeHours,
        decimal adjustments)
    {
        var hourlyRate = ResolveHourlyRate(employee);
        var overtimeRate = ResolveOvertimeRate(employee, hourlyRate);
        var salaryPay = employee.PayType switch
        {
            PayType.Hourly => hoursWorked * hourlyRate + overtimeHours * overtimeRate,
            PayType.Salary => employee.SalaryAmount,
            PayType.Hybrid => employee.SalaryAmount + hoursWorked * hourlyRate + overtimeHours * overtimeRate,
            PayType.PieceWork => 0m,
            _ => 0m
        };

        return salaryPay + adjustments;
    }

    /// <summary>
    /// HourlyRate wins over PayRate, and 0 is returned when neither is positive.
    /// </summary>
    private static decimal ResolveHourlyRate(Employee employee)
    {
        if (employee.HourlyRate > 0)
            return employee.HourlyRate;

        if (employee.PayRate > 0)
            return employee.PayRate;

        return 0m;
    }

    /// <summary>
    /// Example: an hourly rate of 20 with no explicit overtime rate gives 30.
    /// </summary>
    private static decimal ResolveOvertimeRate(Employee employee, decimal hourlyRate)
    {
        if (employee.OvertimeRate > 0)
            return employee.OvertimeRate;

        return hourlyRate * OvertimeMultiplier;
    }

    private static decimal CalculateFederalIncomeTax(
        decimal regularTaxableWagesThisPeriod,
        FederalTaxConfig fed,
        EmployeeTaxSetup? taxSetup,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount)
    {
        // The exemption check comes first, so the engine is never called for exempt employees.
        // Negative wages are clamped to zero before the call.
        if (taxSetup?.Exempt == true)
            return 0m;

        return FederalWithholdingEngine.CalculatePerPayPeriodWithholding(
            Math.Max(0m, regularTaxableWagesThisPeriod),
            fed,
            taxSetup,
            payPeriodsPerYear,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount);
    }

    /// <summary>
    /// Combined regular + supplemental wages on the <b>same</b> paycheck: the regular wages' tax plus
    /// the <i>incremental</i> tax from adding this period's supplemental to regular wages (difference
    /// between two per-period withholding amounts) instead of a separate supplemental pass on top.
    /// </summary>
    private static decimal CalculateFederalIncomeTaxCombinedRegularAndSupplementalSameCheck(
        decimal regularTaxableWagesThisPeriod,
        decimal supplementalTaxableWagesThisPeriod,
        FederalTaxConfig fed,
        EmployeeTaxSetup? taxSetup,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount)
    {
        // Both wage parts are clamped at zero, and the two engine calls share identical
        // year-to-date inputs so their difference reflects only the supplemental part.
        if (taxSetup?.Exempt == true)
            return 0m;

        var normalRegularWages = Math.Max(0m, regularTaxableWagesThisPeriod);
        var supplementalPart = Math.Max(0m, supplementalTaxableWagesThisPeriod);
        var combinedGrossThisPeriod = Round2(normalRegularWages + supplementalPart);

        var taxCombined = FederalWithholdingEngine.CalculatePerPayPeriodWithholding(
            combinedGrossThisPeriod,
            fed,
            taxSetup,
            payPeriodsPerYear,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount);
        var taxRegularOnly = FederalWithholdingEngine.CalculatePerPayPeriodWithholding(
            normalRegularWages,
            fed,
            taxSetup,
            payPeriodsPerYear,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount);

        // Example: combined tax 410 minus regular-only tax 260 gives 150 on the supplemental part,
        // so 260 + 150 is withheld. The increment is floored at 0 in case the engine is not monotonic.
        return Round2(taxRegularOnly + Math.Max(0m, taxCombined - taxRegularOnly));
    }

    /// <summary>
    /// Resolution order: a blank status uses the configured value or 200,000; "separate" gives
    /// 125,000 and is tested first, so "married filing separately" is not caught by the married
    /// check; jointly or married give 250,000; qualifying surviving spouse gives 250,000; anything
    /// else uses the configured value or 200,000. The configured value is ignored for the married
    /// and separate cases.
    /// </summary>
    private static decimal ResolveMedicareAdditionalThreshold(FederalTaxConfig fed, EmployeeTaxSetup? taxSetup)
    {
        var configured = fed.MedicareAdditionalThreshold;
        var status = taxSetup?.FilingStatus?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(status))
            return configured > 0 ? configured : 200_000m;

        if (status.Contains("separate", StringComparison.OrdinalIgnoreCase))
            return 125_000m;

        if (status.Contains("jointly", StringComparison.OrdinalIgnoreCase) ||
            (status.Contains("married", StringComparison.OrdinalIgnoreCase) &&
             !status.Contains("separate", StringComparison.OrdinalIgnoreCase)))
        {
            return 250_000m;
        }

        if (IsQualifyingSurvivingSpouseFilingStatus(status))
            return 250_000m;

        return configured > 0 ? configured : 200_000m;
    }

    /// <summary>
    /// Recognizes the Qualifying Surviving Spouse filing status (also "Qualifying Widow(er)" and "QSS").
    /// </summary>
    private static bool IsQualifyingSurvivingSpouseFilingStatus(string status)
    {
        // Matches the exact text, any status containing "qualifying" together with "widow" or
        // "surviv", or exactly "QSS". All comparisons ignore case.
        if (string.Equals(status, "Qualifying Widow(er)", StringComparison.OrdinalIgnoreCase))
            return true;
        if (status.Contains("qualifying", StringComparison.OrdinalIgnoreCase) &&
            (status.Contains("widow", StringComparison.OrdinalIgnoreCase) ||
             status.Contains("surviv", StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        return string.Equals(status.Trim(), "QSS", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Aggregate method for a supplemental-only paycheck: annualizes the supplemental wages and, when
    /// prior paychecks exist, withholds the per-period share of the annual tax increase over the
    /// annualized prior average wages.
    /// </summary>
    private static decimal CalculateFederalIncomeTaxSupplementalAggregate(
        decimal supplementalAmount,
        FederalTaxConfig fed,
        EmployeeTaxSetup? taxSetup,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount)
    {
        if (taxSetup?.Exempt == true)
            return 0m;

        // At least one period, so the divisions below cannot divide by zero.
        var periods = Math.Max(1, payPeriodsPerYear);
        // Projects a full-year taxable wage figure from this payment and the year-to-date history.
        // The annual tax on that figure is the "with supplemental" side of the comparison.
        var fullYearTaxableWages = StateWithholdingEngine.ProjectAnnualizedTaxableWages(
            Math.Max(0m, supplementalAmount),
            periods,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount);
        var isLegacyW4 = FederalWithholdingEngine.IsLegacyW4(taxSetup);
        var annualizedTaxableIncome = FederalWithholdingEngine.ToAnnualizedFederalTaxableIncome(
            fullYearTaxableWages,
            fed,
            taxSetup,
            isLegacyW4);
        var annualFederalTax = FederalWithholdingEngine.ComputeAnnualFederalIncomeTaxFromAnnualizedTaxable(
            annualizedTaxableIncome,
            fed,
            taxSetup,
            isLegacyW4);
        // Extra withholding from the tax setup is added once to this payment, after the division
        // by periods.
        var extra = Math.Max(0m, taxSetup?.ExtraWithholding ?? 0m);

        // With no prior paychecks there is no baseline to compare against, so the per-period share
        // of the full annual tax is withheld.
        if (priorNonVoidPaycheckCount <= 0)
            return Round2(Math.Max(0m, annualFederalTax / periods) + extra);

        // Baseline: the average prior paycheck times periods. Example: 10,000 over 4 prior checks
        // with 26 periods gives 65,000 of annual wages before the standard conversion to taxable
        // income.
        var annualTaxWithoutSupplemental = FederalWithholdingEngine.ComputeAnnualFederalIncomeTaxFromAnnualizedTaxable(
            FederalWithholdingEngine.ToAnnualizedFederalTaxableIncome(
                priorYtdTaxableWages / priorNonVoidPaycheckCount * periods,
                fed,
                taxSetup,
                isLegacyW4),
            fed,
            taxSetup,
            isLegacyW4);

        // The annual increase is floored at zero and then spread over one period's share.
        return Round2(Math.Max(0m, annualFederalTax - annualTaxWithoutSupplemental) / periods + extra);
    }

    /// <summary>
    /// The first part of the year's supplemental wages, up to one million, is taxed at the flat
    /// rate and the excess at 37%. Example: 900,000 prior and a 300,000 payment give 100,000 at 22%
    /// (22,000) plus 200,000 at 37% (74,000), for 96,000.
    /// </summary>
    private static decimal CalculateSupplementalFederalMandatoryHighBracket(
        decimal supplementalAmount,
        decimal optionalFlatRateOnLowerPortion,
        decimal priorSupplementalWagesYtd)
    {
        var priorYtd = Math.Max(0m, priorSupplementalWagesYtd);
        var remainingUnderOneM = Math.Max(0m, 1_000_000m - priorYtd);
        var underThreshold = Math.Min(supplementalAmount, remainingUnderOneM);
        var aboveThreshold = supplementalAmount - underThreshold;

        return Round2(underThreshold * optionalFlatRateOnLowerPortion + aboveThreshold * 0.37m);
    }

    /// <summary>
    /// Only the wages still under the base are taxed. Example with a base of 100,000: prior 99,000
    /// and a 3,000 period tax 1,000 × 6.2% = 62. Once prior wages reach the base, the result is 0.
    /// </summary>
    private static decimal CalculateSocialSecurityTax(
        decimal grossThisPeriod,
        decimal priorFicaTaxableWagesYtd,
        decimal wageBase)
    {
        if (priorFicaTaxableWagesYtd >= wageBase)
            return 0m;

        var remainingWageBase = wageBase - priorFicaTaxableWagesYtd;
        return Round2(Math.Min(grossThisPeriod, remainingWageBase) * SocialSecurityRate);
    }

    /// <summary>
    /// Regular Medicare applies to all period wages, and the additional rate applies only to the
    /// part that crosses or lies above the threshold. Example: threshold 200,000, prior 199,000 and
    /// a 5,000 period give 72.50 + 4,000 × 0.9% (36) = 108.50.
    /// </summary>
    private static decimal CalculateMedicareTax(
        decimal grossThisPeriod,
        decimal priorFicaTaxableWagesYtd,
        decimal additionalThreshold)
    {
        var regularMedicare = grossThisPeriod * MedicareRate;

        var overThresholdBefore = Math.Max(0m, priorFicaTaxableWagesYtd - additionalThreshold);
        var overThresholdAfter = Math.Max(0m, priorFicaTaxableWagesYtd + grossThisPeriod - additionalThreshold);
        var additionalTax = (overThresholdAfter - overThresholdBefore) * MedicareAdditionalRate;

        return Round2(regularMedicare + additionalTax);
    }

    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35 instead of the banker's-rounding 2.34.
    /// </summary>
    private static decimal Round2(decimal value)
        => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Every guard returns 0 with no fallback flag. The guards cover no company or state account,
    /// no work state, a state without local wage tax, no jurisdiction code, a state-exempt
    /// employee, and no state config or no local jurisdictions. A missing code is reported
    /// separately through BuildLocalJurisdictionMissingNote.
    /// </summary>
    private async Task<decimal> CalculateLocalWithholdingAsync(
        Employee employee,
        int year,
        decimal taxableWagesThisPeriod,
        Company? company,
        EmployeeTaxSetup? taxSetup,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount,
        CancellationToken cancellationToken)
    {
        if (company == null || string.IsNullOrWhiteSpace(company.StateWithholdingAccount))
            return 0m;

        var stateCode = WorkStateResolver.ResolveWorkStateCode(employee, company);
        if (string.IsNullOrWhiteSpace(stateCode))
            return 0m;

        if (!StateLocalWithholdingSupport.SupportsLocalWageTax(stateCode))
            return 0m;

        var localCode = ResolveLocalTaxJurisdictionCode(employee, company);
        if (string.IsNullOrWhiteSpace(localCode))
            return 0m;

        if (IsStateWithholdingExempt(taxSetup?.StateTaxStatus))
            return 0m;

        var stateConfig = await _taxReader.GetStateIncomeTaxConfigAsync(stateCode, year, cancellationToken);
        if (stateConfig == null || stateConfig.LocalJurisdictions.Count == 0)
            return 0m;

        // The state withholding allowances from the tax setup are also used for local tax, and
        // negative values are passed as 0.
        return MarylandLocalWithholdingEngine.CalculatePerPayPeriodLocal(
            stateConfig,
            localCode,
            taxableWagesThisPeriod,
            taxSetup?.FilingStatus,
            payPeriodsPerYear,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount,
            Math.Max(0m, taxSetup?.StateWithholdingAllowances ?? 0m));
    }

    /// <summary>
    /// The employee's code wins over the company's. Codes are trimmed and upper-cased before
    /// matching, and null is returned when neither is set.
    /// </summary>
    private static string? ResolveLocalTaxJurisdictionCode(Employee employee, Company company)
    {
        if (!string.IsNullOrWhiteSpace(employee.LocalTaxJurisdictionCode))
            return employee.LocalTaxJurisdictionCode.Trim().ToUpperInvariant();
        if (!string.IsNullOrWhiteSpace(company.LocalTaxJurisdictionCode))
            return company.LocalTaxJurisdictionCode.Trim().ToUpperInvariant();
        return null;
    }

    /// <summary>
    /// Delegates unchanged to the general builder, which handles every state with local wage tax
    /// support.
    /// </summary>
    private static string? BuildMdLocalMissingNote(
        Employee employee,
        Company? company,
        EmployeeTaxSetup? taxSetup)
        => BuildLocalJurisdictionMissingNote(employee, company, taxSetup);

    /// <summary>
    /// Human-readable note when a state with county/city wage tax applies but the employee or employer
    /// does not have a jurisdiction code configured (local tax not modeled).
    /// </summary>
    private static string? BuildLocalJurisdictionMissingNote(
        Employee employee,
        Company? company,
        EmployeeTaxSetup? taxSetup)
    {
        // Follows the same guards as the local calculation, so a note appears only when local tax
        // would apply but no jurisdiction code resolves.
        if (company == null || string.IsNullOrWhiteSpace(company.StateWithholdingAccount))
            return null;

        var stateCode = WorkStateResolver.ResolveWorkStateCode(employee, company);
        if (!StateLocalWithholdingSupport.SupportsLocalWageTax(stateCode))
            return null;

        if (IsStateWithholdingExempt(taxSetup?.StateTaxStatus))
            return null;

        if (!string.IsNullOrWhiteSpace(ResolveLocalTaxJurisdictionCode(employee, company)))
            return null;

        return StateLocalWithholdingSupport.GetMissingJurisdictionNote(stateCode);
    }

    /// <summary>
    /// Returns the amount, whether a deferral should accrue, and an optional note. No company or no
    /// state account means nothing is withheld and nothing is deferred. An unresolved work state,
    /// an unsupported state or a missing table sets the fallback flag so the caller accrues a
    /// deferral. An exempt employee gets 0 with no fallback.
    /// </summary>
    private async Task<(decimal amount, bool hasFallback, string? fallbackNote)> CalculateStateTaxAsync(
        Employee employee,
        int year,
        decimal taxableWagesThisPeriod,
        Company? company,
        EmployeeTaxSetup? taxSetup,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount,
        CancellationToken cancellationToken,
        bool supplementalPay = false)
    {
        if (company == null)
            return (0m, false, null);

        // No company state withholding account = calculation skipped (no withholding)
        if (string.IsNullOrWhiteSpace(company.StateWithholdingAccount))
            return (0m, false, null);

        var stateCode = WorkStateResolver.ResolveWorkStateCode(employee, company);
        if (string.IsNullOrWhiteSpace(stateCode))
            return (0m, true,
                "State withholding is enabled but employee work state could not be resolved from address or company state; state withholding deferred.");

        if (!StateWithholdingEngine.IsSupported(stateCode))
            return (0m, true,
                $"State withholding for {stateCode} is not implemented yet (supported: {string.Join(", ", StateWithholdingEngine.SupportedStateCodes)}); state withholding deferred.");

        if (IsStateWithholdingExempt(taxSetup?.StateTaxStatus))
            return (0m, false, null);

        var stateConfig = await _taxReader.GetStateIncomeTaxConfigAsync(stateCode, year, cancellationToken);
        if (stateConfig == null)
            return (0m, true, $"{stateCode} state tax table missing for {year}; withholding deferred.");

        // State-specific extra withholding is preferred. When it is zero or missing, the federal
        // ExtraWithholding amount is used instead, for example a 25 federal extra with no state
        // extra adds 25 here.
        var stateExtra = Math.Max(0m, taxSetup?.StateExtraWithholding ?? 0m);
        if (stateExtra <= 0)
            stateExtra = Math.Max(0m, taxSetup?.ExtraWithholding ?? 0m);

        // Supplemental pay is withheld at a flat-rate state's rate: annualized as a whole period's
        // wages, a one-off payment would have the state's standard deduction taken from it.
        if (supplementalPay && !stateConfig.UsesBracketMethod)
            return (Round2(taxableWagesThisPeriod * stateConfig.FlatRate + stateExtra), false, null);

        // Bracket states, and all regular pay, go through the engine with year-to-date history and
        // allowances.
        var stateAmount = StateWithholdingEngine.CalculatePerPayPeriodWithholding(
            stateConfig,
            taxableWagesThisPeriod,
            taxSetup?.FilingStatus,
            payPeriodsPerYear,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount,
            stateExtra,
            Math.Max(0m, taxSetup?.StateWithholdingAllowances ?? 0m));

        return (stateAmount, false, null);
    }

    /// <summary>
    /// Only the word "Exempt", trimmed and in any case, counts. Blank or other statuses are not
    /// exempt.
    /// </summary>
    private static bool IsStateWithholdingExempt(string? stateTaxStatus)
    {
        if (string.IsNullOrWhiteSpace(stateTaxStatus))
            return false;

        return stateTaxStatus.Trim().Equals("Exempt", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A new company context is opened and disposed per call. Rows are summed per TaxType ignoring
    /// case, other types are ignored, and a negative net is floored at zero.
    /// </summary>
    private async Task<(decimal federalOutstanding, decimal stateOutstanding, decimal socialSecurityOutstanding, decimal medicareOutstanding)> GetOutstandingDeferralsAsync(
        Guid companyId,
        Guid employeeId,
        CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var rows = await db.PayrollTaxDeferralBalances
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .ToListAsync(cancellationToken);

        var federal = rows
            .Where(x => string.Equals(x.TaxType, "Federal", StringComparison.OrdinalIgnoreCase))
            .Sum(x => x.OutstandingAmount);

        var state = rows
            .Where(x => string.Equals(x.TaxType, "State", StringComparison.OrdinalIgnoreCase))
            .Sum(x => x.OutstandingAmount);

        var socialSecurity = rows
            .Where(x => string.Equals(x.TaxType, "SocialSecurity", StringComparison.OrdinalIgnoreCase))
            .Sum(x => x.OutstandingAmount);

        var medicare = rows
            .Where(x => string.Equals(x.TaxType, "Medicare", StringComparison.OrdinalIgnoreCase))
            .Sum(x => x.OutstandingAmount);

        return (Round2(Math.Max(0m, federal)), Round2(Math.Max(0m, state)), Round2(Math.Max(0m, socialSecurity)), Round2(Math.Max(0m, medicare)));
    }

    /// <summary>
    /// Rates are calculated as withholding over federal taxable wages across up to 12 non-void,
    /// positive-gross paychecks, taken in the order the service returns them. With none, or a base
    /// of zero or less, the defaults 0.12 and 0.03 are used. Example: 3,000 federal over 25,000
    /// gives 0.12. Rates are rounded to two decimals, then clamped to 35% and 20%.
    /// </summary>
    private async Task<(decimal federalRate, decimal stateRate)> ResolveHistoricalWithholdingRatesAsync(
        Guid companyId,
        Guid employeeId,
        CancellationToken cancellationToken)
    {
        var recentPaychecks = (await _paycheckService.GetByEmployeeAsync(companyId, employeeId, cancellationToken))
            .Where(x => !x.IsVoid && x.GrossPay > 0m)
            .Take(12)
            .ToList();

        if (recentPaychecks.Count == 0)
            return (0.12m, 0.03m);

        var baseForRates = recentPaychecks.Sum(x => PaycheckTaxableWageHelper.FederalTaxableWages(x));
        if (baseForRates <= 0m)
            return (0.12m, 0.03m);

        var federalRate = Round2(recentPaychecks.Sum(x => Math.Max(0m, x.FederalWithholding)) / baseForRates);
        var stateRate = Round2(recentPaychecks.Sum(x => Math.Max(0m, x.StateWithholding)) / baseForRates);

        return (
            Math.Clamp(federalRate, 0m, 0.35m),
            Math.Clamp(stateRate, 0m, 0.20m)
        );
    }

    /// <summary>
    /// Returns the first matching row or null. Callers treat null as not exempt, with no filing
    /// status and no extras.
    /// </summary>
    private async Task<EmployeeTaxSetup?> GetEmployeeTaxSetupAsync(
        Guid companyId,
        Guid employeeId,
        CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.EmployeeTaxSetups.AsNoTracking()
            .FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken);
    }

    /// <summary>
    /// Any other frequency falls back to 26 periods.
    /// </summary>
    private static int ResolvePayPeriodsPerYear(PayFrequency frequency) => frequency switch
    {
        PayFrequency.Weekly => 52,
        PayFrequency.Biweekly => 26,
        PayFrequency.SemiMonthly => 24,
        PayFrequency.Monthly => 12,
        _ => 26
    };

    /// <summary>
    /// Values above 1 are read as percents: 10 becomes 0.10, 0.10 stays 0.10, and 150 becomes 1.5
    /// and clamps to 1. An input of exactly 1 means 100%, not 1%.
    /// </summary>
    private static decimal NormalizePercent(decimal rawRate)
    {
        if (rawRate <= 0)
            return 0m;

        // Accept either 10 (for 10%) or 0.10 input.
        var normalized = rawRate > 1m ? rawRate / 100m : rawRate;
        return Math.Clamp(normalized, 0m, 1m);
    }
}
