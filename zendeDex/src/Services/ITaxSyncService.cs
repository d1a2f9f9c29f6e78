/*
 * Contract for tax tables by state and year. It checks for a bundled data file, syncs federal or
 * state tables for a year, and reads the latest table, all tables, one year's table, or the
 * available years. It also imports JSON text for a state and year; single-table reads may return
 * null.
 */
using zendeDex.Models;

namespace zendeDex.Services;

public interface ITaxSyncService
{
    bool HasBundledTaxDataFile(string state, int year);
    Task SyncFederalAsync(int year, CancellationToken cancellationToken = default);
    Task SyncStateAsync(string state, int year, CancellationToken cancellationToken = default);
    Task<TaxTable?> GetLatestAsync(string state, CancellationToken cancellationToken = default);
    Task<List<TaxTable>> GetByStateAsync(string state, CancellationToken cancellationToken = default);
    Task<List<int>> GetAvailableYearsAsync(string state, CancellationToken cancellationToken = default);
    Task<TaxTable?> GetAsync(string state, int year, CancellationToken cancellationToken = default);
    Task ImportValidatedJsonAsync(string state, int year, string jsonData, CancellationToken cancellationToken = default);
}
