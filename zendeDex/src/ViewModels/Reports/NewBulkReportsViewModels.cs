/*
 * View-model rows that wrap a paycheck or a label/value pair for display in bulk reports. Each
 * read-only property formats one field on demand, with the culture from AppFormatCulture.
 */
using zendeDex.Models;
using zendeDex.Services.Reports;

namespace zendeDex.ViewModels.Reports;

public sealed class BulkPaycheckRow
{
    public BulkPaycheckRow(Paycheck paycheck, string employeeName, string relationLabel)
    {
        Paycheck = paycheck;
        EmployeeName = employeeName;
        RelationLabel = relationLabel;
    }

    public Paycheck Paycheck { get; }
    public string EmployeeName { get; }
    public string RelationLabel { get; }
    /// <summary>
    /// The interpolation has no format provider, so these dates use the current thread culture,
    /// unlike the other displays here.
    /// </summary>
    public string PeriodDisplay => $"{Paycheck.PeriodStart:d} – {Paycheck.PeriodEnd:d}";
    public string PayDateDisplay => Paycheck.PayDate.ToString("d", zendeDex.Ui.AppFormatCulture.Number);
    /// <summary>
    /// A paycheck without a check number shows an em dash instead of an empty cell.
    /// </summary>
    public string CheckNumberDisplay => Paycheck.CheckNumber?.ToString(zendeDex.Ui.AppFormatCulture.Number) ?? "—";
    public string NetPayDisplay => zendeDex.Ui.AppFormatCulture.FormatCurrency(Paycheck.NetPay, "C");
}

public sealed class BulkLabelValueItem
{
    public BulkLabelValueItem(string label, string value)
    {
        Label = label;
        Value = value;
    }

    public string Label { get; }
    public string Value { get; }
}
