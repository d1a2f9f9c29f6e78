namespace zendeDex.Services.EFile;

/// <summary>
/// One acknowledgement error explained for the user: what went wrong, how to fix it and where in
/// the program the fix is made.
/// </summary>
public sealed class EFileInterpretedError
{
    public string Code { get; init; } = string.Empty;
    public string Field { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public string SuggestedFix { get; init; } = string.Empty;
    public EFileCorrectionTarget CorrectionTarget { get; init; }
}
