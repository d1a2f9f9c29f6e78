/*
 * Code-behind for a XAML view whose only logic builds its markup-defined layout when constructed.
 */
using zendeDex.Ui;
using zendeDex.Models;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

public partial class PaymentHistoryModuleView : MacSafeContentView
{
    public PaymentHistoryModuleView()
    {
        // Creates the XAML-declared elements; named elements are null until this runs.
        InitializeComponent();
    }
}
