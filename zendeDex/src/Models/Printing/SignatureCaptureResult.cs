namespace zendeDex.Models.Printing;

/// <summary>What the signature pad gave back: a new PNG, a request to delete the saved one, or nothing.</summary>
public sealed class SignatureCaptureResult
{
    public static SignatureCaptureResult Cancelled { get; } = new();

    public bool Saved { get; init; }
    public bool DeleteSaved { get; init; }
    public byte[]? PngBytes { get; init; }
}
