using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.DirectDeposit;

public class DirectDepositAccount
{
    public Guid Id { get; set; }
    public string AccountNumberEncrypted { get; set; } = string.Empty;
    public DirectDepositAccountType AccountType { get; set; }
    public string BankName { get; set; } = string.Empty;
    public DepositAllocationType DepositType { get; set; }
    public decimal DepositValue { get; set; }
    public Guid EmployeeId { get; set; }
    public DateTime LastUpdated { get; set; }
    public PrenoteStatus PrenoteStatus { get; set; }
    public string? ProviderFundingSourceId { get; set; }
    public string RoutingNumberEncrypted { get; set; } = string.Empty;

    /// <summary>
    /// Not stored, so every loaded account reads Active, the only member, until code sets it.
    /// </summary>
    [NotMapped]
    public DirectDepositStatus Status { get; set; } = DirectDepositStatus.Active;
    /// <summary>
    /// Not stored; reads false after every load.
    /// </summary>
    [NotMapped]
    public bool IsCanada { get; set; }
}
