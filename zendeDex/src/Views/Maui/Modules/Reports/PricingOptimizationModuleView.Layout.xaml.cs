/*
 * Builds the pricing page in code: a scrolling stack of filters, metrics, a what-if simulator,
 * recommendations and charts, with a detail overlay over it shown when HasOverlay is true.
 */
#nullable disable
using zendeDex.Resources.Strings;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules.Reports
{
    public partial class PricingOptimizationModuleView : global::zendeDex.Ui.MacSafeContentView
    {
        private global::zendeDex.Ui.MacSafeContentView PageRoot;

        private Grid DetailHost;

        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PageRoot")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("DetailHost")]
        private void InitializeComponent()
        {
            var rootGrid = new Grid();
            var detailHost = new Grid();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("PageRoot", this);
            nameScope.RegisterName("DetailHost", detailHost);
            if (StyleId == null)
                StyleId = "PageRoot";
            if (detailHost.StyleId == null)
                detailHost.StyleId = "DetailHost";
            PageRoot = this;
            DetailHost = detailHost;

            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            var scrollView = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
            var pageStack = new VerticalStackLayout { Style = (Style)LookupResource("UiPageScrollStack") };

            // Header
            var headerGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                ColumnSpacing = 12
            };
            var headerText = new VerticalStackLayout { Spacing = 4 };
            Grid.SetColumn(headerText, 0);
            headerText.Children.Add(new Label
            {
                Text = AppResources.PricingOptimization_Title,
                Style = (Style)LookupResource("UiSectionTitle")
            });
            headerText.Children.Add(new Label
            {
                Text = AppResources.PricingOptimization_Subtitle,
                Style = (Style)LookupResource("UiSectionSubtitle"),
                LineBreakMode = LineBreakMode.WordWrap
            });
            headerGrid.Children.Add(headerText);

            var backButton = new Button { Text = AppResources.Common_Back };
            Grid.SetColumn(backButton, 1);
            backButton.SetBinding(Button.CommandProperty, new Binding("BackCommand"));
            backButton.Style = (Style)LookupResource("UiGhostButton");
            backButton.VerticalOptions = LayoutOptions.Start;
            headerGrid.Children.Add(backButton);
            pageStack.Children.Add(headerGrid);

            // Filters
            var filterCard = new Border { Style = (Style)LookupResource("UiFormCard"), Padding = new Thickness(14) };
            var filterStack = new VerticalStackLayout { Spacing = 10 };
            filterStack.Children.Add(new Label { Text = AppResources.PricingOptimization_Filters, FontAttributes = FontAttributes.Bold });
            var filterFlex = new FlexLayout { Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap };

            var startField = new VerticalStackLayout { WidthRequest = 130, Spacing = 4, Padding = new Thickness(0, 0, 8, 8) };
            startField.Children.Add(new Label { Text = AppResources.PricingOptimization_Start, Style = (Style)LookupResource("UiFieldLabel") });
            var startDatePicker = new DatePicker();
            startDatePicker.SetBinding(DatePicker.DateProperty, new Binding("StartDate"));
            startField.Children.Add(new Border { Style = (Style)LookupResource("UiInputShell"), Content = startDatePicker });
            filterFlex.Children.Add(startField);

            var endField = new VerticalStackLayout { WidthRequest = 130, Spacing = 4, Padding = new Thickness(0, 0, 8, 8) };
            endField.Children.Add(new Label { Text = AppResources.PricingOptimization_End, Style = (Style)LookupResource("UiFieldLabel") });
            var endDatePicker = new DatePicker();
            endDatePicker.SetBinding(DatePicker.DateProperty, new Binding("EndDate"));
            endField.Children.Add(new Border { Style = (Style)LookupResource("UiInputShell"), Content = endDatePicker });
            filterFlex.Children.Add(endField);

            var storeField = new VerticalStackLayout { WidthRequest = 130, Spacing = 4, Padding = new Thickness(0, 0, 8, 8) };
            storeField.Children.Add(new Label { Text = AppResources.PricingOptimization_Store, Style = (Style)LookupResource("UiFieldLabel") });
            var storePicker = new Picker();
            storePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Stores"));
            storePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedStore"));
            storeField.Children.Add(new Border { Style = (Style)LookupResource("UiInputShell"), Content = storePicker });
            filterFlex.Children.Add(storeField);

            var categoryField = new VerticalStackLayout { WidthRequest = 130, Spacing = 4, Padding = new Thickness(0, 0, 8, 8) };
            categoryField.Children.Add(new Label { Text = AppResources.PricingOptimization_Category, Style = (Style)LookupResource("UiFieldLabel") });
            var categoryPicker = new Picker();
            categoryPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Categories"));
            categoryPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedCategory"));
            categoryField.Children.Add(new Border { Style = (Style)LookupResource("UiInputShell"), Content = categoryPicker });
            filterFlex.Children.Add(categoryField);

            var costLayerField = new VerticalStackLayout { WidthRequest = 130, Spacing = 4, Padding = new Thickness(0, 0, 8, 8) };
            costLayerField.Children.Add(new Label { Text = AppResources.PricingOptimization_CostLayer, Style = (Style)LookupResource("UiFieldLabel") });
            var costLayerPicker = new Picker();
            costLayerPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("CostLayerModes"));
            costLayerPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedCostLayerMode"));
            costLayerField.Children.Add(new Border { Style = (Style)LookupResource("UiInputShell"), Content = costLayerPicker });
            filterFlex.Children.Add(costLayerField);

            filterStack.Children.Add(filterFlex);

            var runOptimizationButton = new Button { Text = AppResources.PricingOptimization_RunOptimization };
            runOptimizationButton.SetBinding(Button.CommandProperty, new Binding("ApplyFiltersCommand"));
            runOptimizationButton.HorizontalOptions = LayoutOptions.End;
            runOptimizationButton.Padding = new Thickness(14, 10);
            filterStack.Children.Add(runOptimizationButton);
            filterCard.Content = filterStack;
            pageStack.Children.Add(filterCard);

            // Key figures
            var metricsFlex = new FlexLayout { Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap };

            var currentPriceStack = new VerticalStackLayout { Spacing = 4 };
            currentPriceStack.Children.Add(new Label { Text = AppResources.PricingOptimization_CurrentPrice, Style = (Style)LookupResource("UiSectionSubtitle") });
            var currentPriceValue = new Label { FontAttributes = FontAttributes.Bold };
            currentPriceValue.SetBinding(Label.TextProperty, new Binding("CurrentPriceDisplay"));
            currentPriceStack.Children.Add(currentPriceValue);
            metricsFlex.Children.Add(new Border
            {
                Style = (Style)LookupResource("UiFormCard"),
                Padding = new Thickness(10),
                WidthRequest = 150,
                HeightRequest = 80,
                Content = currentPriceStack
            });

            var recommendedPriceStack = new VerticalStackLayout { Spacing = 4 };
            recommendedPriceStack.Children.Add(new Label { Text = AppResources.PricingOptimization_RecommendedPrice, Style = (Style)LookupResource("UiSectionSubtitle") });
            var recommendedPriceValue = new Label { FontAttributes = FontAttributes.Bold };
            recommendedPriceValue.SetBinding(Label.TextProperty, new Binding("RecommendedPriceDisplay"));
            recommendedPriceStack.Children.Add(recommendedPriceValue);
            metricsFlex.Children.Add(new Border
            {
                Style = (Style)LookupResource("UiFormCard"),
                Padding = new Thickness(10),
                WidthRequest = 150,
                HeightRequest = 80,
                Content = recommendedPriceStack
            });

            var expectedMarginStack = new VerticalStackLayout { Spacing = 4 };
            expectedMarginStack.Children.Add(new Label { Text = AppResources.PricingOptimization_ExpectedMargin, Style = (Style)LookupResource("UiSectionSubtitle") });
            var expectedMarginValue = new Label { FontAttributes = FontAttributes.Bold };
            expectedMarginValue.SetBinding(Label.TextProperty, new Binding("ExpectedMarginDisplay"));
            expectedMarginStack.Children.Add(expectedMarginValue);
            metricsFlex.Children.Add(new Border
            {
                Style = (Style)LookupResource("UiFormCard"),
                Padding = new Thickness(10),
                WidthRequest = 150,
                HeightRequest = 80,
                Content = expectedMarginStack
            });

            var revenueImpactStack = new VerticalStackLayout { Spacing = 4 };
            revenueImpactStack.Children.Add(new Label { Text = AppResources.PricingOptimization_RevenueImpact, Style = (Style)LookupResource("UiSectionSubtitle") });
            var revenueImpactValue = new Label { FontAttributes = FontAttributes.Bold };
            revenueImpactValue.SetBinding(Label.TextProperty, new Binding("RevenueImpactDisplay"));
            revenueImpactStack.Children.Add(revenueImpactValue);
            metricsFlex.Children.Add(new Border
            {
                Style = (Style)LookupResource("UiFormCard"),
                Padding = new Thickness(10),
                WidthRequest = 150,
                HeightRequest = 80,
                Content = revenueImpactStack
            });

            var demandScoreStack = new VerticalStackLayout { Spacing = 4 };
            demandScoreStack.Children.Add(new Label { Text = AppResources.PricingOptimization_DemandScore, Style = (Style)LookupResource("UiSectionSubtitle") });
            var demandScoreValue = new Label { FontAttributes = FontAttributes.Bold };
            demandScoreValue.SetBinding(Label.TextProperty, new Binding("DemandScoreDisplay"));
            demandScoreStack.Children.Add(demandScoreValue);
            metricsFlex.Children.Add(new Border
            {
                Style = (Style)LookupResource("UiFormCard"),
                Padding = new Thickness(10),
                WidthRequest = 150,
                HeightRequest = 80,
                Content = demandScoreStack
            });

            var elasticityStack = new VerticalStackLayout { Spacing = 4 };
            elasticityStack.Children.Add(new Label { Text = AppResources.PricingOptimization_ElasticityScore, Style = (Style)LookupResource("UiSectionSubtitle") });
            var elasticityValue = new Label { FontAttributes = FontAttributes.Bold };
            elasticityValue.SetBinding(Label.TextProperty, new Binding("ElasticityDisplay"));
            elasticityStack.Children.Add(elasticityValue);
            metricsFlex.Children.Add(new Border
            {
                Style = (Style)LookupResource("UiFormCard"),
                Padding = new Thickness(10),
                WidthRequest = 150,
                HeightRequest = 80,
                Content = elasticityStack
            });

            pageStack.Children.Add(metricsFlex);

            // What-if simulator
            var whatIfCard = new Border { Style = (Style)LookupResource("UiFormCard"), Padding = new Thickness(12) };
            var whatIfStack = new VerticalStackLayout { Spacing = 8 };
            whatIfStack.Children.Add(new Label { Text = AppResources.PricingOptimization_WhatIfSimulator, FontAttributes = FontAttributes.Bold });

            var selectedCostLabel = new Label();
            selectedCostLabel.SetBinding(Label.TextProperty, new Binding("SelectedRecommendationCostDisplay"));
            selectedCostLabel.Style = (Style)LookupResource("UiSectionSubtitle");
            whatIfStack.Children.Add(selectedCostLabel);

            var selectedStockLabel = new Label();
            selectedStockLabel.SetBinding(Label.TextProperty, new Binding("SelectedRecommendationStockConstraintDisplay"));
            selectedStockLabel.Style = (Style)LookupResource("UiSectionSubtitle");
            whatIfStack.Children.Add(selectedStockLabel);

            var whatIfInputs = new FlexLayout
            {
                Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap,
                AlignItems = Microsoft.Maui.Layouts.FlexAlignItems.End
            };

            var proposedPriceField = new VerticalStackLayout { WidthRequest = 120, Spacing = 4, Padding = new Thickness(0, 0, 8, 8) };
            proposedPriceField.Children.Add(new Label { Text = AppResources.PricingOptimization_ProposedPrice, Style = (Style)LookupResource("UiFieldLabel") });
            var proposedPriceEntry = new Entry();
            proposedPriceEntry.SetBinding(Entry.TextProperty, new Binding("WhatIfPrice"));
            proposedPriceEntry.Keyboard = Keyboard.Numeric;
            proposedPriceField.Children.Add(new Border { Style = (Style)LookupResource("UiInputShell"), Content = proposedPriceEntry });
            whatIfInputs.Children.Add(proposedPriceField);

            var horizonField = new VerticalStackLayout { WidthRequest = 120, Spacing = 4, Padding = new Thickness(0, 0, 8, 8) };
            horizonField.Children.Add(new Label { Text = AppResources.PricingOptimization_HorizonMonths, Style = (Style)LookupResource("UiFieldLabel") });
            var horizonEntry = new Entry();
            horizonEntry.SetBinding(Entry.TextProperty, new Binding("WhatIfHorizonMonths"));
            horizonEntry.Keyboard = Keyboard.Numeric;
            horizonField.Children.Add(new Border { Style = (Style)LookupResource("UiInputShell"), Content = horizonEntry });
            whatIfInputs.Children.Add(horizonField);

            var runWhatIfButton = new Button { Text = AppResources.PricingOptimization_RunWhatIf };
            runWhatIfButton.SetBinding(Button.CommandProperty, new Binding("RunWhatIfCommand"));
            runWhatIfButton.Style = (Style)LookupResource("UiGhostButton");
            whatIfInputs.Children.Add(runWhatIfButton);
            whatIfStack.Children.Add(whatIfInputs);

            var whatIfResults = new FlexLayout { Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap };

            var revenueDeltaStack = new VerticalStackLayout { Spacing = 4 };
            revenueDeltaStack.Children.Add(new Label { Text = AppResources.PricingOptimization_RevenueDelta, Style = (Style)LookupResource("UiSectionSubtitle") });
            var revenueDeltaValue = new Label { FontAttributes = FontAttributes.Bold };
            revenueDeltaValue.SetBinding(Label.TextProperty, new Binding("WhatIfRevenueDeltaDisplay"));
            revenueDeltaStack.Children.Add(revenueDeltaValue);
            whatIfResults.Children.Add(new Border
            {
                Padding = new Thickness(8),
                BackgroundColor = Color.FromArgb("#FAFCFB"),
                Stroke = new SolidColorBrush(Color.FromArgb("#E4E8E5")),
                WidthRequest = 160,
                Content = revenueDeltaStack
            });

            var whatIfMarginStack = new VerticalStackLayout { Spacing = 4 };
            whatIfMarginStack.Children.Add(new Label { Text = AppResources.PricingOptimization_Margin, Style = (Style)LookupResource("UiSectionSubtitle") });
            var whatIfMarginValue = new Label { FontAttributes = FontAttributes.Bold };
            whatIfMarginValue.SetBinding(Label.TextProperty, new Binding("WhatIfMarginDisplay"));
            whatIfMarginStack.Children.Add(whatIfMarginValue);
            whatIfResults.Children.Add(new Border
            {
                Padding = new Thickness(8),
                BackgroundColor = Color.FromArgb("#FAFCFB"),
                Stroke = new SolidColorBrush(Color.FromArgb("#E4E8E5")),
                WidthRequest = 160,
                Content = whatIfMarginStack
            });

            var stockRiskStack = new VerticalStackLayout { Spacing = 4 };
            stockRiskStack.Children.Add(new Label { Text = AppResources.PricingOptimization_StockoutRisk, Style = (Style)LookupResource("UiSectionSubtitle") });
            var stockRiskValue = new Label { FontAttributes = FontAttributes.Bold };
            stockRiskValue.SetBinding(Label.TextProperty, new Binding("WhatIfStockRiskDisplay"));
            stockRiskStack.Children.Add(stockRiskValue);
            whatIfResults.Children.Add(new Border
            {
                Padding = new Thickness(8),
                BackgroundColor = Color.FromArgb("#FAFCFB"),
                Stroke = new SolidColorBrush(Color.FromArgb("#E4E8E5")),
                WidthRequest = 160,
                Content = stockRiskStack
            });

            whatIfStack.Children.Add(whatIfResults);

            var scenarioNoteLabel = new Label();
            scenarioNoteLabel.SetBinding(Label.TextProperty, new Binding("WhatIfScenarioNote"));
            scenarioNoteLabel.SetValue(Label.TextColorProperty, LookupResource("Primary"));
            scenarioNoteLabel.LineBreakMode = LineBreakMode.WordWrap;
            whatIfStack.Children.Add(scenarioNoteLabel);
            whatIfCard.Content = whatIfStack;
            pageStack.Children.Add(whatIfCard);

            // Recommendations
            var recommendationsCard = new Border { Style = (Style)LookupResource("UiFormCard"), Padding = new Thickness(12) };
            var recommendationsStack = new VerticalStackLayout { Spacing = 8 };
            recommendationsStack.Children.Add(new Label { Text = AppResources.PricingOptimization_ProductServiceRecommendations, FontAttributes = FontAttributes.Bold });

            var recommendationsView = new CollectionView();
            recommendationsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Recommendations"));
            recommendationsView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedRecommendation"));
            recommendationsView.ItemTemplate = new DataTemplate(() =>
            {
                var itemBorder = new Border
                {
                    Stroke = new SolidColorBrush(Color.FromArgb("#E2E8F0")),
                    Padding = new Thickness(8),
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(6) }
                };
                var itemStack = new VerticalStackLayout { Spacing = 4 };

                var itemNameLabel = new Label();
                itemNameLabel.SetBinding(Label.TextProperty, new Binding("ItemName"));
                itemNameLabel.FontAttributes = FontAttributes.Bold;
                itemStack.Children.Add(itemNameLabel);

                var priceGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto)
                    },
                    ColumnSpacing = 8
                };

                var currentPriceLabel = new Label();
                Grid.SetColumn(currentPriceLabel, 0);
                currentPriceLabel.SetBinding(Label.TextProperty, new Binding(
                    "CurrentPrice",
                    converter: (IValueConverter)LookupResource("AppNumberFormatConverter"),
                    converterParameter: "Cur: {0:N2}"));
                priceGrid.Children.Add(currentPriceLabel);

                var recommendedPriceLabel = new Label();
                Grid.SetColumn(recommendedPriceLabel, 1);
                recommendedPriceLabel.SetBinding(Label.TextProperty, new Binding(
                    "RecommendedPrice",
                    converter: (IValueConverter)LookupResource("AppNumberFormatConverter"),
                    converterParameter: "Rec: {0:N2}"));
                priceGrid.Children.Add(recommendedPriceLabel);

                var storeLabel = new Label();
                Grid.SetColumn(storeLabel, 2);
                storeLabel.SetBinding(Label.TextProperty, new Binding("Store"));
                priceGrid.Children.Add(storeLabel);
                itemStack.Children.Add(priceGrid);

                var actions = new HorizontalStackLayout { Spacing = 8 };

                var applyButton = new Button { Text = AppResources.Common_Apply };
                applyButton.Style = (Style)LookupResource("UiGhostButton");
                applyButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenApplyPriceCommand", source: this));
                applyButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                actions.Children.Add(applyButton);

                var detailButton = new Button { Text = AppResources.PricingOptimization_Details };
                detailButton.Style = (Style)LookupResource("UiGhostButton");
                detailButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenDetailCommand", source: this));
                detailButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                actions.Children.Add(detailButton);

                itemStack.Children.Add(actions);
                itemBorder.Content = itemStack;
                return itemBorder;
            });
            recommendationsStack.Children.Add(recommendationsView);
            recommendationsCard.Content = recommendationsStack;
            pageStack.Children.Add(recommendationsCard);

            // Charts
            var chartsGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
                ColumnSpacing = 10
            };

            var forecastCard = new Border();
            Grid.SetColumn(forecastCard, 0);
            forecastCard.Style = (Style)LookupResource("UiFormCard");
            forecastCard.Padding = new Thickness(12);
            var forecastStack = new VerticalStackLayout { Spacing = 8 };
            forecastStack.Children.Add(new Label { Text = AppResources.PricingOptimization_PriceImpactForecast, FontAttributes = FontAttributes.Bold });
            var revenueForecastChart = new ReportLineChartView();
            revenueForecastChart.SetBinding(ReportLineChartView.ItemsSourceProperty, new Binding("RevenueForecast"));
            forecastStack.Children.Add(revenueForecastChart);
            var revenueComparisonChart = new ReportBarChartView();
            revenueComparisonChart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("RevenueComparison"));
            forecastStack.Children.Add(revenueComparisonChart);
            var marginComparisonChart = new ReportBarChartView();
            marginComparisonChart.SetBinding(ReportBarChartView.ItemsSourceProperty, new Binding("MarginComparison"));
            forecastStack.Children.Add(marginComparisonChart);
            forecastCard.Content = forecastStack;
            chartsGrid.Children.Add(forecastCard);

            var curvesCard = new Border();
            Grid.SetColumn(curvesCard, 1);
            curvesCard.Style = (Style)LookupResource("UiFormCard");
            curvesCard.Padding = new Thickness(12);
            var curvesStack = new VerticalStackLayout { Spacing = 8 };
            curvesStack.Children.Add(new Label { Text = AppResources.PricingOptimization_DemandSeasonalityCurves, FontAttributes = FontAttributes.Bold });
            var demandCurveChart = new ReportLineChartView();
            demandCurveChart.SetBinding(ReportLineChartView.ItemsSourceProperty, new Binding("DemandCurve"));
            curvesStack.Children.Add(demandCurveChart);
            var seasonalityCurveChart = new ReportLineChartView();
            seasonalityCurveChart.SetBinding(ReportLineChartView.ItemsSourceProperty, new Binding("SeasonalityCurve"));
            curvesStack.Children.Add(seasonalityCurveChart);
            curvesCard.Content = curvesStack;
            chartsGrid.Children.Add(curvesCard);

            pageStack.Children.Add(chartsGrid);

            // Status
            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
            statusLabel.SetValue(Label.TextColorProperty, LookupResource("Primary"));
            pageStack.Children.Add(statusLabel);

            scrollView.Content = pageStack;
            rootGrid.Children.Add(scrollView);

            // Detail overlay
            var overlay = new Border { Background = new SolidColorBrush(Color.FromArgb("#88000000")) };
            overlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasOverlay"));
            overlay.Padding = new Thickness(24);
            overlay.Content = detailHost;
            rootGrid.Children.Add(overlay);

            Content = rootGrid;
        }

        private object LookupResource(string key)
        {
            // Keys missing from this view's resources fall back to the application dictionary.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
