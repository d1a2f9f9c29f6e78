/*
 * Builds an advanced payroll sidebar. The constructor adds four code-built sections to a host
 * layout and subscribes to binding-context changes. Each time the context becomes a
 * RunPayrollViewModel, the handler binds the XAML-named copilot, draft-tool, post-payroll, notice,
 * status and batch-total controls directly to that view model, so the sidebar follows whichever
 * view model is current.
 */
using CommunityToolkit.Maui.Views;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollAdvancedSidebarView : ContentView
{
    public RunPayrollAdvancedSidebarView()
    {
        // InitializeComponent has to run before anything else here, because AdvancedSectionsHost
        // and the other named controls are only assigned by it.
        InitializeComponent();
        // The period, workflow, readiness and approval/copilot sections are built in code and bind
        // to the inherited RunPayrollViewModel.
        AdvancedSectionsHost.Children.Add(CreatePayrollPeriodSection());
        // The sections appear in the host in the order they are added.
        AdvancedSectionsHost.Children.Add(BuildAdvancedSidebarSection());
        // The converter is looked up once and handed to the readiness section. The ! only silences
        // the nullable warning and adds no runtime check.
        AdvancedSectionsHost.Children.Add(BuildFinalizationReadinessSection(FindConverter("StringToColorConverter")!));
        AdvancedSectionsHost.Children.Add(BuildApprovalAndCopilotSection());
        BindingContextChanged += OnBindingContextChanged;
    }

    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        // Any other context, including null, leaves the earlier bindings in place, so the controls
        // keep pointing at the last RunPayrollViewModel seen.
        if (BindingContext is not RunPayrollViewModel runPayrollViewModel)
        {
            return;
        }

        // Each binding names its source, so it does not rely on the control's inherited
        // BindingContext. Calling SetBinding again for a later view model replaces the earlier
        // binding on that property.
        AdvancedCopilotPromptEntry.SetBinding(Entry.TextProperty, new Binding(nameof(RunPayrollViewModel.CopilotPrompt), source: runPayrollViewModel));
        AdvancedCopilotSummaryLabel.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.CopilotSummary), source: runPayrollViewModel));
        AdvancedCopilotLinkedFlowLabel.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.CopilotRecommendationSummary), source: runPayrollViewModel));
        AdvancedDraftToolsExpander.SetBinding(Expander.IsExpandedProperty, new Binding(nameof(RunPayrollViewModel.ShowAdvancedDraftToolsExpander), source: runPayrollViewModel));
        AdvancedOpenImportWorkspaceButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.ImportTimesheetsCommand), source: runPayrollViewModel));
        AdvancedOpenSalonWorkspaceButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.ImportSalonManagementCommand), source: runPayrollViewModel));
        AdvancedOpenSupplementalWorkspaceButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.OpenSupplementalPayrollCommand), source: runPayrollViewModel));
        AdvancedOpenCorrectionWorkspaceButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.OpenPayrollCorrectionsCommand), source: runPayrollViewModel));
        AdvancedRequestLockButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.RequestLockCommand), source: runPayrollViewModel));
        // The lock button is visible only while IsReadOnlyLockMode is true.
        AdvancedRequestLockButton.SetBinding(IsVisibleProperty, new Binding(nameof(RunPayrollViewModel.IsReadOnlyLockMode), source: runPayrollViewModel));
        AdvancedPostPayrollExpander.SetBinding(Expander.IsExpandedProperty, new Binding(nameof(RunPayrollViewModel.ShowAdvancedPostPayrollExpander), source: runPayrollViewModel));
        AdvancedOpenCheckPrintingButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.OpenCheckPrintingCommand), source: runPayrollViewModel));
        AdvancedGenerateNachaButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.GenerateNachaFileCommand), source: runPayrollViewModel));
        AdvancedOpenNachaUploadButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.OpenNachaUploadCommand), source: runPayrollViewModel));
        AdvancedStateWithholdingRunNoticeBorder.SetBinding(IsVisibleProperty, new Binding(nameof(RunPayrollViewModel.ShowStateWithholdingRunNotice), source: runPayrollViewModel));
        AdvancedStateWithholdingRunNoticeLabel.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.StateWithholdingRunNotice), source: runPayrollViewModel));
        AdvancedStatusMessageLabel.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.StatusMessage), source: runPayrollViewModel));
        // The indexer throws KeyNotFoundException if CurrencyConverter cannot be resolved from
        // this view's resources. The cast fails if that entry is not an IValueConverter. Gross,
        // taxes and net are all formatted by that same converter.
        AdvancedBatchGrossLabel.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.BatchGross), source: runPayrollViewModel, converter: (IValueConverter)Resources["CurrencyConverter"]));
        AdvancedBatchTaxesLabel.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.BatchTaxes), source: runPayrollViewModel, converter: (IValueConverter)Resources["CurrencyConverter"]));
        AdvancedBatchNetLabel.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.BatchNet), source: runPayrollViewModel, converter: (IValueConverter)Resources["CurrencyConverter"]));
    }
}
