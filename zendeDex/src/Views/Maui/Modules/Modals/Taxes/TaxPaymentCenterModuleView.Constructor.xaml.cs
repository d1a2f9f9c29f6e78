/*
 * Builds the tax payment center module view by loading its XAML-declared layout when an instance
 * is created.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

public partial class TaxPaymentCenterModuleView : MacSafeContentView
{
    public TaxPaymentCenterModuleView()
    {
        // Elements named in the XAML stay null until this call has run.
        InitializeComponent();
    }
}
