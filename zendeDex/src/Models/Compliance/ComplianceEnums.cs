/*
 * Compliance factor severity, risk level, trend direction and a state's payroll capability.
 * Severity stops at High, while risk level adds Critical.
 */
namespace zendeDex.Models.Compliance;

public enum ComplianceFactorSeverity
{
    Low = 0,
    Medium = 1,
    High = 2,
}

public enum ComplianceRiskLevel
{
    Low = 0,
    Medium = 1,
    High = 2,
    Critical = 3,
}

public enum ComplianceTrend
{
    Improving = 0,
    Stable = 1,
    Declining = 2,
}

public enum StatePayrollCapability
{
    AddressAndReporting = 0,
    TaxTableData = 1,
    StateEFileOptimized = 2,
    PayrollWithholding = 3,
}
