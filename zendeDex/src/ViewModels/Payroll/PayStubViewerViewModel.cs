/*
 * Builds a pay stub for viewing, printing and PDF export, along with the visibility flags and
 * formatted strings that the view binds to. The constructor copies paycheck, employee, company and
 * year-to-date data into a PayStubModel and precomputes a lump tax total and rough employer FICA
 * and SUTA figures. It also settles the display options. The Show* properties combine those
 * options with the stub's amounts, so lines such as tips or piece work appear only when their
 * amount is positive. Export renders PayStubElement, which the view has to assign, while print
 * prefers the element passed as the command parameter.
 */
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Printing;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class PayStubViewerViewModel : ViewModelBase
{
    private readonly IPdfExportService _pdfExportService;
    private readonly Action _closeWindow;

    public PayStubViewerViewModel(
        Paycheck paycheck,
        Employee employee,
        Company company,
        YtdSummary ytdSummary,
        IPdfExportService pdfExportService,
        Action closeWindow,
        PayStubDisplayOptions? displayOptions = null)
    {
        _pdfExportService = pdfExportService;
        _closeWindow = closeWindow;

        // With no options passed, every section is shown through PayStubDisplayOptions.AllVisible.
        Display = displayOptions ?? PayStubDisplayOptions.AllVisible;

        // A null summary is replaced by a default one, so BuildStub can read its fields directly.
        Stub = BuildStub(paycheck, employee, company, ytdSummary ?? new YtdSummary());
        // Sums all five withholding and payroll tax amounts, local included, for the single tax
        // line used when the breakdown is off, for example 62 + 14.50 + 100 + 40 + 5 = 221.50.
        LumpTaxTotal = paycheck.SocialSecurityTax + paycheck.MedicareTax + paycheck.FederalWithholding
                       + paycheck.StateWithholding + paycheck.LocalWithholding;

        // The employer share is estimated as equal to the employee's Social Security and Medicare
        // amounts on this paycheck.
        EmployerFicaEstimate = paycheck.SocialSecurityTax + paycheck.MedicareTax;
        EmployerSutaEstimate = EstimateSuta(paycheck, company);

        CompanyEinDisplay = BuildCompanyEinDisplay(company);
        RateDisplay = zendeDex.Resources.Strings.AppResources.PayStubViewer_RateInfo;

        // A FrameworkElement passed as the command parameter is printed, and any other parameter,
        // null included, falls back to PayStubElement.
        PrintCommand = new RelayCommand(p => PrintStub(p as FrameworkElement ?? PayStubElement));
        ExportPdfCommand = new AsyncRelayCommand(() => ExportPdfAsync(PayStubElement));
        CloseCommand = new RelayCommand(_closeWindow);
    }

    public PayStubDisplayOptions Display { get; }

    public double PreviewFontSize =>
        PayStubDocumentBuilder.ResolvePreviewFontSize(Display);

    public PayStubModel Stub { get; }

    /// <summary>
    /// Assigned from outside, typically by the view, to the element that print and export render;
    /// while it is null, both commands do nothing.
    /// </summary>
    public object? PayStubElement { get; set; }

    public decimal LumpTaxTotal { get; }

    public decimal EmployerFicaEstimate { get; }

    public decimal EmployerSutaEstimate { get; }

    public string CompanyEinDisplay { get; }

    public string RateDisplay { get; }

    public bool ShowCompanyAddress => Display.ShowEmployerDetails;

    /// <summary>
    /// Needs both the employer-details option and at least one of EIN or SUTA account, because
    /// BuildCompanyEinDisplay returns an empty string when both are blank.
    /// </summary>
    public bool ShowCompanyEin => Display.ShowEmployerDetails && !string.IsNullOrWhiteSpace(CompanyEinDisplay);

    public bool ShowHoursLines => Display.ShowHours;

    public bool ShowRateLine => Display.ShowRate;

    public bool ShowPieceWorkLine => Stub.PieceWork > 0;

    public bool ShowTipCashLine => Stub.TipCash > 0;

    public bool ShowTipCheckLine => Stub.TipCheck > 0;

    public bool ShowTipsTotalLine => Stub.TipPay > 0;

    /// <summary>
    /// When taxes are shown, these two flags rule each other out, giving either one lump line or
    /// the full breakdown; with ShowTaxes off, neither appears.
    /// </summary>
    public bool ShowLumpTaxesLine => Display.ShowTaxes && !Display.ShowTaxWithholdingBreakdown;

    public bool ShowTaxBreakdownLines => Display.ShowTaxes && Display.ShowTaxWithholdingBreakdown;

    public bool ShowEmployerTaxEstimateLines => Display.ShowEmployerTaxEstimates;

    public bool ShowDeductionLines => Display.ShowDeductions;

    public bool ShowEmployerBenefitLine => Display.ShowDeductions && Stub.EmployerBenefitContributions > 0;

    public bool ShowYtdSection => Display.ShowYtd;

    public bool ShowYtdBenefitLines => Display.ShowYtd && Display.ShowDeductions;

    public bool ShowYtdGarnishmentLine => Display.ShowYtd && Display.ShowDeductions && Stub.YtdGarnishment > 0;

    public bool ShowEmployerMessage => !string.IsNullOrWhiteSpace(Display.EmployerMessage);

    public bool ShowPoweredByLabel => Display.ShowPoweredByLabel;

    /// <summary>
    /// CheckNumber is nullable, and the pattern is false for null, zero and negative values, which
    /// matches the empty string CheckNumberDisplay returns in those cases.
    /// </summary>
    public bool ShowCheckNumberLine =>
        Display.ShowCheckNumber && Stub.CheckNumber is > 0;

    public string CheckNumberDisplay
    {
        get
        {
            if (Stub.CheckNumber is not > 0)
                return string.Empty;

            return string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                zendeDex.Resources.Strings.AppResources.PayStubViewer_CheckNumberFormat,
                Stub.CheckNumber.Value);
        }
    }

    /// <summary>
    /// Formats with the current culture, so number formatting follows the user's regional settings.
    /// </summary>
    public string LumpTaxesDisplay =>
        string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            zendeDex.Resources.Strings.AppResources.PayStubViewer_LumpTaxesFormat,
            LumpTaxTotal);

    public string EmployerFicaDisplay =>
        string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            zendeDex.Resources.Strings.AppResources.PayStubViewer_EmployerFicaFormat,
            EmployerFicaEstimate);

    public string EmployerSutaDisplay =>
        string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            zendeDex.Resources.Strings.AppResources.PayStubViewer_EmployerSutaFormat,
            EmployerSutaEstimate);

    /// <summary>
    /// A null message gives an empty string, and ShowEmployerMessage also hides messages that are
    /// only whitespace.
    /// </summary>
    public string EmployerMessageDisplay => Display.EmployerMessage?.Trim() ?? string.Empty;

    public ICommand PrintCommand { get; }

    public ICommand ExportPdfCommand { get; }

    public ICommand CloseCommand { get; }

    private static PayStubModel BuildStub(
        Paycheck paycheck,
        Employee employee,
        Company company,
        YtdSummary ytd)
    {
        // A blank company name becomes "Company", and a null address or phone becomes a dash,
        // though empty strings pass through unchanged. The employee name is copied as it is. Other
        // and additional deductions are merged into one OtherDeductions figure, so 10 and 5 show
        // as 15.
        return new PayStubModel
        {
            CompanyName = string.IsNullOrWhiteSpace(company.Name) ? "Company" : company.Name,
            CompanyAddress = company.Address ?? "—",
            CompanyPhone = company.Phone ?? "—",
            EmployeeName = employee.FullName,
            EmployeeAddress = employee.Address ?? "—",
            EmployeeSsnMasked = MaskSsn(employee.Ssn),
            PayDate = paycheck.PayDate,
            PeriodStart = paycheck.PeriodStart,
            PeriodEnd = paycheck.PeriodEnd,
            CheckNumber = paycheck.CheckNumber,
            HoursWorked = paycheck.HoursWorked,
            OvertimeHours = paycheck.OvertimeHours,
            PieceWork = paycheck.PieceWork,
            TipCash = paycheck.TipCash,
            TipCheck = paycheck.TipCheck,
            TipPay = paycheck.TipPay,
            GrossPay = paycheck.GrossPay,
            FederalWithholding = paycheck.FederalWithholding,
            StateWithholding = paycheck.StateWithholding,
            LocalWithholding = paycheck.LocalWithholding,
            SocialSecurityTax = paycheck.SocialSecurityTax,
            MedicareTax = paycheck.MedicareTax,
            BenefitPreTaxDeductions = paycheck.BenefitPreTaxDeductions,
            BenefitPostTaxDeductions = paycheck.BenefitPostTaxDeductions,
            EmployerBenefitContributions = paycheck.EmployerBenefitContributions,
            GarnishmentWithholding = paycheck.GarnishmentWithholding,
            OtherDeductions = paycheck.OtherDeductions + paycheck.AdditionalDeductions,
            NetPay = paycheck.NetPay,
            YtdGross = ytd.Gross,
            YtdFederal = ytd.Federal,
            YtdState = ytd.State,
            YtdSs = ytd.Ss,
            YtdMedicare = ytd.Medicare,
            YtdBenefitEmployee = ytd.BenefitEmployee,
            YtdBenefitEmployer = ytd.BenefitEmployer,
            YtdGarnishment = ytd.Garnishment,
            YtdNet = ytd.Net
        };
    }

    /// <summary>
    /// Joins whichever identifiers are present with " | ". With only a SUTA account the result is
    /// just the "SUTA Acct:" part, and with neither it is an empty string.
    /// </summary>
    private static string BuildCompanyEinDisplay(Company company)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(company.FederalEIN))
            parts.Add("EIN: " + company.FederalEIN.Trim());
        if (!string.IsNullOrWhiteSpace(company.SUTAAccount))
            parts.Add("SUTA Acct: " + company.SUTAAccount.Trim());
        return string.Join(" | ", parts);
    }

    private static decimal EstimateSuta(Paycheck paycheck, Company company)
    {
        // A zero or negative rate or gross pay yields no SUTA estimate.
        if (company.SUTARate <= 0 || paycheck.GrossPay <= 0)
            return 0m;

        // Rates above 1 are read as percentages and rates up to 1 as fractions, so 2.7 becomes
        // 0.027 and 1000.00 gross gives 27.00, the same result as entering 0.027.
        var rate = company.SUTARate > 1m ? company.SUTARate / 100m : company.SUTARate;
        return decimal.Round(paycheck.GrossPay * rate, 2, MidpointRounding.AwayFromZero);
    }

    private void PrintStub(object? element)
    {
        // Returns quietly when there is nothing to render or no export service.
        if (element is null || _pdfExportService is null)
            return;

        // The print job title combines the employee name with the pay date in short date format.
        _pdfExportService.PrintReport(
            element,
            $"Pay Stub - {Stub.EmployeeName} - {Stub.PayDate:d}");
    }

    private async Task ExportPdfAsync(object? element)
    {
        if (element is null || _pdfExportService is null)
            return;

        // The suggested file name replaces spaces in the employee name with underscores and
        // appends the pay date as yyyyMMdd, so "First Last" gives PayStub_First_Last_ followed by
        // the eight-digit date.
        var dialog = new SaveFileDialog
        {
            Filter = "PDF files (*.pdf)|*.pdf",
            FileName = $"PayStub_{Stub.EmployeeName.Replace(' ', '_')}_{Stub.PayDate:yyyyMMdd}.pdf"
        };

        // ShowDialog returns a nullable bool, and only an explicit true goes on to export, so
        // cancelling or closing the dialog returns without writing a file.
        if (dialog.ShowDialog() != true)
            return;

        await _pdfExportService.ExportReportAsync(element, dialog.FileName);
    }
}
