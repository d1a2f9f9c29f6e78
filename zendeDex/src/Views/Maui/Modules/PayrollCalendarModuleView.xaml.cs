/*
 * Constructs a view whose content comes entirely from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules;

public partial class PayrollCalendarModuleView : Ui.MacSafeContentView
{
    public PayrollCalendarModuleView()
    {
        InitializeComponent();
    }
}
