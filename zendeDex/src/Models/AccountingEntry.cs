namespace zendeDex.Models;

/// <summary>Authoritative journal entry for accounting, reconciliation, and tax reporting.</summary>
public class AccountingEntry
{
    /// <summary>
    /// Other members are not validated here; no check is made on amount sign or on entry type
    /// values.
    /// </summary>
    public Guid Id { get; set; }

    public Guid CompanyId { get; set; }

    public DateTime EntryDate { get; set; }

    /// <summary>Payroll, Tax, Reconciliation, Adjustment, PaymentSync.</summary>
    public string EntryType { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public decimal Amount { get; set; }

    public string? ReferenceNumber { get; set; }

    public DateTime CreatedAt { get; set; }
}
