/*
 * Carries AR filter selections and the dropdown values they are picked from; text filters default
 * to "All" and option lists start empty.
 */
namespace zendeDex.Services.AR;

/// <summary>Dashboard and aging report filters.</summary>
public sealed class ARFilter
{
    /// <summary>
    /// There is no default date, so an unset filter holds DateTime.MinValue for both bounds.
    /// </summary>
    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public string Customer { get; set; } = "All";

    public string Category { get; set; } = "All";

    public string Store { get; set; } = "All";

    public string Status { get; set; } = "All";
}

/// <summary>Dropdown values for AR filters.</summary>
public sealed class ARFilterOptions
{
    public IReadOnlyList<string> Customers { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Statuses { get; init; } = Array.Empty<string>();
}
