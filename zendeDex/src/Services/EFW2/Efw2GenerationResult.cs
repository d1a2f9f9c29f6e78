/*
 * Carries the output file path, the record count and any validation error messages from an EFW2
 * generation run.
 */
namespace zendeDex.Services.EFW2;

public sealed class Efw2GenerationResult
{
    public string FilePath { get; init; } = string.Empty;
    public int RecordCount { get; init; }
    public IReadOnlyList<string> ValidationErrors { get; init; } = Array.Empty<string>();
}
