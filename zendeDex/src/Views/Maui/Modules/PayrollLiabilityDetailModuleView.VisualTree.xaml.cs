/*
 * Builds the liability detail view in code: a header with a close command, a scrolling summary and
 * bound lists, forms for manual payments and adjustments, and a status line, all bound to the
 * BindingContext's properties and commands.
 */
namespace zendeDex.Views.Maui.Modules;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using zendeDex.Resources.Strings;

public partial class PayrollLiabilityDetailModuleView : global::zendeDex.Ui.MacSafeContentView
{
    private PayrollLiabilityDetailModuleView PageRoot;

    [MemberNotNull("PageRoot")]
    private void InitializeComponent()
    {
        var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("PageRoot", this);
        if (StyleId is null)
        {
            StyleId = "PageRoot";
        }

        PageRoot = this;
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;

        IValueConverter NumberFormatConverter() => (IValueConverter)LookupStaticResource("AppNumberFormatConverter");

        Label CreateSectionHeader(string text) => new Label { Text = text, FontAttributes = FontAttributes.Bold };

        Label CreateBoundLabel(string path, string stringFormat)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            return label;
        }

        Label CreateAmountLabel(string path, string format)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(path, converter: NumberFormatConverter(), converterParameter: format));
            return label;
        }

        Label CreateEmptyLabel(string text)
        {
            var label = new Label { Text = text };
            label.SetValue(Label.TextColorProperty, LookupStaticResource("Gray600"));
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.Padding = new Thickness(8);
            return label;
        }

        Label CreateCaptionLabel(string path, string stringFormat)
        {
            var label = CreateBoundLabel(path, stringFormat);
            label.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
            return label;
        }

        Label CreateGlBatchLabel(string path)
        {
            var label = CreateCaptionLabel(path, "GL batch: {0}");
            label.LineBreakMode = LineBreakMode.WordWrap;
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowGlBatchColumns", source: this));
            return label;
        }

        Border CreateInsetCard()
        {
            return new Border
            {
                Style = LookupStyle("UiInsetPanel"),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 8)
            };
        }

        CollectionView CreateList(string itemsPath)
        {
            var list = new CollectionView { SelectionMode = SelectionMode.None };
            list.SetBinding(ItemsView.ItemsSourceProperty, new Binding(itemsPath));
            return list;
        }

        var card = new Border
        {
            Style = LookupStyle("UiFormCard"),
            Padding = new Thickness(14),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };

        var grid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 10
        };

        // Header
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 12
        };
        Grid.SetRow(header, 0);

        var title = new Label
        {
            Text = "Liability Detail",
            Style = LookupStyle("UiSectionTitle"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        header.Children.Add(title);

        var closeButton = new Button { Text = AppResources.Common_Close };
        Grid.SetColumn(closeButton, 1);
        closeButton.SetBinding(Button.CommandProperty, new Binding("CloseCommand"));
        closeButton.Style = LookupStyle("UiGhostButton");
        closeButton.VerticalOptions = LayoutOptions.Start;
        header.Children.Add(closeButton);
        grid.Children.Add(header);

        var scrollView = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
        Grid.SetRow(scrollView, 1);

        var content = new VerticalStackLayout { Spacing = 14 };

        // Summary
        var summary = new VerticalStackLayout { Spacing = 4 };

        var periodLabel = CreateBoundLabel("Detail.Summary.Period", "Period: {0}");
        periodLabel.FontAttributes = FontAttributes.Bold;
        periodLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(periodLabel);

        var typeLabel = CreateBoundLabel("Detail.Summary.LiabilityTypeDisplay", "Type: {0}");
        typeLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(typeLabel);

        var jurisdictionLabel = CreateBoundLabel("Detail.Summary.JurisdictionCode", "Jurisdiction: {0}");
        jurisdictionLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(jurisdictionLabel);

        var accruedLabel = CreateAmountLabel("Detail.Summary.AccruedTotal", "Accrued: {0:C}");
        accruedLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(accruedLabel);

        var paidLabel = CreateAmountLabel("Detail.Summary.PaidTotal", "Paid: {0:C}");
        paidLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(paidLabel);

        var adjustedLabel = CreateAmountLabel("Detail.Summary.AdjustedTotal", "Adjustments (net): {0:C}");
        adjustedLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(adjustedLabel);

        var outstandingLabel = CreateAmountLabel("Detail.Summary.OutstandingBalance", "Outstanding: {0:C}");
        outstandingLabel.FontAttributes = FontAttributes.Bold;
        outstandingLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(outstandingLabel);

        var nextDueLabel = CreateBoundLabel("Detail.Summary.NextDueDate", "Next due: {0:d}");
        nextDueLabel.LineBreakMode = LineBreakMode.WordWrap;
        summary.Children.Add(nextDueLabel);

        var glUpsellLabel = new Label
        {
            Text = "GL batch links on accruals, payments, and adjustments are available when Accounting is enabled on your subscription (Growth or Pro).",
            Style = LookupStyle("UiSectionSubtitle"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        glUpsellLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAccountingGlUpsell"));
        summary.Children.Add(glUpsellLabel);
        content.Children.Add(summary);

        // Payroll runs
        var payrollRunsSection = new VerticalStackLayout { Spacing = 8 };
        payrollRunsSection.Children.Add(CreateSectionHeader("Payroll runs contributing to this liability"));
        var payrollRunsList = CreateList("PayrollRuns");
        payrollRunsList.EmptyView = CreateEmptyLabel("No payroll runs in this period.");
        payrollRunsList.ItemTemplate = new DataTemplate(() =>
        {
            var itemCard = CreateInsetCard();
            var stack = new VerticalStackLayout { Spacing = 4 };

            var payDateLabel = CreateBoundLabel("PayDate", "Pay date: {0:d}");
            payDateLabel.FontAttributes = FontAttributes.Bold;
            stack.Children.Add(payDateLabel);
            stack.Children.Add(CreateAmountLabel("GrossPay", "Gross: {0:C}"));
            stack.Children.Add(CreateAmountLabel("FederalWithholding", "FIT: {0:C}"));
            stack.Children.Add(CreateAmountLabel("SocialSecurityTax", "SS: {0:C}"));
            stack.Children.Add(CreateAmountLabel("MedicareTax", "Medicare: {0:C}"));
            stack.Children.Add(CreateAmountLabel("StateWithholding", "State WH: {0:C}"));

            itemCard.Content = stack;
            return itemCard;
        });
        payrollRunsSection.Children.Add(payrollRunsList);
        content.Children.Add(payrollRunsSection);

        // Accruals
        var accrualsSection = new VerticalStackLayout { Spacing = 8 };
        accrualsSection.Children.Add(CreateSectionHeader("Payroll tax accruals (per finalized run)"));
        var accrualsList = CreateList("Accruals");
        accrualsList.EmptyView = CreateEmptyLabel("No accrual rows for this liability.");
        accrualsList.ItemTemplate = new DataTemplate(() =>
        {
            var itemCard = CreateInsetCard();
            var stack = new VerticalStackLayout { Spacing = 4 };

            var payDateLabel = CreateBoundLabel("PayDate", "Pay date: {0:d}");
            payDateLabel.FontAttributes = FontAttributes.Bold;
            stack.Children.Add(payDateLabel);
            stack.Children.Add(CreateCaptionLabel("PeriodStart", "Period start: {0:d}"));
            stack.Children.Add(CreateCaptionLabel("PeriodEnd", "Period end: {0:d}"));
            stack.Children.Add(CreateAmountLabel("Form941EmploymentTaxTotal", "941 total: {0:C}"));
            stack.Children.Add(CreateAmountLabel("StateWithholding", "State WH: {0:C}"));
            stack.Children.Add(CreateGlBatchLabel("GlTransactionId"));

            itemCard.Content = stack;
            return itemCard;
        });
        accrualsSection.Children.Add(accrualsList);
        content.Children.Add(accrualsSection);

        // Calculated components
        var componentsSection = new VerticalStackLayout { Spacing = 8 };
        componentsSection.Children.Add(CreateSectionHeader("Calculated components"));
        var componentsList = CreateList("Components");
        componentsList.ItemTemplate = new DataTemplate(() =>
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                Padding = new Thickness(0, 6),
                ColumnSpacing = 8
            };

            var nameLabel = CreateBoundLabel("Label", null);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.LineBreakMode = LineBreakMode.WordWrap;
            row.Children.Add(nameLabel);

            var amountLabel = CreateAmountLabel("Amount", null);
            Grid.SetColumn(amountLabel, 1);
            amountLabel.FontAttributes = FontAttributes.Bold;
            row.Children.Add(amountLabel);

            return row;
        });
        componentsSection.Children.Add(componentsList);
        content.Children.Add(componentsSection);

        // Payments
        var paymentsSection = new VerticalStackLayout { Spacing = 8 };
        paymentsSection.Children.Add(CreateSectionHeader("Payments linked to this period"));
        var paymentsList = CreateList("Payments");
        paymentsList.EmptyView = CreateEmptyLabel("No payments recorded for this period.");
        paymentsList.ItemTemplate = new DataTemplate(() =>
        {
            var itemCard = CreateInsetCard();
            var stack = new VerticalStackLayout { Spacing = 4 };

            var dateLabel = CreateBoundLabel("PaymentDate", "Date: {0:d}");
            dateLabel.FontAttributes = FontAttributes.Bold;
            stack.Children.Add(dateLabel);

            var portalLabel = CreateBoundLabel("PortalName", "Portal: {0}");
            portalLabel.LineBreakMode = LineBreakMode.WordWrap;
            stack.Children.Add(portalLabel);

            var confirmationLabel = CreateBoundLabel("ConfirmationNumber", "Confirmation #: {0}");
            confirmationLabel.LineBreakMode = LineBreakMode.WordWrap;
            stack.Children.Add(confirmationLabel);

            stack.Children.Add(CreateAmountLabel("Amount", "Amount: {0:C}"));
            stack.Children.Add(CreateBoundLabel("Status", "Status: {0}"));

            var taxPeriodLabel = CreateBoundLabel("TaxPeriod", "Tax period: {0}");
            taxPeriodLabel.LineBreakMode = LineBreakMode.WordWrap;
            stack.Children.Add(taxPeriodLabel);

            stack.Children.Add(CreateGlBatchLabel("GlTransactionBatchId"));

            itemCard.Content = stack;
            return itemCard;
        });
        paymentsSection.Children.Add(paymentsList);
        content.Children.Add(paymentsSection);

        // Manual adjustments
        var adjustmentsSection = new VerticalStackLayout { Spacing = 8 };
        adjustmentsSection.Children.Add(CreateSectionHeader("Manual adjustments"));
        var adjustmentsList = CreateList("Adjustments");
        adjustmentsList.EmptyView = CreateEmptyLabel("No manual adjustments.");
        adjustmentsList.ItemTemplate = new DataTemplate(() =>
        {
            var itemCard = CreateInsetCard();
            var stack = new VerticalStackLayout { Spacing = 4 };

            var createdLabel = CreateBoundLabel("CreatedUtc", "Created: {0:g}");
            createdLabel.FontAttributes = FontAttributes.Bold;
            stack.Children.Add(createdLabel);

            stack.Children.Add(CreateAmountLabel("AdjustmentAmount", "Amount: {0:C}"));

            var reasonLabel = CreateBoundLabel("Reason", "Reason: {0}");
            reasonLabel.LineBreakMode = LineBreakMode.WordWrap;
            stack.Children.Add(reasonLabel);

            stack.Children.Add(CreateGlBatchLabel("GlTransactionBatchId"));

            itemCard.Content = stack;
            return itemCard;
        });
        adjustmentsSection.Children.Add(adjustmentsList);
        content.Children.Add(adjustmentsSection);

        // Manual payment / adjustment entry
        var entryCard = new Border
        {
            Style = LookupStyle("UiInsetPanel"),
            Padding = new Thickness(12)
        };
        var entryStack = new VerticalStackLayout { Spacing = 12 };
        entryStack.Children.Add(CreateSectionHeader("Record manual payment or adjustment"));

        var paymentStack = new VerticalStackLayout { Spacing = 6 };
        paymentStack.Children.Add(CreateSectionHeader("Manual payment (partial or full)"));
        paymentStack.Children.Add(new Label { Style = LookupStyle("UiFieldLabel"), Text = "Amount" });

        var paymentAmountShell = new Border { Style = LookupStyle("UiInputShell") };
        var paymentAmountEntry = new Entry();
        paymentAmountEntry.SetBinding(Entry.TextProperty, new Binding("PaymentAmount"));
        paymentAmountEntry.Keyboard = Keyboard.Numeric;
        paymentAmountShell.Content = paymentAmountEntry;
        paymentStack.Children.Add(paymentAmountShell);

        var remainingLabel = CreateAmountLabel("RemainingPreview", "Remaining after payment: {0:C}");
        remainingLabel.Style = LookupStyle("UiSectionSubtitle");
        paymentStack.Children.Add(remainingLabel);

        var savePaymentButton = new Button { Text = "Save payment" };
        savePaymentButton.SetBinding(Button.CommandProperty, new Binding("SaveManualPaymentCommand"));
        savePaymentButton.Style = LookupStyle("UiPrimaryButton");
        savePaymentButton.HorizontalOptions = LayoutOptions.Start;
        paymentStack.Children.Add(savePaymentButton);
        entryStack.Children.Add(paymentStack);

        var adjustmentStack = new VerticalStackLayout { Spacing = 6 };
        var adjustmentHeader = CreateSectionHeader("Adjustment (positive = increase liability, negative = decrease)");
        adjustmentHeader.LineBreakMode = LineBreakMode.WordWrap;
        adjustmentStack.Children.Add(adjustmentHeader);
        adjustmentStack.Children.Add(new Label { Style = LookupStyle("UiFieldLabel"), Text = "Amount" });

        var adjustmentAmountShell = new Border { Style = LookupStyle("UiInputShell") };
        var adjustmentAmountEntry = new Entry();
        adjustmentAmountEntry.SetBinding(Entry.TextProperty, new Binding("AdjustmentAmount"));
        adjustmentAmountEntry.Keyboard = Keyboard.Numeric;
        adjustmentAmountShell.Content = adjustmentAmountEntry;
        adjustmentStack.Children.Add(adjustmentAmountShell);

        adjustmentStack.Children.Add(new Label { Style = LookupStyle("UiFieldLabel"), Text = "Reason" });

        var adjustmentReasonShell = new Border { Style = LookupStyle("UiInputShell") };
        var adjustmentReasonEntry = new Entry();
        adjustmentReasonEntry.SetBinding(Entry.TextProperty, new Binding("AdjustmentReason"));
        adjustmentReasonShell.Content = adjustmentReasonEntry;
        adjustmentStack.Children.Add(adjustmentReasonShell);

        var saveAdjustmentButton = new Button { Text = "Save adjustment" };
        saveAdjustmentButton.SetBinding(Button.CommandProperty, new Binding("SaveAdjustmentCommand"));
        saveAdjustmentButton.Style = LookupStyle("UiPrimaryButton");
        saveAdjustmentButton.HorizontalOptions = LayoutOptions.Start;
        adjustmentStack.Children.Add(saveAdjustmentButton);
        entryStack.Children.Add(adjustmentStack);

        entryCard.Content = entryStack;
        content.Children.Add(entryCard);

        scrollView.Content = content;
        grid.Children.Add(scrollView);

        // Status message
        var statusLabel = new Label();
        Grid.SetRow(statusLabel, 2);
        statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
        statusLabel.SetValue(Label.TextColorProperty, LookupStaticResource("Primary"));
        statusLabel.LineBreakMode = LineBreakMode.WordWrap;
        statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("StatusMessage", converter: (IValueConverter)LookupStaticResource("StringHasValueConverter")));
        grid.Children.Add(statusLabel);

        card.Content = grid;
        Content = card;
    }

    private Style LookupStyle(string key) => (Style)LookupStaticResource(key);

    private object LookupStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Falls back to application-wide resources; a key found in neither throws rather than
        // returning null.
        if (global::Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true)
        {
            return value;
        }

        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
