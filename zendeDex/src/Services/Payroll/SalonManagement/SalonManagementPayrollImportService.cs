using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using zendeDex.Models;

namespace zendeDex.Services.Payroll.SalonManagement;

/// <summary>
/// Reads technician hours, commission and tips for a pay period from the salon-management system
/// (its payroll export API at the company's SalonManagementBaseUrl, authenticated with the staff
/// API key, or the same JSON saved as an export file) and matches the technicians to employees:
/// by saved nail-tech id first, then by unique full name, which records a new id mapping.
/// </summary>
public class SalonManagementPayrollImportService : ISalonManagementPayrollImportService
{
    /// <summary>
    /// One HttpClient is shared by every call. Its 30-second timeout surfaces as
    /// TaskCanceledException, which FetchFromApiAsync turns into null.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Web defaults match property names case-insensitively in camelCase.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Returns null when no base URL is set. A missing key becomes an empty string, and the
    /// trailing slash is removed so the appended path never starts with "//".
    /// </summary>
    public SalonManagementConnection ResolveConnection(Company company)
    {
        if (string.IsNullOrWhiteSpace(company.SalonManagementBaseUrl))
            return null;

        return new SalonManagementConnection
        {
            BaseUrl = company.SalonManagementBaseUrl.Trim().TrimEnd('/'),
            StaffApiKey = company.SalonManagementStaffApiKey?.Trim() ?? string.Empty
        };
    }

    /// <summary>Null when the API cannot be reached or answers with an error.</summary>
    public async Task<SalonPayrollExportPayload> FetchFromApiAsync(
        SalonManagementConnection connection,
        DateTime periodStart,
        DateTime periodEnd,
        CancellationToken cancellationToken = default)
    {
        // With the invariant culture, the dates are always written as Gregorian yyyy-MM-dd,
        // whatever the current culture.
        var url = string.Create(
            CultureInfo.InvariantCulture,
            $"{connection.BaseUrl}/api/payroll/export?start={periodStart:yyyy-MM-dd}&end={periodEnd:yyyy-MM-dd}");
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // The key header is sent only when a key is set.
        if (!string.IsNullOrWhiteSpace(connection.StaffApiKey))
            request.Headers.Add("X-Staff-Api-Key", connection.StaffApiKey);

        try
        {
            using var response = await Http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return ParseExportFile(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// A JSON "null" body gives an empty payload, and a missing Technicians array becomes an empty
    /// list, so callers can always iterate it. Malformed JSON throws JsonException here.
    /// </summary>
    public SalonPayrollExportPayload ParseExportFile(string json)
    {
        var payload = JsonSerializer.Deserialize<SalonPayrollExportPayload>(json, JsonOptions) ?? new SalonPayrollExportPayload();
        payload.Technicians ??= new List<SalonTechnicianPayrollLine>();
        return payload;
    }

    /// <summary>
    /// Each technician is matched to at most one employee. The resulting links are only returned in
    /// the result, not saved.
    /// </summary>
    public SalonPayrollImportResult MatchEmployees(
        IReadOnlyList<Employee> payrollEmployees,
        SalonPayrollExportPayload payload,
        ISet<string> enabledPayrollFieldKeys)
    {
        var result = new SalonPayrollImportResult();
        // Once an employee is claimed, later technicians with the same id or name cannot take them
        // again and stay unmatched.
        var claimed = new HashSet<Guid>();
        foreach (var tech in payload.Technicians)
        {
            var employee = tech.NailTechId is { } techId
                ? payrollEmployees.FirstOrDefault(e => e.SalonNailTechId == techId && !claimed.Contains(e.Id))
                : null;
            if (employee is null)
            {
                // Name matching only considers employees with no saved nail-tech id, so an
                // employee linked to another id is never rematched by name.
                var byName = payrollEmployees
                    .Where(e => !claimed.Contains(e.Id) && e.SalonNailTechId is null && NameKey(DisplayName(e)) == NameKey(tech.Name))
                    .ToList();
                // Duplicate names stay unmatched. Blank names never match, even though two blank
                // keys would compare equal.
                if (byName.Count == 1 && NameKey(tech.Name).Length > 0)
                {
                    employee = byName[0];
                    if (tech.NailTechId is { } newId)
                        result.NewNailTechMappings.Add((employee.Id, newId));
                }
            }

            if (employee is null)
            {
                result.Unmatched.Add(tech);
                continue;
            }

            claimed.Add(employee.Id);
            result.Matched.Add(new SalonPayrollMatchedLine
            {
                EmployeeId = employee.Id,
                RegularHours = Math.Max(0m, tech.RegularHours),
                Commission = enabledPayrollFieldKeys.Contains("commission") ? tech.Commission : null,
                TipCash = enabledPayrollFieldKeys.Contains("tip_cash") ? tech.TipCash : null,
                TipCheck = enabledPayrollFieldKeys.Contains("tip_check") ? tech.TipCheck : null
            });
        }

        result.SummaryMessage = string.Format(
            CultureInfo.CurrentCulture,
            "Salon import: {0} technician(s) matched, {1} unmatched, {2} new nail-tech link(s).",
            result.Matched.Count,
            result.Unmatched.Count,
            result.NewNailTechMappings.Count);
        return result;
    }

    /// <summary>
    /// FullName is used when set; otherwise first and last name are joined with a space.
    /// </summary>
    private static string DisplayName(Employee employee) =>
        string.IsNullOrWhiteSpace(employee.FullName) ? $"{employee.FirstName} {employee.LastName}" : employee.FullName;

    /// <summary>
    /// Splits only on spaces, trims each word and upper-cases, so " ann  smith " and "Ann Smith"
    /// both become "ANN SMITH". Tabs are not treated as separators.
    /// </summary>
    private static string NameKey(string? name) =>
        string.Join(' ', (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .ToUpperInvariant();
}
