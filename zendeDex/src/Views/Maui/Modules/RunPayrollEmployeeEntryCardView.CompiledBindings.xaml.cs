/*
 * Builds strongly typed bindings from a PayrollRunEmployeeRow to its properties for a payroll-run
 * employee card, taking settings from the BindingExtension passed in. Each method reads one named
 * property through a typed lambda and listens for a property change with that same name on the row
 * so the target refreshes. The four withholding and tax amounts (decimal) come with setters and
 * take Mode, Converter and ConverterParameter from the markup, so edits can flow back into the
 * row. The gross, net and hours badge colours, anomaly flags and percent displays have no setter
 * and are read-only, keeping at most one setting from the markup.
 */
#pragma warning disable
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Threading.Tasks;
using global::Microsoft.Maui.Controls;
using global::Microsoft.Maui.Controls.Xaml;
using global::Microsoft.Maui.Controls.Internals;
namespace zendeDex.Views.Maui.Modules
{
	public partial class RunPayrollEmployeeEntryCardView : global::Microsoft.Maui.Controls.ContentView
	{
		/// <summary>
		/// Returns a decimal binding to StateWithholding; unlike the badge bindings further down,
		/// it can write back into the row when the markup's mode allows it.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension31(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// The getter pairs the value with true, which tells TypedBinding the read succeeded;
			// the setter lambda assigns straight onto the row. The handler array names the object
			// to watch (the row itself, via source => source) and the property name
			// "StateWithholding". Only a change notice with that exact name refreshes the target,
			// and the compiler does not check the string, so renaming the property means changing
			// both the lambdas and this literal. Mode, Converter and ConverterParameter are copied
			// from @e, so a markup value such as Mode=TwoWay is kept here.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (decimal, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.StateWithholding, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>)(static (source, value) => source.StateWithholding = value), new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "StateWithholding")
			}
			)
			{Mode = @e.Mode, Converter = @e.Converter, ConverterParameter = @e.ConverterParameter};
			return B;
		}
		/// <summary>
		/// Same pattern as the StateWithholding binding, for LocalWithholding; the two differ only
		/// in the property read, written and watched.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension32(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// With a two-way mode from the markup, entering 80.25 on the card makes the setter run
			// source.LocalWithholding = 80.25m; a later change notice named "LocalWithholding" on
			// the row re-reads the getter so the shown value matches the row again.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (decimal, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.LocalWithholding, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>)(static (source, value) => source.LocalWithholding = value), new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "LocalWithholding")
			}
			)
			{Mode = @e.Mode, Converter = @e.Converter, ConverterParameter = @e.ConverterParameter};
			return B;
		}
		/// <summary>
		/// Editable decimal binding for SocialSecurityTax, built the same way as the withholding
		/// bindings.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension33(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// The watched name "SocialSecurityTax" must match the property the getter reads, or
			// edits made elsewhere on the row will not reach the card. Mode, Converter and
			// ConverterParameter pass through from @e unchanged.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (decimal, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.SocialSecurityTax, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>)(static (source, value) => source.SocialSecurityTax = value), new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "SocialSecurityTax")
			}
			)
			{Mode = @e.Mode, Converter = @e.Converter, ConverterParameter = @e.ConverterParameter};
			return B;
		}
		/// <summary>
		/// Editable decimal binding for MedicareTax; it is the last binding in this group that has
		/// a setter.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension34(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// If the markup gives no Mode, the copied value is whatever @e holds, so the target
			// property's default mode decides whether edits are written back through the setter
			// lambda.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (decimal, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.MedicareTax, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>)(static (source, value) => source.MedicareTax = value), new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "MedicareTax")
			}
			)
			{Mode = @e.Mode, Converter = @e.Converter, ConverterParameter = @e.ConverterParameter};
			return B;
		}
		/// <summary>
		/// Starts the read-only bindings: the setter is null, so no value from the view is ever
		/// written into the row, even if the markup asks for two-way.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension35(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Binds GrossDeltaBadgeBackground as a string. Only Converter is copied from @e; Mode,
			// ConverterParameter and StringFormat set in markup are dropped, so a converter used
			// here cannot depend on a parameter. The converter is the step that turns this string
			// into whatever the target property needs.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.GrossDeltaBadgeBackground, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "GrossDeltaBadgeBackground")
			}
			)
			{Converter = @e.Converter};
			return B;
		}
		/// <summary>
		/// Read-only bool binding for the gross anomaly flag.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension36(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Nothing is copied from @e here, neither Mode nor Converter, so a converter written
			// in the markup for this flag has no effect; the bool reaches the target as it is. It
			// refreshes only on a change notice named "GrossDeltaIsAnomaly".
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, bool>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (bool, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.GrossDeltaIsAnomaly, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, bool>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "GrossDeltaIsAnomaly")
			}
			
			);
			return B;
		}
		/// <summary>
		/// Read-only string binding for the gross percent text.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension37(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Only StringFormat is copied from @e, not Converter. With a format of "Δ {0}" and a
			// display value of "12.5%", the target shows "Δ 12.5%"; with no format the string
			// passes through as it is.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.GrossDeltaPercentDisplay, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "GrossDeltaPercentDisplay")
			}
			)
			{StringFormat = @e.StringFormat};
			return B;
		}
		/// <summary>
		/// Read-only string binding for the gross badge foreground, paired with the background
		/// binding above.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension38(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Like the background binding, only Converter is taken from @e. A notice for
			// "GrossDeltaBadgeBackground" does not refresh this target, so the row must raise a
			// change for each of the two names when the badge state changes.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.GrossDeltaBadgeForeground, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "GrossDeltaBadgeForeground")
			}
			)
			{Converter = @e.Converter};
			return B;
		}
		/// <summary>
		/// Start of the net-delta group, whose three kinds of binding (badge colours, anomaly flag,
		/// percent text) mirror the gross group one for one.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension39(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Watches "NetDeltaBadgeBackground" on the row; only Converter is kept from the markup
			// and the setter is null.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.NetDeltaBadgeBackground, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "NetDeltaBadgeBackground")
			}
			)
			{Converter = @e.Converter};
			return B;
		}
		/// <summary>
		/// Read-only bool binding for the net anomaly flag.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension40(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// As with the gross flag, @e contributes nothing; the empty object-initializer spot
			// reflects that no settings are copied.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, bool>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (bool, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.NetDeltaIsAnomaly, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, bool>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "NetDeltaIsAnomaly")
			}
			
			);
			return B;
		}
		/// <summary>
		/// Read-only string binding for the net percent text.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension41(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Keeps only StringFormat from @e, so formatting must come from the format string; a
			// Converter in the markup is ignored.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.NetDeltaPercentDisplay, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "NetDeltaPercentDisplay")
			}
			)
			{StringFormat = @e.StringFormat};
			return B;
		}
		/// <summary>
		/// Read-only binding for the net badge foreground; only Converter is copied.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension42(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Refreshes on "NetDeltaBadgeForeground" alone, independent of the background and
			// anomaly notices for the same row.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.NetDeltaBadgeForeground, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "NetDeltaBadgeForeground")
			}
			)
			{Converter = @e.Converter};
			return B;
		}
		/// <summary>
		/// Start of the hours-delta group, the third copy of the badge, flag and percent pattern.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension43(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Reads HoursDeltaBadgeBackground as a string, keeps only Converter from @e, and never
			// writes back because the setter is null.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.HoursDeltaBadgeBackground, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "HoursDeltaBadgeBackground")
			}
			)
			{Converter = @e.Converter};
			return B;
		}
		/// <summary>
		/// Read-only bool binding for the hours anomaly flag.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension44(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// No settings come from @e, so the target's default mode applies and the bool is
			// passed through without conversion.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, bool>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (bool, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.HoursDeltaIsAnomaly, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, bool>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "HoursDeltaIsAnomaly")
			}
			
			);
			return B;
		}
		/// <summary>
		/// Read-only string binding for the hours percent text.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension45(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Only StringFormat is copied; if @e has no format, HoursDeltaPercentDisplay is shown
			// exactly as the row supplies it.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.HoursDeltaPercentDisplay, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "HoursDeltaPercentDisplay")
			}
			)
			{StringFormat = @e.StringFormat};
			return B;
		}
		/// <summary>
		/// Read-only binding for the hours badge foreground, closing the hours group.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension46(global::Microsoft.Maui.Controls.Xaml.BindingExtension @e)
		{
			// Only Converter comes from @e; the target refreshes on a change notice named
			// "HoursDeltaBadgeForeground", so a row that changes hours colours must raise this
			// name as well as the background one.
			var B = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>((Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, (string, bool)>)(static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.HoursDeltaBadgeForeground, true)), (global::System.Action<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>)null, new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>[]{
			new global::System.Tuple<global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string>((global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>)(source => source), "HoursDeltaBadgeForeground")
			}
			)
			{Converter = @e.Converter};
			return B;
		}
	}
}
#pragma warning restore
