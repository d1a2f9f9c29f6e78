/*
 * Keeps the current font-size preset, maps it to a multiplier, and applies that multiplier to the
 * shared font resources before raising Changed. A preset comes either from the settings store
 * through ApplyPersistedScaleAsync or directly through ApplyPreset. Each name passes through
 * NormalizePreset first.
 */
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Services.Ui;

/// <summary>
/// Scales shared UI font sizes. The persisted preset is read from <see cref="AppSettings.UiFontScale"/>.
/// </summary>
public sealed class UiFontScaleService : IUiFontScaleService
{
    private readonly ISettingsService _settingsService;

    /// <summary>
    /// Lookups ignore case, so "large" and "Large" both map to 1.15.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, double> Multipliers =
        new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["Small"] = 0.90,
            ["Default"] = 1.0,
            ["Large"] = 1.15,
            ["ExtraLarge"] = 1.30
        };

    public string CurrentPreset { get; private set; } = "Default";

    public event EventHandler? Changed;

    public IReadOnlyList<string> Presets { get; } = ["Small", "Default", "Large", "ExtraLarge"];

    public UiFontScaleService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public double Multiplier => Multipliers[NormalizePreset(CurrentPreset)];

    public string GetDisplayName(string preset) => NormalizePreset(preset) switch
    {
        "Small" => AppResources.Settings_FontSize_Small,
        "Large" => AppResources.Settings_FontSize_Large,
        "ExtraLarge" => AppResources.Settings_FontSize_ExtraLarge,
        _ => AppResources.Settings_FontSize_Default
    };

    public async Task ApplyPersistedScaleAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken).ConfigureAwait(false);
        ApplyPreset(settings.UiFontScale);
    }

    /// <summary>
    /// CurrentPreset updates at once on the calling thread. The resource change and Changed run on
    /// the main thread, queued when the call comes from another thread. For "ExtraLarge" the fonts
    /// scale by 1.30.
    /// </summary>
    public void ApplyPreset(string preset)
    {
        var normalized = NormalizePreset(preset);
        CurrentPreset = normalized;

        void Apply()
        {
            UiFontResourceCatalog.ApplyScale(Multipliers[normalized]);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        if (MainThread.IsMainThread)
            Apply();
        else
            MainThread.BeginInvokeOnMainThread(Apply);
    }

    /// <summary>
    /// A blank or unknown name becomes "Default"; a known name is returned trimmed but in its
    /// original casing, so " small " gives "small".
    /// </summary>
    public static string NormalizePreset(string? preset)
    {
        if (string.IsNullOrWhiteSpace(preset))
            return "Default";

        var trimmed = preset.Trim();
        return Multipliers.ContainsKey(trimmed) ? trimmed : "Default";
    }
}
