namespace zendeDex.ViewModels.Settings;

/// <summary>Which page the eFile payroll guide <c>&lt; Back</c> action should open.</summary>
public enum EFilePayrollGuideBackTarget
{
    /// <summary>Company list (<c>//CompanyList</c>).</summary>
    CompanyList,

    /// <summary>Settings page (<c>//Settings</c>).</summary>
    Settings,

    /// <summary>Company home dashboard (<c>//CompanyHome</c>).</summary>
    CompanyWorkspace
}
