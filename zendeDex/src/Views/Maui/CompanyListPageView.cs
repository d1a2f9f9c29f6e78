using Microsoft.Extensions.DependencyInjection;
using zendeDex.Resources.Strings;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Ui;
using zendeDex.Services;
using zendeDex.ViewModels;
using zendeDex.ViewModels.AccountSetup;
using zendeDex.ViewModels.Auth;

namespace zendeDex.Views.Maui;

/// <summary>
/// The company list page: the tree is built in code (CompanyListPageView.xaml.cs); here are its
/// named elements, the captions the rows read from this view, and the bindings of every text to
/// CompanyListViewModel, whose text properties follow the UI language.
/// </summary>
public partial class CompanyListPageView
{
    /// <summary>
    /// The row templates read these three captions through bindings whose source is this view,
    /// because inside a template the binding context is the row item. Each is an empty string until
    /// a CompanyListViewModel becomes the binding context.
    /// </summary>
    public static readonly BindableProperty OpenCompanyButtonTextProperty =
        BindableProperty.Create(nameof(OpenCompanyButtonText), typeof(string), typeof(CompanyListPageView), string.Empty);

    public static readonly BindableProperty OpenCompanyCardButtonTextProperty =
        BindableProperty.Create(nameof(OpenCompanyCardButtonText), typeof(string), typeof(CompanyListPageView), string.Empty);

    public static readonly BindableProperty PasscodePlaceholderTextProperty =
        BindableProperty.Create(nameof(PasscodePlaceholderText), typeof(string), typeof(CompanyListPageView), string.Empty);

    private ContentView PageRoot;
    private Label SubscriptionBannerTitleLabel;
    private Label SubscriptionBannerBodyLabel;
    private Button SubscriptionRenewButton;
    private Button SubscriptionDismissButton;
    private Label PageTitleLabel;
    private Label PageSubtitleLabel;
    private Label AccountSummaryLabel;
    private Label PasscodeBannerTitleLabel;
    private Label PasscodeBannerBodyLabel;
    private Button SetPasscodeButton;
    private Button PasscodeNotNowButton;
    private SearchBar SearchBar;
    private Label BusinessCategoryLabel;
    private Picker BusinessCategoryPicker;
    private Label ViewModeLabel;
    private Picker ViewModePicker;
    private Label SearchResultSummaryLabel;
    private Label FirstCompanySetupTitleLabel;
    private Label FirstCompanySetupSubtitleLabel;
    private Label FirstCompanySetupAccountLabel;
    private Button AddFirstCompanyButton;
    private Button ScanLocalCompaniesButton;
    private Button RestoreBackupButton;
    private Button SwitchAccountButton;
    private Label EmptyStateLabel;
    private CollectionView CardCollectionView;
    private CollectionView ListCollectionView;
    private CompanyListViewModel? _hostedViewModel;

