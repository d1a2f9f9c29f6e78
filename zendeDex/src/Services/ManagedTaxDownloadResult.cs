namespace zendeDex.Services;

/// <summary>What one managed tax-bundle download staged, and what the feed offers.</summary>
public class ManagedTaxDownloadResult
{
    public string BundleVersion { get; set; } = string.Empty;
    public string OutputDirectory { get; set; } = string.Empty;
    public string? RequestedState { get; set; }
    public bool RequestedStateFound { get; set; }
    public string[] AvailableStateCodes { get; set; } = [];
    public int[] AvailableYearsForRequested { get; set; } = [];
    public List<string> StagedFiles { get; set; } = [];
}

/// <summary>Saved outcome of the last managed download.</summary>
public class ManagedTaxDownloadStatus
{
    public string LastBundleVersion { get; set; } = string.Empty;
    public DateTime? LastDownloadedAtUtc { get; set; }
}
