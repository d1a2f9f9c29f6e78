/*
 * Builds the compiled bindings for a payroll-run employee card. Each static factory takes a
 * BindingExtension parsed from the card's markup and returns a TypedBinding that reads one
 * property directly off a PayrollRunEmployeeRow, or off a TaxBreakdownBarItem in the last factory.
 * It uses a delegate rather than resolving a path string at run time. In every factory, the
 * handlers array pairs a function that returns the object to watch with the property name whose
 * change notifications make the binding refresh its target. The eight decimal bindings carry a
 * setter and copy the extension's converter and converter parameter, so edits made in the card are
 * written back to the row. The display strings and the bar collection have no setter, so they only
 * flow from the row to the card.
 */
namespace zendeDex.Views.Maui.Modules
{
    [Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute(@"Views/Maui/Modules/RunPayrollEmployeeEntryCardView.xaml")]
    [Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Skip)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen, Version=10.0.0.0, Culture=neutral, PublicKeyToken=null", "10.0.0.0")]
    public partial class RunPayrollEmployeeEntryCardView : global::Microsoft.Maui.Controls.ContentView
    {
        /// <summary>
        /// Binds the row's OutstandingDeferredFederal amount in both directions. The getter pairs
        /// the value with true to tell the binding engine that the path resolved. The single
        /// handler watches the row itself for change notifications named
        /// OutstandingDeferredFederal.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // The type arguments fix the source type as the row and the value type as decimal. A
            // binding context of any other type cannot feed this getter.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.OutstandingDeferredFederal, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.OutstandingDeferredFederal = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "OutstandingDeferredFederal") }
            );
            // Without these two lines, any converter or parameter named in markup would be
            // dropped, and the raw decimal would reach the target unconverted. The same applies to
            // the matching lines in the other decimal factories.
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Same two-way decimal pattern as the federal amount, bound to OutstandingDeferredState.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_1(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // The setter writes the converted target value back into OutstandingDeferredState, so
            // the row sees the user's edit.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.OutstandingDeferredState, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.OutstandingDeferredState = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "OutstandingDeferredState") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Two-way decimal binding for OutstandingDeferredSocialSecurity, built the same way as the
        /// other outstanding-deferred amounts.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_2(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.OutstandingDeferredSocialSecurity, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.OutstandingDeferredSocialSecurity = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "OutstandingDeferredSocialSecurity") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Two-way decimal binding for OutstandingDeferredMedicare, which completes the four
        /// outstanding-deferred amounts: federal, state, social security and medicare.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_3(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.OutstandingDeferredMedicare, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.OutstandingDeferredMedicare = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "OutstandingDeferredMedicare") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// The first of four catch-up bindings, here CatchUpFederalWithholdingApplied. It follows
        /// the same getter, setter and handler shape as the outstanding amounts.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_4(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // The handler name must match the name the row raises in its change notification;
            // otherwise the card would not refresh when the row changes this value.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.CatchUpFederalWithholdingApplied, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.CatchUpFederalWithholdingApplied = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "CatchUpFederalWithholdingApplied") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Two-way decimal binding for CatchUpStateWithholdingApplied.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_5(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.CatchUpStateWithholdingApplied, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.CatchUpStateWithholdingApplied = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "CatchUpStateWithholdingApplied") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Two-way decimal binding for CatchUpSocialSecurityApplied.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_6(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.CatchUpSocialSecurityApplied, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.CatchUpSocialSecurityApplied = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "CatchUpSocialSecurityApplied") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Two-way decimal binding for CatchUpMedicareApplied, the last of the four catch-up
        /// amounts.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_7(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.CatchUpMedicareApplied, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.CatchUpMedicareApplied = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "CatchUpMedicareApplied") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Two-way decimal binding for DeferredFederalWithholdingAccrued. It copies the converter
        /// just like the outstanding and catch-up bindings.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_8(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.DeferredFederalWithholdingAccrued, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.DeferredFederalWithholdingAccrued = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "DeferredFederalWithholdingAccrued") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Two-way decimal binding for DeferredStateWithholdingAccrued. This is the last factory
        /// that copies a converter and converter parameter.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_9(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, decimal>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.DeferredStateWithholdingAccrued, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, decimal value) =>  source.DeferredStateWithholdingAccrued = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "DeferredStateWithholdingAccrued") }
            );
            result.Converter = extension.Converter;
            result.ConverterParameter = extension.ConverterParameter;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// One-way string binding for FederalCarryforwardDetailDisplay. It takes nothing from the
        /// extension, so a converter or string format given in markup has no effect on it.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_10(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // With a null setter, a two-way mode requested in markup has no path back to the row,
            // so the text is only read.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.FederalCarryforwardDetailDisplay, true),
                setter: null,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "FederalCarryforwardDetailDisplay") }
            );
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// String binding for TaxFallbackNote. Unlike the other display strings, it carries a
        /// setter, so a change made by the target is assigned back to the row's TaxFallbackNote.
        /// Converter and converter parameter are not taken from the extension here.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_11(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // The getter returns the note as is, and the binding engine handles a null note.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.TaxFallbackNote, true)
,
                setter: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source, string value) =>  source.TaxFallbackNote = value,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "TaxFallbackNote") }
            );
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Read-only binding for EmployerTaxTotalDisplay. It is the only factory that carries the
        /// extension's StringFormat. For example, a format of "Total {0}" would show a value of
        /// "120.50" as "Total 120.50".
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_12(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // The row supplies a string that is already formatted. The format from markup only
            // wraps that string and does not reformat any number.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, string>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.EmployerTaxTotalDisplay, true),
                setter: null,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "EmployerTaxTotalDisplay") }
            )
; result.StringFormat = extension.StringFormat
;
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Read-only binding of EmployerTaxBars, an ObservableCollection of TaxBreakdownBarItem.
        /// The handler only reacts when the row raises a change for the EmployerTaxBars property
        /// itself, such as when the collection is replaced. Items added to or removed from the same
        /// collection are announced by the collection's own change events.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_13(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // The value type is the concrete ObservableCollection type, so the row must expose
            // exactly that type for this getter to compile.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, global::System.Collections.ObjectModel.ObservableCollection<global::zendeDex.ViewModels.Shared.TaxBreakdownBarItem>>(
                source: static (global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => (source.EmployerTaxBars, true),
                setter: null,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow, object>, string)[] { ((global::zendeDex.ViewModels.Payroll.PayrollRunEmployeeRow source) => source, "EmployerTaxBars") }
            );
            // Compiled binding.

            return result;
        }
        /// <summary>
        /// Binds Label on one TaxBreakdownBarItem. Its source type is the bar item, not the row, so
        /// it applies where each bar from EmployerTaxBars is the binding context.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase __BindingExtension9926cfae_14(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
        {
            // Read-only: a null setter means the label flows from the bar item to the view and is
            // never written back. The handler watches each bar item for a change named Label.
            var result = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.ViewModels.Shared.TaxBreakdownBarItem, string>(
                source: static (global::zendeDex.ViewModels.Shared.TaxBreakdownBarItem source) => (source.Label, true),
                setter: null,
                handlers: new (global::System.Func<global::zendeDex.ViewModels.Shared.TaxBreakdownBarItem, object>, string)[] { ((global::zendeDex.ViewModels.Shared.TaxBreakdownBarItem source) => source, "Label") }
            );
            // Compiled binding.

            return result;
        }
    }
}
