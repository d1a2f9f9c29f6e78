/*
 * Contract that reads tax configuration for a year: federal and Nc configs are declared
 * non-nullable, while flat-rate and income tax configs, looked up by state code, may be null.
 */
using zendeDex.Models.Tax;

namespace zendeDex.Services;

public interface ITaxTableReader
{
    Task<FederalTaxConfig> GetFederalConfigAsync(int year, CancellationToken cancellationToken = default);
    Task<NcTaxConfig> GetNcConfigAsync(int year, CancellationToken cancellationToken = default);
    Task<FlatRateStateTaxConfig?> GetFlatRateStateConfigAsync(string stateCode, int year, CancellationToken cancellationToken = default);
    Task<StateIncomeTaxConfig?> GetStateIncomeTaxConfigAsync(string stateCode, int year, CancellationToken cancellationToken = default);
}
