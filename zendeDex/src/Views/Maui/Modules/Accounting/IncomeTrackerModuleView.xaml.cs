/*
 * Builds the income tracker page in code, with no XAML: a scrolling stack of header, filter,
 * comparison, stat, chart and breakdown cards, and a dimmed overlay layered above it. Every value,
 * list and command is bound by string path against the inherited BindingContext, so the page only
 * works with a view model that exposes those names. Static factory helpers each return one
 * finished card or control. The breakdown rows are the exception: they bind back to the page to
 * reach its commands. Styles and the number converter come from application resources, and
 * anything that cannot be found falls back to null.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using zendeDex.Views.Maui.Modules.Reports;
using Microsoft.Maui.Layouts;

namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class IncomeTrackerModuleView : MacSafeContentView
{
    public IncomeTrackerModuleView()
    {
        // The tree must exist before the overlay behavior is created, because OverlayHost is
        // assigned inside InitializeComponent and would be null here otherwise.
        InitializeComponent();
        // No field keeps the behavior. The selector returns the overlay panel view model only when
        // the context is an IncomeTrackerViewModel whose HasOverlayPanel is true; any other
        // context gives null.
        _ = new ReportDetailOverlayBehavior(
            OverlayHost,
            this,
            ctx => ctx is ViewModels.Income.IncomeTrackerViewModel vm && vm.HasOverlayPanel
                ? vm.OverlayPanelViewModel
                : null);
    }

    /// <summary>
    /// Set to this so that item-template rows, whose BindingContext is their row item, can bind
    /// through the page to the page's own view model.
    /// </summary>
    private MacSafeContentView PageRoot;

    /// <summary>
    /// Filled by ReportDetailOverlayBehavior with the detail panel; it sits inside the dimmed
    /// overlay border.
    /// </summary>
    private Grid OverlayHost;

    private void InitializeComponent()
    {
        PageRoot = this;
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;

        var pageStack = new VerticalStackLayout { Style = LookupStyle("UiPageScrollStack") };

        pageStack.Add(CreateHeaderCard());
        pageStack.Add(CreateFilterCard());
        pageStack.Add(CreateComparisonCard());
        pageStack.Add(CreateStatCards());

        var chartRow1 = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10
        };
        var trendChart = new ReportLineChartView();
        trendChart.SetBinding(ReportLineChartView.ItemsSourceProperty, "IncomeTrend");
        chartRow1.Add(CreateChartCard(AppResources.IncomeTracker_IncomeOverTime, trendChart, 0));
        var categoryChart = new ReportBarChartView();
        categoryChart.SetBinding(ReportBarChartView.ItemsSourceProperty, "CategoryChart");
        chartRow1.Add(CreateChartCard(AppResources.IncomeTracker_IncomeByCategory, categoryChart, 1));
        pageStack.Add(chartRow1);

        var chartRow2 = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10
        };
        var storeChart = new ReportBarChartView();
        storeChart.SetBinding(ReportBarChartView.ItemsSourceProperty, "StoreChart");
        chartRow2.Add(CreateChartCard(AppResources.IncomeTracker_IncomeByStoreLocation, storeChart, 0));
        var paymentChart = new ReportBarChartView();
        paymentChart.SetBinding(ReportBarChartView.ItemsSourceProperty, "PaymentChart");
        chartRow2.Add(CreateChartCard(AppResources.IncomeTracker_IncomeByPaymentMethod, paymentChart, 1));
        pageStack.Add(chartRow2);

        var breakdownStack = new VerticalStackLayout { Spacing = 10 };
        breakdownStack.Add(new Label { Text = AppResources.IncomeTracker_BreakdownTables, FontAttributes = FontAttributes.Bold });
        AddBreakdownList(breakdownStack, AppResources.IncomeTracker_ColDate, "DailyRows", isDateRow: true, "Date");
        AddBreakdownList(breakdownStack, AppResources.IncomeTracker_ColCategory, "CategoryRows", isDateRow: false, "Category");
        AddBreakdownList(breakdownStack, AppResources.IncomeTracker_ColStore, "StoreRows", isDateRow: false, "Store");
        AddBreakdownList(breakdownStack, AppResources.IncomeTracker_ColPaymentMethod, "PaymentRows", isDateRow: false, "Payment");
        pageStack.Add(new Border
        {
            Style = LookupStyle("UiFormCard"),
            Padding = new Thickness(12),
            Content = breakdownStack
        });

        var statusLabel = new Label();
        statusLabel.SetBinding(Label.TextProperty, "StatusMessage");
        statusLabel.SetValue(Label.TextColorProperty, LookupResource("Primary"));
        pageStack.Add(statusLabel);

        var scrollView = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            Content = pageStack
        };

        OverlayHost = new Grid();
        var overlay = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb("#88000000")),
            Padding = new Thickness(26),
            Content = OverlayHost
        };
        overlay.SetBinding(IsVisibleProperty, "HasOverlayPanel");

        var rootGrid = new Grid();
        rootGrid.Add(scrollView);
        rootGrid.Add(overlay);

        Content = rootGrid;
    }

    /// <summary>
    /// The title column is Star and takes the remaining width, while the button column is Auto.
    /// Long company names therefore wrap under the title instead of pushing the buttons off the
    /// card.
    /// </summary>
    private static Border CreateHeaderCard()
    {
        var headerGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 12
        };

        var titleStack = new VerticalStackLayout { Spacing = 6 };
        Grid.SetColumn(titleStack, 0);
        titleStack.Add(new Label { Text = AppResources.IncomeTracker_Title, Style = LookupStyle("UiSectionTitle") });
        var companyLabel = new Label { Style = LookupStyle("UiSectionSubtitle"), LineBreakMode = LineBreakMode.WordWrap };
        companyLabel.SetBinding(Label.TextProperty, "Company.Name");
        titleStack.Add(companyLabel);
        headerGrid.Add(titleStack);

        var actions = new HorizontalStackLayout { Spacing = 8, VerticalOptions = LayoutOptions.Start };
        Grid.SetColumn(actions, 1);
        actions.Add(CreateButton(AppResources.IncomeTracker_AddIncome, "OpenAddIncomeCommand", "UiPrimaryButton"));
        actions.Add(CreateButton(AppResources.IncomeTracker_IncomeTypes, "OpenIncomeTypeManagerCommand", "UiGhostButton"));
        headerGrid.Add(actions);

        return new Border { Style = LookupStyle("UiPageHeaderCard"), Content = headerGrid };
    }

    private static Border CreateFilterCard()
    {
        var filterStack = new VerticalStackLayout { Spacing = 10 };

        // Only the header row stays visible when the fields below are collapsed, so the toggle
        // button is always reachable.
        var filterHeader = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        filterHeader.Add(new Label { Text = AppResources.IncomeTracker_Filters, FontAttributes = FontAttributes.Bold });
        var toggleButton = CreateButton(AppResources.IncomeTracker_ToggleFilters, "ToggleFilterPanelCommand", "UiGhostButton");
        Grid.SetColumn(toggleButton, 1);
        filterHeader.Add(toggleButton);
        filterStack.Add(filterHeader);

        // Each field is 140 wide, so the six fields wrap onto as many rows as the available width
        // requires.
        var filterFields = new FlexLayout { Wrap = FlexWrap.Wrap };
        // Binding IsVisible hides the fields but keeps the options and buttons below them visible.
        filterFields.SetBinding(IsVisibleProperty, "IsFilterPanelExpanded");
        filterFields.Add(CreateFilterField(AppResources.IncomeTracker_DateRange, CreatePicker("DatePresets", "SelectedDatePreset")));
        filterFields.Add(CreateFilterField(AppResources.IncomeTracker_StartDate, CreateDatePicker("StartDate")));
        filterFields.Add(CreateFilterField(AppResources.IncomeTracker_EndDate, CreateDatePicker("EndDate")));
        filterFields.Add(CreateFilterField(AppResources.IncomeTracker_Store, CreatePicker("Stores", "SelectedStore")));
        filterFields.Add(CreateFilterField(AppResources.IncomeTracker_CategoryPayment, CreatePicker("Categories", "SelectedCategory")));
        filterFields.Add(CreateFilterField(AppResources.IncomeTracker_ColPaymentMethod, CreatePicker("PaymentMethods", "SelectedPaymentMethod")));
        filterStack.Add(filterFields);

        var actionsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var options = new HorizontalStackLayout { Spacing = 12, VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(options, 0);
        options.Add(CreateCheckOption(AppResources.IncomeTracker_SimpleMode, "IsSimpleMode"));
        options.Add(CreateCheckOption(AppResources.IncomeTracker_DisablePaycheckFallback, "DisableIncomePaycheckFallback"));
        actionsGrid.Add(options);

        var refreshButton = CreateButton(AppResources.Common_Refresh, "RefreshCommand", "UiGhostButton");
        Grid.SetColumn(refreshButton, 1);
        actionsGrid.Add(refreshButton);

        // Unlike CreateButton, this button gets no resource style, only its own padding.
        var applyButton = new Button { Text = AppResources.IncomeTracker_ApplyFilters, Padding = new Thickness(14, 10) };
        applyButton.SetBinding(Button.CommandProperty, "ApplyFiltersCommand");
        Grid.SetColumn(applyButton, 2);
        actionsGrid.Add(applyButton);

        filterStack.Add(actionsGrid);

        return new Border
        {
            Style = LookupStyle("UiFormCard"),
            Padding = new Thickness(14),
            Content = filterStack
        };
    }

    private static Border CreateComparisonCard()
    {
        var stack = new VerticalStackLayout { Spacing = 4 };
        var summaryLabel = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap };
        summaryLabel.SetBinding(Label.TextProperty, "IncomeComparisonSummary");
        stack.Add(summaryLabel);
        stack.Add(new Label
        {
            Text = AppResources.IncomeTracker_BreakdownRowClickHint,
            Style = LookupStyle("UiSectionSubtitle"),
            LineBreakMode = LineBreakMode.WordWrap
        });

        return new Border
        {
            Style = LookupStyle("UiFormCard"),
            Padding = new Thickness(12),
            Content = stack
        };
    }

    /// <summary>
    /// Each card passes a fixed "Card:..." scope string that becomes the CommandParameter of
    /// CardDrillDownCommand. The view model tells the cards apart by these strings.
    /// </summary>
    private static FlexLayout CreateStatCards()
    {
        var cards = new FlexLayout { Wrap = FlexWrap.Wrap };
        cards.Add(CreateStatCard(AppResources.IncomeTracker_TotalIncome, "TotalIncomeDisplay", 160, 18, wrapValue: false, "Card:Total"));
        cards.Add(CreateStatCard(AppResources.IncomeTracker_AverageDailyIncome, "AverageDailyIncomeDisplay", 160, 18, wrapValue: false, "Card:Avg"));
        // The peak-day text is the one value that may be long, so this card is wider, uses a
        // smaller font and is the only one that wraps.
        cards.Add(CreateStatCard(AppResources.IncomeTracker_HighestRevenueDay, "HighestRevenueDayDisplay", 180, 14, wrapValue: true, "Card:Peak"));
        cards.Add(CreateStatCard(AppResources.IncomeTracker_IncomeGrowth, "IncomeGrowthDisplay", 160, 18, wrapValue: false, "Card:Growth"));
        cards.Add(CreateStatCard(AppResources.IncomeTracker_ProjectedMonthEnd, "ProjectedMonthEndDisplay", 160, 18, wrapValue: false, "Card:Proj"));
        return cards;
    }

    /// <summary>
    /// Height is fixed at 90 so cards in a wrapped row line up. A value longer than the space left
    /// is clipped rather than growing the card. A tap on the card opens its drill-down.
    /// </summary>
    private static Border CreateStatCard(string title, string valuePath, double width, double valueFontSize, bool wrapValue, string drillScope)
    {
        var stack = new VerticalStackLayout { Spacing = 4 };
        stack.Add(new Label { Text = title, Style = LookupStyle("UiSectionSubtitle") });
        var valueLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = valueFontSize };
        // Without wrapValue the label keeps the default line break mode.
        if (wrapValue)
        {
            valueLabel.LineBreakMode = LineBreakMode.WordWrap;
        }
        valueLabel.SetBinding(Label.TextProperty, valuePath);
        stack.Add(valueLabel);

        // The parameter is fixed here and only the command is bound, so every card invokes the
        // same command and differs only by scope.
        var tap = new TapGestureRecognizer { CommandParameter = drillScope };
        tap.SetBinding(TapGestureRecognizer.CommandProperty, "CardDrillDownCommand");
        return new Border
        {
            Style = LookupStyle("UiFormCard"),
            Padding = new Thickness(12),
            WidthRequest = width,
            HeightRequest = 90,
            Content = stack,
            GestureRecognizers = { tap }
        };
    }

    private static Border CreateChartCard(string title, View chart, int column)
    {
        var stack = new VerticalStackLayout { Spacing = 8 };
        stack.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold });
        stack.Add(chart);

        var card = new Border
        {
            Style = LookupStyle("UiFormCard"),
            Padding = new Thickness(12),
            Content = stack
        };
        // The column is set on the card rather than on the chart, because the card is the direct
        // child added to the two-column row grid.
        Grid.SetColumn(card, column);
        return card;
    }

    /// <summary>
    /// isDateRow and drillPrefix are captured by the template factory and reused for every row that
    /// the CollectionView creates.
    /// </summary>
    private void AddBreakdownList(VerticalStackLayout host, string title, string rowsPath, bool isDateRow, string drillPrefix)
    {
        host.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold });

        // MaximumHeightRequest caps each list at 180, so long breakdowns scroll within their own
        // list instead of stretching the page.
        var list = new CollectionView
        {
            MaximumHeightRequest = 180,
            ItemTemplate = new DataTemplate(() => CreateBreakdownRow(isDateRow, drillPrefix))
        };
        list.SetBinding(ItemsView.ItemsSourceProperty, rowsPath);
        host.Add(list);
    }

    /// <summary>
    /// The row's View button drills into that date, category, store or payment method.
    /// </summary>
    private Grid CreateBreakdownRow(bool isDateRow, string drillPrefix)
    {
        // The name takes the Star column. The amount and button are Auto-sized, so they stay
        // aligned on the right.
        var row = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto) },
            Padding = new Thickness(0, 4),
            ColumnSpacing = 8
        };

        var nameLabel = new Label();
        Grid.SetColumn(nameLabel, 0);
        if (isDateRow)
        {
            // Date rows show the Date member as yyyy-MM-dd. All other rows show Name, truncated at
            // the tail so that one line is kept.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:yyyy-MM-dd}"));
        }
        else
        {
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
        }
        row.Add(nameLabel);

        var amountLabel = new Label();
        Grid.SetColumn(amountLabel, 1);
        // The converter is looked up from application resources. If it is missing or is not an
        // IValueConverter, the binding has no converter and the parameter has no effect.
        amountLabel.SetBinding(Label.TextProperty, new Binding(
            "Amount",
            converter: LookupResource("AppNumberFormatConverter") as IValueConverter,
            converterParameter: "{0:N2}"));
        row.Add(amountLabel);

        var viewButton = new Button { Text = AppResources.Common_View, Style = LookupStyle("UiGhostButton"), Padding = new Thickness(10, 6) };
        Grid.SetColumn(viewButton, 2);
        // The row's own BindingContext is the item, so the command is reached through PageRoot's
        // BindingContext. Without PageRoot the path would resolve against the row item.
        viewButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChartDrillDownCommand", source: PageRoot));
        // The parameter is the prefix, a colon, then the value. For example, a category row named
        // Rent with prefix "Category" sends "Category:Rent", and date rows send "Date:" followed
        // by the yyyy-MM-dd form.
        viewButton.SetBinding(Button.CommandParameterProperty, new Binding(isDateRow ? "Date" : "Name", stringFormat: drillPrefix + (isDateRow ? ":{0:yyyy-MM-dd}" : ":{0}")));
        row.Add(viewButton);

        return row;
    }

    private static VerticalStackLayout CreateFilterField(string title, View input)
    {
        // The right and bottom padding provide the gaps between fields, because the wrapping
        // FlexLayout has no spacing of its own.
        var field = new VerticalStackLayout
        {
            WidthRequest = 140,
            Spacing = 4,
            Padding = new Thickness(0, 0, 8, 8)
        };
        field.Add(new Label { Text = title, Style = LookupStyle("UiFieldLabel") });
        // Each input is wrapped in a border styled UiInputShell, which gives pickers and date
        // pickers the same frame.
        field.Add(new Border { Style = LookupStyle("UiInputShell"), Content = input });
        return field;
    }

    private static Picker CreatePicker(string itemsPath, string selectedPath)
    {
        var picker = new Picker();
        // ItemsSource is bound before SelectedItem, so the bound selection can be matched against
        // items that are already loaded.
        picker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
        picker.SetBinding(Picker.SelectedItemProperty, selectedPath);
        return picker;
    }

    private static DatePicker CreateDatePicker(string datePath)
    {
        var picker = new DatePicker();
        picker.SetBinding(DatePicker.DateProperty, datePath);
        return picker;
    }

    private static HorizontalStackLayout CreateCheckOption(string text, string isCheckedPath)
    {
        var option = new HorizontalStackLayout { Spacing = 8 };
        var checkBox = new CheckBox();
        checkBox.SetBinding(CheckBox.IsCheckedProperty, isCheckedPath);
        option.Add(checkBox);
        option.Add(new Label { Text = text, VerticalOptions = LayoutOptions.Center });
        return option;
    }

    /// <summary>
    /// The command is bound by path, so the button stays inert until the BindingContext provides
    /// that command.
    /// </summary>
    private static Button CreateButton(string text, string commandPath, string styleKey)
    {
        var button = new Button { Text = text, Style = LookupStyle(styleKey) };
        button.SetBinding(Button.CommandProperty, commandPath);
        return button;
    }

    /// <summary>
    /// Returns null both for a missing key and for a resource that is not a Style, which leaves the
    /// control with default styling.
    /// </summary>
    private static Style? LookupStyle(string key) => LookupResource(key) as Style;

    private static object? LookupResource(string key)
    {
        // Returns null when there is no current application or when its resources lack the key.
        // Callers always receive a value or null and never an exception.
        if (Application.Current?.Resources is { } resources && resources.TryGetValue(key, out var value))
        {
            return value;
        }

        return null;
    }
}
