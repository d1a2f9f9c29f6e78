using zendeDex.Models.Accounting;

namespace zendeDex.Services.Accounting;

/// <summary>
/// Provides CRUD and lookup operations for per-company accounting account mappings.
/// Account mappings are the bridge between payroll ledger categories (e.g.
/// <c>gross_wages</c>, <c>federal_income_tax</c>) and the GL account IDs/numbers
/// in the client's accounting system (QuickBooks, Xero, FreshBooks, Wave, Sage, CSV).
/// </summary>
public interface IAccountMappingService
{
    /// <summary>
    /// Returns all mappings for one company.
    /// </summary>
    Task<IReadOnlyList<AccountMapping>> GetMappingsAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Saves the full mapping list for the company in one call.
    /// </summary>
    Task SaveMappingsAsync(Guid companyId, IReadOnlyList<AccountMapping> mappings, CancellationToken cancellationToken = default);
}
