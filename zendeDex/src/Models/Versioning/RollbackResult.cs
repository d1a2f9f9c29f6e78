namespace zendeDex.Models.Versioning;

public class RollbackResult
{
    public bool Success { get; set; }
    /// <summary>
    /// Starts empty; read it together with Success to explain either outcome.
    /// </summary>
    public string Message { get; set; } = string.Empty;
}
