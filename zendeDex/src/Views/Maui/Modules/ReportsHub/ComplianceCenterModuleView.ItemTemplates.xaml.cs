/*
 * Builds code-only DataTemplates for the compliance center's calendar, deadline, payment, e-file
 * summary and filing-status lists, and registers a private attached bool property. Each factory
 * returns a template whose lambda builds new controls for every item it renders. Those controls
 * bind by property name to the item set as their BindingContext. Converters and the tap command
 * are captured when the factory runs, so every cell made from one template shares them. Callers
 * must supply items of the matching type, since each binding names a property of that type.
 */
using System.Windows.Input;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.Payroll;
using zendeDex.Ui;
using zendeDex.ViewModels.Compliance;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class ComplianceCenterModuleView : MacSafeContentView
{
    #region App1-style toolbar ? sign
    /// <summary>
    /// Attached bool property keyed to this view type with a default of false. Being attached, it
    /// can be set on any bindable object, and an object it was never set on reads false.
    /// </summary>
    private static readonly BindableProperty ToolbarOpenConsumedProperty =
        BindableProperty.CreateAttached(
            "ToolbarOpenConsumed",
            typeof(bool),
            typeof(ComplianceCenterModuleView),
            false);
    #endregion

    #region Compliance item templates
    /// <summary>
    /// Calendar cells take visibility from IsPlaceholder passed through the supplied converter.
    /// Whether placeholder days show or hide therefore depends on that converter, not on this code.
    /// </summary>
    internal static DataTemplate CreateCalendarDayTemplate(IValueConverter placeholderConverter, ICommand? dayTappedCommand)
    {
        return new DataTemplate(() =>
        {
            var cell = new Border();
            cell.SetBinding(VisualElement.BackgroundColorProperty, nameof(ComplianceCalendarDayItem.BadgeBackground));
            cell.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(ComplianceCalendarDayItem.IsPlaceholder), converter: placeholderConverter));

            // The command is fixed when the template is created, and a null command makes taps do
            // nothing. Binding the parameter to "." hands the whole day item to the command, not
            // just its day number.
            var tap = new TapGestureRecognizer { Command = dayTappedCommand };
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            cell.GestureRecognizers.Add(tap);

            var dayLabel = new Label();
            dayLabel.SetBinding(Label.TextProperty, nameof(ComplianceCalendarDayItem.Day));
            // Day and badge labels both take BadgeForeground, pairing with the BadgeBackground
            // bound on the cell.
            dayLabel.SetBinding(Label.TextColorProperty, nameof(ComplianceCalendarDayItem.BadgeForeground));

            var badgeLabel = new Label();
            badgeLabel.SetBinding(Label.TextProperty, nameof(ComplianceCalendarDayItem.BadgeLabel));
            badgeLabel.SetBinding(Label.TextColorProperty, nameof(ComplianceCalendarDayItem.BadgeForeground));

            cell.Content = new VerticalStackLayout { Children = { dayLabel, badgeLabel } };
            return cell;
        });
    }

    internal static DataTemplate CreateDeadlineTemplate()
    {
        return new DataTemplate(() =>
        {
            var formLabel = new Label();
            formLabel.SetBinding(Label.TextProperty, nameof(ComplianceDeadlineItem.FormType));

            var companyLabel = new Label();
            companyLabel.SetBinding(Label.TextProperty, nameof(ComplianceDeadlineItem.CompanyName));

            return new VerticalStackLayout { Children = { formLabel, companyLabel } };
        });
    }

    /// <summary>
    /// Amount text is Amount run through the given converter and parameter. One parameter object is
    /// shared by every row this template produces.
    /// </summary>
    internal static DataTemplate CreatePaymentTemplate(IValueConverter amountConverter, object? amountConverterParameter)
    {
        return new DataTemplate(() =>
        {
            var typeLabel = new Label();
            typeLabel.SetBinding(Label.TextProperty, nameof(CompliancePaymentItem.PaymentType));

            var amountLabel = new Label();
            amountLabel.SetBinding(Label.TextProperty,
                new Binding(nameof(CompliancePaymentItem.Amount), converter: amountConverter, converterParameter: amountConverterParameter));

            return new HorizontalStackLayout { Children = { typeLabel, amountLabel } };
        });
    }

    /// <summary>
    /// Accepted, Rejected and Pending are bound straight to Label.Text with no converter, so each
    /// count shows as the binding's default string conversion of its value.
    /// </summary>
    internal static DataTemplate CreateEFileStatusSummaryTemplate()
    {
        return new DataTemplate(() =>
        {
            var formLabel = new Label();
            formLabel.SetBinding(Label.TextProperty, nameof(EFileStatusSummaryItem.FormType));

            var acceptedLabel = new Label();
            acceptedLabel.SetBinding(Label.TextProperty, nameof(EFileStatusSummaryItem.Accepted));

            var rejectedLabel = new Label();
            rejectedLabel.SetBinding(Label.TextProperty, nameof(EFileStatusSummaryItem.Rejected));

            var pendingLabel = new Label();
            pendingLabel.SetBinding(Label.TextProperty, nameof(EFileStatusSummaryItem.Pending));

            return new HorizontalStackLayout { Children = { formLabel, acceptedLabel, rejectedLabel, pendingLabel } };
        });
    }

    /// <summary>
    /// Columns appear in the order of Children: company, form, period, then status.
    /// </summary>
    internal static DataTemplate CreateFilingStatusTemplate()
    {
        return new DataTemplate(() =>
        {
            var companyLabel = new Label();
            companyLabel.SetBinding(Label.TextProperty, nameof(ComplianceFilingStatusItem.CompanyName));

            var formLabel = new Label();
            formLabel.SetBinding(Label.TextProperty, nameof(ComplianceFilingStatusItem.FormType));

            var periodLabel = new Label();
            periodLabel.SetBinding(Label.TextProperty, nameof(ComplianceFilingStatusItem.Period));

            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, nameof(ComplianceFilingStatusItem.Status));

            return new HorizontalStackLayout { Children = { companyLabel, formLabel, periodLabel, statusLabel } };
        });
    }
    #endregion
}
