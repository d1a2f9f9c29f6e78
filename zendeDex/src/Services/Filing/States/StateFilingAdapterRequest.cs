/*
 * Input for the state adapter calls. Withholding filings read WithholdingAmount and WagesPaid;
 * SUTA filings read SutaTax and SutaWages instead. Period, EmployeeCount and Credentials are
 * shared across calls.
 */
using zendeDex.Models.StateTax;

namespace zendeDex.Services.Filing.States;

public sealed class StateFilingAdapterRequest
{
    public Guid CompanyId { get; init; }
    public int TaxYear { get; init; }
    public string Period { get; init; } = string.Empty;
    public decimal WithholdingAmount { get; init; }
    public decimal WagesPaid { get; init; }
    public int EmployeeCount { get; init; }
    public decimal SutaWages { get; init; }
    public decimal SutaTax { get; init; }
    public StatePortalCredentials Credentials { get; init; } = new();
}
