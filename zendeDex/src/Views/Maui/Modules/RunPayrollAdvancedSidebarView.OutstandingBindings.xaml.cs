/*
 * Builds MAUI bindings for the sidebar's outstanding-amount fields. Each internal factory passes
 * one RunPayrollViewModel property name to a single private helper. That helper wraps the name,
 * the converter and the converter parameter in a new Binding. The paths use nameof, so renaming a
 * view-model property causes a compile error instead of a binding that silently stops updating.
 * The bindings set no Source, so they resolve against the target's BindingContext, which must be a
 * RunPayrollViewModel for the paths to match.
 */
using Microsoft.Maui.Controls;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollAdvancedSidebarView : ContentView
{
    /// <summary>
    /// The factories differ only in the property path. A null converter lets the bound value pass
    /// through unconverted.
    /// </summary>
    internal static BindingBase CreateDeferredFederalOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.DeferredFederalOutstanding), converter, converterParameter);
    }

    internal static BindingBase CreateDeferredStateOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.DeferredStateOutstanding), converter, converterParameter);
    }

    internal static BindingBase CreateDeferredSocialSecurityOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.DeferredSocialSecurityOutstanding), converter, converterParameter);
    }

    internal static BindingBase CreateDeferredMedicareOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.DeferredMedicareOutstanding), converter, converterParameter);
    }

    /// <summary>
    /// The Projected factories follow the same pattern but target the view-model's Projected
    /// properties rather than the current ones.
    /// </summary>
    internal static BindingBase CreateProjectedDeferredFederalOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.ProjectedDeferredFederalOutstanding), converter, converterParameter);
    }

    internal static BindingBase CreateProjectedDeferredStateOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.ProjectedDeferredStateOutstanding), converter, converterParameter);
    }

    internal static BindingBase CreateProjectedDeferredSocialSecurityOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.ProjectedDeferredSocialSecurityOutstanding), converter, converterParameter);
    }

    internal static BindingBase CreateProjectedDeferredMedicareOutstandingBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.ProjectedDeferredMedicareOutstanding), converter, converterParameter);
    }

    /// <summary>
    /// Binds the carryforward total with the same converter handling as the deferred amounts.
    /// </summary>
    internal static BindingBase CreateOutstandingFederalCarryforwardTotalBinding(IValueConverter? converter, object? converterParameter)
    {
        return CreateOutstandingBinding(nameof(RunPayrollViewModel.OutstandingFederalCarryforwardTotal), converter, converterParameter);
    }

    /// <summary>
    /// The path is relative to the BindingContext. Callers supply only the path, converter and
    /// parameter, so mode and source stay uniform across every outstanding binding.
    /// </summary>
    private static BindingBase CreateOutstandingBinding(string path, IValueConverter? converter, object? converterParameter)
    {
        // BindingMode.Default adopts the target property's own default mode. Each call returns a
        // fresh Binding, so no instance is shared between targets.
        return new Binding(path, BindingMode.Default, converter, converterParameter);
    }
}
