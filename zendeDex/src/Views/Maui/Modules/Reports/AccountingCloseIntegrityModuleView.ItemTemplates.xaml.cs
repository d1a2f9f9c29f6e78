/*
 * Builds the item templates for the accounting close integrity report lists: period locks, plain
 * text items, integrity issues and integrity runs. Each static method returns a DataTemplate whose
 * factory lambda runs once per displayed item, so every row gets its own new controls bound to
 * that item's properties. Rows are HorizontalStackLayouts, and their columns follow the order in
 * which children are added. The methods share no state and can be called in any order.
 */
using zendeDex.Models.Accounting;
using zendeDex.Services.Accounting;
using zendeDex.Ui;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class AccountingCloseIntegrityModuleView : MacSafeContentView
{
    /// <summary>
    /// Dates use the "{0:yyyy-MM-dd}" format, so a start of 2024-03-01 09:30 shows as 2024-03-01
    /// with the time dropped.
    /// </summary>
    internal static DataTemplate CreatePeriodLockTemplate() => new DataTemplate(() =>
    {
        var startDate = new Label();
        startDate.SetBinding(Label.TextProperty, new Binding(nameof(AccountingPeriodLockRow.StartDate), stringFormat: "{0:yyyy-MM-dd}"));

        var endDate = new Label();
        endDate.SetBinding(Label.TextProperty, new Binding(nameof(AccountingPeriodLockRow.EndDate), stringFormat: "{0:yyyy-MM-dd}"));

        var isLocked = new CheckBox();
        // The checkbox reflects the row's IsLocked value.
        isLocked.SetBinding(CheckBox.IsCheckedProperty, nameof(AccountingPeriodLockRow.IsLocked));

        var reason = new Label();
        reason.SetBinding(Label.TextProperty, nameof(AccountingPeriodLockRow.Reason));

        var row = new HorizontalStackLayout { Spacing = 12 };
        row.Children.Add(startDate);
        row.Children.Add(endDate);
        row.Children.Add(isLocked);
        row.Children.Add(reason);

        // The command parameter is bound to "." so it carries the whole AccountingPeriodLockRow of
        // the tapped row. This template binds no Command itself.
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        row.GestureRecognizers.Add(tap);

        return row;
    });

    internal static DataTemplate CreateTextItemTemplate() => new DataTemplate(() =>
    {
        var text = new Label();
        // Binding to "." shows the item itself converted to text, so this suits lists of strings
        // or of items whose string form is readable.
        text.SetBinding(Label.TextProperty, ".");
        return text;
    });

    internal static DataTemplate CreateIntegrityIssueTemplate() => new DataTemplate(() =>
    {
        var severity = new Label();
        severity.SetBinding(Label.TextProperty, nameof(AccountingIntegrityIssue.Severity));

        var code = new Label();
        code.SetBinding(Label.TextProperty, nameof(AccountingIntegrityIssue.Code));

        var message = new Label();
        message.SetBinding(Label.TextProperty, nameof(AccountingIntegrityIssue.Message));

        var module = new Label();
        module.SetBinding(Label.TextProperty, nameof(AccountingIntegrityIssue.Module));

        // Each row sizes its labels to their own content, so columns line up across rows only when
        // the widths match.
        var row = new HorizontalStackLayout { Spacing = 12 };
        row.Children.Add(severity);
        row.Children.Add(code);
        row.Children.Add(message);
        row.Children.Add(module);
        return row;
    });

    internal static DataTemplate CreateIntegrityRunTemplate() => new DataTemplate(() =>
    {
        var createdAt = new Label();
        // CreatedAtUtc is formatted without any time zone conversion, and seconds are dropped, so
        // 14:05:59 shows as 14:05.
        createdAt.SetBinding(Label.TextProperty, new Binding(nameof(AccountingIntegrityRun.CreatedAtUtc), stringFormat: "{0:yyyy-MM-dd HH:mm}"));

        var runType = new Label();
        runType.SetBinding(Label.TextProperty, nameof(AccountingIntegrityRun.RunType));

        var criticalCount = new Label();
        // The count values are converted to label text by the binding.
        criticalCount.SetBinding(Label.TextProperty, nameof(AccountingIntegrityRun.CriticalCount));

        var warningCount = new Label();
        warningCount.SetBinding(Label.TextProperty, nameof(AccountingIntegrityRun.WarningCount));

        var fixedCount = new Label();
        fixedCount.SetBinding(Label.TextProperty, nameof(AccountingIntegrityRun.FixedCount));

        var triggeredBy = new Label();
        triggeredBy.SetBinding(Label.TextProperty, nameof(AccountingIntegrityRun.TriggeredBy));

        var row = new HorizontalStackLayout { Spacing = 12 };
        row.Children.Add(createdAt);
        row.Children.Add(runType);
        row.Children.Add(criticalCount);
        row.Children.Add(warningCount);
        row.Children.Add(fixedCount);
        row.Children.Add(triggeredBy);
        return row;
    });
}
