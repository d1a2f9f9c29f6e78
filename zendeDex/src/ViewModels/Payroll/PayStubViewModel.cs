/*
 * Turns a paycheck, its employee, its company and year-to-date totals into a flat PayStubModel
 * once, at construction, for a pay stub window to bind to. Text fields pass through Display so
 * that blank values show as a dash. The Social Security number goes through MaskSsn, and amounts
 * and dates are copied straight across. Closing is handed off to the action the caller supplies.
 */
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;

namespace zendeDex.ViewModels.Payroll;

public partial class PayStubViewModel : ViewModelBase
{
    public PayStubViewModel(
        Paycheck paycheck,
        Employee employee,
        Company company,
        YtdSummary ytdSummary,
        Action closeWindow)
    {
        // The stub is built only here and exposed read-only, so the view always binds to this one
        // snapshot of the inputs.
        Stub = BuildStub(paycheck, employee, company, ytdSummary);

        // The caller passes in its own close action, so this view model never holds a reference to
        // the window.
        CloseCommand = new RelayCommand(closeWindow);
        PrintCommand = new RelayCommand(ShowPrintPlaceholder);
        ExportCommand = new RelayCommand(ShowExportPlaceholder);
    }

    public PayStubModel Stub { get; }

    public ICommand CloseCommand { get; }
    public ICommand PrintCommand { get; }
    public ICommand ExportCommand { get; }

    private static PayStubModel BuildStub(
        Paycheck paycheck,
        Employee employee,
        Company company,
        YtdSummary? ytd)
    {
        // A null summary is replaced by a default YtdSummary, so the Ytd fields below can be read
        // without null checks.
        ytd ??= new YtdSummary();

        return new PayStubModel
        {
            CompanyName = Display(company.Name),
            CompanyAddress = Display(company.Address),
            CompanyPhone = Display(company.Phone),
            EmployeeName = Display(employee.FullName),
            EmployeeAddress = Display(employee.Address),
            EmployeeSsnMasked = MaskSsn(employee.Ssn),
            PayDate = paycheck.PayDate,
            PeriodStart = paycheck.PeriodStart,
            PeriodEnd = paycheck.PeriodEnd,
            HoursWorked = paycheck.HoursWorked,
            OvertimeHours = paycheck.OvertimeHours,
            PieceWork = paycheck.PieceWork,
            TipCash = paycheck.TipCash,
            TipCheck = paycheck.TipCheck,
            TipPay = paycheck.TipPay,
            GrossPay = paycheck.GrossPay,
            FederalWithholding = paycheck.FederalWithholding,
            StateWithholding = paycheck.StateWithholding,
            SocialSecurityTax = paycheck.SocialSecurityTax,
            MedicareTax = paycheck.MedicareTax,
            OtherDeductions = paycheck.OtherDeductions,
            NetPay = paycheck.NetPay,
            YtdGross = ytd.Gross,
            YtdFederal = ytd.Federal,
            YtdState = ytd.State,
            YtdSs = ytd.Ss,
            YtdMedicare = ytd.Medicare,
            YtdNet = ytd.Net
        };
    }

    /// <summary>
    /// Null, empty or whitespace-only text becomes an em dash, and anything else is trimmed, so "
    /// Main St " shows as "Main St".
    /// </summary>
    private static string Display(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "—" : value.Trim();

    private static void ShowPrintPlaceholder() =>
        MessageBox.Show("Print not implemented yet.", "Pay Stub", MessageBoxButton.OK, MessageBoxImage.Information);

    private static void ShowExportPlaceholder() =>
        MessageBox.Show("Export not implemented yet.", "Pay Stub", MessageBoxButton.OK, MessageBoxImage.Information);
}
