using zendeDex.Models;

namespace zendeDex.Services.Payroll;

/// <summary>
/// The two-letter state whose withholding applies to an employee: the employee's address state,
/// else the company's state. Null when neither is set.
/// </summary>
public static class WorkStateResolver
{
    public static string? ResolveWorkStateCode(Employee employee, Company? company = null)
    {
        var employeeState = Normalize(employee.AddressState);
        return employeeState ?? Normalize(company?.State);
    }

    private static string? Normalize(string? state)
    {
        if (string.IsNullOrWhiteSpace(state))
            return null;
        var trimmed = state.Trim().ToUpperInvariant();
        return trimmed.Length == 2 ? trimmed : null;
    }
}
