using zendeDex.Models;
using zendeDex.Services.Security;

namespace zendeDex.Services;

public partial class EmployeeService
{
    /// <summary>
    /// Fills the full name from the split names, rebuilds the one-line address from its parts, and keeps
    /// an encrypted copy and the last four digits of the SSN.
    /// </summary>
    private static void NormalizeBeforeSave(Employee employee)
    {
        if (string.IsNullOrWhiteSpace(employee.FullName))
            employee.FullName = string.Join(" ", new[] { employee.FirstName, employee.LastName }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
        employee.FullName = employee.FullName.Trim();
        employee.Address = BuildAddress(employee.AddressStreet, employee.AddressCity, employee.AddressState, employee.AddressZip, employee.Address ?? string.Empty);

        var digits = new string((employee.Ssn ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length >= 4)
            employee.SSNLast4 = digits[^4..];
        employee.SsnEncrypted = string.IsNullOrWhiteSpace(employee.Ssn) ? null : AesFieldEncryption.Encrypt(employee.Ssn);

        if (employee.CreatedAt == default)
            employee.CreatedAt = DateTime.UtcNow;
        employee.UpdatedAt = DateTime.UtcNow;
    }

    /// <summary>Restores the SSN from its encrypted copy and the address parts from the one-line address.</summary>
    private static void DecryptSensitiveFields(Employee employee)
    {
        if (string.IsNullOrWhiteSpace(employee.Ssn) && !string.IsNullOrWhiteSpace(employee.SsnEncrypted))
            employee.Ssn = AesFieldEncryption.Decrypt(employee.SsnEncrypted);

        if (string.IsNullOrWhiteSpace(employee.AddressStreet) && !string.IsNullOrWhiteSpace(employee.Address))
        {
            var (street, city, state, zip) = ParseAddress(employee.Address);
            employee.AddressStreet = street;
            employee.AddressCity ??= city;
            employee.AddressState ??= state;
            employee.AddressZip ??= zip;
        }
    }
}
