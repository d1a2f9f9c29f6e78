/*
 * Backs the company list screen: it loads companies from ICompanyService into row view models,
 * runs a SQLite integrity check on each company's database file, filters the rows through a
 * collection view by business category and search text, and requires a passcode check before a
 * company opens. The constructor starts InitializeAsync, which checks workstation activation,
 * refreshes the feature gate, loads saved preferences and then calls RefreshAsync; it also starts
 * the passcode and subscription banner loads without awaiting them. Filter and view-mode choices
 * are saved through a SettingsService as culture-independent tokens. _suppressPreferenceSave
 * blocks those writes while values are restored from storage or rebuilt after a UI culture change.
 * The subscription banner is derived from onboarding state, which is resynced from the server at
 * most every fifteen minutes.
 */
using System.Diagnostics;
using System.Timers;
using Microsoft.Data.Sqlite;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Data;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Models.Onboarding;
using zendeDex.Resources.Strings;
using Microsoft.Maui.Controls;

namespace zendeDex.ViewModels
{
    /// <summary>
    /// Awaits here use ConfigureAwait(true), so each continuation returns to the captured context
    /// before it sets bound properties or raises change notifications.
    /// </summary>
    public class CompanyListViewModel : ViewModelBase
    {
        /// <summary>
        /// Written to settings in place of the localized "All" label, so a saved "all categories"
        /// choice still reads correctly after the UI language changes. IsAllCategoryFilter
        /// recognizes it.
        /// </summary>
        private const string FilterAllStorageToken = "__ALL__";
        /// <summary>
        /// Culture-independent view-mode values for persistence. ResolveStoredViewMode maps any
        /// label onto one of these two.
        /// </summary>
        private const string ViewModeCardsStorageToken = "Cards";
        private const string ViewModeListStorageToken = "List";
        private readonly ICompanyService _companyService;
        private readonly INavigationService _navigation;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// These optional services may be null. Without them there is no culture-change reload, the
        /// banners stay hidden, the account summary is not loaded, and CreateDiscoverViewModel
        /// throws.
        /// </summary>
        private readonly global::zendeDex.Services.Ui.ILocalizationService? _localizationService;
        private readonly Services.Onboarding.OnboardingStateService? _onboardingStateService;
        private readonly Services.Onboarding.IOnboardingApiService? _onboardingApiService;
        private readonly Services.ILocalCompanyDiscoveryService? _localCompanyDiscoveryService;
        /// <summary>
        /// Set while LoadPreferencesAsync or RefreshForCultureChange assigns the filter and
        /// view-mode properties, so their setters do not write the values being restored straight
        /// back to settings.
        /// </summary>
        private bool _suppressPreferenceSave;
        private string _searchText = string.Empty;
        /// <summary>
        /// Both defaults are the localized labels for the culture that is active at construction.
        /// IsCardView and IsAllCategoryFilter parse these labels, not the tokens.
        /// </summary>
        private string _selectedBusinessCategoryFilter = AppResources.CompanyList_FilterAll;
        private string _selectedViewMode = AppResources.CompanyList_ViewCards;
        private bool _showPasscodeSetupBanner;
        private bool _showSubscriptionBanner;
        private string _subscriptionBannerTitle = string.Empty;
        private string _subscriptionBannerBody = string.Empty;
        /// <summary>
        /// In the shown code the banner logic assigns only "warning" or "critical", so "info"
        /// appears only before the first banner evaluation.
        /// </summary>
        private string _subscriptionBannerSeverity = "info";
        /// <summary>
        /// Cached by LoadSubscriptionBannerStateAsync, with a fixed fallback when the subscription
        /// has no portal URL, and read later by OpenBillingPortalAsync. It stays empty until the
        /// first banner load gets past its early exits.
        /// </summary>
        private string _subscriptionBannerPortalUrl = string.Empty;
        /// <summary>
        /// Filled by LoadAccountSummaryAsync and handed to the discovery view model. It is null
        /// before the first RefreshAsync, and also when no onboarding service was supplied.
        /// </summary>
        private string? _currentStoreId;
        private string _currentAccountSummary = string.Empty;
        /// <summary>Resync subscription with server at most this often (avoids every tab visit).</summary>
        private static readonly TimeSpan SubscriptionBannerSyncInterval = TimeSpan.FromMinutes(15);
        /// <summary>Trial/subscription messaging window for dashboard banner.</summary>
        private const int SubscriptionExpiryWarningDays = 14;

