/*
 * Builds the profit-and-loss report screen in code: a header with a back command, a filter card,
 * summary cards, four charts, a statement with section rows, store and vendor breakdowns, a status
 * line and a detail overlay. Every value and command binds by property name to the binding
 * context, so the view holds no report logic. Styles and the number converter come from
 * FindStaticResource. A grid with one cell stacks the overlay over the scroll view, and the
 * overlay shows only while HasDetailOverlay is true.
 */
#pragma warning disable CS0436
#nullable disable
using zendeDex.Resources.Strings;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace zendeDex.Views.Maui.Modules.Reports
{
    public partial class ProfitAndLossReportModuleView : global::zendeDex.Ui.MacSafeContentView
    {
        /// <summary>
        /// Assigned this view itself, so PageRoot and this are the same object.
        /// </summary>
        private global::zendeDex.Ui.MacSafeContentView PageRoot;

        /// <summary>
        /// Created empty inside the overlay border and registered by name, so other code can find
        /// it and fill it.
        /// </summary>
        private Grid DetailHost;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PageRoot")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("DetailHost")]
        private void InitializeComponent()
        {
            var nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this)
                ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
            global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("PageRoot", this);
            if (StyleId == null)
            {
                StyleId = "PageRoot";
            }

            var detailHost = new Grid();
            nameScope.RegisterName("DetailHost", detailHost);
            if (detailHost.StyleId == null)
            {
                detailHost.StyleId = "DetailHost";
            }

            PageRoot = this;
            DetailHost = detailHost;

            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            var page = new VerticalStackLayout
            {
                Style = FindStaticResource("UiPageScrollStack") as Style
            };

            // Header
            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 12
            };

            var titleStack = new VerticalStackLayout { Spacing = 4 };
            titleStack.Children.Add(new Label
            {
                Text = AppResources.ProfitLoss_Title,
                Style = FindStaticResource("UiSectionTitle") as Style
            });
            titleStack.Children.Add(new Label
            {
                Text = AppResources.ProfitLoss_Subtitle,
                Style = FindStaticResource("UiSectionSubtitle") as Style,
                LineBreakMode = LineBreakMode.WordWrap
            });
            header.Add(titleStack, 0);

            var backButton = new Button
            {
                Text = AppResources.ReportViewer_BackToReportCenter,
                Style = FindStaticResource("UiGhostButton") as Style,
                VerticalOptions = LayoutOptions.Start
            };
            backButton.SetBinding(Button.CommandProperty, new Binding("BackCommand"));
            header.Add(backButton, 1);
            page.Children.Add(header);

            // Filters
            var filterStack = new VerticalStackLayout { Spacing = 10 };
            filterStack.Children.Add(new Label
            {
                Text = AppResources.Common_Filters,
                FontAttributes = FontAttributes.Bold
            });

            var filterFields = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                AlignItems = FlexAlignItems.End
            };

            filterFields.Children.Add(CreateFilterField(AppResources.Common_Preset, CreateBoundPicker("DatePresets", "SelectedDatePreset")));

            var startDatePicker = new DatePicker();
            startDatePicker.SetBinding(DatePicker.DateProperty, new Binding("StartDate"));
            filterFields.Children.Add(CreateFilterField(AppResources.ReportCenter_Start, startDatePicker));

            var endDatePicker = new DatePicker();
            endDatePicker.SetBinding(DatePicker.DateProperty, new Binding("EndDate"));
            filterFields.Children.Add(CreateFilterField(AppResources.ReportCenter_End, endDatePicker));

            filterFields.Children.Add(CreateFilterField(AppResources.ReportCenter_Store, CreateBoundPicker("Stores", "SelectedStore")));
            filterFields.Children.Add(CreateFilterField(AppResources.ProfitLoss_CategoryType, CreateBoundPicker("CategoryTypes", "SelectedCategoryType")));
            filterFields.Children.Add(CreateFilterField(AppResources.ProfitLoss_Vendor, CreateBoundPicker("Vendors", "SelectedVendor")));
            filterFields.Children.Add(CreateFilterField(AppResources.ProfitLoss_PaymentMethod, CreateBoundPicker("PaymentMethods", "SelectedPaymentMethod")));
            filterStack.Children.Add(filterFields);

            var filterActions = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };

            var unpaidBillsRow = new HorizontalStackLayout
            {
                Spacing = 8,
                VerticalOptions = LayoutOptions.Center
            };
            var includeUnpaidBills = new CheckBox();
            includeUnpaidBills.SetBinding(CheckBox.IsCheckedProperty, new Binding("IncludeUnpaidBills"));
            unpaidBillsRow.Children.Add(includeUnpaidBills);
            unpaidBillsRow.Children.Add(new Label
            {
                Text = AppResources.ProfitLoss_IncludeUnpaidBills,
                VerticalOptions = LayoutOptions.Center
            });
            filterActions.Add(unpaidBillsRow, 0);

            var applyButton = new Button
            {
                Text = AppResources.Common_ApplyFilters,
                Padding = new Thickness(14, 10)
            };
            applyButton.SetBinding(Button.CommandProperty, new Binding("ApplyFiltersCommand"));
            filterActions.Add(applyButton, 1);
            filterStack.Children.Add(filterActions);

            page.Children.Add(new Border
            {
                Style = FindStaticResource("UiFormCard") as Style,
                Padding = new Thickness(14),
                Content = filterStack
            });

            // Summary cards
            var summary = new FlexLayout { Wrap = FlexWrap.Wrap };
            summary.Children.Add(CreateSummaryCard(AppResources.ProfitLoss_TotalIncome, "TotalIncomeDisplay"));
            summary.Children.Add(CreateSummaryCard(AppResources.ProfitLoss_TotalExpenses, "TotalExpensesDisplay"));
            summary.Children.Add(CreateSummaryCard(AppResources.ProfitLoss_TotalBills, "TotalBillsDisplay"));
            summary.Children.Add(CreateSummaryCard(AppResources.ProfitLoss_NetProfit, "NetProfitDisplay"));
            summary.Children.Add(CreateSummaryCard(AppResources.ProfitLoss_NetMarginPercent, "NetMarginDisplay"));
            page.Children.Add(summary);

            // Charts
            var netTrendChart = new ReportLineChartView();
            netTrendChart.SetBinding(ReportLineChartView.ItemsSourceProperty, new Binding("NetTrend"));
            var incomeVsExpensesChart = new ReportBarChartView();
            incomeVsExpensesChart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("IncomeVsExpenses"));

            var firstChartRow = CreateChartRow();
            firstChartRow.Children.Add(CreateChartCard(0, AppResources.ProfitLoss_NetIncomeOverTime, netTrendChart));
            firstChartRow.Children.Add(CreateChartCard(1, AppResources.ProfitLoss_IncomeVsExpenses, incomeVsExpensesChart));
            page.Children.Add(firstChartRow);

            var billsTimelineChart = new ReportLineChartView();
            billsTimelineChart.SetBinding(ReportLineChartView.ItemsSourceProperty, new Binding("BillsTimeline"));
            var categoryContributionChart = new ReportBarChartView();
            categoryContributionChart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("CategoryContribution"));

            var secondChartRow = CreateChartRow();
            secondChartRow.Children.Add(CreateChartCard(0, AppResources.ProfitLoss_BillsDueTimeline, billsTimelineChart));
            secondChartRow.Children.Add(CreateChartCard(1, AppResources.ProfitLoss_CategoryContribution, categoryContributionChart));
            page.Children.Add(secondChartRow);

            // Statement and breakdowns
            var statementStack = new VerticalStackLayout { Spacing = 10 };
            statementStack.Children.Add(new Label
            {
                Text = AppResources.ProfitLoss_Statement,
                FontAttributes = FontAttributes.Bold
            });

            var sectionsView = new CollectionView();
            sectionsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Sections"));
            sectionsView.ItemTemplate = new DataTemplate(() =>
            {
                var sectionStack = new VerticalStackLayout { Spacing = 6 };

                var sectionName = new Label { FontAttributes = FontAttributes.Bold };
                sectionName.SetBinding(Label.TextProperty, new Binding("SectionName"));
                sectionStack.Children.Add(sectionName);

                var rowsView = new CollectionView { MaximumHeightRequest = 180 };
                rowsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Rows"));
                rowsView.ItemTemplate = new DataTemplate(() =>
                {
                    var row = new Grid
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(GridLength.Auto),
                            new ColumnDefinition(GridLength.Auto)
                        },
                        Padding = new Thickness(0, 4),
                        ColumnSpacing = 8
                    };

                    var category = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                    category.SetBinding(Label.TextProperty, new Binding("Category"));
                    row.Add(category, 0);

                    var amount = new Label();
                    amount.SetBinding(Label.TextProperty, CreateNumberBinding("Amount", "{0:N2}"));
                    row.Add(amount, 1);

                    var sourceType = new Label();
                    sourceType.SetBinding(Label.TextProperty, new Binding("SourceType"));
                    sourceType.TextColor = FindStaticResource("Gray600") as Color;
                    sourceType.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
                    row.Add(sourceType, 2);

                    return row;
                });
                sectionStack.Children.Add(rowsView);

                var subtotal = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontAttributes = FontAttributes.Bold
                };
                subtotal.SetBinding(Label.TextProperty, CreateNumberBinding("Subtotal", "Subtotal: {0:N2}"));
                sectionStack.Children.Add(subtotal);

                return new Border
                {
                    Stroke = new SolidColorBrush(Color.FromArgb("#E2E8F0")),
                    StrokeShape = new global::Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
                    Padding = new Thickness(10),
                    BackgroundColor = Color.FromArgb("#FAFCFB"),
                    Content = sectionStack
                };
            });
            statementStack.Children.Add(sectionsView);

            statementStack.Children.Add(new Label
            {
                Text = AppResources.ProfitLoss_StoreBreakdown,
                FontAttributes = FontAttributes.Bold
            });
            var storeBreakdownView = new CollectionView();
            storeBreakdownView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("StoreBreakdown"));
            storeBreakdownView.ItemTemplate = CreateBreakdownTemplate("Store", "Income", "Expenses", "Bills", "NetProfit");
            statementStack.Children.Add(storeBreakdownView);

            statementStack.Children.Add(new Label
            {
                Text = AppResources.ProfitLoss_VendorBreakdown,
                FontAttributes = FontAttributes.Bold
            });
            var vendorBreakdownView = new CollectionView();
            vendorBreakdownView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("VendorBreakdown"));
            vendorBreakdownView.ItemTemplate = CreateBreakdownTemplate("Vendor", "Expenses", "Bills", "TotalCost");
            statementStack.Children.Add(vendorBreakdownView);

            page.Children.Add(new Border
            {
                Style = FindStaticResource("UiFormCard") as Style,
                Padding = new Thickness(12),
                Content = statementStack
            });

            // Status
            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
            statusLabel.TextColor = FindStaticResource("Primary") as Color;
            page.Children.Add(statusLabel);

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = page
            };

            // Detail overlay
            var detailOverlay = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb("#88000000")),
                Padding = new Thickness(26),
                Content = detailHost
            };
            detailOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDetailOverlay"));

            var rootGrid = new Grid();
            rootGrid.Children.Add(scrollView);
            rootGrid.Children.Add(detailOverlay);

            Content = rootGrid;
        }

        private object FindStaticResource(string key)
        {
            // A key defined on this view wins over the application's key of the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
            {
                return value;
            }

            // Callers cast with "as", so a missing key, or a value of the wrong type, leaves the
            // style or color null and the control keeps its defaults.
            return null;
        }

        private Binding CreateNumberBinding(string path, string format)
        {
            // If AppNumberFormatConverter is not found, the binding has no converter, so the raw
            // value is shown and the format string goes unused.
            return new Binding(
                path,
                converter: FindStaticResource("AppNumberFormatConverter") as IValueConverter,
                converterParameter: format);
        }

        private static Picker CreateBoundPicker(string itemsPath, string selectedPath)
        {
            var picker = new Picker();
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
            return picker;
        }

        private View CreateFilterField(string caption, View input)
        {
            // The fixed width and the right and bottom padding keep the gaps between fields when
            // the FlexLayout wraps them onto new rows.
            var field = new VerticalStackLayout
            {
                WidthRequest = 140,
                Spacing = 4,
                Padding = new Thickness(0, 0, 8, 8)
            };
            field.Children.Add(new Label
            {
                Text = caption,
                Style = FindStaticResource("UiFieldLabel") as Style
            });
            field.Children.Add(new Border
            {
                Style = FindStaticResource("UiInputShell") as Style,
                Content = input
            });
            return field;
        }

        private View CreateSummaryCard(string caption, string valuePath)
        {
            var stack = new VerticalStackLayout { Spacing = 4 };
            stack.Children.Add(new Label
            {
                Text = caption,
                Style = FindStaticResource("UiSectionSubtitle") as Style
            });

            var value = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };
            value.SetBinding(Label.TextProperty, new Binding(valuePath));
            stack.Children.Add(value);

            // The fixed 160 by 90 size makes the wrapping FlexLayout lay the five cards out as
            // equal tiles.
            return new Border
            {
                Style = FindStaticResource("UiFormCard") as Style,
                Padding = new Thickness(12),
                WidthRequest = 160,
                HeightRequest = 90,
                Content = stack
            };
        }

        private static Grid CreateChartRow()
        {
            // Two star columns split the row width evenly, and each card picks its column in
            // CreateChartCard.
            return new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 10
            };
        }

        private View CreateChartCard(int column, string caption, View chart)
        {
            var stack = new VerticalStackLayout { Spacing = 8 };
            stack.Children.Add(new Label
            {
                Text = caption,
                FontAttributes = FontAttributes.Bold
            });
            stack.Children.Add(chart);

            var card = new Border
            {
                Style = FindStaticResource("UiFormCard") as Style,
                Padding = new Thickness(12),
                Content = stack
            };
            // The column is set on the card here because the caller adds it through Children.Add,
            // which does not take a column.
            Grid.SetColumn(card, column);
            return card;
        }

        private DataTemplate CreateBreakdownTemplate(string namePath, params string[] amountPaths)
        {
            // The factory runs for each item container, so every row gets fresh labels, and the
            // captured amountPaths gives each row the same columns.
            return new DataTemplate(() =>
            {
                var row = new Grid
                {
                    Padding = new Thickness(0, 6),
                    ColumnSpacing = 6
                };
                // One star column holds the name, then one auto column per amount. The vendor call
                // passes three paths, which gives four columns: Vendor, then Expenses, Bills and
                // TotalCost in columns 1 to 3.
                row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                foreach (var _ in amountPaths)
                {
                    row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                }

                var name = new Label { FontAttributes = FontAttributes.Bold };
                name.SetBinding(Label.TextProperty, new Binding(namePath));
                row.Add(name, 0);

                for (int i = 0; i < amountPaths.Length; i++)
                {
                    var amount = new Label();
                    amount.SetBinding(Label.TextProperty, CreateNumberBinding(amountPaths[i], "{0:N2}"));
                    // The amount index is offset by one because column 0 holds the name.
                    row.Add(amount, i + 1);
                }

                return row;
            });
        }
    }
}
