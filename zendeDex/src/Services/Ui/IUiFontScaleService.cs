namespace zendeDex.Services.Ui;

/// <summary>Applies app-wide UI font size as a percentage of each platform's default UI font size.</summary>
public interface IUiFontScaleService
{
    /// <summary>Supported preset keys.</summary>
    IReadOnlyList<string> Presets { get; }

    /// <summary>Current preset key persisted in preferences.</summary>
    string CurrentPreset { get; }

    /// <summary>Multiplier applied to native default sizes (1.0 = 100%).</summary>
    double Multiplier { get; }

    /// <summary>Localized display name for a preset key.</summary>
    /// <param name="preset">Preset key.</param>
    /// <returns>Display label.</returns>
    string GetDisplayName(string preset);

    /// <summary>Apply the persisted preset before the shell is shown.</summary>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Task.</returns>
    Task ApplyPersistedScaleAsync(CancellationToken cancellationToken = default);

    /// <summary>Set and persist a preset, then update platform styles.</summary>
    /// <param name="preset">Preset key from <see cref="Presets" />.</param>
    void ApplyPreset(string preset);

    /// <summary>Raised when <see cref="Multiplier" /> changes.</summary>
    event EventHandler? Changed;
}