    public CompanyListPageView()
    {
        InitializeComponent();

        // These bind the view's own properties to the page's binding context, which is how
        // page-level text reaches every realized row.
        SetBinding(OpenCompanyButtonTextProperty, new Binding(nameof(CompanyListViewModel.OpenCompanyText)));
        SetBinding(OpenCompanyCardButtonTextProperty, new Binding(nameof(CompanyListViewModel.OpenCompanyCardText)));
        SetBinding(PasscodePlaceholderTextProperty, new Binding(nameof(CompanyListViewModel.PasscodePlaceholder)));

        BindText(SubscriptionBannerTitleLabel, nameof(CompanyListViewModel.SubscriptionBannerTitle));
        BindText(SubscriptionBannerBodyLabel, nameof(CompanyListViewModel.SubscriptionBannerBody));
        BindText(SubscriptionRenewButton, nameof(CompanyListViewModel.SubscriptionBannerRenewText));
        BindText(SubscriptionDismissButton, nameof(CompanyListViewModel.SubscriptionBannerDismissText));
        BindText(PageTitleLabel, nameof(CompanyListViewModel.PageTitle));
        BindText(PageSubtitleLabel, nameof(CompanyListViewModel.PageSubtitle));
        BindText(AccountSummaryLabel, nameof(CompanyListViewModel.CurrentAccountSummary));
        BindText(PasscodeBannerTitleLabel, nameof(CompanyListViewModel.PasscodeBannerTitle));
        BindText(PasscodeBannerBodyLabel, nameof(CompanyListViewModel.PasscodeBannerBody));
        BindText(SetPasscodeButton, nameof(CompanyListViewModel.PasscodeBannerSetText));
        BindText(PasscodeNotNowButton, nameof(CompanyListViewModel.PasscodeBannerNotNowText));
        SearchBar.SetBinding(SearchBar.PlaceholderProperty, new Binding(nameof(CompanyListViewModel.SearchPlaceholder)));
        BindText(BusinessCategoryLabel, nameof(CompanyListViewModel.BusinessCategoryLabel));
        BindText(ViewModeLabel, nameof(CompanyListViewModel.ViewModeLabel));
        BindText(SearchResultSummaryLabel, nameof(CompanyListViewModel.SearchResultSummary));
        BindText(FirstCompanySetupTitleLabel, nameof(CompanyListViewModel.FirstCompanySetupTitle));
        BindText(FirstCompanySetupSubtitleLabel, nameof(CompanyListViewModel.FirstCompanySetupSubtitle));
        // Joins the two texts with a colon. A label of "Account" and a summary of "Main" show
        // "Account: Main". The label is visible only while HasAccountSummary is true.
        FirstCompanySetupAccountLabel.SetBinding(Label.TextProperty, new MultiBinding
        {
            Bindings =
            {
                new Binding(nameof(CompanyListViewModel.FirstCompanySetupAccountLabel)),
                new Binding(nameof(CompanyListViewModel.CurrentAccountSummary))
            },
            StringFormat = "{0}: {1}"
        });
        BindText(AddFirstCompanyButton, nameof(CompanyListViewModel.FirstCompanySetupAddCompany));
        BindText(ScanLocalCompaniesButton, nameof(CompanyListViewModel.FirstCompanySetupScanDevice));
        BindText(RestoreBackupButton, nameof(CompanyListViewModel.FirstCompanySetupRestoreBackup));
        BindText(SwitchAccountButton, nameof(CompanyListViewModel.FirstCompanySetupSwitchAccount));
        BindText(EmptyStateLabel, nameof(CompanyListViewModel.EmptyStateMessage));
        // Both layouts share one source. Only their IsVisible bindings decide which one shows.
        CardCollectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(CompanyListViewModel.FilteredCompaniesView)));
        ListCollectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(CompanyListViewModel.FilteredCompaniesView)));
    }

    /// <summary>Caption of every row's open button.</summary>
    public string OpenCompanyButtonText => (string)GetValue(OpenCompanyButtonTextProperty);

    /// <summary>Caption of every row's company card button.</summary>
    public string OpenCompanyCardButtonText => (string)GetValue(OpenCompanyCardButtonTextProperty);

    /// <summary>Placeholder of every row's passcode entry.</summary>
    public string PasscodePlaceholderText => (string)GetValue(PasscodePlaceholderTextProperty);

    /// <summary>
    /// Label and Button each declare their own TextProperty, so there are two overloads.
    /// </summary>
    private static void BindText(Label label, string path) => label.SetBinding(Label.TextProperty, new Binding(path));

    private static void BindText(Button button, string path) => button.SetBinding(Button.TextProperty, new Binding(path));

    /// <summary>The list asks its page for the passcode dialog and the scan for companies on this machine.</summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Detach from the previous list before attaching to the new one. Rebinding the same model
        // therefore still leaves exactly one handler for each event.
        if (_hostedViewModel is not null)
        {
            _hostedViewModel.SetPasscodeRequested -= OnSetPasscodeRequested;
            _hostedViewModel.OpenDiscoverLocalCompaniesRequested -= OnOpenDiscoverLocalCompaniesRequested;
        }

        // Any context that is not a CompanyListViewModel, including the null set by OnParentSet,
        // leaves the page with no subscriptions and no prompt.
        _hostedViewModel = BindingContext as CompanyListViewModel;
        if (_hostedViewModel is null)
            return;
        _hostedViewModel.SetPasscodeRequested += OnSetPasscodeRequested;
        _hostedViewModel.OpenDiscoverLocalCompaniesRequested += OnOpenDiscoverLocalCompaniesRequested;
        // Not awaited, so the binding change completes at once. The prompt is considered on every
        // binding to a list, subject to the checks in OfferFirstCompanySetupAsync.
        _ = OfferFirstCompanySetupAsync(_hostedViewModel);
    }

    /// <summary>A page taken off the window lets go of the list, which the navigation keeps for the next page.</summary>
    protected override void OnParentSet()
    {
        base.OnParentSet();
        // Clearing the context runs OnBindingContextChanged, which unsubscribes, so the list the
        // navigation keeps holds no handlers pointing at this page.
        if (Parent is null)
            BindingContext = null;
    }

    /// <summary>
    /// With no company yet, the first-company prompt opens unless it was turned off for this store;
    /// closing it ("remind later") goes on to Add Company like its add button.
    /// </summary>
    private static async Task OfferFirstCompanySetupAsync(CompanyListViewModel list)
    {
        // Waits for the list's initialization so that HasAnyCompanies reflects the loaded
        // companies.
        await list.Initialization;
        var storeId = (await App.Services.GetRequiredService<OnboardingStateService>().LoadAsync()).StoreId;
        var settingsService = App.Services.GetRequiredService<ISettingsService>();
        var settings = await settingsService.LoadAsync();
        // A store with no entry counts as not dismissed.
        if (list.HasAnyCompanies || settings.FirstCompanySetupDismissedByStore.GetValueOrDefault(storeId))
            return;

        // Every way out ends in a list command. ScanDevice and RestoreBackup run their own, and
        // any other action, remind-later included, runs AddFirstCompanyCommand.
        await ModalModuleHost.ShowDialogAsync(AppResources.FirstCompanySetup_Title, close => new FirstCompanySetupViewModel(
            list.CurrentAccountSummary,
            async choice =>
            {
                close();
                if (choice.DontShowAgain)
                {
                    // Keyed by store ID, so turning the prompt off in one store leaves it on for
                    // others.
                    settings.FirstCompanySetupDismissedByStore[storeId] = true;
                    await settingsService.SaveAsync(settings);
                }

                (choice.Action switch
                {
                    FirstCompanySetupCloseAction.ScanDevice => list.ScanLocalCompaniesCommand,
                    FirstCompanySetupCloseAction.RestoreBackup => list.RestoreFromBackupCommand,
                    _ => list.AddFirstCompanyCommand
                }).Execute(null);
            }));
    }

    /// <summary>A saved passcode hides the banner for good; a cancelled dialog leaves it as it was.</summary>
    private void OnSetPasscodeRequested(object? sender, EventArgs e)
    {
        var list = (CompanyListViewModel)sender!;
        _ = ModalModuleHost.ShowDialogAsync(AppResources.PasscodeSetup_DialogTitle, close =>
        {
            // A new setup model for each opening, so nothing from an earlier attempt carries over.
            var setup = new PasscodeSetupViewModel(
                App.Services.GetRequiredService<IOnboardingApiService>(),
                App.Services.GetRequiredService<OnboardingStateService>());
            setup.CloseRequested += async (_, saved) =>
            {
                close();
                if (saved)
                    await list.OnPasscodeSavedAsync();
            };
            return setup;
        });
    }

    /// <summary>Companies attached in the scan join the list once the dialog closes.</summary>
    private async void OnOpenDiscoverLocalCompaniesRequested(object? sender, EventArgs e)
    {
        var list = (CompanyListViewModel)sender!;
        // RefreshAsync runs only after the dialog's task completes, and it runs even when nothing
        // was attached.
        await ModalModuleHost.ShowDialogAsync(AppResources.DiscoverCompanies_Title, list.CreateDiscoverViewModel);
        await list.RefreshAsync();
    }

    /// <summary>Typing a new passcode clears the row's message about the last attempt.</summary>
    private void OnPasscodeEntryTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Only non-empty text clears the message, so emptying the field leaves it in place.
        // Entries whose context is not a row item are ignored.
        if (sender is Entry { BindingContext: CompanyListRowViewModel row } && !string.IsNullOrEmpty(e.NewTextValue))
            row.InlineStatusMessage = string.Empty;
    }
}
