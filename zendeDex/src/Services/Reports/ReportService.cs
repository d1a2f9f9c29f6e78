/*
 * Enums for reports: a category filter and date presets for profit and loss, cash flow and AP
 * aging; only profit and loss offers Today.
 */
namespace zendeDex.Services.Reports;

public enum ReportCategory
{
    All, Payroll, Taxes, Employees, YearEnd, Accounting, Compliance, Custom
}

public enum ProfitAndLossDatePreset
{
    Today, ThisMonth, ThisQuarter, ThisYear, Custom
}

public enum CashflowDatePreset
{
    ThisMonth, ThisQuarter, ThisYear, Custom
}

public enum APAgingDatePreset
{
    ThisMonth, ThisQuarter, ThisYear, Custom
}
