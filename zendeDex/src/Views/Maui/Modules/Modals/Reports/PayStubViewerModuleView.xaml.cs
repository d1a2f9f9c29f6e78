/*
 * Builds a pay stub document whenever a PayStubViewerViewModel is bound, shows its preview text,
 * and stores that document back on the view-model. Any other binding context leaves the preview
 * empty.
 */
using zendeDex.Models;
using zendeDex.Services.Printing;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class PayStubViewerModuleView : Ui.MacSafeContentView
{
    public PayStubViewerModuleView()
    {
        InitializeComponent();
    }

#pragma warning disable MAUIX2001
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Refresh the preview whenever the view-model becomes available.
        if (BindingContext is not ViewModels.Payroll.PayStubViewerViewModel vm)
        {
            // Clearing here keeps a previous stub's text from staying on screen after the context
            // changes or becomes null.
            PreviewTextLabel.Text = string.Empty;
            return;
        }

        // The company record is assembled only from the stub's name and the view-model's EIN
        // display value.
        var company = new Company { Name = vm.Stub.CompanyName, FederalEIN = vm.CompanyEinDisplay };
        var document = PayStubDocumentBuilder.CreateDocument(vm.Stub, company, vm.Display, null);
        PreviewTextLabel.Text = PayStubDocumentBuilder.FormatPreviewText(document);
        // Export PDF and Print render the document the preview shows.
        vm.PayStubElement = document;
    }
#pragma warning restore MAUIX2001
}