        public CompanyListViewModel(
            ICompanyService companyService,
            INavigationService navigation,
            Services.Onboarding.OnboardingStateService? onboardingStateService = null,
            Services.ILocalCompanyDiscoveryService? localCompanyDiscoveryService = null,
            Services.Onboarding.IOnboardingApiService? onboardingApiService = null,
            global::zendeDex.Services.Ui.ILocalizationService? localizationService = null)
        {
            _companyService = companyService;
            _navigation = navigation;
            _onboardingStateService = onboardingStateService;
            _onboardingApiService = onboardingApiService;
            _localCompanyDiscoveryService = localCompanyDiscoveryService;
            _localizationService = localizationService;
            if (_localizationService is not null)
            {
                // A UI culture change rebuilds the localized labels and options through
                // RefreshForCultureChange.
                _localizationService.UiCultureChanged += OnUiCultureChanged;
            }
            // Preferences go through a SettingsService created here rather than through an
            // injected service.
            _settingsService = new SettingsService();
            Companies = new ObservableCollection<CompanyListRowViewModel>();
            // Every add, remove or clear refreshes the filtered view and re-raises the derived
            // visibility and count properties.
            Companies.CollectionChanged += OnCompaniesChanged;
            // The default view of this collection instance is used, and FilterCompany decides
            // which rows it exposes. Filter changes take effect only when Refresh is called, which
            // ApplySearchFilter and OnCompaniesChanged do.
            FilteredCompaniesView = CollectionViewSource.GetDefaultView(Companies);
            FilteredCompaniesView.Filter = FilterCompany;
            ViewModes = new ObservableCollection<string>
            {
                AppResources.CompanyList_ViewCards,
                AppResources.CompanyList_ViewList
            };
            BusinessCategoryOptions = new ObservableCollection<string>
            {
                AppResources.CompanyList_FilterAll
            };
            // Accepts either a row or a bare Company. A bare Company gets a new row, which runs
            // the integrity check synchronously, and any passcode entry or failed-attempt count
            // then lives only on that new row.
            OpenCompanyCommand = new RelayCommand(p =>
            {
                if (p is CompanyListRowViewModel row)
                {
                    // The task is discarded, so the command returns before the passcode check and
                    // navigation finish.
                    _ = OpenCompanyAsync(row);
                    return;
                }

                if (p is Company company)
                {
                    _ = OpenCompanyAsync(new CompanyListRowViewModel(company, EvaluateIntegrityStatus(company.Id)));
                }
            });
            OpenCompanyCardCommand = new RelayCommand(p =>
            {
                if (p is CompanyListRowViewModel row)
                {
                    _ = OpenCompanyCardAsync(row);
                    return;
                }

                if (p is Company company)
                {
                    _ = OpenCompanyCardAsync(new CompanyListRowViewModel(company, EvaluateIntegrityStatus(company.Id)));
                }
            });
            // Flips the masking of a single row's passcode field. Other parameter types are
            // ignored.
            TogglePasscodeVisibilityCommand = new RelayCommand(p =>
            {
                if (p is CompanyListRowViewModel row)
                {
                    row.IsPasscodeVisible = !row.IsPasscodeVisible;
                }
            });
            SetPasscodeFromBannerCommand = new RelayCommand(() => SetPasscodeRequested?.Invoke(this, EventArgs.Empty));
            DismissPasscodeBannerCommand = new RelayCommand(() => ShowPasscodeSetupBanner = false);
            // Persists the opt-out, while DismissPasscodeBannerCommand only hides the banner until
            // the next load.
            DontAskPasscodeAgainCommand = new RelayCommand(async () => await DontAskPasscodeAgainAsync());
            OpenBillingPortalCommand = new RelayCommand(async _ => await OpenBillingPortalAsync());
            DismissSubscriptionBannerCommand = new RelayCommand(() => ShowSubscriptionBanner = false);
            AddFirstCompanyCommand = new RelayCommand(() => _navigation.NavigateAddCompanyAsync());
            ScanLocalCompaniesCommand = new RelayCommand(() => OpenDiscoverLocalCompaniesRequested?.Invoke(this, EventArgs.Empty));
            RestoreFromBackupCommand = new RelayCommand(() => _navigation.OpenStandaloneRestoreDialog());
            SwitchAccountCommand = new RelayCommand(() => _navigation.RequestSwitchAccountAsync());
            // Only the initialization task is kept for the page to await. The two banner loads run
            // alongside it, and each of the three loads onboarding state on its own.
            Initialization = InitializeAsync();
            _ = LoadPasscodeBannerStateAsync();
            _ = LoadSubscriptionBannerStateAsync(skipServerSync: false);
        }

        public ObservableCollection<CompanyListRowViewModel> Companies { get; }

