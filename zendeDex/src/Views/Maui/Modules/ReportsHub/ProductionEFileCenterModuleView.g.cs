using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using zendeDex.Resources.Strings;

namespace zendeDex.Views.Maui.Modules.ReportsHub
{
    public partial class ProductionEFileCenterModuleView : global::zendeDex.Ui.MacSafeContentView
    {
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PageRoot")]
        private void InitializeComponent()
        {
            PageRoot = this;
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            var scrollView = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
            var pageStack = new VerticalStackLayout();
            pageStack.SetValue(VisualElement.StyleProperty, FindResource("UiPageScrollStack"));

            // Header with title, summaries and top-level actions
            var headerCard = CreateCard(14);
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto))
            };
            var titleStack = new VerticalStackLayout { Spacing = 4 };
            Grid.SetColumn(titleStack, 0);
            var titleLabel = new Label { Text = AppResources.ReportsHome_ProductionEFileCenter };
            titleLabel.SetValue(VisualElement.StyleProperty, FindResource("UiSectionTitle"));
            titleStack.Children.Add(titleLabel);
            var readinessLabel = new Label();
            readinessLabel.SetBinding(Label.TextProperty, new Binding("ProductionReadinessLabel"));
            readinessLabel.SetValue(VisualElement.StyleProperty, FindResource("UiSectionSubtitle"));
            titleStack.Children.Add(readinessLabel);
            var filterSummaryLabel = new Label();
            filterSummaryLabel.SetBinding(Label.TextProperty, new Binding("HistoryFilterSummary"));
            filterSummaryLabel.SetValue(VisualElement.StyleProperty, FindResource("UiSectionSubtitle"));
            titleStack.Children.Add(filterSummaryLabel);
            headerGrid.Children.Add(titleStack);

            var headerActions = new FlexLayout { Wrap = FlexWrap.Wrap, VerticalOptions = LayoutOptions.Start };
            Grid.SetColumn(headerActions, 1);
            headerActions.Children.Add(CreateFlexButton(AppResources.Common_Refresh, "RefreshCommand", false));
            headerActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_ReadinessCheck, "RunReadinessCheckCommand", true));
            headerActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_OpenAllCriticalFixes, "OpenAllCriticalCorrectionsCommand", true));
            headerGrid.Children.Add(headerActions);
            headerCard.Content = headerGrid;
            pageStack.Children.Add(headerCard);

            // Production mode notice
            var productionModeCard = CreateCard(14);
            productionModeCard.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsProductionMode"));
            var noticeLabel = new Label
            {
                Text = AppResources.ProductionEFileCenter_ProductionModeNotice,
                LineBreakMode = LineBreakMode.WordWrap
            };
            noticeLabel.SetValue(Label.TextColorProperty, FindResource("Error"));
            productionModeCard.Content = noticeLabel;
            pageStack.Children.Add(productionModeCard);

            // Readiness messages
            var readinessCard = CreateCard(14);
            var readinessStack = new VerticalStackLayout { Spacing = 8 };
            readinessStack.Children.Add(CreateSectionHeader("Readiness Messages"));
            readinessStack.Children.Add(CreateMessageList("ReadinessMessages"));
            readinessCard.Content = readinessStack;
            pageStack.Children.Add(readinessCard);

            // Operational alerts
            var alertsCard = CreateCard(14);
            var alertsStack = new VerticalStackLayout { Spacing = 8 };
            alertsStack.Children.Add(CreateSectionHeader("Operational Alerts"));
            alertsStack.Children.Add(CreateMessageList("OperationalAlerts"));
            alertsCard.Content = alertsStack;
            pageStack.Children.Add(alertsCard);

            // Correction work queue
            var correctionCard = CreateCard(0);
            var correctionStack = new VerticalStackLayout { Spacing = 8 };
            var correctionHeader = CreateSectionHeader(AppResources.ProductionEFileCenter_CorrectionWorkQueue);
            correctionHeader.Padding = new Thickness(14, 10, 14, 0);
            correctionStack.Children.Add(correctionHeader);
            var gateIssueList = CreateSelectableList("GateIssues", "SelectedGateIssue");
            gateIssueList.ItemTemplate = new DataTemplate(CreateGateIssueRow);
            correctionStack.Children.Add(gateIssueList);
            correctionCard.Content = correctionStack;
            pageStack.Children.Add(correctionCard);

            // IRS production queue
            var irsCard = CreateCard(14);
            var irsStack = new VerticalStackLayout { Spacing = 8 };
            irsStack.Children.Add(CreateSectionHeader(AppResources.ProductionEFileCenter_IrsProductionQueue));
            var irsList = CreateSelectableList("IrsQueue", "SelectedIrsQueueItem");
            irsList.HeightRequest = 120;
            irsList.ItemTemplate = new DataTemplate(CreateFilingQueueRow);
            irsStack.Children.Add(irsList);
            irsStack.Children.Add(CreateSubmitButton(AppResources.ProductionEFileCenter_SubmitSelectedIrs, "SubmitSelectedIrsCommand"));
            irsCard.Content = irsStack;
            pageStack.Children.Add(irsCard);

            // NC production queue
            var ncCard = CreateCard(14);
            var ncStack = new VerticalStackLayout { Spacing = 8 };
            ncStack.Children.Add(CreateSectionHeader(AppResources.ProductionEFileCenter_NcProductionQueue));
            var ncList = CreateSelectableList("NcQueue", "SelectedNcQueueItem");
            ncList.HeightRequest = 120;
            ncList.ItemTemplate = new DataTemplate(CreateFilingQueueRow);
            ncStack.Children.Add(ncList);
            ncStack.Children.Add(CreateSubmitButton(AppResources.ProductionEFileCenter_SubmitSelectedNc, "SubmitSelectedNcCommand"));
            ncCard.Content = ncStack;
            pageStack.Children.Add(ncCard);

            // SSA production queue
            var ssaCard = CreateCard(14);
            var ssaStack = new VerticalStackLayout { Spacing = 8 };
            ssaStack.Children.Add(CreateSectionHeader(AppResources.ProductionEFileCenter_SsaProductionQueue));
            var ssaActions = new FlexLayout { Wrap = FlexWrap.Wrap };
            ssaActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_AddEfw2File, "AddSsaQueueFileCommand", false));
            ssaActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_Remove, "RemoveSelectedSsaQueueCommand", true));
            ssaActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_SubmitSelectedSsa, "SubmitSelectedSsaCommand", true));
            ssaStack.Children.Add(ssaActions);
            var ssaList = CreateSelectableList("SsaQueue", "SelectedSsaQueueItem");
            ssaList.HeightRequest = 100;
            ssaList.ItemTemplate = new DataTemplate(CreateSsaQueueRow);
            ssaStack.Children.Add(ssaList);
            ssaCard.Content = ssaStack;
            pageStack.Children.Add(ssaCard);

            // History filters
            var filterCard = CreateCard(14);
            var filterFlex = new FlexLayout { Wrap = FlexWrap.Wrap };
            filterFlex.Children.Add(CreateFilterField("Jurisdiction Filter", "HistoryJurisdictionFilters", "SelectedHistoryJurisdictionFilter"));
            filterFlex.Children.Add(CreateFilterField("Status Filter", "HistoryStatusFilters", "SelectedHistoryStatusFilter"));
            filterCard.Content = filterFlex;
            pageStack.Children.Add(filterCard);

            // Production submission history
            var historyCard = CreateCard(0);
            var historyStack = new VerticalStackLayout { Spacing = 8 };
            var historyHeader = CreateSectionHeader(AppResources.ProductionEFileCenter_ProductionSubmissionHistory);
            historyHeader.Padding = new Thickness(14, 10, 14, 0);
            historyStack.Children.Add(historyHeader);
            var historyList = CreateSelectableList("ProductionHistory", "SelectedHistoryItem");
            historyList.ItemTemplate = new DataTemplate(CreateHistoryRow);
            historyStack.Children.Add(historyList);
            historyCard.Content = historyStack;
            pageStack.Children.Add(historyCard);

            // History actions
            var historyActionsCard = CreateCard(14);
            var historyActions = new FlexLayout { Wrap = FlexWrap.Wrap };
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_RetrySubmission, "RetrySubmissionCommand", false));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_PollAck, "PollAcknowledgmentCommand", true));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_AckViewer, "ViewAcknowledgmentCommand", true));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_ErrorViewer, "ViewErrorsCommand", true));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_OpenCorrection, "OpenHistoryCorrectionCommand", true));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_DownloadEnvelope, "DownloadEnvelopeCommand", true));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_DownloadAcknowledgment, "DownloadAcknowledgmentCommand", true));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_ExportGateCertificate, "ExportGateCertificateCommand", true));
            historyActions.Children.Add(CreateFlexButton(AppResources.ProductionEFileCenter_ViewGateCertificate, "ViewGateCertificateCommand", true));
            historyActionsCard.Content = historyActions;
            pageStack.Children.Add(historyActionsCard);

            // Status message
            var statusLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
            statusLabel.SetValue(Label.TextColorProperty, FindResource("Primary"));
            statusLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("StatusMessage", converter: (IValueConverter?)FindResource("StringHasValueConverter")));
            pageStack.Children.Add(statusLabel);

            scrollView.Content = pageStack;
            Content = scrollView;
        }

        private object? FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources.TryGetValue(key, out value) == true)
                return value;
            return null;
        }

        private Border CreateCard(double padding)
        {
            var card = new Border();
            card.SetValue(VisualElement.StyleProperty, FindResource("UiFormCard"));
            card.Padding = new Thickness(padding);
            return card;
        }

        private static Label CreateSectionHeader(string text)
        {
            return new Label { Text = text, FontAttributes = FontAttributes.Bold };
        }

        private Button CreateFlexButton(string text, string commandPath, bool ghost)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            if (ghost)
                button.SetValue(VisualElement.StyleProperty, FindResource("UiGhostButton"));
            button.Margin = new Thickness(0, 0, 8, 8);
            button.Padding = new Thickness(12, 8);
            return button;
        }

        private static Button CreateSubmitButton(string text, string commandPath)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            button.HorizontalOptions = LayoutOptions.Start;
            button.Padding = new Thickness(12, 8);
            return button;
        }

        private static CollectionView CreateMessageList(string itemsPath)
        {
            var list = new CollectionView();
            list.SetBinding(ItemsView.ItemsSourceProperty, new Binding(itemsPath));
            list.ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding("."));
                label.LineBreakMode = LineBreakMode.WordWrap;
                label.Padding = new Thickness(0, 4);
                return label;
            });
            return list;
        }

        private static CollectionView CreateSelectableList(string itemsPath, string selectedPath)
        {
            var list = new CollectionView();
            list.SetBinding(ItemsView.ItemsSourceProperty, new Binding(itemsPath));
            list.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding(selectedPath));
            list.SelectionMode = SelectionMode.Single;
            return list;
        }

        private static Label CreateCellLabel(int column, string path)
        {
            var label = new Label();
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }

        private VerticalStackLayout CreateFilterField(string caption, string itemsPath, string selectedPath)
        {
            var field = new VerticalStackLayout
            {
                WidthRequest = 180,
                Spacing = 4,
                Padding = new Thickness(0, 0, 8, 8)
            };
            var captionLabel = new Label { Text = caption };
            captionLabel.SetValue(VisualElement.StyleProperty, FindResource("UiFieldLabel"));
            field.Children.Add(captionLabel);
            var inputShell = new Border();
            inputShell.SetValue(VisualElement.StyleProperty, FindResource("UiInputShell"));
            var picker = new Picker();
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
            inputShell.Content = picker;
            field.Children.Add(inputShell);
            return field;
        }

        private object CreateGateIssueRow()
        {
            var rowBorder = new Border();
            rowBorder.SetValue(Border.StrokeProperty, FindResource("BorderSubtle"));
            rowBorder.StrokeThickness = 1;
            rowBorder.Padding = new Thickness(14, 10);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(80, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(80, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(80, GridUnitType.Absolute)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 8
            };
            grid.Children.Add(CreateCellLabel(0, "Source"));
            grid.Children.Add(CreateCellLabel(1, "FormType"));
            grid.Children.Add(CreateCellLabel(2, "Severity"));
            var messageLabel = CreateCellLabel(3, "Message");
            messageLabel.LineBreakMode = LineBreakMode.WordWrap;
            grid.Children.Add(messageLabel);

            var openFixButton = new Button { Text = AppResources.ProductionEFileCenter_OpenFix };
            Grid.SetColumn(openFixButton, 4);
            openFixButton.SetValue(VisualElement.StyleProperty, FindResource("UiGhostButton"));
            openFixButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.OpenCorrectionTargetCommand", source: PageRoot));
            openFixButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            openFixButton.Padding = new Thickness(8, 4);
            grid.Children.Add(openFixButton);

            rowBorder.Content = grid;
            return rowBorder;
        }

        private static object CreateFilingQueueRow()
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(110, GridUnitType.Absolute)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(110, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(110, GridUnitType.Absolute))),
                Padding = new Thickness(0, 6),
                ColumnSpacing = 8
            };
            grid.Children.Add(CreateCellLabel(0, "FormType"));
            var employerLabel = CreateCellLabel(1, "EmployerName");
            employerLabel.LineBreakMode = LineBreakMode.TailTruncation;
            grid.Children.Add(employerLabel);
            grid.Children.Add(CreateCellLabel(2, "Period"));
            grid.Children.Add(CreateCellLabel(3, "Status"));
            return grid;
        }

        private static object CreateSsaQueueRow()
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(120, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute))),
                Padding = new Thickness(0, 6),
                ColumnSpacing = 8
            };
            var pathLabel = CreateCellLabel(0, "FilePath");
            pathLabel.LineBreakMode = LineBreakMode.TailTruncation;
            grid.Children.Add(pathLabel);
            grid.Children.Add(CreateCellLabel(1, "EmployerEin"));
            grid.Children.Add(CreateCellLabel(2, "TaxYear"));
            return grid;
        }

        private object CreateHistoryRow()
        {
            var rowBorder = new Border();
            rowBorder.SetValue(Border.StrokeProperty, FindResource("BorderSubtle"));
            rowBorder.StrokeThickness = 1;
            rowBorder.Padding = new Thickness(14, 10);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(140, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(80, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Absolute))),
                ColumnSpacing = 8
            };
            var submittedLabel = new Label();
            Grid.SetColumn(submittedLabel, 0);
            submittedLabel.SetBinding(Label.TextProperty, new Binding("SubmittedUtc", stringFormat: "{0:g}"));
            grid.Children.Add(submittedLabel);
            grid.Children.Add(CreateCellLabel(1, "Jurisdiction"));
            grid.Children.Add(CreateCellLabel(2, "FormType"));
            var employerLabel = CreateCellLabel(3, "EmployerName");
            employerLabel.LineBreakMode = LineBreakMode.TailTruncation;
            grid.Children.Add(employerLabel);
            grid.Children.Add(CreateCellLabel(4, "Period"));
            grid.Children.Add(CreateCellLabel(5, "Status"));
            grid.Children.Add(CreateCellLabel(6, "AckLatencyDisplay"));

            rowBorder.Content = grid;
            return rowBorder;
        }
    }
}
