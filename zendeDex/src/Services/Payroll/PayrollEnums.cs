/*
 * Enums for payroll readiness: the state of an item and the kind of issue found.
 */
namespace zendeDex.Services.Payroll;

public enum ReadinessState
{
    Completed,
    Missing,
    NeedsAttention
}

public enum PayrollReadinessIssueType
{
    MissingOrUnderageDob,
    MissingPayRate,
    MissingPayModel,
    MissingTaxSetup,
    MissingStore,
    MissingHireDate,
    MissingSSN,
    MissingPayFrequency,
    StatusInactive
}
