namespace zendeDex.Models;

/// <summary>A company database on this device that the signed-in account does not list.</summary>
public class LocalCompanyCandidate
{
    public Guid CompanyId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public LocalCompanyCandidateKind Kind { get; set; }
    /// <summary>The account store that owns the company, for <see cref="LocalCompanyCandidateKind.OtherAccount"/>.</summary>
    public string? OwnerStoreId { get; set; }
    public int EmployeeCount { get; set; }
    public long DatabaseBytes { get; set; }
}
