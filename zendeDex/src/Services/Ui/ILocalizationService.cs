namespace zendeDex.Services.Ui;

/// <summary>Applies UI culture for translated landing content and persists the user's choice.</summary>
public interface ILocalizationService
{
    /// <summary>Current two-letter language code.</summary>
    string CurrentLanguageCode { get; }

    /// <summary>Apply culture and update app resources (call once at startup after Preferences are available).</summary>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Task.</returns>
    Task ApplyPersistedCultureAsync(CancellationToken cancellationToken = default);

    /// <summary>Change UI culture, persist choice, and notify listeners.</summary>
    /// <param name="cultureOrTwoLetter">Full culture (en-US) or two-letter code (en).</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Task.</returns>
    Task SetLanguageAsync(string cultureOrTwoLetter, CancellationToken cancellationToken = default);

    /// <summary>Raised after <see cref="SetLanguageAsync" /> completes so open pages can refresh localized properties.</summary>
    event EventHandler? UiCultureChanged;
}
