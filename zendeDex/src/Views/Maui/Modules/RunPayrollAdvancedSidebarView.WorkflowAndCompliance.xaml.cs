/*
 * Builds the advanced sidebar section of the run-payroll view in code: footer warnings, a lock
 * indicator and banner, a workflow panel and a compliance panel, stacked vertically. The controls
 * use compiled bindings typed to RunPayrollViewModel, so they show data only when the binding
 * context is that view model. Badge colours pass through a converter that FindConverter looks up
 * first in this view's resources and then in the application's. The buttons only forward to
 * view-model commands, and each panel's visibility comes from its own view-model flag.
 */
using zendeDex.ViewModels.Payroll;
namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollAdvancedSidebarView : ContentView
{
    private View BuildAdvancedSidebarSection()
    {
        // May be null when neither resource dictionary holds an IValueConverter under this key;
        // the colour bindings below then have no converter.
        var colorConverter = FindConverter("StringToColorConverter");

        var footerWarnings = new VerticalStackLayout { Spacing = 4 };
        // Only the items source is bound here, so the layout gets one child for each item in
        // SimpleFooterWarnings and is rebuilt when that collection changes.
        footerWarnings.SetBinding(BindableLayout.ItemsSourceProperty, static (RunPayrollViewModel vm) => vm.SimpleFooterWarnings);

        var lockIndicator = new Label { FontAttributes = FontAttributes.Bold };
        lockIndicator.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.LockIndicatorText);

        var lockBanner = new Label { LineBreakMode = LineBreakMode.WordWrap };
        lockBanner.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.LockBannerMessage);

        var workflowStatusLine = new Label { LineBreakMode = LineBreakMode.WordWrap };
        workflowStatusLine.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.AdvancedWorkflowStatusLine);

        var workflowBadgeText = new Label { FontAttributes = FontAttributes.Bold };
        var workflowBadge = new Border { Padding = new Thickness(8, 4), Content = workflowBadgeText };
        // The badge's background and its label's text colour come from two separate view-model
        // properties, both passed through the same converter.
        workflowBadge.SetBinding(VisualElement.BackgroundColorProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessBadgeBackground, converter: colorConverter);
        workflowBadgeText.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessStatus);
        workflowBadgeText.SetBinding(Label.TextColorProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessBadgeForeground, converter: colorConverter);

        var workflowSummary = new Label { LineBreakMode = LineBreakMode.WordWrap };
        // The compliance panel binds this same PreflightSummary, so the text shows twice when both
        // panels are visible.
        workflowSummary.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.PreflightSummary);

        var workflowPanel = new VerticalStackLayout
        {
            Spacing = 6,
            Children = { workflowStatusLine, workflowBadge, workflowSummary }
        };
        // Hides the status line, the badge and the summary together; this flag does not affect the
        // compliance panel.
        workflowPanel.SetBinding(VisualElement.IsVisibleProperty, static (RunPayrollViewModel vm) => vm.ShowAdvancedWorkflowPanel);

        var runPreflightButton = new Button { Text = "Run Preflight" };
        runPreflightButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.RunPreflightCommand);

        var passcodeBypassButton = new Button { Text = "Request Passcode Bypass" };
        passcodeBypassButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.RequestDuplicatePayrollPasscodeBypassCommand);
        // The button stays hidden unless CanRequestDuplicatePayrollPasscodeBypass is true,
        // whatever the command's own executability.
        passcodeBypassButton.SetBinding(VisualElement.IsVisibleProperty, static (RunPayrollViewModel vm) => vm.CanRequestDuplicatePayrollPasscodeBypass);

        var complianceSummary = new Label { LineBreakMode = LineBreakMode.WordWrap };
        complianceSummary.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.PreflightSummary);

        var preflightIssues = new VerticalStackLayout { Spacing = 4 };
        preflightIssues.SetBinding(BindableLayout.ItemsSourceProperty, static (RunPayrollViewModel vm) => vm.PreflightIssues);

        var readinessGateButton = new Button { Text = "Run Readiness Gate" };
        readinessGateButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.RunReadinessGateCommand);

        var exportCertificateButton = new Button { Text = "Export Readiness Certificate" };
        exportCertificateButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.ExportReadinessCertificateCommand);

        var compliancePackButton = new Button { Text = "Open Compliance Pack" };
        compliancePackButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.OpenCompliancePackViewerCommand);

        var complianceBadgeText = new Label { FontAttributes = FontAttributes.Bold };
        var complianceBadge = new Border { Padding = new Thickness(8, 4), Content = complianceBadgeText };
        // Reuses the readiness status and background of the workflow badge, but its label's text
        // colour is not bound, so it keeps the default label colour.
        complianceBadge.SetBinding(VisualElement.BackgroundColorProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessBadgeBackground, converter: colorConverter);
        complianceBadgeText.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessStatus);

        var compliancePanel = new VerticalStackLayout
        {
            Spacing = 6,
            Children =
            {
                runPreflightButton,
                passcodeBypassButton,
                complianceSummary,
                preflightIssues,
                readinessGateButton,
                exportCertificateButton,
                compliancePackButton,
                complianceBadge
            }
        };
        compliancePanel.SetBinding(VisualElement.IsVisibleProperty, static (RunPayrollViewModel vm) => vm.ShowAdvancedComplianceExpander);

        // Child order sets the top-to-bottom order in the sidebar; the outer stack itself has no
        // binding, so only the two panels can be hidden as a whole.
        return new VerticalStackLayout
        {
            Spacing = 8,
            Children = { footerWarnings, lockIndicator, lockBanner, workflowPanel, compliancePanel }
        };
    }

    private IValueConverter? FindConverter(string key)
    {
        // A local entry wins; if the key exists locally but is not a converter, the search goes on
        // to the application resources instead of stopping.
        if (Resources.TryGetValue(key, out var local) && local is IValueConverter localConverter)
            return localConverter;
        // When Application.Current is null the comparison with true is false, so the method
        // returns null rather than throwing.
        if (Application.Current?.Resources.TryGetValue(key, out var shared) == true && shared is IValueConverter sharedConverter)
            return sharedConverter;
        return null;
    }
}
