/*
 * Builds the admin page in code as a scrolling stack of cards bound by property path to the
 * binding context.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using zendeDex.Resources.Strings;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class ProviderAdminCenterModuleView : zendeDex.Ui.MacSafeContentView
{
    /// <summary>
    /// Styles and converters come from this view's resources, then the application's; a missing key
    /// throws KeyNotFoundException.
    /// </summary>
    private void InitializeComponent()
    {
        object FindStaticResource(string key)
        {
            if (this.Resources.TryGetValue(key, out var value))
                return value;
            var application = Application.Current;
            if (application != null && application.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"Static resource '{key}' was not found.");
        }

        Style StyleResource(string key) => (Style)FindStaticResource(key);

        Border Card(View content) => new Border
        {
            Style = StyleResource("UiFormCard"),
            Padding = new Thickness(14),
            Content = content
        };

        static Label CardTitle(string text) => new Label { Text = text, FontAttributes = FontAttributes.Bold };

        static VerticalStackLayout ListSection(string title, View list)
        {
            var section = new VerticalStackLayout { Spacing = 8 };
            section.Add(CardTitle(title));
            section.Add(list);
            return section;
        }

        Button ActionButton(string text, string commandPath, bool ghost)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            if (ghost)
                button.Style = StyleResource("UiGhostButton");
            button.Margin = new Thickness(0, 0, 8, 8);
            button.Padding = new Thickness(12, 8);
            return button;
        }

        VerticalStackLayout InputField(string caption, string path, bool isPassword, int row, int column)
        {
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, new Binding(path));
            if (isPassword)
                entry.IsPassword = true;

            var field = new VerticalStackLayout { Spacing = 4 };
            Grid.SetRow(field, row);
            Grid.SetColumn(field, column);
            field.Add(new Label { Text = caption, Style = StyleResource("UiFieldLabel") });
            field.Add(new Border { Style = StyleResource("UiInputShell"), Content = entry });
            return field;
        }

        static CollectionView SelectableList(string itemsPath, string selectedItemPath)
        {
            var list = new CollectionView();
            list.SetBinding(ItemsView.ItemsSourceProperty, new Binding(itemsPath));
            list.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding(selectedItemPath));
            list.SelectionMode = SelectionMode.Single;
            list.HeightRequest = 120;
            return list;
        }

        static ColumnDefinition FixedColumn(double width) => new ColumnDefinition(new GridLength(width));
        static ColumnDefinition StarColumn() => new ColumnDefinition(GridLength.Star);
        static ColumnDefinition AutoColumn() => new ColumnDefinition(GridLength.Auto);
        static RowDefinition AutoRow() => new RowDefinition(GridLength.Auto);

        static Grid TemplateRow(params ColumnDefinition[] columns) => new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(columns),
            Padding = new Thickness(0, 6),
            ColumnSpacing = 8
        };

        static Label TemplateCell(Grid row, int column, BindingBase binding)
        {
            var label = new Label();
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, binding);
            row.Add(label);
            return label;
        }

        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;

        var scrollView = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
        var pageStack = new VerticalStackLayout { Style = StyleResource("UiPageScrollStack") };

        // Summary
        var platformSummaryLabel = new Label
        {
            Style = StyleResource("UiSectionSubtitle"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        platformSummaryLabel.SetBinding(Label.TextProperty, new Binding("PlatformSummary"));
        var readinessSummaryLabel = new Label
        {
            Style = StyleResource("UiSectionSubtitle"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        readinessSummaryLabel.SetBinding(Label.TextProperty, new Binding("ReadinessSummary"));
        var introStack = new VerticalStackLayout { Spacing = 4 };
        introStack.Add(new Label { Text = AppResources.ReportsHome_ProviderAdminCenter, Style = StyleResource("UiSectionTitle") });
        introStack.Add(platformSummaryLabel);
        introStack.Add(readinessSummaryLabel);
        pageStack.Add(Card(introStack));

        // Platform actions
        var platformActions = new FlexLayout { Wrap = FlexWrap.Wrap };
        platformActions.Add(ActionButton(AppResources.ProviderAdmin_ReadinessCheck, "RunReadinessCheckCommand", false));
        platformActions.Add(ActionButton(AppResources.ProviderAdmin_RunOnboarding, "RunEmployerOnboardingCommand", true));
        platformActions.Add(ActionButton(AppResources.ProviderAdmin_Refresh, "RefreshDashboardCommand", true));
        platformActions.Add(ActionButton("Load Payroll Batches", "LoadPayrollBatchesCommand", true));
        pageStack.Add(Card(platformActions));

        // Readiness items
        var readinessView = new CollectionView();
        readinessView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ReadinessItems"));
        readinessView.ItemTemplate = new DataTemplate(() =>
        {
            var row = TemplateRow(FixedColumn(120), FixedColumn(80), StarColumn());
            TemplateCell(row, 0, new Binding("Category"));
            TemplateCell(row, 1, new Binding("Status"));
            TemplateCell(row, 2, new Binding("Message")).LineBreakMode = LineBreakMode.WordWrap;
            return row;
        });
        pageStack.Add(Card(ListSection("Readiness Items", readinessView)));

        // Payment credentials
        var credentialsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(StarColumn(), StarColumn()),
            ColumnSpacing = 12,
            RowDefinitions = new RowDefinitionCollection(AutoRow(), AutoRow(), AutoRow(), AutoRow(), AutoRow()),
            RowSpacing = 8
        };
        credentialsGrid.Add(InputField(AppResources.ProviderAdmin_DwollaKey, "DwollaKey", false, 0, 0));
        credentialsGrid.Add(InputField(AppResources.ProviderAdmin_DwollaSecret, "DwollaSecret", true, 0, 1));
        credentialsGrid.Add(InputField(AppResources.ProviderAdmin_EmployerFundingSource, "EmployerFundingSourceId", false, 1, 0));
        credentialsGrid.Add(InputField(AppResources.ProviderAdmin_SettlementFundingSource, "SettlementFundingSourceId", false, 1, 1));
        var saveCredentialsButton = new Button
        {
            Text = AppResources.ProviderAdmin_SaveCredentials,
            HorizontalOptions = LayoutOptions.Start,
            Padding = new Thickness(12, 8)
        };
        saveCredentialsButton.SetBinding(Button.CommandProperty, new Binding("SaveCredentialsCommand"));
        Grid.SetRow(saveCredentialsButton, 2);
        Grid.SetColumnSpan(saveCredentialsButton, 2);
        credentialsGrid.Add(saveCredentialsButton);
        var credentialsStack = new VerticalStackLayout { Spacing = 10 };
        credentialsStack.Add(CardTitle(AppResources.ProviderAdmin_CredentialsHeader));
        credentialsStack.Add(credentialsGrid);
        pageStack.Add(Card(credentialsStack));

        // Filing identity and endpoints
        var identityGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(StarColumn(), StarColumn()),
            ColumnSpacing = 12,
            RowDefinitions = new RowDefinitionCollection(AutoRow(), AutoRow(), AutoRow()),
            RowSpacing = 8
        };
        identityGrid.Add(InputField(AppResources.ProviderAdmin_IrsEfin, "IrsEfin", false, 0, 0));
        identityGrid.Add(InputField(AppResources.ProviderAdmin_IrsSoftwareId, "IrsSoftwareId", false, 0, 1));
        identityGrid.Add(InputField("IRIS Client ID", "IrisClientId", false, 1, 0));
        identityGrid.Add(InputField("IRIS Client Secret", "IrisClientSecret", true, 1, 1));
        var identityButtons = new FlexLayout { Wrap = FlexWrap.Wrap };
        Grid.SetRow(identityButtons, 2);
        Grid.SetColumnSpan(identityButtons, 2);
        identityButtons.Add(ActionButton("Save IRS Identity", "SaveIrsIdentityCommand", false));
        identityButtons.Add(ActionButton("Save IRIS Credentials", "SaveIrisCredentialsCommand", true));
        identityGrid.Add(identityButtons);

        var endpointsSummaryLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
        endpointsSummaryLabel.SetBinding(Label.TextProperty, new Binding("FilingEndpointsSummary"));

        var environmentPicker = new Picker();
        environmentPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("FilingEnvironmentOptions"));
        environmentPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedFilingEnvironment"));
        var environmentField = new VerticalStackLayout
        {
            WidthRequest = 180,
            Spacing = 4,
            Padding = new Thickness(0, 0, 8, 8)
        };
        environmentField.Add(new Label { Text = "Filing Environment", Style = StyleResource("UiFieldLabel") });
        environmentField.Add(new Border { Style = StyleResource("UiInputShell"), Content = environmentPicker });
        var applyEndpointsButton = new Button
        {
            Text = "Apply Endpoints",
            VerticalOptions = LayoutOptions.End,
            Padding = new Thickness(12, 8)
        };
        applyEndpointsButton.SetBinding(Button.CommandProperty, new Binding("ApplyProductionEndpointsCommand"));
        var environmentRow = new FlexLayout { Wrap = FlexWrap.Wrap };
        environmentRow.Add(environmentField);
        environmentRow.Add(applyEndpointsButton);

        var identityStack = new VerticalStackLayout { Spacing = 10 };
        identityStack.Add(CardTitle("IRS / IRIS Identity"));
        identityStack.Add(identityGrid);
        identityStack.Add(endpointsSummaryLabel);
        identityStack.Add(environmentRow);
        pageStack.Add(Card(identityStack));

        // Recent filings
        var filingsView = SelectableList("RecentFilings", "SelectedFiling");
        filingsView.ItemTemplate = new DataTemplate(() =>
        {
            var row = TemplateRow(FixedColumn(100), FixedColumn(100), FixedColumn(100), StarColumn());
            TemplateCell(row, 0, new Binding("FormType"));
            TemplateCell(row, 1, new Binding("Period"));
            TemplateCell(row, 2, new Binding("Status"));
            TemplateCell(row, 3, new Binding("JurisdictionCode"));
            return row;
        });
        pageStack.Add(Card(ListSection(AppResources.ProviderAdmin_TabFilings, filingsView)));

        // Recent ACH transfers
        var transfersView = SelectableList("RecentAchTransfers", "SelectedTransfer");
        transfersView.ItemTemplate = new DataTemplate(() =>
        {
            var row = TemplateRow(FixedColumn(100), FixedColumn(100), FixedColumn(120), StarColumn());
            TemplateCell(row, 0, new Binding("Direction"));
            TemplateCell(row, 1, new Binding("Status"));
            TemplateCell(row, 2, new Binding("Amount",
                converter: (IValueConverter)FindStaticResource("AppNumberFormatConverter"),
                converterParameter: "{0:C}"));
            TemplateCell(row, 3, new Binding("ProviderTransferId")).LineBreakMode = LineBreakMode.TailTruncation;
            return row;
        });
        pageStack.Add(Card(ListSection(AppResources.ProviderAdmin_TabAch, transfersView)));

        // Open alerts
        var alertsView = SelectableList("OpenAlerts", "SelectedAlert");
        alertsView.ItemTemplate = new DataTemplate(() =>
        {
            var row = TemplateRow(FixedColumn(100), FixedColumn(80), StarColumn());
            TemplateCell(row, 0, new Binding("Category"));
            TemplateCell(row, 1, new Binding("Severity"));
            TemplateCell(row, 2, new Binding("Message")).LineBreakMode = LineBreakMode.WordWrap;
            return row;
        });
        pageStack.Add(Card(ListSection(AppResources.ProviderAdmin_TabAlerts, alertsView)));

        // Audit events
        var auditView = new CollectionView { HeightRequest = 120 };
        auditView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("RecentAuditEvents"));
        auditView.ItemTemplate = new DataTemplate(() =>
        {
            var row = TemplateRow(FixedColumn(160), FixedColumn(120), StarColumn());
            TemplateCell(row, 0, new Binding("OccurredAtUtc", stringFormat: "{0:g}"));
            TemplateCell(row, 1, new Binding("EventType"));
            TemplateCell(row, 2, new Binding("EntityType"));
            return row;
        });
        pageStack.Add(Card(ListSection(AppResources.ProviderAdmin_TabAudit, auditView)));

        // Payroll batch ACH
        var batchPicker = new Picker { ItemDisplayBinding = new Binding("DisplayLabel") };
        batchPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("EligiblePayrollBatches"));
        batchPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedPayrollBatch"));
        var batchActions = new FlexLayout { Wrap = FlexWrap.Wrap };
        batchActions.Add(ActionButton("Load ACH Preview", "LoadBatchAchPreviewCommand", false));
        batchActions.Add(ActionButton("Provision Funding Sources", "ProvisionBatchFundingSourcesCommand", true));
        batchActions.Add(ActionButton("Submit Batch ACH", "SubmitBatchAchCommand", true));
        var batchSummaryLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
        batchSummaryLabel.SetBinding(Label.TextProperty, new Binding("BatchAchSummary"));
        var batchPreviewView = new CollectionView { HeightRequest = 100 };
        batchPreviewView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("BatchAchPreviewRows"));
        batchPreviewView.ItemTemplate = new DataTemplate(() =>
        {
            var row = TemplateRow(StarColumn(), AutoColumn(), AutoColumn());
            TemplateCell(row, 0, new Binding("EmployeeName"));
            TemplateCell(row, 1, new Binding("NetPay",
                converter: (IValueConverter)FindStaticResource("AppNumberFormatConverter"),
                converterParameter: "{0:C}"));
            TemplateCell(row, 2, new Binding("ProviderFundingSourceId")).LineBreakMode = LineBreakMode.TailTruncation;
            return row;
        });
        var batchStack = new VerticalStackLayout { Spacing = 8 };
        batchStack.Add(CardTitle("Payroll Batch ACH"));
        batchStack.Add(new Border { Style = StyleResource("UiInputShell"), Content = batchPicker });
        batchStack.Add(batchActions);
        batchStack.Add(batchSummaryLabel);
        batchStack.Add(batchPreviewView);
        pageStack.Add(Card(batchStack));

        // Status message
        var statusLabel = new Label();
        statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
        statusLabel.SetValue(Label.TextColorProperty, FindStaticResource("Primary"));
        statusLabel.LineBreakMode = LineBreakMode.WordWrap;
        statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("StatusMessage",
            converter: (IValueConverter)FindStaticResource("StringHasValueConverter")));
        pageStack.Add(statusLabel);

        scrollView.Content = pageStack;
        Content = scrollView;
    }
}
