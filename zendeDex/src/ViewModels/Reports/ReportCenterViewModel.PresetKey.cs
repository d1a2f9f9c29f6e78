namespace zendeDex.ViewModels.Reports;

public sealed partial class ReportCenterViewModel
{
    /// <summary>
    /// The settings key of a report's saved field presets, built from its title: "Payroll Summary
    /// Report" gives "report-center-payroll-summary-report". The report viewer saves under the same
    /// key, so a preset saved there is offered on the card.
    /// </summary>
    internal static string BuildReportPresetKey(string reportTitle)
    {
        var words = new string((reportTitle ?? string.Empty).Trim().ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return "report-center-" + string.Join("-", words);
    }
}
