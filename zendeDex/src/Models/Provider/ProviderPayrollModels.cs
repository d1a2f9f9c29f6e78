/*
 * Enums for provider-side payroll work: which filing form a submission covers, where a submission
 * or an ACH transfer stands, and how severe a compliance finding is.
 */
namespace zendeDex.Models.Provider;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

public enum ProviderFilingFormType
{
    W2,
    W3,
    Form1099Nec,
    Form941,
    Form940,
    StateWithholding,
    StateSuta
}

public enum ProviderSubmissionStatus
{
    Draft,
    Validated,
    Submitted,
    PendingAck,
    Accepted,
    Rejected,
    Failed,
    FormattedError
}

public enum AchTransferStatus
{
    Scheduled,
    Submitted,
    Settled,
    Returned,
    Cancelled,
    Pending,
    Processing,
    Completed
}

public enum ProviderComplianceSeverity
{
    Info,
    Warning,
    Blocking
}
