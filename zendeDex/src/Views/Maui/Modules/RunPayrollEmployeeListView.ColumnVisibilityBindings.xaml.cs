/*
 * Builds the visibility bindings for the optional columns of the payroll employee list. Every
 * internal static factory returns a new typed binding that reads one Show…Column property from a
 * RunPayrollViewModel. Binding.Create takes a lambda instead of a string path, so renaming or
 * removing a view-model property breaks the build instead of failing silently at runtime. No
 * Source is set, so each binding resolves against the target element's BindingContext, which is
 * expected to be the view model.
 */
using Microsoft.Maui.Controls;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollEmployeeListView : ContentView
{
    /// <summary>
    /// The static lambda cannot capture the view or any instance state. A new binding object is
    /// built on every call, so calling the factory once per column element gives each target its
    /// own instance.
    /// </summary>
    internal static BindingBase OvertimeColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowOvertimeColumn);

    internal static BindingBase PtoColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowPtoColumn);

    internal static BindingBase SickColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowSickColumn);

    internal static BindingBase HolidayColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowHolidayColumn);

    internal static BindingBase BonusColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowBonusColumn);

    internal static BindingBase CommissionColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowCommissionColumn);

    internal static BindingBase PieceWorkColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowPieceWorkColumn);

    internal static BindingBase TipCashColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowTipCashColumn);

    internal static BindingBase TipCheckColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowTipCheckColumn);

    internal static BindingBase TipTotalColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowTipTotalColumn);

    internal static BindingBase OtherDeductionsColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowOtherDeductionsColumn);

    internal static BindingBase BenefitPreTaxColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowBenefitPreTaxColumn);

    internal static BindingBase BenefitPostTaxColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowBenefitPostTaxColumn);

    internal static BindingBase BenefitEmployerColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowBenefitEmployerColumn);

    internal static BindingBase WorkersCompColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowWorkersCompColumn);

    internal static BindingBase GarnishmentColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowGarnishmentColumn);

    // Shared by the three federal tax columns.
    internal static BindingBase FederalTaxColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowFederalTaxColumn);

    /// <summary>
    /// State and local tax bind to properties that are separate from the one the federal columns
    /// share, so their visibility does not come from the federal flag.
    /// </summary>
    internal static BindingBase StateTaxColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowStateTaxColumn);

    internal static BindingBase LocalTaxColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowLocalTaxColumn);

    /// <summary>
    /// Social Security reads its own property rather than ShowFederalTaxColumn, so this column's
    /// visibility is not tied to the three federal tax columns through its binding.
    /// </summary>
    internal static BindingBase SocialSecurityColumnVisibleBinding() =>
        Binding.Create(static (RunPayrollViewModel vm) => vm.ShowSocialSecurityColumn);
}
