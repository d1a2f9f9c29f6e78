/*
 * Builds the expense tracker page entirely in code and binds every changing value by property path
 * to the view's BindingContext, which this code never sets. InitializeComponent stacks these cards
 * inside a scroll view: header, filters, summary figures, two rows of charts, the ledger and a
 * status line. Each card comes from a static helper, and all of them style their elements through
 * ApplyStyle and FindResource from application resources. A dimmed overlay sits in the same root
 * grid cell above the scroll view and shows only while HasOverlayPanel is true. PageRoot must be
 * assigned before any drill legend creates its buttons, because their command bindings read it as
 * their source.
 */
using System.Diagnostics.CodeAnalysis;
using zendeDex.Resources.Strings;
using zendeDex.Views.Maui.Modules.Reports;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace zendeDex.Views.Maui.Modules.Accounting
{
    public partial class ExpenseTrackerModuleView : Ui.MacSafeContentView
    {
        /// <summary>
        /// Always refers to this view; drill legend buttons use it as their binding source to reach
        /// the page's BindingContext from inside item templates.
        /// </summary>
        private Ui.MacSafeContentView PageRoot;

        /// <summary>
        /// Empty grid inside the overlay; anything placed in it appears on the dimmed backdrop,
        /// inset by the overlay's padding.
        /// </summary>
        private Grid OverlayHost;

        /// <summary>
        /// These attributes tell nullable analysis that both fields are non-null once this method
        /// returns, so both must be assigned on every path through it.
        /// </summary>
        [MemberNotNull(nameof(PageRoot))]
        [MemberNotNull(nameof(OverlayHost))]
        private void InitializeComponent()
        {
            PageRoot = this;
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            var rootGrid = new Grid();
            var scrollView = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
            var pageStack = new VerticalStackLayout();
            ApplyStyle(pageStack, "UiPageScrollStack");

            pageStack.Children.Add(CreateHeaderCard());
            pageStack.Children.Add(CreateFilterCard());
            pageStack.Children.Add(CreateSummaryCards());

            var trendChart = new ReportLineChartView();
            trendChart.SetBinding(ReportLineChartView.ItemsSourceProperty, new Binding("ExpenseTrend"));
            var categoryChart = new ReportBarChartView();
            categoryChart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("CategoryChart"));
            pageStack.Children.Add(CreateChartRow(
                CreateChartCard(0, AppResources.ExpenseTracker_ExpensesOverTime, trendChart),
                CreateChartCard(1, AppResources.ExpenseTracker_ExpensesByCategory, categoryChart, CreateDrillLegend("CategoryChart", "Category"))));

            var vendorChart = new ReportBarChartView();
            vendorChart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("VendorChart"));
            var paymentChart = new ReportBarChartView();
            paymentChart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("PaymentChart"));
            pageStack.Children.Add(CreateChartRow(
                CreateChartCard(0, AppResources.ExpenseTracker_ExpensesByVendor, vendorChart, CreateDrillLegend("VendorChart", "Vendor")),
                CreateChartCard(1, AppResources.ExpenseTracker_PaymentMethodBreakdown, paymentChart, CreateDrillLegend("PaymentChart", "Payment"))));

            pageStack.Children.Add(CreateLedgerCard());

            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
            statusLabel.SetValue(Label.TextColorProperty, FindResource("Primary"));
            pageStack.Children.Add(statusLabel);

            scrollView.Content = pageStack;
            rootGrid.Children.Add(scrollView);

            OverlayHost = new Grid();
            var overlay = new Border { Background = new SolidColorBrush(Color.FromArgb("#88000000")) };
            overlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasOverlayPanel"));
            overlay.Padding = new Thickness(26);
            overlay.Content = OverlayHost;
            rootGrid.Children.Add(overlay);

            Content = rootGrid;
        }

        /// <summary>
        /// Title and bound company name go in the star column, and the action buttons in the auto
        /// column, so the buttons keep their natural width while the text takes the rest and wraps.
        /// </summary>
        private static Border CreateHeaderCard()
        {
            // Properties set locally on an element take precedence over its style's setters, so
            // the later Padding and size assignments in these helpers win whatever the style
            // holds.
            var headerCard = new Border();
            ApplyStyle(headerCard, "UiPageHeaderCard");

            var headerGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                ColumnSpacing = 12
            };

            var titleStack = new VerticalStackLayout { Spacing = 6 };
            Grid.SetColumn(titleStack, 0);
            var titleLabel = new Label { Text = AppResources.ExpenseTracker_Title };
            ApplyStyle(titleLabel, "UiSectionTitle");
            titleStack.Children.Add(titleLabel);
            var companyLabel = new Label();
            companyLabel.SetBinding(Label.TextProperty, new Binding("Company.Name"));
            ApplyStyle(companyLabel, "UiSectionSubtitle");
            companyLabel.LineBreakMode = LineBreakMode.WordWrap;
            titleStack.Children.Add(companyLabel);
            headerGrid.Children.Add(titleStack);

            var actionStack = new HorizontalStackLayout { Spacing = 8, VerticalOptions = LayoutOptions.Start };
            Grid.SetColumn(actionStack, 1);
            actionStack.Children.Add(CreateCommandButton(AppResources.ExpenseTracker_AddExpense, "OpenAddExpenseCommand", "UiPrimaryButton"));
            actionStack.Children.Add(CreateCommandButton(AppResources.ExpenseTracker_Categories, "OpenCategoryManagerCommand", "UiGhostButton"));
            actionStack.Children.Add(CreateCommandButton(AppResources.ExpenseTracker_Vendors, "OpenVendorManagerCommand", "UiGhostButton"));
            headerGrid.Children.Add(actionStack);

            headerCard.Content = headerGrid;
            return headerCard;
        }

        /// <summary>
        /// Only the wrapping field area collapses with IsFilterPanelExpanded; the header with its
        /// toggle and the action row stay visible, so the panel can always be reopened.
        /// </summary>
        private static Border CreateFilterCard()
        {
            var filterCard = new Border();
            ApplyStyle(filterCard, "UiFormCard");
            filterCard.Padding = new Thickness(14);

            var filterStack = new VerticalStackLayout { Spacing = 10 };

            var filterHeader = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
            };
            filterHeader.Children.Add(new Label { Text = AppResources.ExpenseTracker_Filters, FontAttributes = FontAttributes.Bold });
            var toggleButton = CreateCommandButton(AppResources.ExpenseTracker_ToggleFilters, "ToggleFilterPanelCommand", "UiGhostButton");
            Grid.SetColumn(toggleButton, 1);
            filterHeader.Children.Add(toggleButton);
            filterStack.Children.Add(filterHeader);

            // FlexLayout wraps the fixed-width fields onto new lines when the card is narrower
            // than all eight fields together.
            var filterFields = new FlexLayout { Wrap = FlexWrap.Wrap };
            filterFields.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilterPanelExpanded"));
            // The date preset picker and the two date pickers bind to separate properties; this
            // view does not link them.
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_DateRange, CreateFilterPicker("DatePresets", "SelectedDatePreset")));
            var startDatePicker = new DatePicker();
            startDatePicker.SetBinding(DatePicker.DateProperty, new Binding("StartDate"));
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_StartDate, startDatePicker));
            var endDatePicker = new DatePicker();
            endDatePicker.SetBinding(DatePicker.DateProperty, new Binding("EndDate"));
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_EndDate, endDatePicker));
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_Category, CreateFilterPicker("Categories", "SelectedCategory")));
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_Vendor, CreateFilterPicker("Vendors", "SelectedVendor")));
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_ColPayment, CreateFilterPicker("PaymentMethods", "SelectedPaymentMethod")));
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_ColStore, CreateFilterPicker("StoreLocations", "SelectedStoreLocation")));
            filterFields.Children.Add(CreateFilterField(AppResources.ExpenseTracker_AccountingBasis, CreateFilterPicker("FinanceAccountingBasisChoices", "FinanceAccountingBasis")));
            filterStack.Children.Add(filterFields);

            var filterActions = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };

            // Each check option binds its box two-way by path, so the option row has no handlers
            // of its own.
            var optionsStack = new HorizontalStackLayout { Spacing = 12, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(optionsStack, 0);
            optionsStack.Children.Add(CreateCheckOption("IncludePayrollAutoExpense", AppResources.ExpenseTracker_IncludePayrollAuto));
            optionsStack.Children.Add(CreateCheckOption("IsSimpleMode", AppResources.ExpenseTracker_SimpleMode));
            optionsStack.Children.Add(CreateCheckOption("SplitEmployerTaxOnRemittance", AppResources.ExpenseTracker_SplitEmployerTaxRemittance));
            optionsStack.Children.Add(CreateCheckOption("AllocatePayrollLaborByStore", AppResources.ExpenseTracker_AllocateLaborByStore));
            filterActions.Children.Add(optionsStack);

            var refreshButton = CreateCommandButton(AppResources.Common_Refresh, "RefreshCommand", "UiGhostButton");
            Grid.SetColumn(refreshButton, 1);
            filterActions.Children.Add(refreshButton);

            // Built by hand rather than through CreateCommandButton, so it gets no style key, only
            // the default button look and its own padding.
            var applyButton = new Button { Text = AppResources.ExpenseTracker_ApplyFilters };
            Grid.SetColumn(applyButton, 2);
            applyButton.SetBinding(Button.CommandProperty, new Binding("ApplyFiltersCommand"));
            applyButton.Padding = new Thickness(14, 10);
            filterActions.Children.Add(applyButton);

            filterStack.Children.Add(filterActions);

            filterCard.Content = filterStack;
            return filterCard;
        }

        /// <summary>
        /// The two text-valued cards (largest category, top vendor) are wider at 180, use a smaller
        /// 14 font and wrap; the three numeric cards are 160 wide with an 18 font on one line.
        /// </summary>
        private static FlexLayout CreateSummaryCards()
        {
            var summaryCards = new FlexLayout { Wrap = FlexWrap.Wrap };
            summaryCards.Children.Add(CreateSummaryCard(AppResources.ExpenseTracker_TotalExpenses, "TotalExpensesDisplay", 160, 18, false));
            summaryCards.Children.Add(CreateSummaryCard(AppResources.ExpenseTracker_MonthlyBurnRate, "BurnRateDisplay", 160, 18, false));
            summaryCards.Children.Add(CreateSummaryCard(AppResources.ExpenseTracker_LargestCategory, "LargestCategoryDisplay", 180, 14, true));
            summaryCards.Children.Add(CreateSummaryCard(AppResources.ExpenseTracker_TopVendor, "TopVendorDisplay", 180, 14, true));
            summaryCards.Children.Add(CreateSummaryCard(AppResources.ExpenseTracker_AverageDailyExpense, "AverageDailyExpenseDisplay", 160, 18, false));
            return summaryCards;
        }

        /// <summary>
        /// Height is fixed at 90, so a wrapped value longer than the card allows is clipped rather
        /// than growing the card.
        /// </summary>
        private static Border CreateSummaryCard(string caption, string valuePath, double width, double valueFontSize, bool wrapValue)
        {
            var card = new Border();
            ApplyStyle(card, "UiFormCard");
            card.Padding = new Thickness(12);
            card.WidthRequest = width;
            card.HeightRequest = 90;

            var captionLabel = new Label { Text = caption };
            ApplyStyle(captionLabel, "UiSectionSubtitle");

            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, new Binding(valuePath));
            valueLabel.FontAttributes = FontAttributes.Bold;
            valueLabel.FontSize = valueFontSize;
            if (wrapValue)
            {
                valueLabel.LineBreakMode = LineBreakMode.WordWrap;
            }

            card.Content = new VerticalStackLayout { Spacing = 4, Children = { captionLabel, valueLabel } };
            return card;
        }

        /// <summary>
        /// Both cards must already carry column 0 and 1; this grid does not assign columns, so two
        /// cards on the same column would overlap.
        /// </summary>
        private static Grid CreateChartRow(Border leftCard, Border rightCard)
        {
            var chartRow = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
                ColumnSpacing = 10
            };
            chartRow.Children.Add(leftCard);
            chartRow.Children.Add(rightCard);
            return chartRow;
        }

        /// <summary>
        /// column must be 0 or 1 to match the two star columns of CreateChartRow. A legend, when
        /// given, goes under the chart.
        /// </summary>
        private static Border CreateChartCard(int column, string title, View chart, View? legend = null)
        {
            // The column is attached to the card itself so CreateChartRow can add it without
            // further setup.
            var card = new Border();
            Grid.SetColumn(card, column);
            ApplyStyle(card, "UiFormCard");
            card.Padding = new Thickness(12);

            var titleLabel = new Label { Text = title, FontAttributes = FontAttributes.Bold };
            card.Content = new VerticalStackLayout { Spacing = 8, Children = { titleLabel, chart } };
            // The cast holds because Content was set to a VerticalStackLayout just above.
            if (legend != null)
            {
                ((VerticalStackLayout)card.Content).Children.Add(legend);
            }
            return card;
        }

        /// <summary>
        /// One button a chart segment, named by its label; a press drills into that segment's
        /// expenses.
        /// </summary>
        private FlexLayout CreateDrillLegend(string itemsPath, string drillPrefix)
        {
            // Items come from the same collection the chart next to it is bound to, so legend
            // buttons follow that chart's data.
            var legend = new FlexLayout { Wrap = FlexWrap.Wrap };
            legend.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(itemsPath));
            // The template runs once per item, and each button's own BindingContext is that item.
            BindableLayout.SetItemTemplate(legend, new DataTemplate(() =>
            {
                var button = new Button { Padding = new Thickness(10, 6), Margin = new Thickness(0, 0, 8, 8) };
                ApplyStyle(button, "UiGhostButton");
                button.SetBinding(Button.TextProperty, new Binding("Label"));
                // The item has no command of its own, so the binding walks from PageRoot to its
                // BindingContext; PageRoot is read when each button is built, which happens after
                // InitializeComponent has assigned it.
                button.SetBinding(Button.CommandProperty, new Binding("BindingContext.DrillDownCommand", source: PageRoot));
                // The parameter joins the prefix and the item's Label, for example an item
                // labelled Rent in the category legend sends "Category:Rent", so one
                // DrillDownCommand can tell the three charts apart.
                button.SetBinding(Button.CommandParameterProperty, new Binding("Label", stringFormat: drillPrefix + ":{0}"));
                return button;
            }));
            return legend;
        }

        private static Border CreateLedgerCard()
        {
            var ledgerCard = new Border();
            ApplyStyle(ledgerCard, "UiFormCard");
            ledgerCard.Padding = new Thickness(12);

            var ledgerStack = new VerticalStackLayout { Spacing = 8 };
            ledgerStack.Children.Add(new Label { Text = AppResources.ExpenseTracker_LedgerEntries, FontAttributes = FontAttributes.Bold });

            // MaximumHeightRequest caps the list at 340, so long ledgers scroll inside the card
            // instead of stretching the page.
            var ledgerView = new CollectionView();
            ledgerView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("LedgerRows"));
            ledgerView.MaximumHeightRequest = 340;
            // CreateLedgerRow is passed as the factory, so a fresh row grid is built for each
            // displayed item.
            ledgerView.ItemTemplate = new DataTemplate(CreateLedgerRow);
            ledgerStack.Children.Add(ledgerView);

            ledgerCard.Content = ledgerStack;
            return ledgerCard;
        }

        /// <summary>
        /// Seven fixed columns total 660 units plus 42 of spacing between the eight columns;
        /// Description takes whatever width is left in the star column.
        /// </summary>
        private static object CreateLedgerRow()
        {
            var rowGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(90, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(90, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(90, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(90, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute))
                },
                Padding = new Thickness(0, 6),
                ColumnSpacing = 6
            };

            // Each cell's column index must match its position in ColumnDefinitions above; Date is
            // shown as year-month-day.
            rowGrid.Children.Add(CreateLedgerCell(0, new Binding("Date", stringFormat: "{0:yyyy-MM-dd}"), false));
            rowGrid.Children.Add(CreateLedgerCell(1, new Binding("Vendor"), true));
            rowGrid.Children.Add(CreateLedgerCell(2, new Binding("Category"), true));
            rowGrid.Children.Add(CreateLedgerCell(3, new Binding("Description"), true));
            // If AppNumberFormatConverter is missing or is not an IValueConverter, the cast gives
            // null and the amount binds without a converter.
            rowGrid.Children.Add(CreateLedgerCell(4, new Binding("Amount", converter: FindResource("AppNumberFormatConverter") as IValueConverter, converterParameter: "{0:N2}"), false));
            rowGrid.Children.Add(CreateLedgerCell(5, new Binding("PaymentMethod"), false));
            rowGrid.Children.Add(CreateLedgerCell(6, new Binding("StoreLocation"), false));
            rowGrid.Children.Add(CreateLedgerCell(7, new Binding("RunningBalance", converter: FindResource("AppNumberFormatConverter") as IValueConverter, converterParameter: "{0:N2}"), false));

            return rowGrid;
        }

        /// <summary>
        /// Only the free-text columns truncate with an ellipsis; the others keep the label's
        /// default line breaking.
        /// </summary>
        private static Label CreateLedgerCell(int column, BindingBase binding, bool truncate)
        {
            var cell = new Label();
            Grid.SetColumn(cell, column);
            cell.SetBinding(Label.TextProperty, binding);
            if (truncate)
            {
                cell.LineBreakMode = LineBreakMode.TailTruncation;
            }
            // A dynamic resource keeps the font size tied to the resource key, so replacing
            // UiFontSizeCaption later resizes existing cells.
            cell.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
            return cell;
        }

        /// <summary>
        /// The right and bottom padding serve as the gap between fields in the wrapping FlexLayout,
        /// which has no spacing setting of its own.
        /// </summary>
        private static VerticalStackLayout CreateFilterField(string caption, View input)
        {
            var fieldStack = new VerticalStackLayout
            {
                WidthRequest = 140,
                Spacing = 4,
                Padding = new Thickness(0, 0, 8, 8)
            };

            var captionLabel = new Label { Text = caption };
            ApplyStyle(captionLabel, "UiFieldLabel");
            fieldStack.Children.Add(captionLabel);

            var inputShell = new Border();
            ApplyStyle(inputShell, "UiInputShell");
            inputShell.Content = input;
            fieldStack.Children.Add(inputShell);

            return fieldStack;
        }

        /// <summary>
        /// Both paths bind by default mode; choosing an item writes it back to the selected
        /// property, and the filters take effect only when the bound commands run.
        /// </summary>
        private static Picker CreateFilterPicker(string itemsPath, string selectedPath)
        {
            var picker = new Picker();
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
            return picker;
        }

        private static HorizontalStackLayout CreateCheckOption(string checkedPath, string caption)
        {
            var optionStack = new HorizontalStackLayout { Spacing = 8 };
            var checkBox = new CheckBox();
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(checkedPath));
            optionStack.Children.Add(checkBox);
            optionStack.Children.Add(new Label { Text = caption, VerticalOptions = LayoutOptions.Center });
            return optionStack;
        }

        /// <summary>
        /// The style is applied after the command binding; order has no effect here because the two
        /// set different properties.
        /// </summary>
        private static Button CreateCommandButton(string text, string commandPath, string styleKey)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            ApplyStyle(button, styleKey);
            return button;
        }

        /// <summary>
        /// When the key is absent, FindResource returns null and the element falls back to having
        /// no explicit style.
        /// </summary>
        private static void ApplyStyle(VisualElement element, string key)
        {
            element.SetValue(VisualElement.StyleProperty, FindResource(key));
        }

        /// <summary>
        /// Returns null when there is no current Application or the key is not found; TryGetValue
        /// also searches merged resource dictionaries.
        /// </summary>
        private static object? FindResource(string key)
        {
            var resources = Application.Current?.Resources;
            return resources != null && resources.TryGetValue(key, out var value) ? value : null;
        }
    }
}
