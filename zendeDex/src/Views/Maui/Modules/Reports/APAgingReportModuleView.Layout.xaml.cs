/*
 * Builds the whole visual tree of the AP aging report in code: a scrolling page with a header, a
 * filter card, summary cards, a bucket chart and summary, a vendor list and a status line, with a
 * dimmed overlay that holds DetailHost on top. Every data-driven element binds by property path to
 * the inherited BindingContext, so the view itself reads no data. Styles, colors and the number
 * converter are found by key through FindResource, which checks local resources first, then
 * application resources, and returns null if the key is in neither. All detail buttons pass a
 * string to OpenDetailCommand: "All", "Bucket:" plus a bucket name, or "Vendor:" plus a vendor
 * name.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class APAgingReportModuleView : MacSafeContentView
{
    /// <summary>
    /// Refers to the view itself and is assigned at the start of InitializeComponent.
    /// </summary>
    private MacSafeContentView PageRoot;

    /// <summary>
    /// Empty grid that InitializeComponent makes the overlay's content, so anything placed in it
    /// shows only while HasDetailOverlay is true; it is null until InitializeComponent runs.
    /// </summary>
    private Grid DetailHost;

    private const string CaptionFontSizeKey = "UiFontSizeCaption";
    /// <summary>
    /// Key of the converter that formats every amount binding, looked up once per binding by
    /// CreateAmountBinding.
    /// </summary>
    private const string NumberFormatConverterKey = "AppNumberFormatConverter";
    /// <summary>
    /// Sent as the converter parameter on every amount binding; the text that appears depends on
    /// the converter found under NumberFormatConverterKey.
    /// </summary>
    private const string AmountFormat = "{0:N2}";

    /// <summary>
    /// Puts the scroll view and the overlay in the same cell of a single-cell root grid, and
    /// because the overlay is added second it draws over the page. The overlay's translucent
    /// backdrop and 26-unit padding frame DetailHost, and its visibility follows HasDetailOverlay.
    /// The status label's color is read once through FindResource, so a later change to "Primary"
    /// does not reach it.
    /// </summary>
    private void InitializeComponent()
    {
        PageRoot = this;
        DetailHost = new Grid();

        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;

        var page = new VerticalStackLayout();
        ApplyStyle(page, "UiPageScrollStack");

        page.Children.Add(BuildHeader());
        page.Children.Add(BuildFilters());
        page.Children.Add(BuildSummaryCards());
        page.Children.Add(BuildBucketSection());
        page.Children.Add(BuildVendorSection());

        var statusLabel = new Label();
        statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
        statusLabel.SetValue(Label.TextColorProperty, FindResource("Primary"));
        page.Children.Add(statusLabel);

        var scrollView = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            Content = page
        };

        var overlay = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb("#88000000")),
            Padding = new Thickness(26),
            Content = DetailHost
        };
        overlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDetailOverlay"));

        var root = new Grid();
        root.Children.Add(scrollView);
        root.Children.Add(overlay);
        Content = root;
    }

    /// <summary>
    /// Title and subtitle sit in a star column that takes the spare width, and the back button sits
    /// in an auto column sized to its text.
    /// </summary>
    private View BuildHeader()
    {
        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 12
        };

        var titles = new VerticalStackLayout { Spacing = 4 };
        var title = new Label { Text = AppResources.APAging_Title };
        ApplyStyle(title, "UiSectionTitle");
        titles.Children.Add(title);
        var subtitle = new Label { Text = AppResources.APAging_Subtitle, LineBreakMode = LineBreakMode.WordWrap };
        ApplyStyle(subtitle, "UiSectionSubtitle");
        titles.Children.Add(subtitle);
        header.Add(titles, 0);

        // Start alignment keeps the button at the top when the subtitle wraps onto several lines.
        var backButton = new Button
        {
            Text = AppResources.ReportViewer_BackToReportCenter,
            VerticalOptions = LayoutOptions.Start
        };
        backButton.SetBinding(Button.CommandProperty, new Binding("BackCommand"));
        ApplyStyle(backButton, "UiGhostButton");
        header.Add(backButton, 1);

        return header;
    }

    /// <summary>
    /// The wrapping FlexLayout lets the fixed-width fields flow onto new rows on narrow widths.
    /// Picker.SelectedItem and DatePicker.Date bind two-way by default, so edits reach the bound
    /// properties at once, and ApplyFiltersCommand runs separately when the button is pressed.
    /// </summary>
    private View BuildFilters()
    {
        var card = new Border { Padding = new Thickness(14) };
        ApplyStyle(card, "UiFormCard");

        var stack = new VerticalStackLayout { Spacing = 10 };
        stack.Children.Add(new Label { Text = AppResources.Common_Filters, FontAttributes = FontAttributes.Bold });

        var fields = new FlexLayout { Wrap = FlexWrap.Wrap };
        fields.Children.Add(BuildPickerField(AppResources.Common_Preset, "DatePresets", "SelectedDatePreset"));
        fields.Children.Add(BuildDateField(AppResources.ReportCenter_Start, "StartDate"));
        fields.Children.Add(BuildDateField(AppResources.ReportCenter_End, "EndDate"));
        fields.Children.Add(BuildPickerField(AppResources.ProfitLoss_Vendor, "Vendors", "SelectedVendor"));
        fields.Children.Add(BuildPickerField(AppResources.Cashflow_Category, "Categories", "SelectedCategory"));
        fields.Children.Add(BuildPickerField(AppResources.ReportCenter_Store, "Stores", "SelectedStore"));
        fields.Children.Add(BuildPickerField(AppResources.Common_Status, "Statuses", "SelectedStatus"));
        stack.Children.Add(fields);

        var applyButton = new Button
        {
            Text = AppResources.Common_ApplyFilters,
            HorizontalOptions = LayoutOptions.End,
            Padding = new Thickness(14, 10)
        };
        applyButton.SetBinding(Button.CommandProperty, new Binding("ApplyFiltersCommand"));
        stack.Children.Add(applyButton);

        card.Content = stack;
        return card;
    }

    /// <summary>
    /// The picker's items come from itemsPath and its selection from selectedPath, for example
    /// "Vendors" and "SelectedVendor".
    /// </summary>
    private View BuildPickerField(string caption, string itemsPath, string selectedPath)
    {
        var picker = new Picker();
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
        picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
        return BuildFilterField(caption, picker);
    }

    private View BuildDateField(string caption, string datePath)
    {
        var datePicker = new DatePicker();
        datePicker.SetBinding(DatePicker.DateProperty, new Binding(datePath));
        return BuildFilterField(caption, datePicker);
    }

    /// <summary>
    /// FlexLayout has no spacing property, so the 8-unit right and bottom padding on each 140-wide
    /// field makes the gaps between fields once they wrap.
    /// </summary>
    private View BuildFilterField(string caption, View input)
    {
        var field = new VerticalStackLayout
        {
            WidthRequest = 140,
            Spacing = 4,
            Padding = new Thickness(0, 0, 8, 8)
        };

        var label = new Label { Text = caption };
        ApplyStyle(label, "UiFieldLabel");
        field.Children.Add(label);

        var shell = new Border { Content = input };
        ApplyStyle(shell, "UiInputShell");
        field.Children.Add(shell);

        return field;
    }

    /// <summary>
    /// Five fixed-width cards wrap as a group; the largest-vendor card is 180 wide and lets its
    /// value wrap, while the rest are 160 wide with an 18-point value.
    /// </summary>
    private View BuildSummaryCards()
    {
        var cards = new FlexLayout { Wrap = FlexWrap.Wrap };
        cards.Children.Add(BuildSummaryCard(AppResources.APAging_TotalOutstanding, "TotalOutstandingDisplay", 160, false));
        cards.Children.Add(BuildSummaryCard(AppResources.APAging_TotalOverdue, "TotalOverdueDisplay", 160, false));
        cards.Children.Add(BuildSummaryCard(AppResources.APAging_LargestVendorBalance, "LargestVendorDisplay", 180, true));
        cards.Children.Add(BuildSummaryCard(AppResources.APAging_BillsOver90Days, "BillsOver90Display", 160, false));
        cards.Children.Add(BuildSummaryCard(AppResources.APAging_AverageDaysOutstanding, "AvgDaysDisplay", 160, false));
        return cards;
    }

    /// <summary>
    /// The fixed height of 90 keeps the cards in a row level. When wrapValue is true, the value
    /// keeps the default font size and wraps; when it is false, the value gets size 18 and the
    /// default line breaking.
    /// </summary>
    private View BuildSummaryCard(string caption, string valuePath, double width, bool wrapValue)
    {
        var card = new Border
        {
            Padding = new Thickness(12),
            WidthRequest = width,
            HeightRequest = 90
        };
        ApplyStyle(card, "UiFormCard");

        var stack = new VerticalStackLayout { Spacing = 4 };
        var captionLabel = new Label { Text = caption };
        ApplyStyle(captionLabel, "UiSectionSubtitle");
        stack.Children.Add(captionLabel);

        var valueLabel = new Label { FontAttributes = FontAttributes.Bold };
        valueLabel.SetBinding(Label.TextProperty, new Binding(valuePath));
        if (wrapValue)
        {
            valueLabel.LineBreakMode = LineBreakMode.WordWrap;
        }
        else
        {
            valueLabel.FontSize = 18;
        }
        stack.Children.Add(valueLabel);

        card.Content = stack;
        return card;
    }

    /// <summary>
    /// Two equal star columns split the width between the bucket chart on the left and the bucket
    /// summary with its detail buttons on the right.
    /// </summary>
    private View BuildBucketSection()
    {
        var section = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 10
        };

        var chartCard = new Border { Padding = new Thickness(12) };
        ApplyStyle(chartCard, "UiFormCard");
        var chartStack = new VerticalStackLayout { Spacing = 8 };
        chartStack.Children.Add(new Label { Text = AppResources.APAging_BucketBalance, FontAttributes = FontAttributes.Bold });
        var chart = new ReportBarChartView();
        chart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("BucketChart"));
        chartStack.Children.Add(chart);
        chartCard.Content = chartStack;
        section.Add(chartCard, 0);

        var summaryCard = new Border { Padding = new Thickness(12) };
        ApplyStyle(summaryCard, "UiFormCard");
        var summaryStack = new VerticalStackLayout { Spacing = 8 };

        var summaryHeader = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        summaryHeader.Add(new Label { Text = AppResources.APAging_BucketSummary, FontAttributes = FontAttributes.Bold }, 0);
        // "All" is the parameter for the unfiltered detail view.
        summaryHeader.Add(CreateDetailButton(AppResources.APAging_ViewAllBills, "All"), 1);
        summaryStack.Children.Add(summaryHeader);

        var bucketList = new CollectionView { ItemTemplate = CreateBucketSummaryTemplate() };
        bucketList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("BucketSummaries"));
        summaryStack.Children.Add(bucketList);

        var bucketButtons = new FlexLayout { Wrap = FlexWrap.Wrap };
        // The parameter for this button stays "Bucket:Current (0-30)" while only its caption is
        // localized, so the value the command receives does not change with the language.
        bucketButtons.Children.Add(CreateDetailButton(AppResources.APAging_Current, "Bucket:Current (0-30)"));
        bucketButtons.Children.Add(CreateDetailButton("31-60", "Bucket:31-60"));
        bucketButtons.Children.Add(CreateDetailButton("61-90", "Bucket:61-90"));
        bucketButtons.Children.Add(CreateDetailButton("90+", "Bucket:90+"));
        summaryStack.Children.Add(bucketButtons);

        summaryCard.Content = summaryStack;
        section.Add(summaryCard, 1);

        return section;
    }

    private View BuildVendorSection()
    {
        var card = new Border { Padding = new Thickness(12) };
        ApplyStyle(card, "UiFormCard");

        var stack = new VerticalStackLayout { Spacing = 8 };
        stack.Children.Add(new Label { Text = AppResources.APAging_ByVendor, FontAttributes = FontAttributes.Bold });

        var vendorList = new CollectionView { ItemTemplate = CreateVendorRowTemplate() };
        vendorList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("VendorRows"));
        stack.Children.Add(vendorList);

        card.Content = stack;
        return card;
    }

    /// <summary>
    /// Each button binds OpenDetailCommand from the view's inherited BindingContext and carries a
    /// fixed string parameter set when the button is built.
    /// </summary>
    private Button CreateDetailButton(string text, string parameter)
    {
        var button = new Button { Text = text, CommandParameter = parameter };
        button.SetBinding(Button.CommandProperty, new Binding("OpenDetailCommand"));
        ApplyStyle(button, "UiGhostButton");
        return button;
    }

    /// <summary>
    /// Each row is built per item with the item as its BindingContext. It shows the bucket label,
    /// the bill count and the balance, and the balance goes through the shared amount converter.
    /// </summary>
    private DataTemplate CreateBucketSummaryTemplate() => new DataTemplate(() =>
    {
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            Padding = new Thickness(0, 6),
            ColumnSpacing = 8
        };

        var bucketLabel = new Label();
        bucketLabel.SetBinding(Label.TextProperty, new Binding("BucketLabel"));
        row.Add(bucketLabel, 0);

        var countLabel = new Label();
        countLabel.SetBinding(Label.TextProperty, new Binding("BillCount"));
        row.Add(countLabel, 1);

        var balanceLabel = new Label();
        balanceLabel.SetBinding(Label.TextProperty, CreateAmountBinding("TotalBalance"));
        row.Add(balanceLabel, 2);

        return row;
    });

    /// <summary>
    /// Each vendor item becomes a bordered card with a header of name and View button, a row of
    /// five amounts, and a store line under them.
    /// </summary>
    private DataTemplate CreateVendorRowTemplate() => new DataTemplate(() =>
    {
        var card = new Border
        {
            Stroke = new SolidColorBrush(Color.FromArgb("#E2E8F0")),
            Padding = new Thickness(8),
            StrokeShape = new RoundRectangle { CornerRadius = 6 }
        };

        var stack = new VerticalStackLayout { Spacing = 4 };

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var vendorLabel = new Label { FontAttributes = FontAttributes.Bold };
        vendorLabel.SetBinding(Label.TextProperty, new Binding("Vendor"));
        header.Add(vendorLabel, 0);

        var viewButton = new Button { Text = AppResources.Common_View };
        ApplyStyle(viewButton, "UiGhostButton");
        // Inside the template the BindingContext is the row item, so the page-level command is
        // reached with this view as the binding source and the path
        // BindingContext.OpenDetailCommand.
        viewButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenDetailCommand", source: this));
        // The vendor name is wrapped by the format, so a vendor named "V1" sends "Vendor:V1" as
        // the parameter.
        viewButton.SetBinding(Button.CommandParameterProperty, new Binding("Vendor", stringFormat: "Vendor:{0}"));
        header.Add(viewButton, 1);

        stack.Children.Add(header);

        // Five equal columns hold the four age buckets in order, with the total in bold in the
        // last column.
        var amounts = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 4
        };
        amounts.Add(CreateAmountLabel("Current0To30", false), 0);
        amounts.Add(CreateAmountLabel("Days31To60", false), 1);
        amounts.Add(CreateAmountLabel("Days61To90", false), 2);
        amounts.Add(CreateAmountLabel("Days90Plus", false), 3);
        amounts.Add(CreateAmountLabel("TotalBalance", true), 4);
        stack.Children.Add(amounts);

        var storeLabel = new Label();
        storeLabel.SetBinding(Label.TextProperty, new Binding("StoreLocation"));
        // The color is read once when the row is built, while the font size on the next line is a
        // dynamic resource and updates if CaptionFontSizeKey changes later.
        storeLabel.SetValue(Label.TextColorProperty, FindResource("Gray600"));
        storeLabel.SetDynamicResource(Label.FontSizeProperty, CaptionFontSizeKey);
        stack.Children.Add(storeLabel);

        card.Content = stack;
        return card;
    });

    /// <summary>
    /// Amount labels share the converter-based binding and the dynamic caption font size, and only
    /// the bold flag differs, which the total column uses.
    /// </summary>
    private Label CreateAmountLabel(string path, bool bold)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, CreateAmountBinding(path));
        if (bold)
        {
            label.FontAttributes = FontAttributes.Bold;
        }
        label.SetDynamicResource(Label.FontSizeProperty, CaptionFontSizeKey);
        return label;
    }

    /// <summary>
    /// When nothing under NumberFormatConverterKey is an IValueConverter, the cast gives null, the
    /// binding runs with no converter, and the raw value shows with no formatting.
    /// </summary>
    private Binding CreateAmountBinding(string path) =>
        new Binding(path,
            converter: FindResource(NumberFormatConverterKey) as IValueConverter,
            converterParameter: AmountFormat);

    /// <summary>
    /// A missing key makes FindResource return null, so the element's Style is set to null instead
    /// of to the named style.
    /// </summary>
    private void ApplyStyle(VisualElement element, string key) =>
        element.SetValue(VisualElement.StyleProperty, FindResource(key));

    /// <summary>
    /// Looks in this view's own Resources, then in the application's resources. Resource
    /// dictionaries of parent elements in between are not searched. Returns null when there is no
    /// current application or neither dictionary holds the key.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var local))
        {
            return local;
        }

        var application = Application.Current;
        if (application != null && application.Resources.TryGetValue(key, out var shared))
        {
            return shared;
        }

        return null;
    }
}
