/*
 * Builds two sidebar sections for the payroll run screen in code: a finalization readiness panel
 * and a combined approval and copilot panel. Each control uses typed lambda bindings against
 * RunPayrollViewModel, so nothing shows data until a RunPayrollViewModel reaches these controls as
 * binding context, which MAUI passes down from parent elements. Neither builder keeps state, so
 * calling one twice yields separate controls bound to the same view model.
 */
using Microsoft.Maui.Controls;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollAdvancedSidebarView : ContentView
{
    /// <summary>
    /// The caller supplies the converter that turns the view model's badge foreground value into a
    /// label text color.
    /// </summary>
    private View BuildFinalizationReadinessSection(IValueConverter badgeForegroundConverter)
    {
        var scoreBadge = new Label();
        // The raw badge foreground value goes through the converter before it is applied as
        // TextColor.
        scoreBadge.SetBinding(Label.TextColorProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessBadgeForeground, converter: badgeForegroundConverter);
        scoreBadge.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessScoreDisplay);

        var summary = new Label();
        summary.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessSummary);

        var lastEvaluated = new Label();
        lastEvaluated.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessLastEvaluatedDisplay);

        var blockers = new VerticalStackLayout();
        // Visibility comes from a separate flag, not from the list itself, so the stack collapses
        // only when HasReadinessBlockers is false.
        blockers.SetBinding(VisualElement.IsVisibleProperty, static (RunPayrollViewModel vm) => vm.HasReadinessBlockers);
        // Setting BindableLayout.ItemsSource makes the stack create one child per blocker item.
        blockers.SetBinding(BindableLayout.ItemsSourceProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessBlockers);

        var recommendations = new VerticalStackLayout();
        recommendations.SetBinding(VisualElement.IsVisibleProperty, static (RunPayrollViewModel vm) => vm.HasReadinessRecommendations);
        recommendations.SetBinding(BindableLayout.ItemsSourceProperty, static (RunPayrollViewModel vm) => vm.FinalizationReadinessRecommendations);

        // The order of Children sets the top-to-bottom order on screen.
        return new VerticalStackLayout
        {
            Children = { scoreBadge, summary, lastEvaluated, blockers, recommendations }
        };
    }

    private View BuildApprovalAndCopilotSection()
    {
        var approvalSummary = new Label();
        approvalSummary.SetBinding(Label.TextProperty, static (RunPayrollViewModel vm) => vm.ApprovalStatusSummary);

        var lockPeriodButton = new Button();
        lockPeriodButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.LockPeriodCommand);

        var approvalSection = new VerticalStackLayout
        {
            Children = { approvalSummary, lockPeriodButton }
        };
        // Binding BindingContext to the view model itself keeps this section's context the same as
        // the inherited RunPayrollViewModel.
        approvalSection.SetBinding(BindableObject.BindingContextProperty, static (RunPayrollViewModel vm) => vm);
        approvalSection.SetBinding(VisualElement.IsVisibleProperty, static (RunPayrollViewModel vm) => vm.ShowAdvancedApprovalSection);

        var playbookPicker = new Picker();
        playbookPicker.SetBinding(Picker.ItemsSourceProperty, static (RunPayrollViewModel vm) => vm.CopilotPlaybooks);
        // TwoWay writes the user's pick back into SelectedCopilotPlaybook, and a change to that
        // property also updates the picker.
        playbookPicker.SetBinding(Picker.SelectedItemProperty, static (RunPayrollViewModel vm) => vm.SelectedCopilotPlaybook, BindingMode.TwoWay);

        var applyPlaybookButton = new Button();
        applyPlaybookButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.ApplyCopilotPlaybookCommand);

        var refreshRecommendationButton = new Button();
        refreshRecommendationButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.RefreshCopilotRecommendationCommand);

        var runCopilotButton = new Button();
        runCopilotButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.RunCopilotCommand);

        var quickGenerateButton = new Button();
        quickGenerateButton.SetBinding(Button.CommandProperty, static (RunPayrollViewModel vm) => vm.QuickGeneratePayrollCommand);

        var copilotSection = new VerticalStackLayout
        {
            Children = { playbookPicker, applyPlaybookButton, refreshRecommendationButton, runCopilotButton, quickGenerateButton }
        };
        // This visibility flag is independent of ShowAdvancedApprovalSection, so each group can be
        // shown or hidden on its own.
        copilotSection.SetBinding(VisualElement.IsVisibleProperty, static (RunPayrollViewModel vm) => vm.ShowAdvancedCopilotExpander);

        return new VerticalStackLayout
        {
            Children = { approvalSection, copilotSection }
        };
    }
}
