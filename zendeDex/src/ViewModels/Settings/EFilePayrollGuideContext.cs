namespace zendeDex.ViewModels.Settings;

/// <summary>
/// This records where the e-file guide returns to; CompanyId is set only when returning to a
/// company workspace.
/// </summary>
public sealed class EFilePayrollGuideContext
{
    public EFilePayrollGuideBackTarget BackTarget { get; init; }
    public Guid? CompanyId { get; init; }

    public static EFilePayrollGuideContext ForMainMenu()
        => new() { BackTarget = EFilePayrollGuideBackTarget.CompanyList };

    public static EFilePayrollGuideContext ForSettings()
        => new() { BackTarget = EFilePayrollGuideBackTarget.Settings };

    public static EFilePayrollGuideContext ForCompanyWorkspace(Guid companyId)
        => new() { BackTarget = EFilePayrollGuideBackTarget.CompanyWorkspace, CompanyId = companyId };
}
