using System.Text.Json;
using zendeDex.Models.Tax;

namespace zendeDex.Services;

/// <summary>
/// Typed view of the TaxTables rows that TaxSyncService stores. The JSON uses snake_case keys
/// ("standard_deduction", "brackets": [{"min", "max", "rate"}], "flat_rate", ...); a bracket
/// without "max" is open-ended. Null when no table is installed for the year.
/// </summary>
public class TaxTableReader : ITaxTableReader
{
    private readonly ITaxSyncService _taxSync;

    public TaxTableReader(ITaxSyncService taxSync)
    {
        _taxSync = taxSync;
    }

    public async Task<FederalTaxConfig> GetFederalConfigAsync(int year, CancellationToken cancellationToken = default)
    {
        var row = await _taxSync.GetAsync(TaxSyncService.FederalKey, year, cancellationToken);
        // No row, or a blank one, yields null rather than a config of zeros.
        if (row is null || string.IsNullOrWhiteSpace(row.JsonData))
            return null;

        using var doc = JsonDocument.Parse(row.JsonData);
        var root = doc.RootElement;
        return new FederalTaxConfig
        {
            TaxYear = year,
            StandardDeduction = Number(root, "standard_deduction"),
            StandardDeductionMarried = Number(root, "standard_deduction_married"),
            StandardDeductionHeadOfHousehold = Number(root, "standard_deduction_head_of_household"),
            WithholdingAllowanceAnnualValue = Number(root, "withholding_allowance_annual_value"),
            SupplementalRate = Number(root, "supplemental_rate"),
            SocialSecurityWageBase = Number(root, "social_security_wage_base"),
            MedicareAdditionalThreshold = Number(root, "medicare_additional_threshold"),
            Brackets = Brackets(root, "brackets"),
            BracketsMarried = Brackets(root, "brackets_married"),
            BracketsHeadOfHousehold = Brackets(root, "brackets_head_of_household"),
            CreatedOnUtc = row.UpdatedAt,
            UpdatedOnUtc = row.UpdatedAt
        };
    }

    public async Task<NcTaxConfig> GetNcConfigAsync(int year, CancellationToken cancellationToken = default)
    {
        var root = await ReadStateAsync("NC", year, cancellationToken);
        if (root is null)
            return null;

        // NcTaxConfig only gets the flat-rate fields. Any brackets or locals in the NC file are
        // not read here.
        var config = new NcTaxConfig();
        FillFlatRate(config, root.Value, year);
        return config;
    }

    public async Task<FlatRateStateTaxConfig?> GetFlatRateStateConfigAsync(string stateCode, int year, CancellationToken cancellationToken = default) =>
        await GetStateIncomeTaxConfigAsync(stateCode, year, cancellationToken);

    public async Task<StateIncomeTaxConfig?> GetStateIncomeTaxConfigAsync(string stateCode, int year, CancellationToken cancellationToken = default)
    {
        var root = await ReadStateAsync(stateCode, year, cancellationToken);
        if (root is null)
            return null;

        var r = root.Value;
        var config = new StateIncomeTaxConfig
        {
            StateCode = stateCode.Trim().ToUpperInvariant(),
            TaxYear = year,
            CalculationMethod = Text(r, "calculation_method") ?? "flat",
            HasNoIncomeTaxOnWages = r.TryGetProperty("has_no_income_tax_on_wages", out var noTax) && noTax.ValueKind == JsonValueKind.True,
            AllowanceAnnualCredit = Number(r, "allowance_annual_credit"),
            Brackets = Brackets(r, "brackets"),
            LocalJurisdictions = r.TryGetProperty("local_jurisdictions", out var locals) && locals.ValueKind == JsonValueKind.Array
                ? locals.EnumerateArray()
                    .Select(x => new LocalTaxJurisdiction
                    {
                        Code = Text(x, "code") ?? string.Empty,
                        Name = Text(x, "name") ?? string.Empty,
                        Rate = Number(x, "rate")
                    })
                    .ToList()
                : new List<LocalTaxJurisdiction>()
        };
        // This runs after the initializer, so the flat-rate fields and Year are filled the same
        // way as for NC.
        FillFlatRate(config, r, year);
        return config;
    }

    private async Task<JsonElement?> ReadStateAsync(string stateCode, int year, CancellationToken cancellationToken)
    {
        // The blank check must come first: GetAsync normalizes with Trim, which would fail on a
        // null code.
        if (string.IsNullOrWhiteSpace(stateCode))
            return null;

        var row = await _taxSync.GetAsync(stateCode, year, cancellationToken);
        if (row is null || string.IsNullOrWhiteSpace(row.JsonData))
            return null;

        using var doc = JsonDocument.Parse(row.JsonData);
        // Clone copies the root out of the pooled buffer, which is released when doc is disposed
        // at return.
        return doc.RootElement.Clone();
    }

    private static void FillFlatRate(FlatRateStateTaxConfig config, JsonElement root, int year)
    {
        config.Year = year;
        config.FlatRate = Number(root, "flat_rate");
        config.StandardDeductionSingle = Number(root, "standard_deduction_single");
        config.StandardDeductionMarried = Number(root, "standard_deduction_married");
    }

    private static List<FederalBracket> Brackets(JsonElement root, string name)
    {
        if (!root.TryGetProperty(name, out var node) || node.ValueKind != JsonValueKind.Array)
            return new List<FederalBracket>();

        return node.EnumerateArray()
            .Select(x => new FederalBracket
            {
                Min = Number(x, "min"),
                Max = x.TryGetProperty("max", out var max) && max.ValueKind == JsonValueKind.Number ? max.GetDecimal() : decimal.MaxValue,
                Rate = Number(x, "rate")
            })
            .OrderBy(x => x.Min)
            .ToList();
    }

    /// <summary>
    /// A missing or non-numeric key reads as 0 instead of failing, so a zero can also mean
    /// "absent".
    /// </summary>
    private static decimal Number(JsonElement root, string name) =>
        root.TryGetProperty(name, out var node) && node.ValueKind == JsonValueKind.Number ? node.GetDecimal() : 0m;

    private static string? Text(JsonElement root, string name) =>
        root.TryGetProperty(name, out var node) && node.ValueKind == JsonValueKind.String ? node.GetString() : null;
}
