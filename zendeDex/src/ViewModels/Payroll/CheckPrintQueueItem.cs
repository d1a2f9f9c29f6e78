/*
 * Holds one paycheck row of a check-printing grid and turns a paycheck into a sized preview
 * element. The row wraps a Paycheck and writes check-number edits straight into it, then raises
 * change notifications for the numeric and text columns; PrintCheck, PrintPayStub and
 * IsGridSelected are plain row flags. The static renderer maps a company's template choice to a
 * stored layout name, splitting the standard three-check template into preprint and classic
 * variants. It then builds a one-check preview page and hands the page's render spec back through
 * the element's Tag.
 */
using System.Globalization;
using System.Windows;
using zendeDex.Models;
using zendeDex.Services.Printing;
using zendeDex.Ui;
using zendeDex.ViewModels;

namespace zendeDex.ViewModels.Payroll;

public sealed class CheckPrintQueueItem : ViewModelBase
{
    private bool _printCheck;
    private bool _printPayStub;
    private bool _isGridSelected;
    /// <summary>
    /// Set only through the text editor path, MarkCheckNumberUserSet or the property itself; the
    /// numeric CheckNumberEditor setter leaves it alone.
    /// </summary>
    private bool _isCheckNumberUserSet;

    public required Paycheck Paycheck { get; init; }
    /// <summary>True after the user edits this row's check number.</summary>
    public bool IsCheckNumberUserSet
    {
        get => _isCheckNumberUserSet;
        set => SetProperty(ref _isCheckNumberUserSet, value);
    }

    public void MarkCheckNumberUserSet() => IsCheckNumberUserSet = true;

    /// <summary>Editor two-way binding; syncs with <see cref="Paycheck"/>.</summary>
    public int? CheckNumberEditor
    {
        get => Paycheck.CheckNumber;
        set
        {
            // The number lives only on the Paycheck, with no backing field here, so an equal value
            // returns early and raises no notification.
            if (Paycheck.CheckNumber == value)
                return;
            Paycheck.CheckNumber = value;
            // Only this name is raised here; the text setter and RaiseCheckNumberChanged also
            // raise CheckNumberText for the text column.
            OnPropertyChanged(nameof(CheckNumberEditor));
        }
    }

    public string EmployeeName
    {
        get => _employeeName;
        set => SetProperty(ref _employeeName, value);
    }

    private string _employeeName = string.Empty;

    public bool PrintCheck
    {
        get => _printCheck;
        set => SetProperty(ref _printCheck, value);
    }

    public bool PrintPayStub
    {
        get => _printPayStub;
        set => SetProperty(ref _printPayStub, value);
    }

    public bool IsGridSelected
    {
        get => _isGridSelected;
        set => SetProperty(ref _isGridSelected, value);
    }

    /// <summary>
    /// No member of this class raises change notifications for these read-throughs or the two pay
    /// displays below.
    /// </summary>
    public bool IsDirectDeposit => Paycheck.IsDirectDeposit;
    public bool IsVoid => Paycheck.IsVoid;

    public string GrossPayDisplay => AppFormatCulture.FormatCurrency(Paycheck.GrossPay, "C");

    public string NetPayDisplay => AppFormatCulture.FormatCurrency(Paycheck.NetPay, "C");

    /// <summary>Check number as text for the grid column; typing parses into <see cref="CheckNumberEditor"/>.</summary>
    public string CheckNumberText
    {
        get => CheckNumberEditor?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        set
        {
            // Blank or whitespace-only text clears the number, so "  " gives null and an empty
            // column; clearing does not mark the number as user set.
            if (string.IsNullOrWhiteSpace(value))
            {
                if (CheckNumberEditor is null) return;
                CheckNumberEditor = null;
                OnPropertyChanged(nameof(CheckNumberText));
                return;
            }

            // Text that is not a positive integer is ignored and the stored number stays as it
            // was: "12a", "0" and "-5" all return here, while " 1042 " is trimmed and parses to
            // 1042.
            if (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) || n <= 0)
                return;

            CheckNumberEditor = n;
            // Only a valid typed number marks the row as user set.
            IsCheckNumberUserSet = true;
            OnPropertyChanged(nameof(CheckNumberText));
        }
    }

    /// <summary>Call after bulk paycheck/company updates to refresh check-number columns in the grid.</summary>
    public void RaiseCheckNumberChanged()
    {
        // Both columns read from the Paycheck, so raising these two names refreshes them after the
        // Paycheck changes from outside.
        OnPropertyChanged(nameof(CheckNumberEditor));
        OnPropertyChanged(nameof(CheckNumberText));
    }
}

