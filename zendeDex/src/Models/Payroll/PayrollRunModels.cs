namespace zendeDex.Models.Payroll;

public class RetroPayCalculationResult
{
    public decimal HoursConsidered { get; set; }
    public decimal RateDelta { get; set; }
    public decimal GrossRetroPay { get; set; }
    public decimal EstimatedNetRetroPay { get; set; }
}

/// <summary>One paycheck's workers' comp premium, as exported to CSV.</summary>
public record WorkersCompPremiumExportRow(
    DateTime PayDate,
    DateTime PeriodStart,
    DateTime PeriodEnd,
    string EmployeeName,
    Guid EmployeeId,
    string StateCode,
    string ClassCode,
    string Description,
    decimal GrossPay,
    decimal RatePerHundred,
    decimal EmployerPremium);
