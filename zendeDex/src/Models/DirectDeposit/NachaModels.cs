namespace zendeDex.Models.DirectDeposit;

/// <summary>One entry detail record of a NACHA file (a credit or a zero-dollar prenote).</summary>
public class NachaPaymentEntry
{
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;
    public string RoutingNumber { get; set; } = string.Empty;
    public string AccountNumber { get; set; } = string.Empty;
    public DirectDepositAccountType AccountType { get; set; }
    public bool IsPrenote { get; set; }
    public bool IsBusinessEntry { get; set; }
    /// <summary>
    /// Whole cents, e.g. 1,234.56 becomes 123456. Prenote entries carry zero.
    /// </summary>
    public long AmountInCents { get; set; }
}

/// <summary>
/// The outcome of writing the NACHA file for one payroll batch.
/// </summary>
public class NachaGenerationResult
{
    public Guid PayrollBatchId { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public int EmployeeCount { get; set; }
    public decimal TotalAmount { get; set; }
    public DateTime GeneratedAt { get; set; }
}

public class NachaFileSummary
{
    public int EmployeeCount { get; set; }
    public decimal TotalAmount { get; set; }
    public int RecordCount { get; set; }
}
