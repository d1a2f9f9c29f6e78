using System.Globalization;
using System.Resources;
using zendeDex.Resources.Strings;

namespace zendeDex.Services.Localization;

/// <summary>
/// Looks up UI strings by key in the current UI culture, from the same resources as
/// <see cref="AppResources"/>; a missing key shows as the key itself.
/// </summary>
public sealed class Localizer
{
    private static readonly ResourceManager Resources =
        new("zendeDex.Resources.Strings.AppResources", typeof(AppResources).Assembly);

    public CultureInfo Culture { get; private set; } = AppResources.EffectiveUICulture;

    public string this[string key] => Resources.GetString(key, Culture) ?? key;

    public void SetCulture(CultureInfo culture)
    {
        Culture = culture;
    }
}
