/*
 * Acknowledgment status values for 1099 filings; Good, declared first, is the default.
 */
namespace zendeDex.Services.Forms1099;

public enum Forms1099AckStatus
{
    Good,
    Bad,
    Duplicate,
    FormatError,
    Accepted,
    Rejected,
    PartiallyAccepted,
    Pending
}
