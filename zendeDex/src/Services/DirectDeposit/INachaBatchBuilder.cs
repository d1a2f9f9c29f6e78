using zendeDex.Models.DirectDeposit;

namespace zendeDex.Services.DirectDeposit;

/// <summary>
/// Assembles an ACH NACHA batch from validated entries.
/// </summary>
public interface INachaBatchBuilder
{
    /// <summary>
    /// Returns the batch as NACHA record lines; batchNumber and secCode go into the batch header.
    /// </summary>
    IReadOnlyList<string> BuildBatch(
        zendeDex.Models.Company company,
        DateTime effectiveEntryDate,
        IReadOnlyList<NachaPaymentEntry> entries,
        int batchNumber,
        string secCode);
}
