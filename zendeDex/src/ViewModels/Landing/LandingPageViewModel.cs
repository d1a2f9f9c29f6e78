/*
 * Drives the landing screen: a self-advancing localized slide carousel, an English/Vietnamese
 * language picker, a legal-acceptance checkbox and a subscription status card, all fed from the
 * persisted onboarding state. The constructor builds the slides and language labels, subscribes to
 * culture changes, starts a dispatcher timer that rotates slides, and starts
 * LoadSubscriptionStatusAsync without awaiting it. That load reconciles the stored landing
 * acceptance with the installer acknowledgment, decides whether registration is locked, and sets
 * the Get Started text and the status badge. The flags _registrationLocked,
 * _installerHasCurrentEula and _legalAccepted are shared by CanStart, ShowLegalAcceptance and the
 * status load. OnUiCultureChanged re-raises the text properties and rebuilds slides and labels on
 * the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Legal;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using Microsoft.Maui.ApplicationModel;

namespace zendeDex.ViewModels.Landing;

public sealed class LandingPageViewModel : ViewModelBase
{
    /// <summary>
    /// Display time given to every slide built in BuildSlides; SyncCarouselIntervalToCurrentSlide
    /// raises anything under 1500 ms to 1500, so 3600 ms is used unchanged.
    /// </summary>
    private const int DefaultSlideDurationMs = 3600;
    private readonly INavigationService _navigation;
    private readonly OnboardingStateService _onboardingStateService;
    private readonly ILocalizationService _localizationService;
    private readonly Localizer _localizer;
    private readonly DispatcherTimer _carouselTimer;

    private int _currentSlideIndex;
    private int _languagePickerIndex;
    /// <summary>
    /// Set only inside SyncLanguageIndexFromService, so pushing the service's current language into
    /// LanguagePickerIndex does not loop back into SetLanguageAsync.
    /// </summary>
    private bool _ignoreLanguageIndexChange;
    private bool _isChangingLanguage;
    private string _subscriptionStatusTitle;
    private string _subscriptionStatusDetail;
    private string _subscriptionStatusBadgeText;
    /// <summary>
    /// The starting badge colours are the same pair later used for the offline and unavailable
    /// states, and they stay in place until a status load finishes.
    /// </summary>
    private string _subscriptionStatusBadgeBackground = "#FEF3C7";
    private string _subscriptionStatusBadgeForeground = "#92400E";
    private string _getStartedButtonText;
    /// <summary>
    /// True once the stored state shows full onboarding or a known account identity; it hides the
    /// legal checkbox and lets CanStart pass without acceptance.
    /// </summary>
    private bool _registrationLocked;
    private bool _legalAccepted;
    /// <summary>
    /// Cached result of InstallerEulaAckReader.IsCurrentVersionAccepted, refreshed on each status
    /// load; when true the landing checkbox is hidden.
    /// </summary>
    private bool _installerHasCurrentEula;
    /// <summary>
    /// Holds exactly two entries after RefreshLanguageOptionLabels: index 0 English, index 1
    /// Vietnamese, matching the index-to-culture mapping in SetLanguageAsync and
    /// SyncLanguageIndexFromService.
    /// </summary>
    private readonly List<string> _languageOptions = new();

    public LandingPageViewModel(
        INavigationService navigation,
        OnboardingStateService onboardingStateService,
        ILocalizationService localizationService,
        Localizer localizer)
    {
        _navigation = navigation;
        _onboardingStateService = onboardingStateService;
        _localizationService = localizationService;
        _localizer = localizer;

        // Placeholder texts shown until LoadSubscriptionStatusAsync replaces them.
        _subscriptionStatusTitle = L("Landing_StatusNotLoadedTitle");
        _subscriptionStatusDetail = L("Landing_StatusNotLoadedDetail");
        _subscriptionStatusBadgeText = L("Landing_StatusBadgePending");
        _getStartedButtonText = L("Landing_GetStarted");

        // Slides has to exist before BuildSlides fills it and before anything reads
        // CurrentSlideIndex or CurrentSlide.
        Slides = new ObservableCollection<LandingSlideItem>();
        _localizationService.UiCultureChanged += OnUiCultureChanged;
        BuildSlides();
        RefreshLanguageOptionLabels();
        // Runs after the option labels exist, so the picker index points into a populated list.
        SyncLanguageIndexFromService();
        // Needed because BuildSlides sets CurrentSlideIndex to 0, which equals the field's
        // default, so the setter returns early and marks no slide active.
        UpdateSlideSelection(0);

        // Enabled only while CanStart holds; re-evaluation is prompted through
        // CommandManager.InvalidateRequerySuggested after each status load and each checkbox
        // change.
        GetStartedCommand = new AsyncRelayCommand(OpenGetStartedAsync, _ => CanStart());
        OpenTermsOfUseCommand = new Services.RelayCommand(
            () => _navigation.NavigateTo<LegalDocumentViewModel>(LegalDocumentKind.TermsOfUse));
        OpenPrivacyPolicyCommand = new Services.RelayCommand(
            () => _navigation.NavigateTo<LegalDocumentViewModel>(LegalDocumentKind.PrivacyPolicy));
        OpenLoginCommand = new Services.RelayCommand(
            () => _navigation.NavigateTo<Onboarding.LoginViewModel>());
        ResetOnboardingDebugCommand = new AsyncRelayCommand(ResetOnboardingDebugAsync);

        // Created after BuildSlides, so the interval is synced here, before the Tick handler is
        // attached and the timer starts.
        _carouselTimer = new DispatcherTimer();
        SyncCarouselIntervalToCurrentSlide();
        _carouselTimer.Tick += (_, _) =>
        {
            if (Slides.Count == 0)
            {
                return;
            }

            // Wraps to the first slide: with three slides, index 2 becomes (2 + 1) % 3 = 0, then
            // the interval is re-read for the new slide.
            var next = (CurrentSlideIndex + 1) % Slides.Count;
            CurrentSlideIndex = next;
            SyncCarouselIntervalToCurrentSlide();
        };
        _carouselTimer.Start();

        // Not awaited; the load catches its own exceptions and updates the bound properties when
        // it completes.
        _ = LoadSubscriptionStatusAsync();
    }

    public ObservableCollection<LandingSlideItem> Slides { get; }

    public int CurrentSlideIndex
    {
        get => _currentSlideIndex;
        set
        {
            // A false return means the index is unchanged, so the IsActive flags and the
            // CurrentSlide notification are skipped.
            if (!SetProperty(ref _currentSlideIndex, value))
            {
                return;
            }

            UpdateSlideSelection(value);
            OnPropertyChanged(nameof(CurrentSlide));
        }
    }

    /// <summary>
    /// Clamped so an out-of-range index, e.g. 5 with three slides, yields the last slide instead of
    /// throwing; null only when there are no slides.
    /// </summary>
    public LandingSlideItem? CurrentSlide =>
        Slides.Count == 0
            ? null
            : Slides[Math.Clamp(CurrentSlideIndex, 0, Slides.Count - 1)];

    public AsyncRelayCommand GetStartedCommand { get; }
    public Services.RelayCommand OpenTermsOfUseCommand { get; }
    public Services.RelayCommand OpenPrivacyPolicyCommand { get; }
    public Services.RelayCommand OpenLoginCommand { get; }
    public AsyncRelayCommand ResetOnboardingDebugCommand { get; }

    public IReadOnlyList<string> LanguageOptions => _languageOptions;
    public string LanguageLabel => L("Common_LanguageLabel");

    public bool IsChangingLanguage
    {
        get => _isChangingLanguage;
        private set => SetProperty(ref _isChangingLanguage, value);
    }

    public string IntroLine => L("Landing_IntroLine");
    public string CopyrightTagline => L("Landing_CopyrightTagline");
    public string OpenTermsOfUseText => L("Landing_LinkTermsOfUse");
    public string OpenPrivacyPolicyText => L("Landing_LinkPrivacyPolicy");
    public string LegalAcceptLabel => L("Landing_LegalAcceptLabel");
    public string DebugResetButtonText => L("Landing_DebugResetOnboarding");

    public bool LegalAccepted
    {
        get => _legalAccepted;
        set
        {
            if (!SetProperty(ref _legalAccepted, value))
            {
                return;
            }

            // Saved in the background without awaiting; errors are caught inside
            // PersistLegalAcceptanceAsync and leave the in-memory value as set. The requery makes
            // Get Started re-check CanStart.
            _ = PersistLegalAcceptanceAsync(value);
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool ShowDeveloperDiagnostics => BuildFlags.IncludeDeveloperDiagnostics;
    /// <summary>
    /// The checkbox shows only while registration is unlocked and the installer has no current
    /// acknowledgment; either fact alone already satisfies CanStart.
    /// </summary>
    public bool ShowLegalAcceptance => !_registrationLocked && !_installerHasCurrentEula;

    public int LanguagePickerIndex
    {
        get => _languagePickerIndex;
        set
        {
            if (!SetProperty(ref _languagePickerIndex, value))
            {
                return;
            }

            // Changes made by SyncLanguageIndexFromService still update the field and notify the
            // UI, but do not switch the language.
            if (_ignoreLanguageIndexChange)
            {
                return;
            }

            _ = SetLanguageAsync(value);
        }
    }

    public string GetStartedButtonText
    {
        get => _getStartedButtonText;
        private set => SetProperty(ref _getStartedButtonText, value);
    }

    public string SubscriptionStatusTitle
    {
        get => _subscriptionStatusTitle;
        private set => SetProperty(ref _subscriptionStatusTitle, value);
    }

    public string SubscriptionStatusDetail
    {
        get => _subscriptionStatusDetail;
        private set => SetProperty(ref _subscriptionStatusDetail, value);
    }

    public string SubscriptionStatusBadgeText
    {
        get => _subscriptionStatusBadgeText;
        private set => SetProperty(ref _subscriptionStatusBadgeText, value);
    }

    public string SubscriptionStatusBadgeBackground
    {
        get => _subscriptionStatusBadgeBackground;
        private set => SetProperty(ref _subscriptionStatusBadgeBackground, value);
    }

    public string SubscriptionStatusBadgeForeground
    {
        get => _subscriptionStatusBadgeForeground;
        private set => SetProperty(ref _subscriptionStatusBadgeForeground, value);
    }

    /// <summary>
    /// Marks exactly one slide active; an index outside 0..Count-1 leaves every slide inactive.
    /// </summary>
    private void UpdateSlideSelection(int index)
    {
        for (var i = 0; i < Slides.Count; i++)
        {
            Slides[i].IsActive = i == index;
        }
    }

    /// <summary>
    /// Branches are checked in order: trial phase with days left, acknowledged package (stale
    /// versus fresh sync), any remaining trial days, then trial ended; any exception shows the
    /// unavailable card instead.
    /// </summary>
    private async Task LoadSubscriptionStatusAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the UI context, so the property setters and change
            // events below run there.
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);

            var wasInstallerAck = _installerHasCurrentEula;
            _installerHasCurrentEula = InstallerEulaAckReader.IsCurrentVersionAccepted();
            if (wasInstallerAck != _installerHasCurrentEula)
            {
                OnPropertyChanged(nameof(ShowLegalAcceptance));
            }

            // Runs before the effective-acceptance check, so a version-less acceptance or an
            // installer acknowledgment is already written into state.
            await SyncLegacyAndInstallerLegalAsync(state).ConfigureAwait(true);

            var effectiveLegalAccepted = IsLandingLegalAcceptanceEffective(state);
            var wasLocked = _registrationLocked;
            _registrationLocked = OnboardingProgress.IsFullyOnboarded(state) || OnboardingProgress.HasKnownAccountIdentity(state);

            // The backing field is assigned directly instead of through LegalAccepted, so the
            // value just read from disk is not saved again.
            if (_legalAccepted != effectiveLegalAccepted)
            {
                _legalAccepted = effectiveLegalAccepted;
                OnPropertyChanged(nameof(LegalAccepted));
            }

            if (wasLocked != _registrationLocked)
            {
                OnPropertyChanged(nameof(ShowLegalAcceptance));
            }

            GetStartedButtonText = ResolveGetStartedButtonText(state);

            var now = DateTime.UtcNow;
            // Rounded up: 0.2 days left shows 1; a trial that ended 0.5 days ago gives
            // Ceiling(-0.5) = 0 and still counts as active below, while a full day past gives -1.
            var trialDaysRemaining = (int)Math.Ceiling((state.Subscription.TrialEndsAtUtc - now).TotalDays);
            // Checked before the package branch, so a trial in progress shows the trial card even
            // when a package is acknowledged.
            if (Services.Subscription.SubscriptionPayloadMapper.IsTrialPhase(state.Subscription) && trialDaysRemaining >= 0)
            {
                SubscriptionStatusTitle = L("Landing_StatusTrialActiveTitle");
                SubscriptionStatusDetail = string.Format(
                    L("Landing_StatusTrialActiveDetailFormat"),
                    state.Subscription.TrialEndsAtUtc.ToLocalTime().ToString("g"),
                    trialDaysRemaining);
                SetStatusBadge(L("Landing_StatusBadgeTrial"), "#EAF4FF", "#1D4F91");
                return;
            }

            if (state.Subscription.IsPackageAcknowledged)
            {
                if (SubscriptionSyncPolicy.IsSyncStale(state.Subscription.LastSyncUtc, now))
                {
                    SubscriptionStatusTitle = L("Landing_StatusNeedsInternetTitle");
                    SubscriptionStatusDetail = string.Format(
                        L("Landing_StatusNeedsInternetDetailFormat"),
                        7);
                    SetStatusBadge(L("Landing_StatusBadgeOffline"), "#FEF3C7", "#92400E");
                    return;
                }

                SubscriptionStatusTitle = L("Landing_StatusAcknowledgedTitle");
                var planLabel = Services.Subscription.SubscriptionPayloadMapper.GetDisplayPlanLabel(
                    state.Subscription);
                SubscriptionStatusDetail = string.Format(
                    L("Landing_StatusAcknowledgedDetailFormat"),
                    planLabel,
                    state.Subscription.LastSyncUtc?.ToLocalTime().ToString("g") ?? "pending",
                    ResolveMachineIdDisplay(state));
                SetStatusBadge(L("Landing_StatusBadgeActive"), "#EAF7EE", "#1D7A3A");
                return;
            }

            // Reached outside the trial phase with no acknowledged package; remaining trial days
            // still produce the trial card.
            if (trialDaysRemaining >= 0)
            {
                SubscriptionStatusTitle = L("Landing_StatusTrialActiveTitle");
                SubscriptionStatusDetail = string.Format(
                    L("Landing_StatusTrialActiveDetailFormat"),
                    state.Subscription.TrialEndsAtUtc.ToLocalTime().ToString("g"),
                    trialDaysRemaining);
                SetStatusBadge(L("Landing_StatusBadgeTrial"), "#EAF4FF", "#1D4F91");
                return;
            }

            SubscriptionStatusTitle = L("Landing_StatusTrialEndedTitle");
            SubscriptionStatusDetail = L("Landing_StatusTrialEndedDetail");
            SetStatusBadge(L("Landing_StatusBadgeActionNeeded"), "#FDECEC", "#A12622");
        }
        catch
        {
            // Any exception from loading, reading the installer acknowledgment or saving lands
            // here; flags already updated earlier in the try keep their new values.
            SubscriptionStatusTitle = L("Landing_StatusUnavailableTitle");
            SubscriptionStatusDetail = L("Landing_StatusUnavailableDetail");
            SetStatusBadge(L("Landing_StatusBadgeUnknown"), "#FEF3C7", "#92400E");
        }
        finally
        {
            // Runs on success, early return and failure alike, so Get Started re-checks CanStart
            // against the refreshed flags.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private bool CanStart()
    {
        // Any one of the three flags is enough to enable Get Started.
        return _registrationLocked || _installerHasCurrentEula || _legalAccepted;
    }

    /// <summary>
    /// Reloads the state instead of reusing one, then sets or clears the flag, timestamp and
    /// version together before saving; the version is the fixed string also checked by
    /// IsLandingLegalAcceptanceEffective.
    /// </summary>
    private async Task PersistLegalAcceptanceAsync(bool accepted)
    {
        try
        {
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            state.AcceptedLandingLegalTerms = accepted;
            state.AcceptedLandingLegalTermsUtc = accepted ? DateTime.UtcNow : null;
            state.AcceptedLandingLegalTermsVersion = accepted
                ? "2026.2"
                : string.Empty;
            await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        }
        catch
        {
            // Keep landing responsive even if local state persistence fails.
        }
    }

    /// <summary>
    /// Re-checks from disk instead of trusting the view-model flags. Locked states go to login;
    /// without effective acceptance nothing happens; a pending device registration resumes that
    /// step; otherwise account registration starts.
    /// </summary>
    private async Task OpenGetStartedAsync()
    {
        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        await SyncLegacyAndInstallerLegalAsync(state).ConfigureAwait(true);
        // Reloaded because the sync may have saved changes to the state.
        state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);

        if (OnboardingProgress.IsFullyOnboarded(state) || OnboardingProgress.HasKnownAccountIdentity(state))
        {
            _navigation.NavigateTo<Onboarding.LoginViewModel>();
            return;
        }

        var effectiveLegalAccepted = InstallerEulaAckReader.IsCurrentVersionAccepted()
                                     || IsLandingLegalAcceptanceEffective(state);
        if (!effectiveLegalAccepted)
        {
            return;
        }

        if (OnboardingProgress.HasPendingDeviceRegistration(state))
        {
            _navigation.NavigateTo<Onboarding.DeviceRegistrationViewModel>();
            return;
        }

        _navigation.NavigateTo<Onboarding.AccountRegistrationViewModel>();
    }

    /// <summary>
    /// Follows the same order as the routing in OpenGetStartedAsync, so the label matches where the
    /// button leads.
    /// </summary>
    private string ResolveGetStartedButtonText(OnboardingState state)
    {
        if (OnboardingProgress.IsFullyOnboarded(state) || OnboardingProgress.HasKnownAccountIdentity(state))
        {
            return L("Landing_AccountRegisteredSignIn");
        }
        if (OnboardingProgress.HasPendingDeviceRegistration(state))
        {
            return L("Landing_ContinueDeviceSetup");
        }

        return L("Landing_GetStarted");
    }

    private static bool IsRegistrationLocked(OnboardingState state)
    {
        return OnboardingProgress.IsFullyOnboarded(state) || OnboardingProgress.HasKnownAccountIdentity(state);
    }

    /// <summary>
    /// Counts only when the flag is set and the stored version, trimmed and compared
    /// case-insensitively, equals the current version string; an older or empty version fails.
    /// </summary>
    private static bool IsLandingLegalAcceptanceEffective(OnboardingState state)
    {
        return state.AcceptedLandingLegalTerms
               && string.Equals(
                   state.AcceptedLandingLegalTermsVersion?.Trim(),
                   "2026.2",
                   StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Applies two updates to the passed state, each saved at once: an acceptance stored without a
    /// version gets the current version, and a current installer acknowledgment sets landing
    /// acceptance with a new timestamp. Callers see these changes on the same object.
    /// </summary>
    private async Task SyncLegacyAndInstallerLegalAsync(OnboardingState state)
    {
        if (state.AcceptedLandingLegalTerms && string.IsNullOrWhiteSpace(state.AcceptedLandingLegalTermsVersion))
        {
            state.AcceptedLandingLegalTermsVersion = "2026.2";
            await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        }

        if (InstallerEulaAckReader.IsCurrentVersionAccepted() && !IsLandingLegalAcceptanceEffective(state))
        {
            state.AcceptedLandingLegalTerms = true;
            state.AcceptedLandingLegalTermsVersion = "2026.2";
            state.AcceptedLandingLegalTermsUtc = DateTime.UtcNow;
            await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Clears account, device, token, subscription and legal fields and saves, then reruns the
    /// status load so the card, lock flag and checkbox reflect the reset state.
    /// </summary>
    private async Task ResetOnboardingDebugAsync()
    {
        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        state.Completed = false;
        state.DeviceToken = string.Empty;
        state.DeviceId = string.Empty;
        state.MachineName = string.Empty;
        state.OsVersion = string.Empty;
        state.HardwareHash = string.Empty;
        state.StoreId = string.Empty;
        state.AccountEmail = string.Empty;
        state.AccountFullName = string.Empty;
        state.AccountPhone = string.Empty;
        state.BusinessName = string.Empty;
        state.AuthToken = string.Empty;
        state.AccountRegisteredOnServer = false;
        state.PendingVerificationToken = string.Empty;
        state.PendingRegistrationPasscode = string.Empty;
        OfflinePasscodeLoginCache.Clear(state);
        state.SubscriptionOfflineCredentialMarker = string.Empty;
        state.Subscription = new SubscriptionProfile();
        state.AcceptedLandingLegalTerms = false;
        state.AcceptedLandingLegalTermsUtc = null;
        state.AcceptedLandingLegalTermsVersion = string.Empty;
        await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        await LoadSubscriptionStatusAsync().ConfigureAwait(true);
    }

    private void SetStatusBadge(string text, string background, string foreground)
    {
        SubscriptionStatusBadgeText = text;
        SubscriptionStatusBadgeBackground = background;
        SubscriptionStatusBadgeForeground = foreground;
    }

    /// <summary>
    /// Prefers the stored device id, then the stored machine name, each trimmed, and otherwise the
    /// current machine's name.
    /// </summary>
    private static string ResolveMachineIdDisplay(OnboardingState state)
    {
        if (!string.IsNullOrWhiteSpace(state.DeviceId))
        {
            return state.DeviceId.Trim();
        }

        if (!string.IsNullOrWhiteSpace(state.MachineName))
        {
            return state.MachineName.Trim();
        }

        return Environment.MachineName;
    }

    /// <summary>
    /// Ignores a request while another is running; index 1 selects vi-VN and any other index en-US.
    /// Labels and the picker index are refreshed later through OnUiCultureChanged.
    /// </summary>
    private async Task SetLanguageAsync(int index)
    {
        if (IsChangingLanguage)
        {
            return;
        }

        IsChangingLanguage = true;
        try
        {
            var cultureCode = index == 1 ? "vi-VN" : "en-US";
            await _localizationService.SetLanguageAsync(cultureCode).ConfigureAwait(true);
        }
        finally
        {
            IsChangingLanguage = false;
        }
    }

    /// <summary>
    /// Property notifications are raised on the calling thread; the rebuilds of Slides and the
    /// options list, the timer update and the status reload are posted to the main thread.
    /// </summary>
    private void OnUiCultureChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(LanguageLabel));
        OnPropertyChanged(nameof(IntroLine));
        OnPropertyChanged(nameof(CopyrightTagline));
        OnPropertyChanged(nameof(OpenTermsOfUseText));
        OnPropertyChanged(nameof(OpenPrivacyPolicyText));
        OnPropertyChanged(nameof(LegalAcceptLabel));
        OnPropertyChanged(nameof(DebugResetButtonText));
        OnPropertyChanged(nameof(ShowDeveloperDiagnostics));
        OnPropertyChanged(nameof(ShowLegalAcceptance));
        MainThread.BeginInvokeOnMainThread(() =>
        {
            RefreshLanguageOptionLabels();
            SyncLanguageIndexFromService();
            BuildSlides();
            SyncCarouselIntervalToCurrentSlide();
            _ = LoadSubscriptionStatusAsync();
        });
    }

    /// <summary>
    /// Codes starting with "vi" map to index 1 and all others to 0; the guard flag around the
    /// assignment keeps this from calling SetLanguageAsync.
    /// </summary>
    private void SyncLanguageIndexFromService()
    {
        _ignoreLanguageIndexChange = true;
        LanguagePickerIndex = _localizationService.CurrentLanguageCode.StartsWith("vi", StringComparison.OrdinalIgnoreCase)
            ? 1
            : 0;
        _ignoreLanguageIndexChange = false;
    }

    /// <summary>
    /// Updates the two labels in place when the list already has two entries, otherwise rebuilds
    /// it; the same list instance is always exposed, so raising LanguageOptions is what makes
    /// bindings reread it.
    /// </summary>
    private void RefreshLanguageOptionLabels()
    {
        var en = L("Common_LanguageEnglish");
        var vi = L("Common_LanguageVietnamese");
        if (_languageOptions.Count == 2)
        {
            if (_languageOptions[0] != en)
            {
                _languageOptions[0] = en;
            }

            if (_languageOptions[1] != vi)
            {
                _languageOptions[1] = vi;
            }
        }
        else
        {
            _languageOptions.Clear();
            _languageOptions.Add(en);
            _languageOptions.Add(vi);
        }

        OnPropertyChanged(nameof(LanguageOptions));
    }

    private void BuildSlides()
    {
        // Keeps the shown position across a rebuild: clamped to the old count here and to the new
        // count below; with an empty collection at construction both clamps give 0.
        var savedIndex = Math.Clamp(CurrentSlideIndex, 0, Math.Max(0, Slides.Count - 1));
        Slides.Clear();
        Slides.Add(new LandingSlideItem(
            L("Landing_Slide1Title"),
            L("Landing_Slide1Subtitle"),
            L("Landing_Slide1Tag"),
            "/Resources/Assets/slide1.mp4",
            DefaultSlideDurationMs));
        Slides.Add(new LandingSlideItem(
            L("Landing_Slide2Title"),
            L("Landing_Slide2Subtitle"),
            L("Landing_Slide2Tag"),
            "/Resources/Assets/slide2.mp4",
            DefaultSlideDurationMs));
        Slides.Add(new LandingSlideItem(
            L("Landing_Slide3Title"),
            L("Landing_Slide3Subtitle"),
            L("Landing_Slide3Tag"),
            "/Resources/Assets/slide3.mp4",
            DefaultSlideDurationMs));

        CurrentSlideIndex = Math.Clamp(savedIndex, 0, Math.Max(0, Slides.Count - 1));
        // Raised explicitly because an unchanged index makes the setter return early without
        // raising it, although the slide objects are new.
        OnPropertyChanged(nameof(CurrentSlide));
    }

    /// <summary>
    /// Uses the current slide's duration with a 1500 ms floor, so 1000 becomes 1500; with no slides
    /// the interval is left as it was.
    /// </summary>
    private void SyncCarouselIntervalToCurrentSlide()
    {
        if (Slides.Count == 0)
        {
            return;
        }

        var idx = Math.Clamp(CurrentSlideIndex, 0, Slides.Count - 1);
        var ms = Slides[idx].DisplayDurationMs;
        if (ms < 1500)
        {
            ms = 1500;
        }

        _carouselTimer.Interval = TimeSpan.FromMilliseconds(ms);
    }

    private string L(string key) => _localizer[key];
}

/// <summary>
/// Carousel item with fixed texts, media path and display time; IsActive is its only mutable
/// member, raises change notifications, and LandingPageViewModel sets it on exactly one slide.
/// </summary>
public sealed class LandingSlideItem : ViewModelBase
{
    private bool _isActive;

    /// <summary>
    /// The 4200 ms default applies only when no duration is passed; BuildSlides always passes 3600.
    /// </summary>
    public LandingSlideItem(string title, string subtitle, string moduleTag, string mediaPath, int displayDurationMs = 4200)
    {
        Title = title;
        Subtitle = subtitle;
        ModuleTag = moduleTag;
        MediaPath = mediaPath;
        DisplayDurationMs = displayDurationMs;
    }

    public string Title { get; }
    public string Subtitle { get; }
    public string ModuleTag { get; }
    public string MediaPath { get; }
    public int DisplayDurationMs { get; }

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }
}
