/*
 * Shows the privacy policy or terms of use, chosen by the kind passed in, as localized title, body
 * and back-button text. The body comes from LegalDocumentContentLoader for the current culture and
 * falls back to a short localized resource string. It is cached per culture name. A culture-change
 * event clears that cache and re-raises the localized properties. The back command removes that
 * event subscription, then returns to settings or to the landing page as the constructor flag
 * says.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services;
using zendeDex.Services.AppUpdates;
using zendeDex.Services.Legal;
using zendeDex.Services.Localization;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Settings;

namespace zendeDex.ViewModels.Landing;

public sealed class LegalDocumentViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly Localizer _localizer;
    private readonly ILocalizationService _localizationService;
    private readonly LegalDocumentKind _kind;
    private readonly bool _returnToSettings;

    /// <summary>
    /// Body text for the culture held in _bodyCulture; both null means BodyText reloads on its next
    /// read.
    /// </summary>
    private string? _bodyCache;
    private CultureInfo? _bodyCulture;
    /// <summary>
    /// Starts true because the constructor subscribes, so a second DetachCultureListener call does
    /// not unsubscribe again.
    /// </summary>
    private bool _cultureListenerAttached = true;

    public LegalDocumentViewModel(INavigationService navigation, Localizer localizer, ILocalizationService localizationService, LegalDocumentKind kind, bool returnToSettings = false)
    {
        _navigation = navigation;
        _localizer = localizer;
        _localizationService = localizationService;
        _kind = kind;
        _returnToSettings = returnToSettings;

        _localizationService.UiCultureChanged += OnUiCultureChanged;

        BackCommand = new RelayCommand(() =>
        {
            // Detaching first means the page being left no longer reacts to culture changes.
            DetachCultureListener();
            if (_returnToSettings)
            {
                _navigation.NavigateTo<SettingsViewModel>();
                return;
            }

            _navigation.NavigateTo<LandingPageViewModel>();
        });
    }

    public void DetachCultureListener()
    {
        if (!_cultureListenerAttached)
        {
            return;
        }

        _cultureListenerAttached = false;
        _localizationService.UiCultureChanged -= OnUiCultureChanged;
    }

    public LegalDocumentKind Kind => _kind;

    public bool ReturnToSettings => _returnToSettings;

    public string PageTitle => _kind == LegalDocumentKind.PrivacyPolicy ? L("Legal_PrivacyPolicyTitle") : L("Legal_TermsOfUseTitle");

    public string BodyText
    {
        get
        {
            // Compared by Name, so a switch from "en-US" to "de-DE" reloads, while a different
            // CultureInfo object with the same name reuses the cache.
            if (_bodyCulture is null || _bodyCulture.Name != _localizer.Culture.Name)
            {
                _bodyCulture = _localizer.Culture;
                var full = LegalDocumentContentLoader.TryLoad(_kind, _localizer.Culture);
                // When TryLoad returns null, the short localized resource text is used instead.
                _bodyCache = full ?? (_kind == LegalDocumentKind.PrivacyPolicy ? L("Legal_PrivacyPolicyBody") : L("Legal_TermsOfUseBody"));
            }

            return _bodyCache ?? string.Empty;
        }
    }

    public string BackButtonText => _returnToSettings ? L("Legal_BackToSettings") : L("Legal_BackToLanding");

    public ICommand BackCommand { get; }

    private void OnUiCultureChanged(object? sender, EventArgs e)
    {
        // Clearing both forces a reload on the next BodyText read; the notifications make bindings
        // re-read all three localized properties.
        _bodyCulture = null;
        _bodyCache = null;
        OnPropertyChanged(nameof(BodyText));
        OnPropertyChanged(nameof(PageTitle));
        OnPropertyChanged(nameof(BackButtonText));
    }

    private string L(string key) => _localizer[key];
}
