using zendeDex.Services.ACH;
using zendeDex.Services.Payments;

namespace zendeDex.Modules.MoneyMovement;

/// <summary>
/// Provider-first money movement module. ACH, EFTPS, and state treasury payments must use these
/// services instead of UI-owned banking or treasury orchestration logic.
/// </summary>
public sealed class MoneyMovementModule
{
    /// <summary>Creates and prepares ACH ODFI batches (PPD straight-line in v1).</summary>
    public AchProviderService AchProvider { get; }

    /// <summary>Enforces ET-first ACH submission cutoffs and settlement estimates.</summary>
    public AchCutoffService AchCutoff { get; }

    /// <summary>Builds payroll direct-deposit ACH PPD entries from fiscalized payroll.</summary>
    public PayrollBatchAchService PayrollBatchAch { get; }

    /// <summary>Initiates federal EFTPS tax deposits.</summary>
    public FederalTaxPaymentService FederalTaxPayment { get; }

    /// <summary>Initiates state treasury withholding payments for supported server types.</summary>
    public StateTaxPaymentService StateTaxPayment { get; }

    /// <summary>
    /// Holds references only; the cutoff service here is the same instance the ACH provider was
    /// built with, so both apply the same cutoffs.
    /// </summary>
    public MoneyMovementModule(
        AchProviderService achProvider,
        AchCutoffService achCutoff,
        PayrollBatchAchService payrollBatchAch,
        FederalTaxPaymentService federalTaxPayment,
        StateTaxPaymentService stateTaxPayment)
    {
        AchProvider = achProvider;
        AchCutoff = achCutoff;
        PayrollBatchAch = payrollBatchAch;
        FederalTaxPayment = federalTaxPayment;
        StateTaxPayment = stateTaxPayment;
    }
}
