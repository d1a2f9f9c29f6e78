/*
 * Code-behind for a XAML view whose constructor only builds its compiled markup.
 */
using zendeDex.Ui;
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class UploadNachaModuleView : MacSafeContentView
{
    public UploadNachaModuleView()
    {
        // Creates the XAML-declared elements, so named fields stay null until this runs.
        InitializeComponent();
    }
}
