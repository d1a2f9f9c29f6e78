using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

/// <summary>
/// Modal view for submitting state withholding filings with optional payment confirmation number.
/// </summary>
public partial class SubmitStateFilingModuleView : Ui.MacSafeContentView
{
    #region Constructor

    public SubmitStateFilingModuleView()
    {
        // Builds the XAML tree; every control binds to the BindingContext, which this view never
        // sets itself.
        InitializeComponent();
    }

    #endregion
}
