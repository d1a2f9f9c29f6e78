namespace zendeDex.Models.Payroll;

/// <summary>
/// Which sections a pay stub shows. FromCompany reads the employer's Stub* settings; the options with
/// no company setting keep their defaults (breakdown and employer details shown, employer tax estimates hidden).
/// </summary>
public sealed class PayStubDisplayOptions
{
    public bool ShowCheckNumber { get; init; }
    public bool ShowHours { get; init; } = true;
    public bool ShowRate { get; init; } = true;
    public bool ShowYtd { get; init; } = true;
    public bool ShowTaxes { get; init; } = true;
    public bool ShowTaxWithholdingBreakdown { get; init; } = true;
    public bool ShowEmployerTaxEstimates { get; init; }
    public bool ShowDeductions { get; init; } = true;
    public bool ShowEmployerDetails { get; init; } = true;
    public bool ShowPoweredByLabel { get; init; } = true;
    public string? EmployerMessage { get; init; }
    public int FontScalePercent { get; init; } = 100;

    public static PayStubDisplayOptions AllVisible { get; } = new()
    {
        ShowCheckNumber = true,
        ShowEmployerTaxEstimates = true
    };

    public static PayStubDisplayOptions FromCompany(Company company) => new()
    {
        ShowCheckNumber = company.StubShowCheckNumber,
        ShowHours = company.StubShowHours,
        ShowRate = company.StubShowRate,
        ShowYtd = company.StubShowYtd,
        ShowTaxes = company.StubShowTaxes,
        ShowDeductions = company.StubShowDeductions,
        ShowPoweredByLabel = company.StubShowPoweredByLabel,
        EmployerMessage = company.StubEmployerMessage ?? string.Empty,
        FontScalePercent = company.CheckFaceFontScalePercent
    };
}
