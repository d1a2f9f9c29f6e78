/*
 * Wraps a paycheck with a display label for a history list and decides whether process printing
 * may be opened for it.
 */
using zendeDex.Models;

namespace zendeDex.ViewModels.Payroll
{
    public sealed class PaycheckHistoryRow
    {
        public PaycheckHistoryRow(Paycheck paycheck, string relationLabel)
        {
            Paycheck = paycheck;
            RelationLabel = relationLabel;
        }

        public Paycheck Paycheck { get; }

        public string RelationLabel { get; }

        /// <summary>
        /// True only for a batched, non-direct-deposit, non-void paycheck with net pay above zero,
        /// so zero-net checks are excluded.
        /// </summary>
        public bool CanOpenProcessPrinting => Paycheck.PayrollBatchId.HasValue
            && !Paycheck.IsDirectDeposit
            && !Paycheck.IsVoid
            && Paycheck.NetPay > 0m;
    }
}
