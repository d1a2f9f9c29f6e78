/*
 * Builds the company list screen in code. A five-row grid stacks a subscription banner, a header
 * card, a passcode banner, a search and filter card, and a content area. The content area's
 * children overlap and are shown or hidden by bindings to the page's binding context. Two item
 * templates build per-company cards and list rows; their action buttons bind through this view's
 * own BindingContext to page-level commands and pass the item as the command parameter. Both
 * templates get their passcode field from one shared factory. Every style, color and converter
 * comes from FindAppResource, which throws on a missing key, so application resources must already
 * be loaded when these builders run.
 */
using System.Collections.Generic;
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui;

public partial class CompanyListPageView : MacSafeContentView
{
    /// <summary>
    /// The MemberNotNull attributes let the compiler treat the named fields as non-null after this
    /// call, so each field listed must be assigned below. The fifth grid row is Star, so the
    /// content area takes the remaining height while the four Auto rows size to their content. The
    /// filter card shows only when ShowFirstCompanySetupPanel is false, through
    /// InvertedBoolConverter. The setup card, empty-state label and both collection views share one
    /// grid cell, so which one is seen depends solely on their bound visibility flags. The card
    /// view lays items out three per row.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PageRoot")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SubscriptionBannerTitleLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SubscriptionBannerBodyLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SubscriptionRenewButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SubscriptionDismissButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PageTitleLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PageSubtitleLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("AccountSummaryLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PasscodeBannerTitleLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PasscodeBannerBodyLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SetPasscodeButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("PasscodeNotNowButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SearchBar")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("BusinessCategoryLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("BusinessCategoryPicker")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("ViewModeLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("ViewModePicker")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SearchResultSummaryLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("FirstCompanySetupTitleLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("FirstCompanySetupSubtitleLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("FirstCompanySetupAccountLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("AddFirstCompanyButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("ScanLocalCompaniesButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("RestoreBackupButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("SwitchAccountButton")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("EmptyStateLabel")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("CardCollectionView")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("ListCollectionView")]
    private void InitializeComponent()
    {
        PageRoot = this;
        SetValue(BackgroundColorProperty, FindAppResource("SurfaceMuted"));
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;

        var pageGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)),
            RowSpacing = 16d,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        pageGrid.SetValue(Microsoft.Maui.Controls.Layout.PaddingProperty, FindAppResource("UiPagePadding"));

        // Subscription banner
        var subscriptionBanner = new Border
        {
            BackgroundColor = Color.FromArgb("#EAF4FF"),
            StrokeThickness = 0d,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 },
            Padding = new Thickness(16d),
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetRow(subscriptionBanner, 0);
        subscriptionBanner.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSubscriptionBanner"));

        var subscriptionStack = new VerticalStackLayout { Spacing = 10d };

        SubscriptionBannerTitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        SubscriptionBannerTitleLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiSectionTitle"));
        subscriptionStack.Children.Add(SubscriptionBannerTitleLabel);

        SubscriptionBannerBodyLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        SubscriptionBannerBodyLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiSectionSubtitle"));
        subscriptionStack.Children.Add(SubscriptionBannerBodyLabel);

        var subscriptionButtons = new HorizontalStackLayout { Spacing = 8d };

        SubscriptionRenewButton = new Button { Padding = new Thickness(18d, 10d) };
        SubscriptionRenewButton.SetBinding(Button.CommandProperty, new Binding("OpenBillingPortalCommand"));
        subscriptionButtons.Children.Add(SubscriptionRenewButton);

        SubscriptionDismissButton = new Button();
        SubscriptionDismissButton.SetBinding(Button.CommandProperty, new Binding("DismissSubscriptionBannerCommand"));
        SubscriptionDismissButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        subscriptionButtons.Children.Add(SubscriptionDismissButton);

        subscriptionStack.Children.Add(subscriptionButtons);
        subscriptionBanner.Content = subscriptionStack;
        pageGrid.Children.Add(subscriptionBanner);

        // Page header
        var headerCard = new Border
        {
            StrokeThickness = 0d,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 20 },
            Padding = new Thickness(24d, 20d),
            HorizontalOptions = LayoutOptions.Fill,
            Shadow = new Shadow
            {
                Brush = new SolidColorBrush(Color.FromArgb("#2D6A4F")),
                Offset = new Point(0d, 8d),
                Radius = 20f,
                Opacity = 0.12f
            }
        };
        Grid.SetRow(headerCard, 1);
        headerCard.SetValue(VisualElement.BackgroundColorProperty, FindAppResource("PrimarySoft"));

        var headerStack = new VerticalStackLayout { Spacing = 6d, HorizontalOptions = LayoutOptions.Fill };

        PageTitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        PageTitleLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeTitle");
        PageTitleLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray900"));
        headerStack.Children.Add(PageTitleLabel);

        PageSubtitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        PageSubtitleLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeBody");
        PageSubtitleLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray600"));
        headerStack.Children.Add(PageSubtitleLabel);

        AccountSummaryLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        AccountSummaryLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        AccountSummaryLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray600"));
        AccountSummaryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAccountSummary"));
        headerStack.Children.Add(AccountSummaryLabel);

        headerCard.Content = headerStack;
        pageGrid.Children.Add(headerCard);

        // Passcode setup banner
        var passcodeBanner = new Border
        {
            BackgroundColor = Color.FromArgb("#FEF3C7"),
            StrokeThickness = 0d,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 },
            Padding = new Thickness(16d),
            HorizontalOptions = LayoutOptions.Fill
        };
        Grid.SetRow(passcodeBanner, 2);
        passcodeBanner.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowPasscodeSetupBanner"));

        var passcodeStack = new VerticalStackLayout { Spacing = 10d };

        PasscodeBannerTitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        PasscodeBannerTitleLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiSectionTitle"));
        passcodeStack.Children.Add(PasscodeBannerTitleLabel);

        PasscodeBannerBodyLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        PasscodeBannerBodyLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiSectionSubtitle"));
        passcodeStack.Children.Add(PasscodeBannerBodyLabel);

        var passcodeButtons = new HorizontalStackLayout { Spacing = 8d };

        SetPasscodeButton = new Button { Padding = new Thickness(18d, 10d) };
        SetPasscodeButton.SetBinding(Button.CommandProperty, new Binding("SetPasscodeFromBannerCommand"));
        passcodeButtons.Children.Add(SetPasscodeButton);

        PasscodeNotNowButton = new Button();
        PasscodeNotNowButton.SetBinding(Button.CommandProperty, new Binding("DismissPasscodeBannerCommand"));
        PasscodeNotNowButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        passcodeButtons.Children.Add(PasscodeNotNowButton);

        var passcodeDontAskButton = new Button();
        passcodeDontAskButton.SetBinding(Button.TextProperty, new Binding("PasscodeBannerDontAskText"));
        passcodeDontAskButton.SetBinding(Button.CommandProperty, new Binding("DontAskPasscodeAgainCommand"));
        passcodeDontAskButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        passcodeButtons.Children.Add(passcodeDontAskButton);

        passcodeStack.Children.Add(passcodeButtons);
        passcodeBanner.Content = passcodeStack;
        pageGrid.Children.Add(passcodeBanner);

        // Search and filters
        var filterCard = new Border
        {
            HorizontalOptions = LayoutOptions.Fill,
            Shadow = new Shadow
            {
                Brush = new SolidColorBrush(Colors.Black),
                Offset = new Point(0d, 6d),
                Radius = 18f,
                Opacity = 0.07f
            }
        };
        Grid.SetRow(filterCard, 3);
        filterCard.SetValue(VisualElement.StyleProperty, FindAppResource("UiFormCard"));
        filterCard.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("ShowFirstCompanySetupPanel", converter: (IValueConverter)FindAppResource("InvertedBoolConverter")));

        var filterStack = new VerticalStackLayout { Spacing = 14d, HorizontalOptions = LayoutOptions.Fill };

        var insetPanel = new Border();
        insetPanel.SetValue(VisualElement.StyleProperty, FindAppResource("UiInsetPanel"));

        var insetStack = new VerticalStackLayout { Spacing = 12d };

        var searchShell = new Border();
        searchShell.SetValue(VisualElement.StyleProperty, FindAppResource("UiInputShell"));
        SearchBar = new SearchBar { BackgroundColor = Colors.Transparent };
        SearchBar.SetBinding(SearchBar.TextProperty, new Binding("SearchText"));
        searchShell.Content = SearchBar;
        insetStack.Children.Add(searchShell);

        var filterGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 12d
        };

        var categoryStack = new VerticalStackLayout { Spacing = 6d };
        Grid.SetColumn(categoryStack, 0);
        BusinessCategoryLabel = new Label();
        BusinessCategoryLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiFieldLabel"));
        categoryStack.Children.Add(BusinessCategoryLabel);
        var categoryShell = new Border();
        categoryShell.SetValue(VisualElement.StyleProperty, FindAppResource("UiInputShell"));
        BusinessCategoryPicker = new Picker();
        BusinessCategoryPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("BusinessCategoryOptions"));
        BusinessCategoryPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedBusinessCategoryFilter"));
        categoryShell.Content = BusinessCategoryPicker;
        categoryStack.Children.Add(categoryShell);
        filterGrid.Children.Add(categoryStack);

        var viewModeStack = new VerticalStackLayout { Spacing = 6d };
        Grid.SetColumn(viewModeStack, 1);
        ViewModeLabel = new Label();
        ViewModeLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiFieldLabel"));
        viewModeStack.Children.Add(ViewModeLabel);
        var viewModeShell = new Border();
        viewModeShell.SetValue(VisualElement.StyleProperty, FindAppResource("UiInputShell"));
        ViewModePicker = new Picker();
        ViewModePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ViewModes"));
        ViewModePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedViewMode"));
        viewModeShell.Content = ViewModePicker;
        viewModeStack.Children.Add(viewModeShell);
        filterGrid.Children.Add(viewModeStack);

        insetStack.Children.Add(filterGrid);
        insetPanel.Content = insetStack;
        filterStack.Children.Add(insetPanel);

        SearchResultSummaryLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        SearchResultSummaryLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray500"));
        SearchResultSummaryLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        filterStack.Children.Add(SearchResultSummaryLabel);

        filterCard.Content = filterStack;
        pageGrid.Children.Add(filterCard);

        // Content area
        var contentGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        Grid.SetRow(contentGrid, 4);

        var setupCard = new Border
        {
            Padding = new Thickness(28d),
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Fill,
            Shadow = new Shadow
            {
                Brush = new SolidColorBrush(Colors.Black),
                Offset = new Point(0d, 6d),
                Radius = 18f,
                Opacity = 0.07f
            }
        };
        setupCard.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFirstCompanySetupPanel"));
        setupCard.SetValue(VisualElement.StyleProperty, FindAppResource("UiFormCard"));

        var setupStack = new VerticalStackLayout
        {
            Spacing = 14d,
            HorizontalOptions = LayoutOptions.Fill,
            MaximumWidthRequest = 560d
        };

        FirstCompanySetupTitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        FirstCompanySetupTitleLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeTitle");
        FirstCompanySetupTitleLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray900"));
        setupStack.Children.Add(FirstCompanySetupTitleLabel);

        FirstCompanySetupSubtitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        FirstCompanySetupSubtitleLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiSectionSubtitle"));
        setupStack.Children.Add(FirstCompanySetupSubtitleLabel);

        FirstCompanySetupAccountLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
        FirstCompanySetupAccountLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiSectionSubtitle"));
        FirstCompanySetupAccountLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAccountSummary"));
        setupStack.Children.Add(FirstCompanySetupAccountLabel);

        AddFirstCompanyButton = new Button { HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(22d, 12d) };
        AddFirstCompanyButton.SetBinding(Button.CommandProperty, new Binding("AddFirstCompanyCommand"));
        setupStack.Children.Add(AddFirstCompanyButton);

        ScanLocalCompaniesButton = new Button { HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(22d, 12d) };
        ScanLocalCompaniesButton.SetBinding(Button.CommandProperty, new Binding("ScanLocalCompaniesCommand"));
        ScanLocalCompaniesButton.SetValue(VisualElement.BackgroundColorProperty, FindAppResource("Gray100"));
        ScanLocalCompaniesButton.SetValue(Button.TextColorProperty, FindAppResource("Gray900"));
        setupStack.Children.Add(ScanLocalCompaniesButton);

        RestoreBackupButton = new Button { HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(22d, 12d) };
        RestoreBackupButton.SetBinding(Button.CommandProperty, new Binding("RestoreFromBackupCommand"));
        RestoreBackupButton.SetValue(VisualElement.BackgroundColorProperty, FindAppResource("Gray100"));
        RestoreBackupButton.SetValue(Button.TextColorProperty, FindAppResource("Gray900"));
        setupStack.Children.Add(RestoreBackupButton);

        SwitchAccountButton = new Button { HorizontalOptions = LayoutOptions.Start };
        SwitchAccountButton.SetBinding(Button.CommandProperty, new Binding("SwitchAccountCommand"));
        SwitchAccountButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        setupStack.Children.Add(SwitchAccountButton);

        setupCard.Content = setupStack;
        contentGrid.Children.Add(setupCard);

        EmptyStateLabel = new Label
        {
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Start
        };
        EmptyStateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFilteredEmptyState"));
        EmptyStateLabel.SetValue(VisualElement.StyleProperty, FindAppResource("UiSectionSubtitle"));
        contentGrid.Children.Add(EmptyStateLabel);

        // Card view
        CardCollectionView = new CollectionView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            SelectionMode = Microsoft.Maui.Controls.SelectionMode.None,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                Span = 3,
                HorizontalItemSpacing = 14d,
                VerticalItemSpacing = 14d
            },
            ItemTemplate = new DataTemplate(CreateCompanyCard)
        };
        CardCollectionView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCardViewVisible"));
        contentGrid.Children.Add(CardCollectionView);

        // List view
        ListCollectionView = new CollectionView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            SelectionMode = Microsoft.Maui.Controls.SelectionMode.None,
            ItemTemplate = new DataTemplate(CreateCompanyListRow)
        };
        ListCollectionView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsListViewVisible"));
        contentGrid.Children.Add(ListCollectionView);

        pageGrid.Children.Add(contentGrid);

        Content = pageGrid;
    }

    /// <summary>
    /// DataTemplate factory for the card view, called for each realized item. It returns a new
    /// Border whose plain bindings resolve against the company item set as its BindingContext;
    /// bindings given source: this resolve against the page view instead.
    /// </summary>
    private object CreateCompanyCard()
    {
        var card = new Border
        {
            Padding = new Thickness(16d),
            Shadow = new Shadow
            {
                Brush = new SolidColorBrush(Colors.Black),
                Offset = new Point(0d, 4d),
                Radius = 12f,
                Opacity = 0.06f
            }
        };
        card.SetValue(VisualElement.StyleProperty, FindAppResource("UiFormCard"));

        var stack = new VerticalStackLayout { Spacing = 10d };

        // WordWrap lets long legal names run onto extra lines instead of being cut off at the card
        // width.
        var nameLabel = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap };
        nameLabel.SetBinding(Label.TextProperty, new Binding("LegalName"));
        nameLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeBodyLarge");
        nameLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray900"));
        stack.Children.Add(nameLabel);

        var einLabel = new Label();
        einLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        einLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray600"));
        // The EIN line joins a fixed localized prefix span with this bound span, so only the value
        // part changes from item to item.
        var einValueSpan = new Span();
        einValueSpan.SetBinding(Span.TextProperty, new Binding("EinDisplay"));
        einLabel.FormattedText = new FormattedString
        {
            Spans = { new Span { Text = AppResources.CompanyList_EinPrefix }, einValueSpan }
        };
        stack.Children.Add(einLabel);

        var addressLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
        addressLabel.SetBinding(Label.TextProperty, new Binding("AddressDisplay"));
        addressLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        addressLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray600"));
        stack.Children.Add(addressLabel);

        // Uses the same prefix-plus-bound-span pattern as the EIN line, with ActiveStatusDisplay
        // as the value.
        var statusLabel = new Label();
        statusLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        statusLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray600"));
        var statusValueSpan = new Span();
        statusValueSpan.SetBinding(Span.TextProperty, new Binding("ActiveStatusDisplay"));
        statusLabel.FormattedText = new FormattedString
        {
            Spans = { new Span { Text = AppResources.CompanyList_StatusPrefix }, statusValueSpan }
        };
        stack.Children.Add(statusLabel);

        // Looked up once per card and reused by the three color bindings below, which pass the
        // item's security and integrity color values through the converter registered as
        // HexColorConverter.
        var hexColorConverter = (IValueConverter)FindAppResource("HexColorConverter");

        var securityChip = new Border();
        securityChip.SetValue(VisualElement.StyleProperty, FindAppResource("UiListChip"));
        var securityLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center
        };
        securityLabel.SetBinding(Label.TextProperty, new Binding("SecurityLabel"));
        securityLabel.SetBinding(Label.TextColorProperty, new Binding("SecurityForeground", converter: hexColorConverter));
        securityLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        securityChip.Content = securityLabel;
        stack.Children.Add(securityChip);

        // Unlike the security chip, which takes its look from the UiListChip style, the badge sets
        // its padding and rounded shape directly and binds its background color from the item.
        var integrityBadge = new Border
        {
            Padding = new Thickness(8d, 4d),
            StrokeThickness = 0d,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 }
        };
        integrityBadge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IntegrityBadgeBackground", converter: hexColorConverter));
        var integrityLabel = new Label { FontAttributes = FontAttributes.Bold };
        integrityLabel.SetBinding(Label.TextProperty, new Binding("IntegrityBadgeText"));
        integrityLabel.SetBinding(Label.TextColorProperty, new Binding("IntegrityBadgeForeground", converter: hexColorConverter));
        integrityLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        integrityBadge.Content = integrityLabel;
        stack.Children.Add(integrityBadge);

        // The passcode field and its visibility toggle appear only for items whose
        // IsPasscodeProtected is true.
        var passcodeStack = new VerticalStackLayout { Spacing = 6d };
        passcodeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPasscodeProtected"));

        var passcodeShell = new Border();
        passcodeShell.SetValue(VisualElement.StyleProperty, FindAppResource("UiInputShell"));
        // Each card gets its own Entry from the shared factory, so every card has a separate field
        // and text-changed subscription.
        var passcodeEntry = CreatePasscodeEntry();
        passcodeShell.Content = passcodeEntry;
        passcodeStack.Children.Add(passcodeShell);

        var visibilityButton = new Button();
        visibilityButton.SetBinding(Button.TextProperty, new Binding("PasscodeVisibilityText"));
        // Inside the template the BindingContext is the company item, so the command is reached
        // through this view's BindingContext. The "." binding on the next line passes the item
        // itself as the parameter, telling the command which company to act on.
        visibilityButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.TogglePasscodeVisibilityCommand", source: this));
        visibilityButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        visibilityButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        passcodeStack.Children.Add(visibilityButton);

        stack.Children.Add(passcodeStack);

        // The text color is a fixed literal here, while the list row's inline status uses the
        // Primary resource.
        var inlineStatusLabel = new Label
        {
            TextColor = Color.FromArgb("#B91C1C"),
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Start,
            LineBreakMode = LineBreakMode.WordWrap
        };
        inlineStatusLabel.SetBinding(Label.TextProperty, new Binding("InlineStatusMessage"));
        inlineStatusLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        stack.Children.Add(inlineStatusLabel);

        var buttonRow = new HorizontalStackLayout { Spacing = 8d };

        var openButton = new Button { HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(18d, 10d) };
        // The caption binds to a property on this view, not on the item, so every card shows the
        // same button text.
        openButton.SetBinding(Button.TextProperty, new Binding("OpenCompanyButtonText", source: this));
        openButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenCompanyCommand", source: this));
        openButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        buttonRow.Children.Add(openButton);

        // Same pattern as the open button: page-level command, item as parameter, caption from the
        // view. The ghost style makes it read as the secondary action.
        var openCardButton = new Button();
        openCardButton.SetBinding(Button.TextProperty, new Binding("OpenCompanyCardButtonText", source: this));
        openCardButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenCompanyCardCommand", source: this));
        openCardButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        openCardButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        openCardButton.HorizontalOptions = LayoutOptions.Start;
        openCardButton.Padding = new Thickness(18d, 10d);
        buttonRow.Children.Add(openCardButton);

        stack.Children.Add(buttonRow);
        card.Content = stack;
        return card;
    }

    /// <summary>
    /// DataTemplate factory for the list view. It builds a two-column grid: the left column holds
    /// the text block in row 0 and the passcode row in row 1, and the right Auto column holds the
    /// action buttons.
    /// </summary>
    private object CreateCompanyListRow()
    {
        var row = new Border
        {
            Padding = new Thickness(14d),
            Margin = new Thickness(0d, 0d, 0d, 10d)
        };
        row.SetValue(VisualElement.StyleProperty, FindAppResource("UiFormCard"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            ColumnSpacing = 12d,
            RowSpacing = 8d
        };

        var infoStack = new VerticalStackLayout { Spacing = 4d };
        Grid.SetRow(infoStack, 0);
        Grid.SetColumn(infoStack, 0);

        var nameLabel = new Label();
        nameLabel.SetBinding(Label.TextProperty, new Binding("LegalName"));
        nameLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeBodyLarge");
        nameLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray900"));
        infoStack.Children.Add(nameLabel);

        var einLabel = new Label();
        // The row binds the item's raw EIN and State properties, whereas the card binds the
        // EinDisplay and AddressDisplay properties.
        einLabel.SetBinding(Label.TextProperty, new Binding("EIN"));
        einLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        einLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray600"));
        infoStack.Children.Add(einLabel);

        var stateLabel = new Label();
        stateLabel.SetBinding(Label.TextProperty, new Binding("State"));
        stateLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        stateLabel.SetValue(Label.TextColorProperty, FindAppResource("Gray600"));
        infoStack.Children.Add(stateLabel);

        // Colored with the Primary resource rather than the card's fixed red.
        var inlineStatusLabel = new Label();
        inlineStatusLabel.SetBinding(Label.TextProperty, new Binding("InlineStatusMessage"));
        inlineStatusLabel.SetValue(Label.TextColorProperty, FindAppResource("Primary"));
        inlineStatusLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
        infoStack.Children.Add(inlineStatusLabel);

        grid.Children.Add(infoStack);

        var actionStack = new VerticalStackLayout { Spacing = 8d, VerticalOptions = LayoutOptions.Center };
        Grid.SetRow(actionStack, 0);
        Grid.SetColumn(actionStack, 1);
        // Spanning both rows keeps the buttons vertically centered beside both the info block and
        // the passcode row.
        Grid.SetRowSpan(actionStack, 2);

        var openButton = new Button { Padding = new Thickness(18d, 10d) };
        openButton.SetBinding(Button.TextProperty, new Binding("OpenCompanyButtonText", source: this));
        openButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenCompanyCommand", source: this));
        openButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        actionStack.Children.Add(openButton);

        var openCardButton = new Button();
        openCardButton.SetBinding(Button.TextProperty, new Binding("OpenCompanyCardButtonText", source: this));
        openCardButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenCompanyCardCommand", source: this));
        openCardButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        openCardButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        openCardButton.Padding = new Thickness(18d, 10d);
        actionStack.Children.Add(openCardButton);

        grid.Children.Add(actionStack);

        // Placed in row 1, column 0 so the passcode field sits under the company details and stays
        // left of the action buttons. It is hidden when the item is not passcode protected.
        var passcodeRow = new HorizontalStackLayout { Spacing = 8d, HorizontalOptions = LayoutOptions.Fill };
        passcodeRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPasscodeProtected"));
        Grid.SetRow(passcodeRow, 1);
        Grid.SetColumn(passcodeRow, 0);

        var passcodeShell = new Border();
        passcodeShell.SetValue(VisualElement.StyleProperty, FindAppResource("UiInputShell"));
        passcodeShell.HorizontalOptions = LayoutOptions.FillAndExpand;
        passcodeShell.Content = CreatePasscodeEntry();
        passcodeRow.Children.Add(passcodeShell);

        var visibilityButton = new Button();
        visibilityButton.SetBinding(Button.TextProperty, new Binding("PasscodeVisibilityText"));
        visibilityButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.TogglePasscodeVisibilityCommand", source: this));
        visibilityButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        visibilityButton.SetValue(VisualElement.StyleProperty, FindAppResource("UiGhostButton"));
        visibilityButton.VerticalOptions = LayoutOptions.Center;
        passcodeRow.Children.Add(visibilityButton);

        grid.Children.Add(passcodeRow);

        row.Content = grid;
        return row;
    }

    /// <summary>
    /// Shared by both templates. The placeholder comes from a property on this view. The text is
    /// two-way bound to the item's EnteredPasscode, so typing writes back into the item. IsPassword
    /// is the inverse of IsPasscodeVisible, so the text is masked whenever that flag is false.
    /// </summary>
    private Entry CreatePasscodeEntry()
    {
        var passcodeEntry = new Entry { StyleId = "PasscodeEntry" };
        passcodeEntry.SetBinding(Entry.PlaceholderProperty, new Binding("PasscodePlaceholderText", source: this));
        passcodeEntry.SetBinding(Entry.TextProperty, new Binding("EnteredPasscode", BindingMode.TwoWay));
        // Every Entry this factory creates is wired to OnPasscodeEntryTextChanged, so typing in
        // any card or row reaches that handler.
        passcodeEntry.TextChanged += OnPasscodeEntryTextChanged;
        passcodeEntry.SetBinding(Entry.IsPasswordProperty,
            new Binding("IsPasscodeVisible", converter: (IValueConverter)FindAppResource("InvertedBoolConverter")));
        passcodeEntry.HorizontalTextAlignment = TextAlignment.Center;
        return passcodeEntry;
    }

    /// <summary>
    /// Searches only Application.Current.Resources, not this view's or its parents' resource
    /// dictionaries. The value comes back as object, and callers cast it (for example to
    /// IValueConverter), so a key holding another type fails at the cast.
    /// </summary>
    private static object FindAppResource(string key)
    {
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
            return value;

        // Reached when there is no current application or the key is absent. It throws instead of
        // returning null, so a misspelled key stops construction of the view rather than leaving a
        // property unset.
        throw new KeyNotFoundException($"Static resource '{key}' was not found.");
    }
}
