namespace zendeDex.Ui;

/// <summary>
/// The shared font-size resources (UiFontSize* in Colors.xaml) that views read as DynamicResource.
/// </summary>
public static class UiFontResourceCatalog
{
    private static readonly string[] Keys =
    [
        "UiFontSizeCaption", "UiFontSizeBody", "UiFontSizeBodyLarge", "UiFontSizeLead", "UiFontSizeTitle",
        "UiFontSizeToolbar", "UiFontSizeSubHeadline", "UiFontSizeHeadline", "UiFontSizeLargeTitle", "UiFontSizeDisplay"
    ];

    private static Dictionary<string, double>? _baseSizes;

    /// <summary>
    /// Sets each size to the size the dictionaries first gave it times the multiplier, so scaling
    /// twice does not compound. Without a running application nothing changes.
    /// </summary>
    public static void ApplyScale(double multiplier)
    {
        var resources = Application.Current?.Resources;
        if (resources is null)
            return;

        _baseSizes ??= Keys
            .Where(key => resources.TryGetValue(key, out var value) && value is double)
            .ToDictionary(key => key, key => (double)resources[key]);
        foreach (var (key, size) in _baseSizes)
            resources[key] = Math.Round(size * multiplier, 1);
    }
}
