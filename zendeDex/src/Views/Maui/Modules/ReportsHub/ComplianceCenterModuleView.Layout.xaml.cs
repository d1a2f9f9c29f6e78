/*
 * Builds the compliance dashboard's visual tree in code as one scrolling stack of cards: filters,
 * summary tiles, a seven-column calendar, drill-down lists, filing, payment and alert tables, and
 * detail panels. Every changing value and command comes from bindings to the inherited
 * BindingContext. Styles and converters come from FindStaticResource, so the first missing key
 * stops construction with an exception.
 */
#nullable disable
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using AppResources = zendeDex.Resources.Strings.AppResources;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class ComplianceCenterModuleView : global::zendeDex.Ui.MacSafeContentView
{
    private ComplianceCenterModuleView PageRoot;

    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("PageRoot")]
    private void InitializeComponent()
    {
        var nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
        global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("PageRoot", this);
        if (this.StyleId == null)
        {
            this.StyleId = "PageRoot";
        }

        PageRoot = this;
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;

        var scrollView = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always
        };

        var pageStack = new VerticalStackLayout
        {
            Style = (Style)FindStaticResource("UiPageScrollStack")
        };

        // Header
        var headerBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(14)
        };
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        var titleLabel = new Label
        {
            Text = AppResources.ComplianceCenter_DashboardTitle,
            Style = (Style)FindStaticResource("UiSectionTitle")
        };
        Grid.SetColumn(titleLabel, 0);
        headerGrid.Children.Add(titleLabel);
        var refreshButton = new Button
        {
            Text = AppResources.Common_Refresh,
            Style = (Style)FindStaticResource("UiGhostButton"),
            Padding = new Thickness(12, 8)
        };
        refreshButton.SetBinding(Button.CommandProperty, new Binding("RefreshCommand"));
        Grid.SetColumn(refreshButton, 1);
        headerGrid.Children.Add(refreshButton);
        headerBorder.Content = headerGrid;
        pageStack.Children.Add(headerBorder);

        // Filters
        var filterBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(14)
        };
        var filterFlex = new FlexLayout
        {
            Wrap = global::Microsoft.Maui.Layouts.FlexWrap.Wrap
        };

        var companyStack = new VerticalStackLayout
        {
            WidthRequest = 200,
            Spacing = 4,
            Padding = new Thickness(0, 0, 8, 8)
        };
        companyStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_Company,
            Style = (Style)FindStaticResource("UiFieldLabel")
        });
        var companyShell = new Border
        {
            Style = (Style)FindStaticResource("UiInputShell")
        };
        var companyPicker = new Picker
        {
            ItemDisplayBinding = new Binding("Name")
        };
        companyPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("CompanyOptions"));
        companyPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedCompany"));
        companyShell.Content = companyPicker;
        companyStack.Children.Add(companyShell);
        filterFlex.Children.Add(companyStack);

        var yearStack = new VerticalStackLayout
        {
            WidthRequest = 120,
            Spacing = 4,
            Padding = new Thickness(0, 0, 8, 8)
        };
        yearStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_Year,
            Style = (Style)FindStaticResource("UiFieldLabel")
        });
        var yearShell = new Border
        {
            Style = (Style)FindStaticResource("UiInputShell")
        };
        var yearPicker = new Picker();
        yearPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("YearOptions"));
        yearPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedYear"));
        yearShell.Content = yearPicker;
        yearStack.Children.Add(yearShell);
        filterFlex.Children.Add(yearStack);

        var monthStack = new VerticalStackLayout
        {
            WidthRequest = 100,
            Spacing = 4,
            Padding = new Thickness(0, 0, 8, 8)
        };
        monthStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_Month,
            Style = (Style)FindStaticResource("UiFieldLabel")
        });
        var monthShell = new Border
        {
            Style = (Style)FindStaticResource("UiInputShell")
        };
        var monthEntry = new Entry
        {
            Keyboard = Keyboard.Numeric
        };
        monthEntry.SetBinding(Entry.TextProperty, new Binding("SelectedMonth"));
        monthShell.Content = monthEntry;
        monthStack.Children.Add(monthShell);
        filterFlex.Children.Add(monthStack);

        filterBorder.Content = filterFlex;
        pageStack.Children.Add(filterBorder);

        // Summary tiles
        var tilesFlex = new FlexLayout
        {
            Wrap = global::Microsoft.Maui.Layouts.FlexWrap.Wrap
        };
        tilesFlex.Children.Add(CreateSummaryTile(AppResources.ComplianceCenter_FilingsAccepted, "FilingsAccepted", new Thickness(0, 0, 8, 8)));
        tilesFlex.Children.Add(CreateSummaryTile(AppResources.ComplianceCenter_FilingsRejected, "FilingsRejected", new Thickness(0, 0, 8, 8)));
        tilesFlex.Children.Add(CreateSummaryTile(AppResources.ComplianceCenter_FilingsPending, "FilingsPending", new Thickness(0, 0, 8, 8)));
        tilesFlex.Children.Add(CreateSummaryTile(AppResources.ComplianceCenter_PaymentsDue, "PaymentsDue", new Thickness(0, 0, 8, 8)));
        tilesFlex.Children.Add(CreateSummaryTile(AppResources.ComplianceCenter_PaymentsOverdue, "PaymentsOverdue", new Thickness(0, 0, 0, 8)));
        pageStack.Children.Add(tilesFlex);

        // Calendar
        var calendarBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(14)
        };
        var calendarStack = new VerticalStackLayout
        {
            Spacing = 8
        };
        calendarStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_CalendarTitle,
            FontAttributes = FontAttributes.Bold
        });
        var calendarView = new CollectionView
        {
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                Span = 7,
                HorizontalItemSpacing = 4,
                VerticalItemSpacing = 4
            }
        };
        calendarView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CalendarDays"));
        calendarView.ItemTemplate = new DataTemplate(() =>
        {
            var dayBorder = new Border
            {
                Padding = new Thickness(6)
            };
            dayBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BadgeBackground"));
            dayBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPlaceholder", converter: (IValueConverter)FindStaticResource("InvertedBoolConverter")));
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCalendarDayCommand", source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            dayBorder.GestureRecognizers.Add(tap);

            var dayStack = new VerticalStackLayout
            {
                Spacing = 2,
                HorizontalOptions = LayoutOptions.Center
            };
            var dayLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center
            };
            dayLabel.SetBinding(Label.TextProperty, new Binding("Day"));
            dayLabel.SetBinding(Label.TextColorProperty, new Binding("BadgeForeground"));
            dayStack.Children.Add(dayLabel);
            var badgeLabel = new Label
            {
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Center
            };
            badgeLabel.SetBinding(Label.TextProperty, new Binding("BadgeLabel"));
            badgeLabel.SetBinding(Label.TextColorProperty, new Binding("BadgeForeground"));
            dayStack.Children.Add(badgeLabel);
            dayBorder.Content = dayStack;
            return dayBorder;
        });
        calendarStack.Children.Add(calendarView);
        calendarBorder.Content = calendarStack;
        pageStack.Children.Add(calendarBorder);

        // Drill-down and e-file summary
        var drillGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10
        };

        var drillBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(12)
        };
        Grid.SetColumn(drillBorder, 0);
        var drillStack = new VerticalStackLayout
        {
            Spacing = 8
        };
        drillStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_DrillDownTitle,
            FontAttributes = FontAttributes.Bold
        });
        var deadlinesView = new CollectionView();
        deadlinesView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("DailyDeadlines"));
        deadlinesView.ItemTemplate = new DataTemplate(() =>
        {
            var rowGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                Padding = new Thickness(0, 4)
            };
            var formTypeLabel = new Label();
            Grid.SetColumn(formTypeLabel, 0);
            formTypeLabel.SetBinding(Label.TextProperty, new Binding("FormType"));
            rowGrid.Children.Add(formTypeLabel);
            var companyLabel = new Label();
            Grid.SetColumn(companyLabel, 1);
            companyLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
            rowGrid.Children.Add(companyLabel);
            return rowGrid;
        });
        drillStack.Children.Add(deadlinesView);
        var paymentsView = new CollectionView();
        paymentsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("DailyPayments"));
        paymentsView.ItemTemplate = new DataTemplate(() =>
        {
            var rowGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                Padding = new Thickness(0, 4)
            };
            var paymentTypeLabel = new Label();
            Grid.SetColumn(paymentTypeLabel, 0);
            paymentTypeLabel.SetBinding(Label.TextProperty, new Binding("PaymentType"));
            rowGrid.Children.Add(paymentTypeLabel);
            var amountLabel = new Label();
            Grid.SetColumn(amountLabel, 1);
            amountLabel.SetBinding(Label.TextProperty, new Binding("Amount", converter: (IValueConverter)FindStaticResource("AppNumberFormatConverter"), converterParameter: "{0:C}"));
            rowGrid.Children.Add(amountLabel);
            return rowGrid;
        });
        drillStack.Children.Add(paymentsView);
        drillBorder.Content = drillStack;
        drillGrid.Children.Add(drillBorder);

        var eFileBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(12)
        };
        Grid.SetColumn(eFileBorder, 1);
        var eFileStack = new VerticalStackLayout
        {
            Spacing = 8
        };
        eFileStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_EFileStatusSummary,
            FontAttributes = FontAttributes.Bold
        });
        var eFileView = new CollectionView();
        eFileView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("EFileStatusSummary"));
        eFileView.ItemTemplate = new DataTemplate(() =>
        {
            var rowGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)),
                Padding = new Thickness(0, 4),
                ColumnSpacing = 6
            };
            var formTypeLabel = new Label();
            Grid.SetColumn(formTypeLabel, 0);
            formTypeLabel.SetBinding(Label.TextProperty, new Binding("FormType"));
            rowGrid.Children.Add(formTypeLabel);
            var acceptedLabel = new Label();
            Grid.SetColumn(acceptedLabel, 1);
            acceptedLabel.SetBinding(Label.TextProperty, new Binding("Accepted"));
            rowGrid.Children.Add(acceptedLabel);
            var rejectedLabel = new Label();
            Grid.SetColumn(rejectedLabel, 2);
            rejectedLabel.SetBinding(Label.TextProperty, new Binding("Rejected"));
            rowGrid.Children.Add(rejectedLabel);
            var pendingLabel = new Label();
            Grid.SetColumn(pendingLabel, 3);
            pendingLabel.SetBinding(Label.TextProperty, new Binding("Pending"));
            rowGrid.Children.Add(pendingLabel);
            return rowGrid;
        });
        eFileStack.Children.Add(eFileView);
        eFileBorder.Content = eFileStack;
        drillGrid.Children.Add(eFileBorder);
        pageStack.Children.Add(drillGrid);

        // Filing statuses
        var filingsBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(0)
        };
        var filingsStack = new VerticalStackLayout
        {
            Spacing = 8
        };
        var filingsHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            Padding = new Thickness(14, 10)
        };
        filingsHeader.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_FilingStatusOverview,
            FontAttributes = FontAttributes.Bold
        });
        var openFilingButton = new Button
        {
            Text = AppResources.ComplianceCenter_OpenFilingDetail,
            Style = (Style)FindStaticResource("UiGhostButton"),
            Padding = new Thickness(10, 6)
        };
        openFilingButton.SetBinding(Button.CommandProperty, new Binding("OpenFilingDetailCommand"));
        Grid.SetColumn(openFilingButton, 1);
        filingsHeader.Children.Add(openFilingButton);
        filingsStack.Children.Add(filingsHeader);
        var filingsView = new CollectionView
        {
            SelectionMode = SelectionMode.Single
        };
        filingsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("FilingStatuses"));
        filingsView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedFiling"));
        filingsView.ItemTemplate = new DataTemplate(() =>
        {
            var rowBorder = new Border
            {
                StrokeThickness = 1,
                Padding = new Thickness(14, 10)
            };
            rowBorder.SetValue(Border.StrokeProperty, FindStaticResource("BorderSubtle"));
            var rowGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(120, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute))),
                ColumnSpacing = 8
            };
            var companyLabel = new Label();
            Grid.SetColumn(companyLabel, 0);
            companyLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
            rowGrid.Children.Add(companyLabel);
            var formTypeLabel = new Label();
            Grid.SetColumn(formTypeLabel, 1);
            formTypeLabel.SetBinding(Label.TextProperty, new Binding("FormType"));
            rowGrid.Children.Add(formTypeLabel);
            var periodLabel = new Label();
            Grid.SetColumn(periodLabel, 2);
            periodLabel.SetBinding(Label.TextProperty, new Binding("Period"));
            rowGrid.Children.Add(periodLabel);
            var statusLabel = new Label();
            Grid.SetColumn(statusLabel, 3);
            statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
            rowGrid.Children.Add(statusLabel);
            var submittedLabel = new Label();
            Grid.SetColumn(submittedLabel, 4);
            submittedLabel.SetBinding(Label.TextProperty, new Binding("SubmittedUtc", stringFormat: "{0:d}"));
            rowGrid.Children.Add(submittedLabel);
            rowBorder.Content = rowGrid;
            return rowBorder;
        });
        filingsStack.Children.Add(filingsView);
        filingsBorder.Content = filingsStack;
        pageStack.Children.Add(filingsBorder);

        // Payment obligations
        var obligationsBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(0)
        };
        var obligationsStack = new VerticalStackLayout
        {
            Spacing = 8
        };
        var obligationsHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            Padding = new Thickness(14, 10)
        };
        obligationsHeader.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_PaymentObligations,
            FontAttributes = FontAttributes.Bold
        });
        var openPaymentButton = new Button
        {
            Text = AppResources.ComplianceCenter_OpenPaymentDetail,
            Style = (Style)FindStaticResource("UiGhostButton"),
            Padding = new Thickness(10, 6)
        };
        openPaymentButton.SetBinding(Button.CommandProperty, new Binding("OpenPaymentDetailCommand"));
        Grid.SetColumn(openPaymentButton, 1);
        obligationsHeader.Children.Add(openPaymentButton);
        obligationsStack.Children.Add(obligationsHeader);
        var obligationsView = new CollectionView
        {
            SelectionMode = SelectionMode.Single
        };
        obligationsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("PaymentObligations"));
        obligationsView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedPayment"));
        obligationsView.ItemTemplate = new DataTemplate(() =>
        {
            var rowBorder = new Border
            {
                StrokeThickness = 1,
                Padding = new Thickness(14, 10)
            };
            rowBorder.SetValue(Border.StrokeProperty, FindStaticResource("BorderSubtle"));
            var rowGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(120, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute))),
                ColumnSpacing = 8
            };
            var companyLabel = new Label();
            Grid.SetColumn(companyLabel, 0);
            companyLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
            rowGrid.Children.Add(companyLabel);
            var paymentTypeLabel = new Label();
            Grid.SetColumn(paymentTypeLabel, 1);
            paymentTypeLabel.SetBinding(Label.TextProperty, new Binding("PaymentType"));
            rowGrid.Children.Add(paymentTypeLabel);
            var dueDateLabel = new Label();
            Grid.SetColumn(dueDateLabel, 2);
            dueDateLabel.SetBinding(Label.TextProperty, new Binding("DueDate", stringFormat: "{0:d}"));
            rowGrid.Children.Add(dueDateLabel);
            var statusLabel = new Label();
            Grid.SetColumn(statusLabel, 3);
            statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
            rowGrid.Children.Add(statusLabel);
            var amountLabel = new Label();
            Grid.SetColumn(amountLabel, 4);
            amountLabel.SetBinding(Label.TextProperty, new Binding("Amount", converter: (IValueConverter)FindStaticResource("AppNumberFormatConverter"), converterParameter: "{0:C}"));
            rowGrid.Children.Add(amountLabel);
            rowBorder.Content = rowGrid;
            return rowBorder;
        });
        obligationsStack.Children.Add(obligationsView);
        obligationsBorder.Content = obligationsStack;
        pageStack.Children.Add(obligationsBorder);

        // Alerts
        var alertsBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(0)
        };
        var alertsStack = new VerticalStackLayout
        {
            Spacing = 8
        };
        var alertsHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            Padding = new Thickness(14, 10)
        };
        alertsHeader.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_AlertsAndNotifications,
            FontAttributes = FontAttributes.Bold
        });
        var openAlertButton = new Button
        {
            Text = AppResources.ComplianceCenter_OpenAlertDetail,
            Style = (Style)FindStaticResource("UiGhostButton"),
            Padding = new Thickness(10, 6)
        };
        openAlertButton.SetBinding(Button.CommandProperty, new Binding("OpenAlertDetailCommand"));
        Grid.SetColumn(openAlertButton, 1);
        alertsHeader.Children.Add(openAlertButton);
        alertsStack.Children.Add(alertsHeader);
        var alertsView = new CollectionView
        {
            SelectionMode = SelectionMode.Single
        };
        alertsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Alerts"));
        alertsView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedAlert"));
        alertsView.ItemTemplate = new DataTemplate(() =>
        {
            var rowBorder = new Border
            {
                StrokeThickness = 1,
                Padding = new Thickness(14, 10)
            };
            rowBorder.SetValue(Border.StrokeProperty, FindStaticResource("BorderSubtle"));
            var rowGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(120, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(80, GridUnitType.Absolute)),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 8
            };
            var alertTitleLabel = new Label();
            Grid.SetColumn(alertTitleLabel, 0);
            alertTitleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            rowGrid.Children.Add(alertTitleLabel);
            var severityLabel = new Label();
            Grid.SetColumn(severityLabel, 1);
            severityLabel.SetBinding(Label.TextProperty, new Binding("Severity"));
            rowGrid.Children.Add(severityLabel);
            var messageLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetColumn(messageLabel, 2);
            messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));
            rowGrid.Children.Add(messageLabel);
            rowBorder.Content = rowGrid;
            return rowBorder;
        });
        alertsStack.Children.Add(alertsView);
        alertsBorder.Content = alertsStack;
        pageStack.Children.Add(alertsBorder);

        // Filing detail
        var filingDetailBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(14)
        };
        var filingDetailStack = new VerticalStackLayout
        {
            Spacing = 6
        };
        filingDetailStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_TabFilingDetail,
            FontAttributes = FontAttributes.Bold
        });
        var filingDetailTitle = new Label();
        filingDetailTitle.SetBinding(Label.TextProperty, new Binding("FilingDetail.Title"));
        filingDetailStack.Children.Add(filingDetailTitle);
        var filingDetailErrors = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap
        };
        filingDetailErrors.SetBinding(Label.TextProperty, new Binding("FilingDetail.ErrorMessages"));
        filingDetailStack.Children.Add(filingDetailErrors);
        filingDetailBorder.Content = filingDetailStack;
        pageStack.Children.Add(filingDetailBorder);

        // Payment detail
        var paymentDetailBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(14)
        };
        var paymentDetailStack = new VerticalStackLayout
        {
            Spacing = 6
        };
        paymentDetailStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_TabPaymentDetail,
            FontAttributes = FontAttributes.Bold
        });
        var paymentDetailTitle = new Label();
        paymentDetailTitle.SetBinding(Label.TextProperty, new Binding("PaymentDetail.Title"));
        paymentDetailStack.Children.Add(paymentDetailTitle);
        var paymentDetailAmount = new Label();
        paymentDetailAmount.SetBinding(Label.TextProperty, new Binding("PaymentDetail.Amount", converter: (IValueConverter)FindStaticResource("AppNumberFormatConverter"), converterParameter: "{0:C}"));
        paymentDetailStack.Children.Add(paymentDetailAmount);
        var paymentDetailStatus = new Label();
        paymentDetailStatus.SetBinding(Label.TextProperty, new Binding("PaymentDetail.Status"));
        paymentDetailStack.Children.Add(paymentDetailStatus);
        paymentDetailBorder.Content = paymentDetailStack;
        pageStack.Children.Add(paymentDetailBorder);

        // Alert detail
        var alertDetailBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(14)
        };
        var alertDetailStack = new VerticalStackLayout
        {
            Spacing = 6
        };
        alertDetailStack.Children.Add(new Label
        {
            Text = AppResources.ComplianceCenter_TabAlertDetail,
            FontAttributes = FontAttributes.Bold
        });
        var alertDetailTitle = new Label();
        alertDetailTitle.SetBinding(Label.TextProperty, new Binding("AlertDetail.Title"));
        alertDetailStack.Children.Add(alertDetailTitle);
        var alertDetailMessage = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap
        };
        alertDetailMessage.SetBinding(Label.TextProperty, new Binding("AlertDetail.Message"));
        alertDetailStack.Children.Add(alertDetailMessage);
        alertDetailBorder.Content = alertDetailStack;
        pageStack.Children.Add(alertDetailBorder);

        // Status message
        var statusMessageLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap
        };
        statusMessageLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
        statusMessageLabel.SetValue(Label.TextColorProperty, FindStaticResource("Primary"));
        statusMessageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("StatusMessage", converter: (IValueConverter)FindStaticResource("StringHasValueConverter")));
        pageStack.Children.Add(statusMessageLabel);

        scrollView.Content = pageStack;
        Content = scrollView;
    }

    private Border CreateSummaryTile(string caption, string valuePath, Thickness margin)
    {
        var tileBorder = new Border
        {
            Style = (Style)FindStaticResource("UiFormCard"),
            Padding = new Thickness(12, 8),
            WidthRequest = 130,
            HeightRequest = 80,
            Margin = margin
        };
        var tileStack = new VerticalStackLayout
        {
            Spacing = 4
        };
        tileStack.Children.Add(new Label
        {
            Text = caption,
            Style = (Style)FindStaticResource("UiSectionSubtitle")
        });
        var valueLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 18
        };
        // valuePath is a property path on the BindingContext; for example, "FilingsPending" fills
        // the pending tile.
        valueLabel.SetBinding(Label.TextProperty, new Binding(valuePath));
        tileStack.Children.Add(valueLabel);
        tileBorder.Content = tileStack;
        return tileBorder;
    }

    private object FindStaticResource(string key)
    {
        // The view's own Resources are checked before the application's, so a local key hides an
        // app-wide key of the same name.
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
