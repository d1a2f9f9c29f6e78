/*
 * Defines the view for an employee card module. The constructor loads the XAML and then passes its
 * four named tab chip elements to ResponsiveCardTabBarHelper.Wire. A static factory builds a typed
 * binding from an EmployeeAuditLog entry to its Details text.
 */
namespace zendeDex.Views.Maui.Modules;

using Microsoft.Maui.Controls.Xaml;

    public partial class EmployeeCardModuleView : global::zendeDex.Ui.MacSafeContentView
    {
        public EmployeeCardModuleView()
        {
            InitializeComponent();
            // The named tab chip elements exist only once the XAML is loaded.
            global::zendeDex.Ui.ResponsiveCardTabBarHelper.Wire(TabChipBarHost, TabChipBarRoot, TabChipBar, TabChipBarScroll);
        }

        /// <summary>
        /// The getter pairs Details with true to report a successful read. The setter writes the
        /// value back to Details. The single handler entry watches the EmployeeAuditLog source for
        /// changes to its "Details" property.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase CreateAuditDetailsBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension extension)
            => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::zendeDex.Models.EmployeeAuditLog, string>((global::zendeDex.Models.EmployeeAuditLog source) => (source.Details, true), (global::zendeDex.Models.EmployeeAuditLog source, string value) => source.Details = value, new global::System.Tuple<global::System.Func<global::zendeDex.Models.EmployeeAuditLog, object?>, string>[]{new global::System.Tuple<global::System.Func<global::zendeDex.Models.EmployeeAuditLog, object?>, string>((global::zendeDex.Models.EmployeeAuditLog source) => source, "Details")});
    }