        /// <summary>The list's last load (the first, or the one when it is shown again), which its page waits for before offering first-company setup.</summary>
        public Task Initialization { get; internal set; }
        public ICollectionView FilteredCompaniesView { get; }
        public ObservableCollection<string> ViewModes { get; }
        public ObservableCollection<string> BusinessCategoryOptions { get; }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // SetProperty returns false for an unchanged value, so re-assigning the same text
                // neither refilters nor writes settings.
                if (!SetProperty(ref _searchText, value)) return;
                ApplySearchFilter();
                // The save runs unawaited and returns at once while _suppressPreferenceSave is
                // set.
                _ = SavePreferencesAsync();
            }
        }

        public string SelectedBusinessCategoryFilter
        {
            get => _selectedBusinessCategoryFilter;
            set
            {
                if (!SetProperty(ref _selectedBusinessCategoryFilter, value)) return;
                ApplySearchFilter();
                _ = SavePreferencesAsync();
            }
        }

        public string SelectedViewMode
        {
            get => _selectedViewMode;
            set
            {
                if (!SetProperty(ref _selectedViewMode, value)) return;
                // These three properties are computed from SelectedViewMode, so they are raised
                // here. No refilter happens because the view mode does not affect which rows are
                // visible.
                OnPropertyChanged(nameof(IsCardView));
                OnPropertyChanged(nameof(IsCardViewVisible));
                OnPropertyChanged(nameof(IsListViewVisible));
                _ = SavePreferencesAsync();
            }
        }

        /// <summary>
        /// The label is parsed through IsCardViewMode, so stored tokens and labels from either
        /// language resolve to the same mode.
        /// </summary>
        public bool IsCardView => IsCardViewMode(SelectedViewMode);
        public bool HasAnyCompanies => Companies.Count > 0;
        /// <summary>
        /// Counts by enumerating the filtered view on every read, so each notification re-walks the
        /// visible rows.
        /// </summary>
        public int VisibleCompanyCount => FilteredCompaniesView.Cast<object>().Count();
        public bool HasCompanies => VisibleCompanyCount > 0;
        public bool IsEmpty => !HasCompanies;
        /// <summary>
        /// The setup panel depends on the unfiltered list. For example, with three companies and a
        /// search that matches none, HasAnyCompanies is true and IsEmpty is true, so
        /// ShowFilteredEmptyState shows and the setup panel stays hidden.
        /// </summary>
        public bool ShowFirstCompanySetupPanel => !HasAnyCompanies;
        public bool ShowFilteredEmptyState => HasAnyCompanies && IsEmpty;
        public bool IsCardViewVisible => HasCompanies && IsCardView;
        public bool IsListViewVisible => HasCompanies && !IsCardView;
        public string CurrentAccountSummary
        {
            get => _currentAccountSummary;
            private set
            {
                // HasAccountSummary is raised only when the summary text actually changes.
                if (SetProperty(ref _currentAccountSummary, value))
                {
                    OnPropertyChanged(nameof(HasAccountSummary));
                }
            }
        }
        public bool HasAccountSummary => !string.IsNullOrWhiteSpace(CurrentAccountSummary);
        /// <summary>
        /// These labels are read from AppResources on every get. NotifyLocalizedDisplayProperties
        /// raises them again after a culture switch so bindings fetch the new text.
        /// </summary>
        public string PageTitle => AppResources.CompanyList_Title;
        public string PageSubtitle => AppResources.CompanyList_Subtitle;
        public string SearchPlaceholder => AppResources.CompanyList_SearchTooltip;
        public string BusinessCategoryLabel => AppResources.CompanyList_BusinessCategory;
        public string ViewModeLabel => AppResources.CompanyList_View;
        public string OpenCompanyText => AppResources.Common_Open;
        public string OpenCompanyCardText => AppResources.Common_Card;
        public string PasscodePlaceholder => AppResources.CompanyList_ColPasscode;
        public string FirstCompanySetupTitle => AppResources.FirstCompanySetup_Title;
        public string FirstCompanySetupSubtitle => AppResources.FirstCompanySetup_Subtitle;
        public string FirstCompanySetupAccountLabel => AppResources.FirstCompanySetup_AccountLabel;
        public string FirstCompanySetupAddCompany => AppResources.FirstCompanySetup_AddCompany;
        public string FirstCompanySetupScanDevice => AppResources.FirstCompanySetup_ScanDevice;
        public string FirstCompanySetupRestoreBackup => AppResources.FirstCompanySetup_RestoreBackup;
        public string FirstCompanySetupSwitchAccount => AppResources.FirstCompanySetup_SwitchAccount;

        /// <summary>
        /// The format depends only on the search text, not on the category filter. With an empty
        /// search and a category filter that leaves 2 rows, the "companies" format is still used
        /// with 2.
        /// </summary>
        public string SearchResultSummary =>
            string.IsNullOrWhiteSpace(SearchText)
                ? string.Format(AppResources.CompanyList_SearchResultCompaniesFormat, VisibleCompanyCount)
                : string.Format(AppResources.CompanyList_SearchResultMatchesFormat, VisibleCompanyCount);

        public string EmptyStateMessage => HasAnyCompanies
            ? AppResources.CompanyList_EmptyNoMatch
            : AppResources.CompanyList_EmptyNoCompanies;
        public ICommand OpenCompanyCommand { get; }
        public ICommand OpenCompanyCardCommand { get; }
        public ICommand TogglePasscodeVisibilityCommand { get; }
        public ICommand SetPasscodeFromBannerCommand { get; }
        public ICommand DismissPasscodeBannerCommand { get; }
        public ICommand DontAskPasscodeAgainCommand { get; }

        public bool ShowPasscodeSetupBanner
        {
            get => _showPasscodeSetupBanner;
            private set => SetProperty(ref _showPasscodeSetupBanner, value);
        }

        public string PasscodeBannerTitle => AppResources.PasscodeSetup_BannerTitle;
        public string PasscodeBannerBody => AppResources.PasscodeSetup_BannerBody;
        public string PasscodeBannerSetText => AppResources.PasscodeSetup_BannerSetButton;
        public string PasscodeBannerNotNowText => AppResources.PasscodeSetup_BannerNotNow;
        public string PasscodeBannerDontAskText => AppResources.PasscodeSetup_BannerDontAsk;

        public bool ShowSubscriptionBanner
        {
            get => _showSubscriptionBanner;
            private set => SetProperty(ref _showSubscriptionBanner, value);
        }

        public string SubscriptionBannerTitle
        {
            get => _subscriptionBannerTitle;
            private set => SetProperty(ref _subscriptionBannerTitle, value);
        }

        public string SubscriptionBannerBody
        {
            get => _subscriptionBannerBody;
            private set => SetProperty(ref _subscriptionBannerBody, value);
        }

        /// <summary>
        /// info | warning | critical — for banner styling when added in the companies UI.
        /// </summary>
        public string SubscriptionBannerSeverity
        {
            get => _subscriptionBannerSeverity;
            private set => SetProperty(ref _subscriptionBannerSeverity, value);
        }

        public string SubscriptionBannerRenewText => AppResources.SubscriptionBanner_Renew;
        public string SubscriptionBannerDismissText => AppResources.SubscriptionBanner_Dismiss;

        public ICommand OpenBillingPortalCommand { get; }
        public ICommand DismissSubscriptionBannerCommand { get; }
        public ICommand AddFirstCompanyCommand { get; }
        public ICommand ScanLocalCompaniesCommand { get; }
        public ICommand RestoreFromBackupCommand { get; }
        public ICommand SwitchAccountCommand { get; }
        public event EventHandler? SetPasscodeRequested;
        public event EventHandler? OpenDiscoverLocalCompaniesRequested;

        /// <summary>
        /// Called after first-login passcode setup saves from the dashboard banner.
        /// </summary>
        public async Task OnPasscodeSavedAsync()
        {
            // Hidden first, so the banner disappears even when there is no state service to
            // persist to.
            ShowPasscodeSetupBanner = false;
            if (_onboardingStateService is null) return;

            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            // With the last login method no longer "otp", the next LoadPasscodeBannerStateAsync no
            // longer shows the banner.
            state.LastLoginMethod = "passcode";
            await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        }

        private async Task LoadPasscodeBannerStateAsync()
        {
            if (_onboardingStateService is null) return;
            try
            {
                var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
                // Shown only when a passcode reset is suggested and the last login used a one-time
                // code ("otp", in any case).
                ShowPasscodeSetupBanner =
                    state.SuggestPasscodeReset &&
                    string.Equals(state.LastLoginMethod, "otp", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any failure to read onboarding state hides the banner instead of surfacing an
                // error.
                ShowPasscodeSetupBanner = false;
            }
        }

        private async Task DontAskPasscodeAgainAsync()
        {
            // Clears SuggestPasscodeReset in stored state, so the banner stays off across later
            // loads, not only for this instance.
            ShowPasscodeSetupBanner = false;
            if (_onboardingStateService is null) return;

            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            state.SuggestPasscodeReset = false;
            await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        }

        /// <summary>Reload subscription banner from cached state and, on a throttle, server (trial end, paid period end, etc.).</summary>
        public Task RefreshSubscriptionBannerAsync()
        {
            return LoadSubscriptionBannerStateAsync(skipServerSync: false);
        }

        /// <summary>
        /// Reloads subscription banner after UI culture change from local cache only (skips server fetch).
        /// </summary>
        public Task RefreshSubscriptionBannerForCultureChangeAsync()
        {
            return LoadSubscriptionBannerStateAsync(skipServerSync: true);
        }

        /// <summary>
        /// The checks run in priority order and the first match returns: paused, then a paid
        /// subscription with a scheduled end, then ended or expired, then grace or past due, then a
        /// trial ending within SubscriptionExpiryWarningDays. Anything else hides the banner.
        /// </summary>
        private async Task LoadSubscriptionBannerStateAsync(bool skipServerSync = false)
        {
            if (_onboardingStateService is null)
            {
                ShowSubscriptionBanner = false;
                return;
            }

            try
            {
                var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
                // The sync may overwrite state.Subscription in place, so the banner below reads
                // the refreshed values.
                if (!skipServerSync)
                    await TrySyncSubscriptionFromServerAsync(state).ConfigureAwait(true);
                var sub = state.Subscription;
                _subscriptionBannerPortalUrl = string.IsNullOrWhiteSpace(sub.BillingPortalUrl)
                    ? "https://portal.example"
                    : sub.BillingPortalUrl;

                var now = DateTime.UtcNow;
                // The normalized status is compared below against lowercase literals such as
                // "canceled" and "grace".
                var status = Services.Subscription.SubscriptionAccessRules.NormalizeStatus(sub.Status);
                var trialEnds = sub.TrialEndsAtUtc;
                var graceEnds = sub.GraceEndsAtUtc;
                var periodEnd = sub.CurrentPeriodEndUtc;
                var hasPaid = Services.Subscription.SubscriptionAccessRules.HasActivePaidSubscription(sub);

                // Pause is checked before paid status, so a paused paid subscription shows the
                // paused banner.
                if (sub.IsPaused)
                {
                    SubscriptionBannerSeverity = "warning";
                    SubscriptionBannerTitle = AppResources.SubscriptionBanner_PausedTitle;
                    SubscriptionBannerBody = sub.PauseResumesAtUtc is { } resumesUtc
                        ? string.Format(AppResources.SubscriptionBanner_PausedBodyFormat, resumesUtc.ToLocalTime().ToString("d"))
                        : AppResources.SubscriptionBanner_PausedBodyNoDate;
                    ShowSubscriptionBanner = true;
                    return;
                }

                if (hasPaid)
                {
                    // An explicit cancellation date wins. Otherwise the period end counts only
                    // when CancelAtPeriodEnd is set. A date already past falls through to hiding
                    // the banner.
                    DateTime? willEnd = sub.CancellationEffectiveUtc ?? (sub.CancelAtPeriodEnd ? periodEnd : null);
                    if (willEnd is { } endUtc && endUtc > now)
                    {
                        // Partial days round up. For example, an end 2.3 days away shows 3 days.
                        var daysLeft = (int)Math.Ceiling((endUtc - now).TotalDays);
                        SubscriptionBannerSeverity = "warning";
                        SubscriptionBannerTitle = AppResources.SubscriptionBanner_CancelScheduledTitle;
                        SubscriptionBannerBody = string.Format(
                            AppResources.SubscriptionBanner_CancelScheduledBodyFormat,
                            daysLeft,
                            endUtc.ToLocalTime().ToString("d"));
                        ShowSubscriptionBanner = true;
                        return;
                    }

                    // A paid subscription with no future end date shows no banner.
                    ShowSubscriptionBanner = false;
                    return;
                }

                var statusEnded = status is "canceled" or "expired";

                // Expired means an ended status, or a trial end that is set (not the default
                // DateTime), already past, and with no grace end date. A set grace date, even a
                // past one, skips this branch.
                if (statusEnded || (trialEnds != default && trialEnds < now && graceEnds == null))
                {
                    SubscriptionBannerSeverity = "critical";
                    SubscriptionBannerTitle = AppResources.SubscriptionBanner_ExpiredTitle;
                    SubscriptionBannerBody = string.Format(
                        AppResources.SubscriptionBanner_ExpiredBodyFormat,
                        trialEnds == default ? AppResources.BackupRestore_ValueUnknown : trialEnds.ToLocalTime().ToString("d"));
                    ShowSubscriptionBanner = true;
                    return;
                }

                var inGrace = status is "grace" or "pastdue" or "past_due";

                // Grace applies either by status or by a grace end date still in the future. A
                // past grace date with a non-grace status falls through to the trial check.
                if (inGrace || (graceEnds != null && graceEnds > now))
                {
                    var graceStr = graceEnds?.ToLocalTime().ToString("d") ?? AppResources.BackupRestore_ValueUnknown;
                    SubscriptionBannerSeverity = "critical";
                    SubscriptionBannerTitle = AppResources.SubscriptionBanner_GraceTitle;
                    SubscriptionBannerBody = string.Format(AppResources.SubscriptionBanner_GraceBodyFormat, graceStr);
                    ShowSubscriptionBanner = true;
                    return;
                }

                if (trialEnds != default && trialEnds > now)
                {
                    // For example, a trial ending in 13.5 days gives 14 and shows the warning,
                    // while 14.2 days gives 15 and no banner.
                    var daysLeft = (int)Math.Ceiling((trialEnds - now).TotalDays);
                    if (daysLeft <= SubscriptionExpiryWarningDays)
                    {
                        SubscriptionBannerSeverity = "warning";
                        // Picks the trial wording when the trial is active or the status is
                        // "trialing", and the renewal wording otherwise.
                        SubscriptionBannerTitle = sub.IsTrialActive || status == "trialing"
                            ? AppResources.SubscriptionBanner_TrialEndingTitle
                            : AppResources.SubscriptionBanner_RenewalDueTitle;
                        SubscriptionBannerBody = string.Format(
                            AppResources.SubscriptionBanner_ExpiringBodyFormat,
                            daysLeft,
                            trialEnds.ToLocalTime().ToString("d"));
                        ShowSubscriptionBanner = true;
                        return;
                    }
                }

                // No condition matched, including a trial end more than 14 days away or a trial
                // end that was never set.
                ShowSubscriptionBanner = false;
            }
            catch
            {
                // Any failure here, including a failed state load, hides the banner.
                ShowSubscriptionBanner = false;
            }
        }

        private async Task TrySyncSubscriptionFromServerAsync(OnboardingState state)
        {
            // A server sync needs the API service, a store id and an auth token. Without them the
            // cached subscription is used as is.
            if (_onboardingApiService is null || string.IsNullOrWhiteSpace(state.StoreId) || string.IsNullOrWhiteSpace(state.AuthToken))
                return;
            // Throttle. A LastSyncUtc within the last fifteen minutes skips the call, and a null
            // LastSyncUtc always lets it through.
            if (state.Subscription.LastSyncUtc is { } lastSync
                && DateTime.UtcNow - lastSync < SubscriptionBannerSyncInterval)
                return;

            try
            {
                var raw = await _onboardingApiService
                    .GetSubscriptionStatusAsync(state.StoreId, state.AuthToken, "payroll")
                    .ConfigureAwait(true);
                // The payload is mapped into the same state object the caller reads next, saved,
                // and pushed to the app-wide workspace subscription when one exists.
                Services.Subscription.SubscriptionPayloadMapper.Apply(state, raw);
                // Safe to dereference only because the caller shown here returns early when
                // _onboardingStateService is null.
                await _onboardingStateService!.SaveAsync(state).ConfigureAwait(true);
                App.WorkspaceSubscription?.Apply(state.Subscription);
            }
            catch
            {
                /* Keep cached subscription state on offline/API failure. */
            }
        }

        /// <summary>
        /// Loads the auth token if state is available, builds the subscribe page from the cached
        /// portal URL, and tries to wrap it in a bridged URL carrying the token. It falls back to
        /// the plain page, then opens the result with the shell. Any failure is swallowed.
        /// </summary>
        private async Task OpenBillingPortalAsync()
        {
            try
            {
                var authToken = string.Empty;
                if (_onboardingStateService is not null)
                {
                    var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
                    authToken = state.AuthToken ?? string.Empty;
                }

                var targetUrl = Services.Onboarding.PosWebBridgeLaunchUrls.PayrollSubscribePageUrl(_subscriptionBannerPortalUrl);
                var launchUrl =
                    Services.Onboarding.PosWebBridgeLaunchUrls.TryBuildBridgedUrl(
                        targetUrl,
                        authToken,
                        out var bridged)
                        ? bridged
                        : targetUrl;

                // UseShellExecute is required for Process.Start to open a URL with the system's
                // default handler rather than treat it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = launchUrl,
                    UseShellExecute = true
                });
            }
            catch
            {
                // Best effort fallback if portal can't be opened.
            }
        }
        /// <summary>
        /// Replaces every row. Clear and each Add raise CollectionChanged, so the view refreshes
        /// once per company plus once for the clear. Each new row also runs a synchronous integrity
        /// check that opens that company's database file.
        /// </summary>
        public async Task RefreshAsync()
        {
            await LoadAccountSummaryAsync().ConfigureAwait(true);

            var companies = await _companyService.GetAllAsync();
            Companies.Clear();
            foreach (var company in companies)
            {
                Companies.Add(new CompanyListRowViewModel(company, EvaluateIntegrityStatus(company.Id)));
            }
            // Runs before ApplySearchFilter because rebuilding the options may reset the selected
            // category to "All" when the saved category is no longer present.
            RebuildFilterOptions();
            ApplySearchFilter();
            OnPropertyChanged(nameof(ShowFirstCompanySetupPanel));
        }

        private async Task LoadAccountSummaryAsync()
        {
            // Without a state service the store id is reset, but any earlier summary text is left
            // unchanged.
            if (_onboardingStateService is null)
            {
                _currentStoreId = null;
                return;
            }

            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            _currentStoreId = state.StoreId;
            CurrentAccountSummary = Services.Onboarding.AccountSessionService.BuildAccountSummary(state);
        }

        /// <summary>
        /// The returned view model gets _currentStoreId, which is only set once RefreshAsync has
        /// loaded the account. The close callback is passed through unchanged.
        /// </summary>
        public AccountSetup.DiscoverLocalCompaniesViewModel CreateDiscoverViewModel(Action close)
        {
            // Callers must check the discovery service is present, since this throws when it was
            // not supplied.
            if (_localCompanyDiscoveryService is null)
                throw new InvalidOperationException("Local company discovery is not configured.");

            return new AccountSetup.DiscoverLocalCompaniesViewModel(
                _localCompanyDiscoveryService,
                _companyService,
                _currentStoreId,
                close);
        }

        /// <summary>
        /// Unlike ApplySearchFilter, this also raises HasAnyCompanies, because the unfiltered
        /// collection itself changed.
        /// </summary>
        private void OnCompaniesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            FilteredCompaniesView.Refresh();
            OnPropertyChanged(nameof(HasAnyCompanies));
            OnPropertyChanged(nameof(VisibleCompanyCount));
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(HasCompanies));
            OnPropertyChanged(nameof(ShowFirstCompanySetupPanel));
            OnPropertyChanged(nameof(ShowFilteredEmptyState));
            OnPropertyChanged(nameof(IsCardViewVisible));
            OnPropertyChanged(nameof(IsListViewVisible));
            OnPropertyChanged(nameof(SearchResultSummary));
            OnPropertyChanged(nameof(EmptyStateMessage));
        }

        /// <summary>
        /// The category must match first. The search then matches a trimmed, case-insensitive
        /// substring of any of six fields. For example, the query " acme " matches a company whose
        /// DBAName is "ACME Foods".
        /// </summary>
        private bool FilterCompany(object obj)
        {
            // Anything in the view that is not a row is hidden.
            if (obj is not CompanyListRowViewModel row) return false;
            var c = row.Company;

            // The category test is also a substring test, so a filter of "Retail" keeps a company
            // in "Retail Services".
            if (!IsAll(SelectedBusinessCategoryFilter) && !Contains(c.BusinessCategory, SelectedBusinessCategoryFilter))
                return false;
            if (string.IsNullOrWhiteSpace(SearchText)) return true;

            var query = SearchText.Trim();
            return Contains(c.LegalName, query)
                || Contains(c.Name, query)
                || Contains(c.DBAName, query)
                || Contains(c.EIN, query)
                || Contains(c.Address, query)
                || Contains(c.State, query);
        }

        /// <summary>
        /// Called after the filter inputs or the company list change. HasAnyCompanies is not raised
        /// here because the unfiltered list is unchanged.
        /// </summary>
        private void ApplySearchFilter()
        {
            FilteredCompaniesView.Refresh();
            OnPropertyChanged(nameof(VisibleCompanyCount));
            OnPropertyChanged(nameof(HasCompanies));
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(ShowFirstCompanySetupPanel));
            OnPropertyChanged(nameof(ShowFilteredEmptyState));
            OnPropertyChanged(nameof(IsCardViewVisible));
            OnPropertyChanged(nameof(IsListViewVisible));
            OnPropertyChanged(nameof(SearchResultSummary));
            OnPropertyChanged(nameof(EmptyStateMessage));
        }

        /// <summary>
        /// A null or blank field never matches, even when the query would match an empty string.
        /// </summary>
        private static bool Contains(string? source, string query)
            => !string.IsNullOrWhiteSpace(source)
               && source.Contains(query, StringComparison.OrdinalIgnoreCase);
        private static bool IsAll(string? value) => IsAllCategoryFilter(value);

        private static CompanyIntegrityStatus EvaluateIntegrityStatus(Guid companyId)
        {
            try
            {
                var filePath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
                // Checked before opening because Microsoft.Data.Sqlite's default mode creates a
                // missing database file on Open.
                if (!File.Exists(filePath))
                {
                    return new CompanyIntegrityStatus(
                        "Integrity: Warning",
                        "Company database file is missing.",
                        "#FEF3C7",
                        "#92400E",
                        true);
                }

                var connectionString = $"Data Source={filePath}";
                using var connection = new SqliteConnection(connectionString);
                connection.Open();

                using var cmd = connection.CreateCommand();
                cmd.CommandText = "PRAGMA integrity_check;";
                // ExecuteScalar returns only the first row, so for a damaged file only the first
                // reported problem appears in the message.
                var result = cmd.ExecuteScalar()?.ToString()?.Trim();
                var healthy = string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase);

                // "ok" is compared case-insensitively. A null result reports "failed" in the
                // message.
                return healthy
                    ? new CompanyIntegrityStatus("Integrity: Healthy", "No integrity issues detected.", "#DCFCE7", "#166534", false)
                    : new CompanyIntegrityStatus("Integrity: Warning", $"Integrity check: {result ?? "failed"}", "#FEE2E2", "#991B1B", true);
            }
            catch (Exception ex)
            {
                return new CompanyIntegrityStatus(
                    "Integrity: Warning",
                    $"Integrity check unavailable: {ex.Message}",
                    "#FEE2E2",
                    "#991B1B",
                    true);
            }
        }

        /// <summary>
        /// Categories are trimmed, blanks dropped, de-duplicated case-insensitively (the first
        /// spelling seen is kept) and sorted, with the "All" label first. For example, "Food ",
        /// "retail", "Retail" give All, Food, retail.
        /// </summary>
        private void RebuildFilterOptions()
        {
            var currentCategory = SelectedBusinessCategoryFilter;

            var categories = Companies
                .Select(c => c.Company.BusinessCategory?.Trim())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(s => s!, StringComparer.OrdinalIgnoreCase)
                .Select(s => s!)
                .ToList();

            BusinessCategoryOptions.Clear();
            BusinessCategoryOptions.Add(AppResources.CompanyList_FilterAll);
            foreach (var c in categories) BusinessCategoryOptions.Add(c);

            // The previous selection is kept only if the new options contain that exact string.
            // Otherwise "All" is selected, which refilters and saves unless saving is suppressed.
            SelectedBusinessCategoryFilter = IsAllCategoryFilter(currentCategory)
                ? AppResources.CompanyList_FilterAll
                : BusinessCategoryOptions.Contains(currentCategory)
                    ? currentCategory
                    : AppResources.CompanyList_FilterAll;
        }

        /// <summary>
        /// The card mode and category are captured before the labels are replaced, because
        /// IsCardView and IsAllCategoryFilter interpret the current labels. The options are then
        /// rebuilt in the new language with saving suppressed.
        /// </summary>
        public void RefreshForCultureChange()
        {
            var wasCardView = IsCardView;
            var wasAllCategory = IsAllCategoryFilter(SelectedBusinessCategoryFilter);
            var categoryName = wasAllCategory ? null : SelectedBusinessCategoryFilter?.Trim();

            _suppressPreferenceSave = true;
            try
            {
                ViewModes.Clear();
                ViewModes.Add(AppResources.CompanyList_ViewCards);
                ViewModes.Add(AppResources.CompanyList_ViewList);
                // The old-language label is still selected at this point, so the mode is
                // re-expressed with the new culture's label.
                SelectedViewMode = wasCardView
                    ? AppResources.CompanyList_ViewCards
                    : AppResources.CompanyList_ViewList;

                RebuildFilterOptions();

                if (wasAllCategory)
                {
                    SelectedBusinessCategoryFilter = AppResources.CompanyList_FilterAll;
                }
                else if (!string.IsNullOrWhiteSpace(categoryName))
                {
                    // A case-insensitive lookup, unlike the exact Contains check in
                    // RebuildFilterOptions, so a category that differs only in case is still
                    // found.
                    var match = BusinessCategoryOptions.FirstOrDefault(option =>
                        !IsAllCategoryFilter(option)
                        && string.Equals(option, categoryName, StringComparison.OrdinalIgnoreCase));
                    SelectedBusinessCategoryFilter = match ?? AppResources.CompanyList_FilterAll;
                }

                ApplySearchFilter();
                NotifyLocalizedDisplayProperties();
                // The banner is reloaded from cached state only, so a language switch does not
                // trigger a server call.
                _ = RefreshSubscriptionBannerForCultureChangeAsync();
            }
            finally
            {
                // Saves requested inside the try were skipped, so the stored preferences keep
                // their culture-independent tokens.
                _suppressPreferenceSave = false;
            }
        }

        private void OnUiCultureChanged(object? sender, EventArgs e)
        {
            RefreshForCultureChange();
        }

        private void NotifyLocalizedDisplayProperties()
        {
            OnPropertyChanged(nameof(PageTitle));
            OnPropertyChanged(nameof(PageSubtitle));
            OnPropertyChanged(nameof(SearchPlaceholder));
            OnPropertyChanged(nameof(BusinessCategoryLabel));
            OnPropertyChanged(nameof(ViewModeLabel));
            OnPropertyChanged(nameof(OpenCompanyText));
            OnPropertyChanged(nameof(OpenCompanyCardText));
            OnPropertyChanged(nameof(PasscodePlaceholder));
            OnPropertyChanged(nameof(FirstCompanySetupTitle));
            OnPropertyChanged(nameof(FirstCompanySetupSubtitle));
            OnPropertyChanged(nameof(FirstCompanySetupAccountLabel));
            OnPropertyChanged(nameof(FirstCompanySetupAddCompany));
            OnPropertyChanged(nameof(FirstCompanySetupScanDevice));
            OnPropertyChanged(nameof(FirstCompanySetupRestoreBackup));
            OnPropertyChanged(nameof(FirstCompanySetupSwitchAccount));
            OnPropertyChanged(nameof(SearchResultSummary));
            OnPropertyChanged(nameof(EmptyStateMessage));
            OnPropertyChanged(nameof(PasscodeBannerTitle));
            OnPropertyChanged(nameof(PasscodeBannerBody));
            OnPropertyChanged(nameof(PasscodeBannerSetText));
            OnPropertyChanged(nameof(PasscodeBannerNotNowText));
            OnPropertyChanged(nameof(PasscodeBannerDontAskText));
            OnPropertyChanged(nameof(SubscriptionBannerTitle));
            OnPropertyChanged(nameof(SubscriptionBannerBody));
            OnPropertyChanged(nameof(SubscriptionBannerRenewText));
            OnPropertyChanged(nameof(SubscriptionBannerDismissText));
        }

        /// <summary>
        /// Treats blank, the storage token, the current "All" label, "All" and one more fixed
        /// literal as "all". A value saved under another UI language therefore still means "all
        /// categories".
        /// </summary>
        private static bool IsAllCategoryFilter(string? value)
        {
            if (string.IsNullOrWhiteSpace(value) ||
                string.Equals(value, FilterAllStorageToken, StringComparison.Ordinal))
            {
                return true;
            }

            if (string.Equals(value, AppResources.CompanyList_FilterAll, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return value.Equals("All", StringComparison.OrdinalIgnoreCase) ||
                   value.Equals("Tất cả", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Defaults to cards for blank or unrecognized input. Only the list token, the current list
        /// label or a fixed literal select list view. For example, "list" returns false and "xyz"
        /// returns true.
        /// </summary>
        private static bool IsCardViewMode(string? value)
        {
            if (string.IsNullOrWhiteSpace(value) ||
                string.Equals(value, ViewModeCardsStorageToken, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.Equals(value, ViewModeListStorageToken, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.Equals(value, AppResources.CompanyList_ViewCards, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, ViewModeCardsStorageToken, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "Thẻ", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.Equals(value, AppResources.CompanyList_ViewList, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, ViewModeListStorageToken, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "Danh sách", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Normalize legacy localized labels to stable tokens for persistence.
        /// </summary>
        private static string ResolveStoredViewMode(string? value)
        {
            // Because IsCardViewMode defaults to true, any unrecognized label is stored as the
            // cards token.
            return IsCardViewMode(value) ? ViewModeCardsStorageToken : ViewModeListStorageToken;
        }

        private async Task OpenCompanyAsync(CompanyListRowViewModel row)
        {
            // Navigates only after the row passes the passcode check. A refused check leaves its
            // reason in the row's InlineStatusMessage.
            if (!await EnsureUnlockedAsync(row)) return;
            _navigation.NavigateTo<CompanyDetailViewModel>(row.Company.Id);
        }

        private async Task OpenCompanyCardAsync(CompanyListRowViewModel row)
        {
            if (!await EnsureUnlockedAsync(row)) return;
            _navigation.NavigateTo<CompanyProfiles.CompanyCardViewModel>(row.Company.Id);
        }

        /// <summary>
        /// The checks run in order: refresh the security data from storage, allow when no passcode
        /// is required, refuse when none is stored, refuse during lockout, refuse an empty entry,
        /// then validate. A wrong passcode registers a failed attempt, which may start a lockout.
        /// </summary>
        private async Task<bool> EnsureUnlockedAsync(CompanyListRowViewModel row)
        {
            var company = row.Company;
            // Re-reads the company so passcode settings changed since the list loaded apply to
            // this attempt.
            var fresh = await _companyService.GetByIdAsync(company.Id).ConfigureAwait(true);
            if (fresh is not null)
                row.RefreshSecurityFrom(fresh);

            // This check reads the flag from the fresh copy when one was found, and a company that
            // does not require a passcode opens at once. The setup hint is still written to the
            // row so the user is nudged to add one.
            if (!(fresh ?? company).RequirePasscodeOnOpen)
            {
                row.InlineStatusMessage = AppResources.CompanyList_StatusSetupPasscode;
                return true;
            }

            // A passcode is required but none is stored, so opening is refused until one is set
            // up.
            if (!row.HasStoredPasscode)
            {
                row.InlineStatusMessage = AppResources.CompanyList_StatusSetupPasscode;
                return false;
            }

            if (row.IsTemporarilyLockedOut)
            {
                // Lockout is checked before the entry, so no validation call is made while the row
                // is locked.
                var remaining = row.RemainingLockSeconds;
                row.InlineStatusMessage = string.Format(
                    AppResources.CompanyList_StatusTooManyAttemptsFormat,
                    remaining);
                return false;
            }

            var inputPasscode = (row.EnteredPasscode ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(inputPasscode))
            {
                row.InlineStatusMessage = AppResources.CompanyList_StatusEnterPasscode;
                return false;
            }

            var valid = await _companyService.ValidatePasscodeAsync(company.Id, inputPasscode).ConfigureAwait(true);
            if (!valid)
            {
                row.RegisterFailedAttempt();
                // Checked again after registering the failure, so the attempt that trips the
                // lockout reports the wait time instead of the attempt count.
                if (row.IsTemporarilyLockedOut)
                {
                    row.InlineStatusMessage = string.Format(
                        AppResources.CompanyList_StatusTooManyAttemptsFormat,
                        row.RemainingLockSeconds);
                    return false;
                }

                row.InlineStatusMessage = string.Format(
                    AppResources.CompanyList_StatusIncorrectPasscodeFormat,
                    row.FailedAttempts);
                return false;
            }

            // On success the attempt counter, the status text and the entered passcode are all
            // cleared from the row.
            row.ClearFailedAttempts();
            row.InlineStatusMessage = string.Empty;
            row.EnteredPasscode = string.Empty;
            return true;
        }

        /// <summary>
        /// When workstation activation is required, this navigates to device management and returns
        /// before preferences or companies load, so Initialization completes with an empty list.
        /// </summary>
        private async Task InitializeAsync()
        {
            if (_onboardingStateService is not null)
            {
                var accessState = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
                if (Services.Onboarding.OnboardingProgress.RequiresWorkstationActivation(accessState))
                {
                    _navigation.NavigateTo<Settings.ManageDevicesViewModel>(
                        Settings.ManageDevicesNavigationContexts.ForSignedInDeviceLimit(_navigation));
                    return;
                }
            }

            await App.FeatureGate.RefreshWorkspaceAccessAsync().ConfigureAwait(true);
            // Preferences load before RefreshAsync so that RebuildFilterOptions can keep the saved
            // category if it still exists.
            await LoadPreferencesAsync();
            await RefreshAsync();
        }

        private async Task LoadPreferencesAsync()
        {
            try
            {
                var settings = await _settingsService.LoadAsync();
                // Set only after settings load successfully. The finally block clears it again
                // even if loading throws.
                _suppressPreferenceSave = true;
                // This setter also refilters, which is harmless here because the list is still
                // empty during initialization.
                SearchText = settings.CompanyListSearchText ?? string.Empty;
                // The stored category is taken as is even if no company has it yet.
                // RebuildFilterOptions later falls back to "All" when it is not among the options.
                SelectedBusinessCategoryFilter = IsAllCategoryFilter(settings.CompanyListBusinessCategoryFilter)
                    ? AppResources.CompanyList_FilterAll
                    : (settings.CompanyListBusinessCategoryFilter ?? AppResources.CompanyList_FilterAll);
                // Stored tokens are converted back to the current culture's label so the selector
                // shows a value from ViewModes.
                SelectedViewMode = IsCardViewMode(settings.CompanyListViewMode)
                    ? AppResources.CompanyList_ViewCards
                    : AppResources.CompanyList_ViewList;
            }
            catch
            {
                // Ignore preference load failures and keep defaults active.
            }
            finally
            {
                _suppressPreferenceSave = false;
            }
        }

        /// <summary>
        /// Reads the full settings object, updates the three list fields and writes everything
        /// back. The view mode is stored as a token, and "all categories" as FilterAllStorageToken.
        /// </summary>
        private async Task SavePreferencesAsync()
        {
            if (_suppressPreferenceSave) return;
            try
            {
                var settings = await _settingsService.LoadAsync();
                settings.CompanyListViewMode = ResolveStoredViewMode(SelectedViewMode);
                settings.CompanyListSearchText = SearchText ?? string.Empty;
                settings.CompanyListBusinessCategoryFilter = IsAllCategoryFilter(SelectedBusinessCategoryFilter)
                    ? FilterAllStorageToken
                    : (SelectedBusinessCategoryFilter ?? FilterAllStorageToken);
                await _settingsService.SaveAsync(settings);
            }
            catch
            {
                // Ignore preference persistence failures.
            }
        }
    }
}
