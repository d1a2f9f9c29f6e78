/*
 * Defines a view whose content is declared in its paired XAML markup, deriving from
 * MacSafeContentView.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class Efw2GenerationModuleView : MacSafeContentView
{
    
    /// <summary>
    /// InitializeComponent builds the XAML-declared controls; skipping it leaves the view empty.
    /// </summary>
    public Efw2GenerationModuleView() => InitializeComponent();
}
