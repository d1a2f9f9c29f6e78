namespace zendeDex.ViewModels.Compliance;

/// <summary>
/// Opens a company workspace on a given module (a company menu key such as "Alerts"); with no
/// key the workspace opens on its home.
/// </summary>
public sealed class CompanyComplianceNavigationTarget
{
    public Guid CompanyId { get; init; }
    public string? StartModuleKey { get; init; }
}
