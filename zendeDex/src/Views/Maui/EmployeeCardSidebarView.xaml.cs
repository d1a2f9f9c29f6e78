/*
 * MAUI content view whose constructor only builds its XAML-declared layout.
 */
using zendeDex.Models;
using zendeDex.ViewModels.Employees;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui;

public partial class EmployeeCardSidebarView : ContentView
{
    public EmployeeCardSidebarView()
    {
        // Skipping this call leaves the XAML-declared elements uncreated.
        InitializeComponent();
    }
}
