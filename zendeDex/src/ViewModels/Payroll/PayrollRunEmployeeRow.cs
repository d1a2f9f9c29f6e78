/*
 * Holds one employee's editable line in a payroll run: hours and earnings inputs, tax and benefit
 * amounts, withholding edits, and the values derived from them for display. Engine results come in
 * through ApplyEngineFicaFromPayrollResult and ApplyRecalculatedFederalFromEngine, which write
 * backing fields directly and then raise change notifications, while user edits go through setters
 * that clamp and round withholding. RefreshNetAndEmployeeTaxTotalsFromWithholdings rebuilds net
 * pay from the current fields, UpdateTaxSplitPreview rebuilds the two tax bar collections, and
 * ToPaycheck snapshots everything into a new Paycheck. The federal withholding ceiling depends on
 * the engine's computed federal tax and the outstanding carryforward, so those must be loaded
 * before FederalWithholding is assigned. Current gross, net and hours are compared with the
 * previous run's values to produce percent deltas, badge colors and anomaly flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Ui;
using zendeDex.Services.Payroll;
using zendeDex.ViewModels.Shared;
using Microsoft.Maui.Controls;

namespace zendeDex.ViewModels.Payroll;

/// <summary>
/// Bindable row; setters that feed derived values check SetProperty's result and raise the
/// dependent notifications only when the stored value actually changed.
/// </summary>
public sealed class PayrollRunEmployeeRow : ViewModelBase
{
    private decimal _regularHours;
    private decimal _overtimeHours;
    private decimal _ptoHours;
    private decimal _sickHours;
    private decimal _holidayHours;
    private decimal _bonus;
    private decimal _commission;
    private decimal _pieceWork;
    /// <summary>Declared tips collected from the customer (cash basis).</summary>
    private decimal _tipCash;
    /// <summary>Declared tips paid by the employer in payroll (check basis).</summary>
    private decimal _tipCheck;
    private decimal _additionalDeductions;
    private decimal _grossPay;
    private decimal _netPay;
    private decimal _totalTaxes;
    /// <summary>
    /// Default anomaly threshold in percent; IsAnomaly also falls back to 20 whenever this is set
    /// to zero or below.
    /// </summary>
    private decimal _deltaAnomalyThresholdPercent = 20m;
    private decimal _socialSecurityTax;
    private decimal _medicareTax;
    private decimal _federalWithholding;
    private decimal _federalIncomeTaxComputed;
    private decimal _federalCarryforwardRecoveryThisPeriod;
    private decimal _outstandingFederalCarryforward;
    private decimal _stateWithholding;
    private decimal _localWithholding;
    private decimal _garnishmentWithholding;
    private decimal _disposableEarnings;
    private decimal _benefitPreTaxDeductions;
    private decimal _benefitEmployeeTraditional401k;
    private decimal _benefitEmployeeRoth401k;
    private decimal _benefitEmployeeSection125;
    private decimal _benefitEmployeeHsa;
    private decimal _benefitImputedIncome;
    private decimal _benefitPostTaxDeductions;
    private decimal _employerBenefitContributions;
    private decimal _employerWorkersCompPremium;
    private Guid? _appliedWorkersCompClassCodeId;
    private decimal _deferredFederalWithholdingAccrued;
    private decimal _deferredStateWithholdingAccrued;
    private decimal _catchUpFederalWithholdingApplied;
    private decimal _catchUpStateWithholdingApplied;
    private decimal _catchUpSocialSecurityApplied;
    private decimal _catchUpMedicareApplied;
    private decimal _socialSecurityTaxComputed;
    private decimal _medicareTaxComputed;
    private decimal _outstandingDeferredFederal;
    private decimal _outstandingDeferredState;
    private decimal _outstandingDeferredSocialSecurity;
    private decimal _outstandingDeferredMedicare;
    /// <summary>
    /// Only the value "2019OrEarlier" (case-insensitive) selects the older W-4 display; this
    /// default and any other string show the 2020-or-later method.
    /// </summary>
    private string _federalW4Version = "2020OrLater";
    private decimal _previousGrossPay;
    private decimal _previousNetPay;
    private decimal _previousHoursTotal;
    private DateTime? _previousPayrollDate;
    private string _taxFallbackNote = string.Empty;
    private bool _isIncludedInRun = true;
    private bool _isDirectDeposit;
    /// <summary>
    /// WPF image kept alongside the MAUI image; both are loaded from the same AvatarImagePath in
    /// the constructor.
    /// </summary>
    private readonly System.Windows.Media.ImageSource? _avatarPreview;

    public PayrollRunEmployeeRow(Employee employee)
    {
        Employee = employee;
        // Seeded from the employee record, but later edits change only this run's row, not the
        // Employee.
        IsDirectDeposit = employee.DirectDepositEnabled;
        EmployerTaxBars = new ObservableCollection<TaxBreakdownBarItem>();
        EmployeeTaxBars = new ObservableCollection<TaxBreakdownBarItem>();
        // Two loaders are used because the row exposes the avatar to both a WPF and a MAUI image
        // type.
        _avatarPreview = ImageSourceLoader.FromFilePath(employee.AvatarImagePath);
        EmployeeAvatarSource = ImageSourceLoader.FromFilePathMaui(employee.AvatarImagePath);
    }

    public Employee Employee { get; }

    public System.Windows.Media.ImageSource? AvatarPreview => _avatarPreview;

    public Microsoft.Maui.Controls.ImageSource? EmployeeAvatarSource { get; }

    /// <summary>
    /// HasAvatarImage and ShowAvatarPlaceholder look only at the MAUI source, never at
    /// AvatarPreview.
    /// </summary>
    public bool HasAvatarImage => EmployeeAvatarSource != null;

    public bool ShowAvatarPlaceholder => EmployeeAvatarSource == null;

    /// <summary>
    /// Recomputed on every read from the current Employee names.
    /// </summary>
    public string AvatarInitial => GetFirstNameInitial(Employee);

    public string EmployeeName => Employee.FullName;

    public bool IsIncludedInRun
    {
        get => _isIncludedInRun;
        set => SetProperty(ref _isIncludedInRun, value);
    }

    public string FederalW4Version
    {
        get => _federalW4Version;
        set
        {
            if (!SetProperty(ref _federalW4Version, value))
                return;
            // The display text depends on the version string, so it is re-notified only when the
            // version really changed.
            OnPropertyChanged(nameof(FederalW4MethodDisplay));
        }
    }

    public string FederalW4MethodDisplay =>
        string.Equals(FederalW4Version, "2019OrEarlier", StringComparison.OrdinalIgnoreCase)
            ? AppResources.RunPayroll_W4Method2019OrEarlier
            : AppResources.RunPayroll_W4Method2020OrLater;

    public decimal RegularHours
    {
        get => _regularHours;
        set
        {
            if (!SetProperty(ref _regularHours, value))
                return;

            // Every hours setter refreshes the delta preview, because TotalHoursDisplay,
            // CurrentHoursTotal and the hours delta, badge and anomaly values all read these
            // fields.
            NotifyHoursDerivedPropertiesChanged();
        }
    }

    public decimal OvertimeHours
    {
        get => _overtimeHours;
        set
        {
            if (!SetProperty(ref _overtimeHours, value))
                return;

            NotifyHoursDerivedPropertiesChanged();
        }
    }

    /// <summary>
    /// Sums all five hour buckets, unlike CurrentHoursTotal; for example 40 regular, 5 overtime and
    /// 8 PTO give "53".
    /// </summary>
    public string TotalHoursDisplay =>
        AppFormatCulture.FormatNumber(RegularHours + OvertimeHours + PtoHours + SickHours + HolidayHours, "0.##");

    public decimal PtoHours
    {
        get => _ptoHours;
        set
        {
            if (!SetProperty(ref _ptoHours, value))
                return;

            NotifyHoursDerivedPropertiesChanged();
        }
    }

    public decimal SickHours
    {
        get => _sickHours;
        set
        {
            if (!SetProperty(ref _sickHours, value))
                return;

            NotifyHoursDerivedPropertiesChanged();
        }
    }

    public decimal HolidayHours
    {
        get => _holidayHours;
        set
        {
            if (!SetProperty(ref _holidayHours, value))
                return;

            NotifyHoursDerivedPropertiesChanged();
        }
    }

    /// <summary>
    /// Bonus, Commission and PieceWork raise no dependent notifications and nothing in this class
    /// derives GrossPay from them; they reach the paycheck through SupplementalWagesAmount and
    /// Notes.
    /// </summary>
    public decimal Bonus
    {
        get => _bonus;
        set => SetProperty(ref _bonus, value);
    }

    public decimal Commission
    {
        get => _commission;
        set => SetProperty(ref _commission, value);
    }

    public decimal PieceWork
    {
        get => _pieceWork;
        set => SetProperty(ref _pieceWork, value);
    }

    public decimal TipCash
    {
        get => _tipCash;
        // TipTotal is a computed property, so each tip setter must announce it when its own value
        // changes.
        set { if (SetProperty(ref _tipCash, value)) OnPropertyChanged(nameof(TipTotal)); }
    }

    public decimal TipCheck
    {
        get => _tipCheck;
        set { if (SetProperty(ref _tipCheck, value)) OnPropertyChanged(nameof(TipTotal)); }
    }

    /// <summary>Combined cash + check tips; used as the supplemental tips amount posted to Gross Pay.</summary>
    public decimal TipTotal => TipCash + TipCheck;

    public decimal AdditionalDeductions
    {
        get => _additionalDeductions;
        set => SetProperty(ref _additionalDeductions, value);
    }

    /// <summary>
    /// Setting GrossPay does not refresh the gross delta, badge or anomaly values; callers must
    /// call RefreshPayrollDeltaPreview after changing it.
    /// </summary>
    public decimal GrossPay
    {
        get => _grossPay;
        set => SetProperty(ref _grossPay, value);
    }

    /// <summary>
    /// Like GrossPay, changing NetPay leaves the net delta displays stale until
    /// RefreshPayrollDeltaPreview is called.
    /// </summary>
    public decimal NetPay
    {
        get => _netPay;
        set => SetProperty(ref _netPay, value);
    }

    public decimal TotalTaxes
    {
        get => _totalTaxes;
        set => SetProperty(ref _totalTaxes, value);
    }

    /// <summary>
    /// Copies the FICA split from an engine payroll result onto this row so deferral edits
    /// recompute withholding taxes without zeroing engine FICA. Call <see cref="UpdateTaxSplitPreview(decimal,decimal)"/> after.
    /// </summary>
    public void ApplyEngineFicaFromPayrollResult(PayrollResult result)
    {
        // Fields are written directly, so engine FICA amounts skip the non-negative clamp in the
        // SocialSecurityTax and MedicareTax setters; the projected deferred amounts are
        // re-notified because their catch-up inputs change here.
        _socialSecurityTaxComputed = result.SocialSecurityTaxPeriodComputed;
        _medicareTaxComputed = result.MedicareTaxPeriodComputed;
        _socialSecurityTax = result.SocialSecurityTax;
        _medicareTax = result.MedicareTax;
        _catchUpSocialSecurityApplied = result.CatchUpSocialSecurityApplied;
        _catchUpMedicareApplied = result.CatchUpMedicareApplied;
        OnPropertyChanged(nameof(SocialSecurityTaxComputed));
        OnPropertyChanged(nameof(MedicareTaxComputed));
        OnPropertyChanged(nameof(SocialSecurityTax));
        OnPropertyChanged(nameof(MedicareTax));
        OnPropertyChanged(nameof(CatchUpSocialSecurityApplied));
        OnPropertyChanged(nameof(CatchUpMedicareApplied));
        OnPropertyChanged(nameof(ProjectedDeferredSocialSecurity));
        OnPropertyChanged(nameof(ProjectedDeferredMedicare));
    }

    /// <summary>
    /// Read-only to the UI; only ApplyEngineFicaFromPayrollResult changes the computed FICA values.
    /// </summary>
    public decimal SocialSecurityTaxComputed => _socialSecurityTaxComputed;

    public decimal MedicareTaxComputed => _medicareTaxComputed;

    public decimal SocialSecurityTax
    {
        get => _socialSecurityTax;
        // User edits are floored at zero and rounded half away from zero, so -5 becomes 0 and
        // 12.345 becomes 12.35.
        set => SetProperty(ref _socialSecurityTax, ClampNonNegativeWithhold(value));
    }

    public decimal MedicareTax
    {
        get => _medicareTax;
        set => SetProperty(ref _medicareTax, ClampNonNegativeWithhold(value));
    }

    public decimal FederalIncomeTaxComputed
    {
        get => _federalIncomeTaxComputed;
        private set => SetProperty(ref _federalIncomeTaxComputed, value);
    }

    public decimal FederalCarryforwardRecoveryThisPeriod
    {
        get => _federalCarryforwardRecoveryThisPeriod;
        private set
        {
            if (!SetProperty(ref _federalCarryforwardRecoveryThisPeriod, value))
                return;
            OnPropertyChanged(nameof(FederalCarryforwardDetailDisplay));
        }
    }

    /// <summary>
    /// Deferred federal withholding still owed from prior periods (W-4 carryforward). Used to extend the payroll run federal upper limit.
    /// </summary>
    public decimal OutstandingFederalCarryforward
    {
        // Changing the carryforward moves the federal ceiling but does not re-clamp a
        // FederalWithholding already stored; the new ceiling applies only on the next assignment.
        get => _outstandingFederalCarryforward;
        set
        {
            if (!SetProperty(ref _outstandingFederalCarryforward, value))
                return;
            OnPropertyChanged(nameof(FederalCarryforwardDetailDisplay));
        }
    }

    /// <summary>
    /// Format arguments are passed in the order outstanding carryforward, then this period's
    /// recovery slice.
    /// </summary>
    public string FederalCarryforwardDetailDisplay =>
        string.Format(AppFormatCulture.Number, AppResources.RunPayroll_FederalCarryforwardDetailFormat, OutstandingFederalCarryforward, FederalCarryforwardRecoveryThisPeriod);

    public decimal FederalWithholding
    {
        get => _federalWithholding;
        set
        {
            // The ceiling is computed federal tax plus outstanding carryforward, floored at zero:
            // with 150 computed and 30 outstanding, 200 becomes 180 and -10 becomes 0; a negative
            // sum forces 0.
            var clamped = ClampFederalWithholding(value);
            // The change result is discarded because no other property depends on
            // FederalWithholding here.
            _ = SetProperty(ref _federalWithholding, clamped);
        }
    }

    /// <summary>Loads engine results after a payroll-run recalculate.</summary>
    public void ApplyRecalculatedFederalFromEngine(decimal fedComputed, decimal recoverySlice, decimal federalWithheld, decimal netPay, decimal totalTaxes)
    {
        // All three federal fields are written before any notification, so listeners see a
        // consistent set; the withheld amount bypasses ClampFederalWithholding and is stored as
        // the engine gave it.
        _federalIncomeTaxComputed = fedComputed;
        _federalCarryforwardRecoveryThisPeriod = recoverySlice;
        _federalWithholding = federalWithheld;
        OnPropertyChanged(nameof(FederalIncomeTaxComputed));
        OnPropertyChanged(nameof(FederalCarryforwardRecoveryThisPeriod));
        OnPropertyChanged(nameof(FederalWithholding));
        // Net and total taxes go through their setters, but the gross and net deltas are not
        // refreshed here.
        NetPay = netPay;
        TotalTaxes = totalTaxes;
        OnPropertyChanged(nameof(FederalCarryforwardDetailDisplay));
    }

    /// <summary>Recomputes net and aggregate employee tax totals from current withholding fields.</summary>
    public void RefreshNetAndEmployeeTaxTotalsFromWithholdings()
    {
        // Example: gross 1000, pre-tax 50, SS 62, Medicare 14.50, federal 80, state 30, local 0,
        // additional 10, post-tax 20, garnishment 0 leaves 733.50; no floor is applied, so net can
        // go negative.
        var net = GrossPay
                  - BenefitPreTaxDeductions
                  - SocialSecurityTax
                  - MedicareTax
                  - FederalWithholding
                  - StateWithholding
                  - LocalWithholding
                  - AdditionalDeductions
                  - BenefitPostTaxDeductions
                  - GarnishmentWithholding;

        NetPay = Math.Round(net, 2, MidpointRounding.AwayFromZero);
        // Counts only the five withholding taxes; benefits, garnishments and additional deductions
        // reduce net but are not included in TotalTaxes.
        TotalTaxes = SocialSecurityTax + MedicareTax + FederalWithholding + StateWithholding + LocalWithholding;
    }

    /// <summary>
    /// Shared by the SS, Medicare, state and local setters so all user-edited withholdings stay
    /// non-negative with two decimals.
    /// </summary>
    private static decimal ClampNonNegativeWithhold(decimal value) =>
        Math.Round(Math.Max(0m, value), 2, MidpointRounding.AwayFromZero);

    private decimal ClampFederalWithholding(decimal value)
    {
        var ceiling = FederalIncomeTaxCarryforwardLedger.Round2(
            Math.Max(0m, _federalIncomeTaxComputed + _outstandingFederalCarryforward));
        return FederalIncomeTaxCarryforwardLedger.Round2(Math.Clamp(value, 0m, ceiling));
    }

    public decimal StateWithholding
    {
        get => _stateWithholding;
        set => SetProperty(ref _stateWithholding, ClampNonNegativeWithhold(value));
    }

    public decimal LocalWithholding
    {
        get => _localWithholding;
        set => SetProperty(ref _localWithholding, ClampNonNegativeWithhold(value));
    }

    public decimal GarnishmentWithholding
    {
        get => _garnishmentWithholding;
        // Stored as given, without the non-negative clamp used for state and local withholding.
        set => SetProperty(ref _garnishmentWithholding, value);
    }

    public decimal DisposableEarnings
    {
        get => _disposableEarnings;
        set => SetProperty(ref _disposableEarnings, value);
    }

    public decimal BenefitPreTaxDeductions
    {
        get => _benefitPreTaxDeductions;
        set => SetProperty(ref _benefitPreTaxDeductions, value);
    }

    /// <summary>
    /// The individual 401(k), Section 125 and HSA amounts are only copied to the paycheck; the net
    /// formula uses the aggregate BenefitPreTaxDeductions and BenefitPostTaxDeductions instead.
    /// </summary>
    public decimal BenefitEmployeeTraditional401k
    {
        get => _benefitEmployeeTraditional401k;
        set => SetProperty(ref _benefitEmployeeTraditional401k, value);
    }

    public decimal BenefitEmployeeRoth401k
    {
        get => _benefitEmployeeRoth401k;
        set => SetProperty(ref _benefitEmployeeRoth401k, value);
    }

    public decimal BenefitEmployeeSection125
    {
        get => _benefitEmployeeSection125;
        set => SetProperty(ref _benefitEmployeeSection125, value);
    }

    public decimal BenefitEmployeeHsa
    {
        get => _benefitEmployeeHsa;
        set => SetProperty(ref _benefitEmployeeHsa, value);
    }

    public decimal BenefitImputedIncome
    {
        get => _benefitImputedIncome;
        set => SetProperty(ref _benefitImputedIncome, value);
    }

    public decimal BenefitPostTaxDeductions
    {
        get => _benefitPostTaxDeductions;
        set => SetProperty(ref _benefitPostTaxDeductions, value);
    }

    public decimal EmployerBenefitContributions
    {
        get => _employerBenefitContributions;
        set => SetProperty(ref _employerBenefitContributions, value);
    }

    public decimal EmployerWorkersCompPremium
    {
        get => _employerWorkersCompPremium;
        set => SetProperty(ref _employerWorkersCompPremium, value);
    }

    /// <summary>
    /// Copied to the paycheck's WorkersCompClassCodeId; null means no class code was applied.
    /// </summary>
    public Guid? AppliedWorkersCompClassCodeId
    {
        get => _appliedWorkersCompClassCodeId;
        set => SetProperty(ref _appliedWorkersCompClassCodeId, value);
    }

    public decimal DeferredFederalWithholdingAccrued
    {
        get => _deferredFederalWithholdingAccrued;
        set
        {
            if (!SetProperty(ref _deferredFederalWithholdingAccrued, value))
                return;
            // Each deferral, catch-up and outstanding setter re-notifies only the projected
            // balance that reads it.
            OnPropertyChanged(nameof(ProjectedDeferredFederal));
        }
    }

    public decimal DeferredStateWithholdingAccrued
    {
        get => _deferredStateWithholdingAccrued;
        set
        {
            if (!SetProperty(ref _deferredStateWithholdingAccrued, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredState));
        }
    }

    public decimal CatchUpFederalWithholdingApplied
    {
        get => _catchUpFederalWithholdingApplied;
        set
        {
            if (!SetProperty(ref _catchUpFederalWithholdingApplied, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredFederal));
        }
    }

    public decimal CatchUpStateWithholdingApplied
    {
        get => _catchUpStateWithholdingApplied;
        set
        {
            if (!SetProperty(ref _catchUpStateWithholdingApplied, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredState));
        }
    }

    public decimal CatchUpSocialSecurityApplied
    {
        get => _catchUpSocialSecurityApplied;
        set
        {
            if (!SetProperty(ref _catchUpSocialSecurityApplied, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredSocialSecurity));
        }
    }

    public decimal CatchUpMedicareApplied
    {
        get => _catchUpMedicareApplied;
        set
        {
            if (!SetProperty(ref _catchUpMedicareApplied, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredMedicare));
        }
    }

    public decimal OutstandingDeferredFederal
    {
        get => _outstandingDeferredFederal;
        set
        {
            if (!SetProperty(ref _outstandingDeferredFederal, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredFederal));
        }
    }

    public decimal OutstandingDeferredState
    {
        get => _outstandingDeferredState;
        set
        {
            if (!SetProperty(ref _outstandingDeferredState, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredState));
        }
    }

    public decimal OutstandingDeferredSocialSecurity
    {
        get => _outstandingDeferredSocialSecurity;
        set
        {
            if (!SetProperty(ref _outstandingDeferredSocialSecurity, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredSocialSecurity));
        }
    }

    public decimal OutstandingDeferredMedicare
    {
        get => _outstandingDeferredMedicare;
        set
        {
            if (!SetProperty(ref _outstandingDeferredMedicare, value))
                return;
            OnPropertyChanged(nameof(ProjectedDeferredMedicare));
        }
    }

    /// <summary>
    /// Example: outstanding 100 plus accrued 25 minus catch-up 40 projects 85; a catch-up of 200
    /// floors the result at 0.
    /// </summary>
    public decimal ProjectedDeferredFederal =>
        Math.Max(0m, OutstandingDeferredFederal + DeferredFederalWithholdingAccrued - CatchUpFederalWithholdingApplied);

    public decimal ProjectedDeferredState =>
        Math.Max(0m, OutstandingDeferredState + DeferredStateWithholdingAccrued - CatchUpStateWithholdingApplied);

    /// <summary>
    /// FICA balances have no accrual term on this row, only the outstanding amount reduced by this
    /// period's catch-up.
    /// </summary>
    public decimal ProjectedDeferredSocialSecurity =>
        Math.Max(0m, OutstandingDeferredSocialSecurity - CatchUpSocialSecurityApplied);

    public decimal ProjectedDeferredMedicare =>
        Math.Max(0m, OutstandingDeferredMedicare - CatchUpMedicareApplied);

    /// <summary>
    /// Only regular and overtime hours count here, floored at zero; PTO, sick and holiday hours do
    /// not move the hours delta.
    /// </summary>
    public decimal CurrentHoursTotal => Math.Max(0m, RegularHours + OvertimeHours);

    public decimal PreviousGrossPay
    {
        get => _previousGrossPay;
        set => SetProperty(ref _previousGrossPay, value);
    }

    public decimal PreviousNetPay
    {
        get => _previousNetPay;
        set => SetProperty(ref _previousNetPay, value);
    }

    public decimal PreviousHoursTotal
    {
        get => _previousHoursTotal;
        set => SetProperty(ref _previousHoursTotal, value);
    }

    public DateTime? PreviousPayrollDate
    {
        get => _previousPayrollDate;
        set => SetProperty(ref _previousPayrollDate, value);
    }

    public decimal DeltaAnomalyThresholdPercent
    {
        get => _deltaAnomalyThresholdPercent;
        set
        {
            if (!SetProperty(ref _deltaAnomalyThresholdPercent, value))
                return;

            // The anomaly flags read this threshold, so the whole delta preview is re-notified
            // when it changes.
            RefreshPayrollDeltaPreview();
        }
    }

    /// <summary>
    /// Example: previous 1000 and current 1200 give 20; previous 0 and current 50 give 100.
    /// </summary>
    public decimal GrossDeltaPercent => ComputePercentChange(PreviousGrossPay, GrossPay);

    public decimal NetDeltaPercent => ComputePercentChange(PreviousNetPay, NetPay);

    public decimal HoursDeltaPercent => ComputePercentChange(PreviousHoursTotal, CurrentHoursTotal);

    /// <summary>
    /// The display helpers also take the raw values so that a zero previous value can be shown as
    /// zero or as new instead of a percentage.
    /// </summary>
    public string GrossDeltaPercentDisplay => FormatPercentDelta(GrossDeltaPercent, PreviousGrossPay, GrossPay);

    public string NetDeltaPercentDisplay => FormatPercentDelta(NetDeltaPercent, PreviousNetPay, NetPay);

    public string HoursDeltaPercentDisplay => FormatPercentDelta(HoursDeltaPercent, PreviousHoursTotal, CurrentHoursTotal);

    /// <summary>Badge fill: green for growth, red for decline, neutral gray when unchanged.</summary>
    public string GrossDeltaBadgeBackground => GetDeltaBadgeBackground(GrossDeltaPercent);

    public string GrossDeltaBadgeForeground => GetDeltaBadgeForeground(GrossDeltaPercent);

    public string NetDeltaBadgeBackground => GetDeltaBadgeBackground(NetDeltaPercent);

    public string NetDeltaBadgeForeground => GetDeltaBadgeForeground(NetDeltaPercent);

    public string HoursDeltaBadgeBackground => GetDeltaBadgeBackground(HoursDeltaPercent);

    public string HoursDeltaBadgeForeground => GetDeltaBadgeForeground(HoursDeltaPercent);

    /// <summary>
    /// Each anomaly flag uses the same threshold rule from IsAnomaly on its own previous/current
    /// pair.
    /// </summary>
    public bool GrossDeltaIsAnomaly => IsAnomaly(PreviousGrossPay, GrossPay, GrossDeltaPercent);

    public bool NetDeltaIsAnomaly => IsAnomaly(PreviousNetPay, NetPay, NetDeltaPercent);

    public bool HoursDeltaIsAnomaly => IsAnomaly(PreviousHoursTotal, CurrentHoursTotal, HoursDeltaPercent);

    public string TaxFallbackNote
    {
        get => _taxFallbackNote;
        set => SetProperty(ref _taxFallbackNote, value);
    }

    public bool IsDirectDeposit
    {
        get => _isDirectDeposit;
        set => SetProperty(ref _isDirectDeposit, value);
    }

    public ObservableCollection<TaxBreakdownBarItem> EmployerTaxBars { get; }

    public ObservableCollection<TaxBreakdownBarItem> EmployeeTaxBars { get; }

    /// <summary>
    /// Bars hold only positive amounts rounded to cents, so these totals leave out zero or negative
    /// entries.
    /// </summary>
    public decimal EmployerTaxTotal => EmployerTaxBars.Sum(x => x.Amount);

    public decimal EmployeeTaxTotal => EmployeeTaxBars.Sum(x => x.Amount);

    public string EmployerTaxTotalDisplay => AppFormatCulture.FormatCurrency(EmployerTaxTotal, "C");

    public string EmployeeTaxTotalDisplay => AppFormatCulture.FormatCurrency(EmployeeTaxTotal, "C");

    /// <summary>
    /// The imported values are plain auto-properties with no notifications, and HasImportedOverride
    /// is not re-notified when hours change.
    /// </summary>
    public bool SourceImported { get; set; }

    public decimal ImportedRegularHours { get; set; }

    public decimal ImportedOvertimeHours { get; set; }

    public decimal ImportedPtoHours { get; set; }

    public decimal ImportedSickHours { get; set; }

    /// <summary>
    /// HolidayHours is not part of the comparison; any difference in the other four buckets counts
    /// as an override.
    /// </summary>
    public bool HasImportedOverride =>
        RegularHours != ImportedRegularHours ||
        OvertimeHours != ImportedOvertimeHours ||
        PtoHours != ImportedPtoHours ||
        SickHours != ImportedSickHours;

    /// <summary>
    /// Single hook through which every hours setter refreshes the delta preview.
    /// </summary>
    private void NotifyHoursDerivedPropertiesChanged()
    {
        RefreshPayrollDeltaPreview();
    }

    /// <summary>Recomputes reference-run deltas (previous gross/net/hours vs current).</summary>
    public void RefreshPayrollDeltaPreview()
    {
        // Only notifications are raised; every listed property is computed on read from the
        // current and previous fields.
        OnPropertyChanged(nameof(TotalHoursDisplay));
        OnPropertyChanged(nameof(CurrentHoursTotal));
        OnPropertyChanged(nameof(GrossDeltaPercent));
        OnPropertyChanged(nameof(NetDeltaPercent));
        OnPropertyChanged(nameof(HoursDeltaPercent));
        OnPropertyChanged(nameof(GrossDeltaPercentDisplay));
        OnPropertyChanged(nameof(NetDeltaPercentDisplay));
        OnPropertyChanged(nameof(HoursDeltaPercentDisplay));
        OnPropertyChanged(nameof(GrossDeltaBadgeBackground));
        OnPropertyChanged(nameof(GrossDeltaBadgeForeground));
        OnPropertyChanged(nameof(NetDeltaBadgeBackground));
        OnPropertyChanged(nameof(NetDeltaBadgeForeground));
        OnPropertyChanged(nameof(HoursDeltaBadgeBackground));
        OnPropertyChanged(nameof(HoursDeltaBadgeForeground));
        OnPropertyChanged(nameof(GrossDeltaIsAnomaly));
        OnPropertyChanged(nameof(NetDeltaIsAnomaly));
        OnPropertyChanged(nameof(HoursDeltaIsAnomaly));
    }

    /// <summary>
    /// Each call creates a new Id and CreatedAt, so calling it twice yields two distinct paychecks;
    /// the period and pay dates keep only their date part.
    /// </summary>
    public Paycheck ToPaycheck(DateTime periodStart, DateTime periodEnd, DateTime payDate, Guid? batchId)
    {
        return new Paycheck
        {
            Id = Guid.NewGuid(),
            EmployeeId = Employee.Id,
            PeriodStart = periodStart.Date,
            PeriodEnd = periodEnd.Date,
            PayDate = payDate.Date,
            HoursWorked = RegularHours,
            OvertimeHours = OvertimeHours,
            PieceWork = PieceWork,
            TipCash = TipCash,
            TipCheck = TipCheck,
            TipPay = TipTotal,
            GrossPay = GrossPay,
            SupplementalWagesAmount = Math.Round(Math.Max(0m, Bonus + Commission + PieceWork + TipTotal), 2, MidpointRounding.AwayFromZero),
            SocialSecurityTax = SocialSecurityTax,
            SocialSecurityTaxComputed = SocialSecurityTaxComputed,
            MedicareTax = MedicareTax,
            MedicareTaxComputed = MedicareTaxComputed,
            CatchUpSocialSecurityApplied = CatchUpSocialSecurityApplied,
            CatchUpMedicareApplied = CatchUpMedicareApplied,
            FederalWithholding = FederalWithholding,
            FederalIncomeTaxComputed = FederalIncomeTaxComputed,
            FederalCarryforwardAccrued = 0m,
            FederalCarryforwardRecoveryApplied = 0m,
            StateWithholding = StateWithholding,
            LocalWithholding = LocalWithholding,
            BenefitPreTaxDeductions = BenefitPreTaxDeductions,
            BenefitEmployeeTraditional401k = BenefitEmployeeTraditional401k,
            BenefitEmployeeRoth401k = BenefitEmployeeRoth401k,
            BenefitEmployeeSection125 = BenefitEmployeeSection125,
            BenefitEmployeeHsa = BenefitEmployeeHsa,
            BenefitImputedIncome = BenefitImputedIncome,
            BenefitPostTaxDeductions = BenefitPostTaxDeductions,
            EmployerBenefitContributions = EmployerBenefitContributions,
            EmployerWorkersCompPremium = EmployerWorkersCompPremium,
            WorkersCompClassCodeId = AppliedWorkersCompClassCodeId,
            GarnishmentWithholding = GarnishmentWithholding,
            OtherDeductions = AdditionalDeductions,
            AdditionalDeductions = AdditionalDeductions,
            DeferredFederalWithholdingAccrued = DeferredFederalWithholdingAccrued,
            DeferredStateWithholdingAccrued = DeferredStateWithholdingAccrued,
            CatchUpFederalWithholdingApplied = CatchUpFederalWithholdingApplied,
            CatchUpStateWithholdingApplied = CatchUpStateWithholdingApplied,
            NetPay = NetPay,
            PayrollBatchId = batchId,
            IsDirectDeposit = IsDirectDeposit,
            CreatedAt = DateTime.UtcNow,
            Notes = $"PTO:{PtoHours:N2}, Sick:{SickHours:N2}, Holiday:{HolidayHours:N2}, Bonus:{Bonus:N2}, Commission:{Commission:N2}, PieceWork:{PieceWork:N2}, TipCash:{TipCash:N2}, TipCheck:{TipCheck:N2}, Tips:{TipTotal:N2}, BenPre:{BenefitPreTaxDeductions:N2}, BenPost:{BenefitPostTaxDeductions:N2}, BenEr:{EmployerBenefitContributions:N2}, WCEr:{EmployerWorkersCompPremium:N2}, FedComp:{FederalIncomeTaxComputed:N2}, FedCfSlice:{FederalCarryforwardRecoveryThisPeriod:N2}, FedWH:{FederalWithholding:N2}, DefFed:{DeferredFederalWithholdingAccrued:N2}, DefState:{DeferredStateWithholdingAccrued:N2}, CatchFed:{CatchUpFederalWithholdingApplied:N2}, CatchState:{CatchUpStateWithholdingApplied:N2}, SSComp:{SocialSecurityTaxComputed:N2}, MedComp:{MedicareTaxComputed:N2}, CatchSS:{CatchUpSocialSecurityApplied:N2}, CatchMed:{CatchUpMedicareApplied:N2}, TaxFallback:{TaxFallbackNote}"
        };
    }

    /// <summary>
    /// Rebuilds both bar collections from the current amounts; Social Security and Medicare appear
    /// on both sides with the same employee amount.
    /// </summary>
    public void UpdateTaxSplitPreview(decimal sutaRate, decimal employerWorkersCompPremium = 0m)
    {
        var employeeTaxes = new List<(string Label, decimal Amount, string Fill)>
        {
            ("Federal", FederalWithholding, "#2563EB"),
            ("State", StateWithholding + LocalWithholding, "#0EA5E9"),
            ("SSI", SocialSecurityTax, "#8B5CF6"),
            ("Medicare", MedicareTax, "#EC4899")
        };

        // FUTA is gross times 0.006 (1000 gives 6.00) and SUTA is gross times sutaRate (rate 0.027
        // on 1000 gives 27.00).
        var employerTaxes = new List<(string Label, decimal Amount, string Fill)>
        {
            ("SSI", SocialSecurityTax, "#16A34A"),
            ("Medicare", MedicareTax, "#14B8A6"),
            ("FUTA", GrossPay * 0.006m, "#F59E0B"),
            ("SUTA", GrossPay * sutaRate, "#F97316")
        };

        // A workers' comp bar is added only for a positive premium.
        if (employerWorkersCompPremium > 0m)
        {
            employerTaxes.Add(("WC", employerWorkersCompPremium, "#7C3AED"));
        }

        // After replacing the bars, the totals and their display strings are re-notified because
        // they sum the collections.
        ReplaceBars(EmployerTaxBars, employerTaxes);
        ReplaceBars(EmployeeTaxBars, employeeTaxes);
        OnPropertyChanged(nameof(EmployerTaxTotal));
        OnPropertyChanged(nameof(EmployeeTaxTotal));
        OnPropertyChanged(nameof(EmployerTaxTotalDisplay));
        OnPropertyChanged(nameof(EmployeeTaxTotalDisplay));
    }

    private static void ReplaceBars(
        ObservableCollection<TaxBreakdownBarItem> target,
        IReadOnlyList<(string Label, decimal Amount, string Fill)> source)
    {
        // The collection is cleared and refilled item by item, so bound views see a reset followed
        // by one add per bar.
        target.Clear();

        // Only positive amounts become bars, and SharePercent is measured against the largest bar
        // rather than the total: federal 80, SS 62, state 30 and Medicare 14.50 give 100, 77.5,
        // 37.5 and 18.125.
        var positiveEntries = source.Where(x => x.Amount > 0m).ToList();
        var maxAmount = positiveEntries.Count == 0 ? 0m : positiveEntries.Max(x => x.Amount);
        foreach (var entry in positiveEntries)
        {
            target.Add(new TaxBreakdownBarItem
            {
                Label = entry.Label,
                Amount = Math.Round(entry.Amount, 2, MidpointRounding.AwayFromZero),
                SharePercent = maxAmount <= 0 ? 0 : (double)(entry.Amount / maxAmount * 100m),
                FillColorHex = entry.Fill
            });
        }
    }

    private static decimal ComputePercentChange(decimal previous, decimal current)
    {
        // With no previous value, unchanged zero reports 0 and any other current value reports
        // 100.
        if (previous == 0m)
            return current == 0m ? 0m : 100m;

        // Dividing by the absolute previous value keeps the sign tied to the direction of change:
        // previous -100 and current -50 give +50.
        return (current - previous) / Math.Abs(previous) * 100m;
    }

    private static string FormatPercentDelta(decimal delta, decimal previous, decimal current)
    {
        // Both values zero show a zero percent; a zero previous with a nonzero current shows the
        // "new" resource string instead of a percentage.
        if (previous == 0m && current == 0m)
            return AppFormatCulture.FormatComposite("{0:N1}%", 0m);
        if (previous == 0m)
            return AppResources.RunPayroll_ChangeBadgeNew;

        // A positive delta gets an explicit plus sign, while a negative one already formats with
        // its minus.
        return delta > 0m
            ? AppFormatCulture.FormatComposite("+{0:N1}%", delta)
            : AppFormatCulture.FormatComposite("{0:N1}%", delta);
    }

    /// <summary>
    /// Only the sign of the delta picks the color, so even a tiny nonzero change gets a colored
    /// badge.
    /// </summary>
    private static string GetDeltaBadgeBackground(decimal delta)
    {
        if (delta > 0m)
            return "#DCFCE7";
        if (delta < 0m)
            return "#FEE2E2";
        return "#E5E7EB";
    }

    private static string GetDeltaBadgeForeground(decimal delta)
    {
        if (delta > 0m)
            return "#166534";
        if (delta < 0m)
            return "#991B1B";
        return "#374151";
    }

    private bool IsAnomaly(decimal previous, decimal current, decimal percentDelta)
    {
        // A threshold of zero or below falls back to 20 percent.
        var threshold = Math.Abs(DeltaAnomalyThresholdPercent <= 0m ? 20m : DeltaAnomalyThresholdPercent);
        // With no previous value, any positive current value is flagged; otherwise the flag is set
        // at or above the threshold, so a 20 percent change against a 20 threshold counts.
        if (previous == 0m)
            return current > 0m;
        return Math.Abs(percentDelta) >= threshold;
    }

    private static string GetFirstNameInitial(Employee employee)
    {
        // Prefer the stored first name; fall back to the first alphabetic character of the full name
        // so the avatar never renders a digit or punctuation even when FirstName is blank.
        var firstName = employee.FirstName?.Trim();
        if (!string.IsNullOrEmpty(firstName))
            return char.ToUpperInvariant(firstName[0]).ToString();

        var fullName = employee.FullName?.Trim();
        if (!string.IsNullOrEmpty(fullName))
        {
            foreach (var ch in fullName)
            {
                if (char.IsLetter(ch))
                    return char.ToUpperInvariant(ch).ToString();
            }
        }

        // Returned when neither name yields a letter, including when both are null or blank.
        return "?";
    }
}