public static class PaycheckCheckPreviewRenderer
{
    /// <summary>
    /// Standard three-check docket: preprint uses <c>StandardThreeCheckPreprint</c>; classic uses <c>StandardThreeCheckClassic</c>.
    /// </summary>
    public static string ResolveLayoutStorageTemplateName(string selectedTemplate, bool threeUpPreprint)
    {
        // The comparison ignores case, so "standardthreecheck" also splits. Any other name,
        // including a blank one, is returned unchanged.
        if (!string.Equals(selectedTemplate, "StandardThreeCheck", StringComparison.OrdinalIgnoreCase))
            return selectedTemplate;
        return threeUpPreprint
            ? "StandardThreeCheckPreprint"
            : "StandardThreeCheckClassic";
    }

    /// <summary>
    /// The company's stored layout name; a blank template name counts as the standard three-check one.
    /// </summary>
    public static string ResolveCompanyLayoutTemplateName(Company company, string? templateOverride = null, bool? threeUpPreprintOverride = null) =>
        ResolveLayoutStorageTemplateName(
            templateOverride ?? (string.IsNullOrWhiteSpace(company.CheckTemplateName) ? "StandardThreeCheck" : company.CheckTemplateName),
            threeUpPreprintOverride ?? company.CheckThreeUpPreprintLayout);

    /// <summary>
    /// True for the one-check two-stub template, whose layout already covers the detachable stub.
    /// </summary>
    public static bool TemplateHasIntegratedPaperPayStub(string? template) =>
        string.Equals(template?.Trim(), "StandardOneCheckTwoStub",
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Override arguments win over company settings. For example, no template override, a blank
    /// company template name and a preprint value of true give StandardThreeCheckPreprint. Every
    /// payee lookup on the page returns payeeName.
    /// </summary>
    public static FrameworkElement Build(
        ICheckLayoutService layoutService,
        Company company,
        Paycheck paycheck,
        string payeeName,
        CheckLayoutSnapshot layoutSnapshot,
        bool includePayPeriodOnCheck = true,
        string? customBottomText = null,
        string? checkTemplateOverride = null,
        bool? checkThreeUpPreprintOverride = null)
    {
        // A null decode result is passed to the page builder as an empty array, while ToRenderSpec
        // receives the original value, which may be null.
        var signaturePngBytes = CheckPrintingViewModel.DecodeSignature(company.CheckSignatureImageEncrypted);
        var page = CheckPrintPreviewBuilder.BuildPage(
            ResolveCompanyLayoutTemplateName(company, checkTemplateOverride, checkThreeUpPreprintOverride),
            layoutSnapshot,
            company,
            [paycheck],
            _ => payeeName,
            signaturePngBytes ?? [],
            company.CheckSignatureScalePercent,
            company.CheckFaceFontScalePercent,
            includePayPeriodOnCheck,
            customBottomText ?? string.Empty,
            pageLabel: string.Empty,
            paperSize: company.CheckPaperSize);
        var spec = CheckPrintPreviewBuilder.ToRenderSpec(page, signaturePngBytes);
        // The element carries the render spec, which the PDF export and the viewer draw.
        return new FrameworkElement { Width = spec.Width, Height = spec.Height, Tag = spec };
    }

    public static FrameworkElement BuildStandardThreeCheckSheet(
        ICheckLayoutService layoutService,
        Company company,
        IReadOnlyList<(Paycheck Paycheck, string PayeeName)> checks,
        CheckLayoutSnapshot layoutSnapshot,
        bool threeUpPreprint)
    {
        return null!;
    }
}
