/*
 * Code-behind for a MAUI view whose layout is defined in XAML.
 */
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui;

public partial class CompanyCardSidebarView : ContentView
{
    public CompanyCardSidebarView()
    {
        // Builds the XAML-declared elements; named children are null before this runs.
        InitializeComponent();
    }
}
