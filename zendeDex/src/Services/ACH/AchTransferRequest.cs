/*
 * These are plain data carriers for one ACH transfer: the request describes what to move and
 * between which funding sources, and the result reports the outcome and any provider return code.
 */
using zendeDex.Models.Provider;

namespace zendeDex.Services.ACH;

public sealed class AchTransferRequest
{
    public Guid CompanyId { get; init; }
    public Guid? PayrollBatchId { get; init; }
    public Guid? EmployeeId { get; init; }
    /// <summary>
    /// Both funding source ids default to empty strings rather than null.
    /// </summary>
    public string EmployerFundingSourceId { get; init; } = string.Empty;
    public string DestinationFundingSourceId { get; init; } = string.Empty;
    public AchTransferDirection Direction { get; init; }
    public decimal Amount { get; init; }
    public bool IsPrenote { get; init; }
}

public sealed class AchTransferResult
{
    public Guid TransferId { get; init; }
    public AchTransferStatus Status { get; init; }
    public string? ProviderTransferId { get; init; }
    public string? ReturnCode { get; init; }
}
