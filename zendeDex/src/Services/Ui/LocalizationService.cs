/*
 * Loads, applies and saves the UI language, which is reduced to two choices: vi-VN for any code
 * starting with "vi" and en-US for all others. Applying the language sets the UI culture for the
 * current thread and for new threads, passes it to the resource strings and the localizer, and
 * raises UiCultureChanged, all on the main thread. Number and date formatting always uses
 * AppFormatCulture.Number, whatever the language.
 */
using System.Globalization;
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Services.Ui;

/// <summary>
/// Applies persisted UI language and raises <see cref="UiCultureChanged"/> for view models to refresh menus.
/// </summary>
public sealed class LocalizationService : ILocalizationService
{
    private readonly ISettingsService _settingsService;
    private readonly Services.Localization.Localizer _localizer;

    public string CurrentLanguageCode { get; private set; } = "en-US";

    public LocalizationService(ISettingsService settingsService, Services.Localization.Localizer localizer)
    {
        _settingsService = settingsService;
        _localizer = localizer;
    }

    public event EventHandler? UiCultureChanged;

    public async Task ApplyPersistedCultureAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken).ConfigureAwait(false);
        var code = string.IsNullOrWhiteSpace(settings.PreferredLanguage)
            ? "en-US"
            : settings.PreferredLanguage.Trim();
        ApplyLanguage(code);
    }

    /// <summary>
    /// The language is applied before settings are loaded or saved, so the UI switches even if
    /// persisting fails afterwards. The normalized code is what gets stored, not the raw input.
    /// </summary>
    public async Task SetLanguageAsync(string cultureOrTwoLetter, CancellationToken cancellationToken = default)
    {
        var code = NormalizeLanguageCode(cultureOrTwoLetter);
        ApplyLanguage(code);

        var settings = await _settingsService.LoadAsync(cancellationToken).ConfigureAwait(false);
        settings.PreferredLanguage = code;
        await _settingsService.SaveAsync(settings, cancellationToken).ConfigureAwait(false);
    }

    private void ApplyLanguage(string code)
    {
        var normalized = NormalizeLanguageCode(code);
        var uiCulture = CultureInfo.GetCultureInfo(normalized);
        var formatCulture = AppFormatCulture.Number;

        void Apply()
        {
            CurrentLanguageCode = normalized;
            CultureInfo.CurrentUICulture = uiCulture;
            CultureInfo.CurrentCulture = formatCulture;
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
            CultureInfo.DefaultThreadCurrentCulture = formatCulture;
            AppResources.SetUICulture(uiCulture);
            _localizer.SetCulture(uiCulture);
            UiCultureChanged?.Invoke(this, EventArgs.Empty);
        }

        // Off the main thread the change is only queued, so CurrentLanguageCode and the cultures
        // may still hold the old values when this method returns.
        if (MainThread.IsMainThread)
            Apply();
        else
            MainThread.BeginInvokeOnMainThread(Apply);
    }

    private static string NormalizeLanguageCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return "en-US";

        // For example, "vi", "VI-vn" and " vietnamese" all give vi-VN, while "fr-FR" gives en-US.
        return code.Trim().StartsWith("vi", StringComparison.OrdinalIgnoreCase)
            ? "vi-VN"
            : "en-US";
    }
}
