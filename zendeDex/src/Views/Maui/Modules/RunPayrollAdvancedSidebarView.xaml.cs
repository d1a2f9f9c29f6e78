/*
 * Builds parts of a payroll-run sidebar in code: two reusable item templates and a payroll period
 * section. Every binding has no explicit source, so it resolves against the inherited binding
 * context, which these nameof paths expect to be a RunPayrollViewModel. Renaming a view model
 * property therefore changes the path here too. CreatePayrollPeriodSection composes labels, the
 * blockers section and three date fields into one vertical stack. The templates are applied
 * through BindableLayout to lists of PayrollPreflightIssue and SimplePreflightAlertItem items.
 */
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollAdvancedSidebarView : ContentView
{
    /// <summary>
    /// Each item gets a two-column grid. The Auto column sizes to the severity text, and the Star
    /// column takes the remaining width so a long message wraps instead of pushing the badge away.
    /// </summary>
    internal static DataTemplate CreatePreflightIssueTemplate() => new DataTemplate(() =>
    {
        var severityBadge = new Label { FontAttributes = FontAttributes.Bold, FontSize = 12 };
        severityBadge.SetBinding(Label.TextProperty, new Binding(nameof(PayrollPreflightIssue.Severity)));
        // Severity is bound to both the text and the semantic description, so screen readers
        // announce it along with the visible text.
        severityBadge.SetBinding(SemanticProperties.DescriptionProperty, new Binding(nameof(PayrollPreflightIssue.Severity)));

        var message = new Label { LineBreakMode = LineBreakMode.WordWrap };
        message.SetBinding(Label.TextProperty, new Binding(nameof(PayrollPreflightIssue.Message)));

        var grid = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        };
        grid.Add(severityBadge, 0, 0);
        grid.Add(message, 1, 0);
        return grid;
    });

    /// <summary>
    /// Each alert is a single wrapping label whose message also serves as its semantic description.
    /// </summary>
    internal static DataTemplate CreateSimpleAlertTemplate() => new DataTemplate(() =>
    {
        var message = new Label { LineBreakMode = LineBreakMode.WordWrap };
        message.SetBinding(Label.TextProperty, new Binding(nameof(SimplePreflightAlertItem.Message)));
        message.SetBinding(SemanticProperties.DescriptionProperty, new Binding(nameof(SimplePreflightAlertItem.Message)));
        return message;
    });

    /// <summary>
    /// The whole section is hidden while HasSimplePeriodStepBlockers is false. Inside it, the
    /// bypass button has its own visibility binding, so blockers can be listed without offering a
    /// bypass.
    /// </summary>
    private View CreatePeriodBlockersSection()
    {
        var blockerList = new VerticalStackLayout { Spacing = 4 };
        BindableLayout.SetItemTemplate(blockerList, CreateSimpleAlertTemplate());
        blockerList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(RunPayrollViewModel.SimplePeriodStepBlockers)));

        var bypassButton = new Button { Text = "Request passcode bypass" };
        bypassButton.SetBinding(Button.CommandProperty, new Binding(nameof(RunPayrollViewModel.RequestDuplicatePayrollPasscodeBypassCommand)));
        bypassButton.SetBinding(IsVisibleProperty, new Binding(nameof(RunPayrollViewModel.CanRequestDuplicatePayrollPasscodeBypass)));

        var section = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { blockerList, bypassButton }
        };
        // Binding the context to "." passes the parent's context through unchanged, so the list
        // and button bindings resolve against the same view model.
        section.SetBinding(BindingContextProperty, new Binding("."));
        section.SetBinding(IsVisibleProperty, new Binding(nameof(RunPayrollViewModel.HasSimplePeriodStepBlockers)));
        return section;
    }

    /// <summary>
    /// The path names a property on the binding context, for example PayPeriodStart.
    /// </summary>
    private static View CreateDateField(string caption, string path)
    {
        var picker = new DatePicker();
        // The binding is two-way, so a date the user picks writes back to that property, not just
        // displays it.
        picker.SetBinding(DatePicker.DateProperty, new Binding(path, BindingMode.TwoWay));
        return new VerticalStackLayout
        {
            Spacing = 2,
            Children = { new Label { Text = caption, FontSize = 12 }, picker }
        };
    }

    private View CreatePayrollPeriodSection()
    {
        var modeTitle = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
        modeTitle.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.PayrollModeTitle)));

        var modeSubtitle = new Label { FontSize = 12, LineBreakMode = LineBreakMode.WordWrap };
        modeSubtitle.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.PayrollModeSubtitle)));

        var scheduleBadge = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        scheduleBadge.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.PayrollScheduleBadgeText)));

        var nextRun = new Label { FontSize = 12 };
        nextRun.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.NextScheduledRunDisplay)));

        var lastRun = new Label { FontSize = 12 };
        lastRun.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.LastPayrollRunDisplay)));

        var autoFillHint = new Label { FontSize = 12, LineBreakMode = LineBreakMode.WordWrap };
        autoFillHint.SetBinding(Label.TextProperty, new Binding(nameof(RunPayrollViewModel.PayrollDateAutoFillHint)));

        // The period warnings are the view model's footer warnings, each shown with its severity.
        var warnings = new VerticalStackLayout { Spacing = 4 };
        BindableLayout.SetItemTemplate(warnings, CreatePreflightIssueTemplate());
        warnings.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(RunPayrollViewModel.SimpleFooterWarnings)));
        // The list's items and its visibility are bound separately, so warnings can be present in
        // SimpleFooterWarnings yet stay hidden while ShowAdvancedPeriodWarnings is false.
        warnings.SetBinding(IsVisibleProperty, new Binding(nameof(RunPayrollViewModel.ShowAdvancedPeriodWarnings)));

        // Child order is the top-to-bottom display order, so any blockers and the bypass button
        // appear above the date pickers.
        return new VerticalStackLayout
        {
            Spacing = 8,
            Children =
            {
                modeTitle,
                modeSubtitle,
                scheduleBadge,
                nextRun,
                lastRun,
                CreatePeriodBlockersSection(),
                CreateDateField("Pay period start", nameof(RunPayrollViewModel.PayPeriodStart)),
                CreateDateField("Pay period end", nameof(RunPayrollViewModel.PayPeriodEnd)),
                CreateDateField("Pay date", nameof(RunPayrollViewModel.PayDate)),
                autoFillHint,
                warnings
            }
        };
    }
}
