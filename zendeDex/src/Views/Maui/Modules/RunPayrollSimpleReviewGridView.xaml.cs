/*
 * Code-behind for a MAUI view; all its content comes from XAML.
 */
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollSimpleReviewGridView : ContentView
{
    public RunPayrollSimpleReviewGridView()
    {
        // Builds the XAML-declared controls; they are unavailable before this call.
        InitializeComponent();
    }
}
