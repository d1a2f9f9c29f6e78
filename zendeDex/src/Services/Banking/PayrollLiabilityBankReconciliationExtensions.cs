/*
 * Marks a bank transaction as a payroll liability payment by adding the bracketed tag to its
 * description once, and bumps UpdatedAt only when the description changes.
 */
namespace zendeDex.Services.Banking;

public static class PayrollLiabilityBankReconciliationExtensions
{
    public const string PayrollLiabilityPaymentTag = "Payroll Liability Payment";

    public static void AppendPayrollLiabilityPaymentTag(zendeDex.Models.Banking.BankTransactionEntry transaction)
    {
        ArgumentNullException.ThrowIfNull(transaction);

        var tag = $"[{PayrollLiabilityPaymentTag}]";
        // The case-insensitive check makes repeat calls no-ops.
        if (transaction.Description.Contains(tag, StringComparison.OrdinalIgnoreCase))
            return;

        transaction.Description = string.IsNullOrWhiteSpace(transaction.Description)
            ? tag
            : $"{transaction.Description.TrimEnd()} {tag}";

        transaction.UpdatedAt = DateTime.UtcNow;
    }
}
