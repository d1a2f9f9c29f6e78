namespace zendeDex.Models.Calendar;

/// <summary>One all-day entry of the compliance calendar.</summary>
public sealed class ComplianceCalendarEvent
{
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Jurisdiction { get; set; } = string.Empty;
    public string LiabilityType { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    /// <summary>
    /// Nullable text id, so an event need not point at a liability. Severity is free text as well.
    /// </summary>
    public string? RelatedLiabilityId { get; set; }
}
