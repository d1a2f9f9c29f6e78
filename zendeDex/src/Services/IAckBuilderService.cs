/*
 * Builds acknowledgement text for IRS and North Carolina submissions from a tracking id and
 * outcome.
 */
namespace zendeDex.Services;

public interface IAckBuilderService
{
    string BuildIrsAck(string trackingId, bool success, string message);
    string BuildNcAck(string trackingId, bool success, string message);
}
