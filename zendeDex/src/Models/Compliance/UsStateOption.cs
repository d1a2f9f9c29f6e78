namespace zendeDex.Models.Compliance;

/// <summary>One state in the state pickers, with a short note of what the app handles there.</summary>
public sealed class UsStateOption
{
    public string Code { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Display => $"{Code} - {Name}";
    public string CapabilitySummary { get; init; } = string.Empty;

    public override string ToString() => Display;
}
