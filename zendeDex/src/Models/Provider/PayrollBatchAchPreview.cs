using zendeDex.Models.Payroll;

namespace zendeDex.Models.Provider;

/// <summary>Direct-deposit paychecks of one finalized payroll batch, as they would be paid by provider ACH.</summary>
public sealed class PayrollBatchAchPreview
{
    public Guid PayrollBatchId { get; init; }
    public DateTime PayDate { get; init; }
    public PayrollBatchStatus Status { get; init; }
    public decimal DirectDepositTotal { get; init; }
    public bool AlreadySubmitted { get; init; }
    public IReadOnlyList<PayrollBatchAchPreviewRow> Rows { get; init; } = [];

    public bool CanSubmit => !AlreadySubmitted && Rows.Count > 0 && Rows.All(x => x.IsReady);
}

public sealed class PayrollBatchAchPreviewRow
{
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;
    public decimal NetPay { get; set; }
    public Guid? DirectDepositAccountId { get; set; }
    public string ProviderFundingSourceId { get; set; } = string.Empty;
    public string? Issue { get; set; }

    public bool IsReady => string.IsNullOrWhiteSpace(Issue) && !string.IsNullOrWhiteSpace(ProviderFundingSourceId);
}
