/*
 * Produces pay stubs as plain text lines for PDF output and for on-screen preview. BuildModel
 * copies a paycheck, employee, company and year-to-date totals into a PayStubModel, with fallback
 * text for missing company and employee details. CreateDocument and CreateThreeUpDocument run
 * models through BuildLines, which picks sections from the display options, and attach typography
 * derived from the options' font scale. The batch method stacks several stubs on one page with
 * separators between them. FormatPreviewText turns a finished spec back into a single preview
 * string.
 */
using System.Globalization;
using System.Text;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Models.Printing;
using zendeDex.Resources.Strings;

namespace zendeDex.Services.Printing;

public static partial class PayStubDocumentBuilder
{
    /// <summary>
    /// A blank company name becomes "Company", and a missing address, phone or employee address
    /// becomes a dash. OtherDeductions sums the paycheck's OtherDeductions and
    /// AdditionalDeductions, so the stub shows them as one amount. The SSN passes through MaskSsn
    /// before it reaches the model.
    /// </summary>
    public static PayStubModel BuildModel(Paycheck paycheck, Employee employee, Company company, YtdSummary ytd)
    {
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
    /// The default title joins the employee name and the pay date in the current culture's short
    /// date format; it is used only when no title is passed.
    /// </summary>
    public static PdfTextDocumentSpec CreateDocument(
        PayStubModel stub,
        Company company,
        PayStubDisplayOptions options,
        string? title = null)
    {
        var lines = BuildLines(stub, company, options);
        var typography = ResolvePdfTypography(options);
        return new PdfTextDocumentSpec
        {
            Title = title ?? $"Pay Stub - {stub.EmployeeName} - {stub.PayDate:d}",
            Lines = lines,
            TitleFontSize = typography.TitleFontSize,
            BodyFontSize = typography.BodyFontSize,
            TopMargin = typography.TopMargin,
            LineHeight = typography.LineHeight
        };
    }

    /// <summary>
    /// Opens with a localized page label built from pageIndex and totalPages. Every stub passed is
    /// then laid out in order, with a blank line, a 52-character rule and another blank line
    /// between neighbours. Stubs are built in compact mode, which drops the footer line from each.
    /// The caller decides how many stubs share a page; this method places all of them.
    /// </summary>
    public static PdfTextDocumentSpec CreateThreeUpDocument(
        Company company,
        IReadOnlyList<PayStubModel> stubs,
        PayStubDisplayOptions options,
        int pageIndex,
        int totalPages,
        string? title = null)
    {
        var lines = new List<string>
        {
            string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_StubBatchPageLabel, pageIndex, totalPages),
            string.Empty
        };

        for (var i = 0; i < stubs.Count; i++)
        {
            if (i > 0)
            {
                lines.Add(string.Empty);
                lines.Add(new string('─', 52));
                lines.Add(string.Empty);
            }

            lines.AddRange(BuildLines(stubs[i], company, options, compact: true));
        }

        var typography = ResolvePdfTypography(options);
        return new PdfTextDocumentSpec
        {
            Title = title ?? $"Pay stubs — page {pageIndex} of {totalPages}",
            Lines = lines,
            TitleFontSize = typography.TitleFontSize,
            BodyFontSize = typography.BodyFontSize,
            TopMargin = typography.TopMargin,
            LineHeight = typography.LineHeight
        };
    }

    /// <summary>
    /// The preview uses the same body size as the PDF, so both scale together with
    /// FontScalePercent.
    /// </summary>
    public static double ResolvePreviewFontSize(PayStubDisplayOptions options)
    {
        return ResolvePdfTypography(options).BodyFontSize;
    }

    /// <summary>
    /// Title and body take the F15 and F13 sizes from CheckFaceFontSizes. The top margin is fixed
    /// at 52, and the line height is 1.35 times the body size rounded to one decimal, so a body
    /// size of 12 gives 16.2.
    /// </summary>
    private static (double TitleFontSize, double BodyFontSize, double TopMargin, double LineHeight) ResolvePdfTypography(
        PayStubDisplayOptions options)
    {
        var sizes = CheckFaceFontSizes.FromScalePercent(options.FontScalePercent);
        return (sizes.F15, sizes.F13, 52d, Math.Round(sizes.F13 * 1.35, 1));
    }

    /// <summary>
    /// The rule under the title matches the title length clamped to 20–60 characters: a
    /// 10-character title gets 20 dashes and an 80-character title gets 60. TrimEnd removes the
    /// final line break and any trailing blank lines.
    /// </summary>
    public static string FormatPreviewText(PdfTextDocumentSpec spec)
    {
        var builder = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(spec.Title))
        {
            builder.AppendLine(spec.Title);
            builder.AppendLine(new string('─', Math.Min(60, Math.Max(20, spec.Title.Length))));
        }

        foreach (var line in spec.Lines)
        {
            builder.AppendLine(line);
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Builds the stub from top to bottom in this order: company block, employee block, optional
    /// message, earnings, taxes and deductions, net pay, year to date, and footer. Amount lines use
    /// localized format strings with the current culture. Most amount lines appear only when the
    /// amount is above zero, so the stub lists only what applies.
    /// </summary>
    private static List<string> BuildLines(
        PayStubModel stub,
        Company company,
        PayStubDisplayOptions options,
        bool compact = false)
    {
        var culture = CultureInfo.CurrentCulture;
        var lines = new List<string>
        {
            stub.CompanyName
        };

        // The address line is added even when blank, but the phone and EIN lines are skipped when
        // blank. For models built by BuildModel, a missing address or phone arrives as a dash and
        // still prints.
        if (options.ShowEmployerDetails)
        {
            lines.Add(stub.CompanyAddress);
            if (!string.IsNullOrWhiteSpace(stub.CompanyPhone))
            {
                lines.Add(stub.CompanyPhone);
            }

            var einLine = BuildCompanyEinDisplay(company);
            if (!string.IsNullOrWhiteSpace(einLine))
            {
                lines.Add(einLine);
            }
        }

        lines.Add(string.Empty);
        lines.Add(AppResources.PayStubViewer_Employee + ": " + stub.EmployeeName);
        lines.Add(stub.EmployeeAddress);
        lines.Add("SSN: " + stub.EmployeeSsnMasked);
        lines.Add($"{AppResources.PayStubViewer_PayDate}: {stub.PayDate:d}");
        lines.Add($"Pay period: {stub.PeriodStart:d} – {stub.PeriodEnd:d}");
        // A null or zero check number is left out even when ShowCheckNumber is set.
        if (options.ShowCheckNumber && stub.CheckNumber is > 0)
        {
            lines.Add(string.Format(culture, AppResources.PayStubViewer_CheckNumberFormat, stub.CheckNumber.Value));
        }

        if (!string.IsNullOrWhiteSpace(options.EmployerMessage))
        {
            lines.Add(string.Empty);
            lines.Add(options.EmployerMessage.Trim());
        }

        lines.Add(string.Empty);
        lines.Add(AppResources.PayStubViewer_Earnings);
        // Gross pay always prints, even when it is zero.
        lines.Add(string.Format(culture, AppResources.PayStubViewer_GrossFormat, stub.GrossPay));

        if (options.ShowHours)
        {
            if (stub.HoursWorked > 0)
            {
                lines.Add(string.Format(culture, AppResources.PayStubViewer_RegularHoursFormat, stub.HoursWorked));
            }

            if (stub.OvertimeHours > 0)
            {
                lines.Add(string.Format(culture, AppResources.PayStubViewer_OtHoursFormat, stub.OvertimeHours));
            }
        }

        if (options.ShowRate)
        {
            // ShowRate adds a fixed resource line; no rate value is computed here.
            lines.Add(AppResources.PayStubViewer_RateInfo);
        }

        if (stub.PieceWork > 0)
        {
            lines.Add(string.Format(culture, AppResources.PayStubViewer_PieceWorkFormat, stub.PieceWork));
        }

        if (stub.TipCash > 0)
        {
            lines.Add(string.Format(culture, AppResources.PayStubViewer_TipCashFormat, stub.TipCash));
        }

        if (stub.TipCheck > 0)
        {
            lines.Add(string.Format(culture, AppResources.PayStubViewer_TipCheckFormat, stub.TipCheck));
        }

        if (stub.TipPay > 0)
        {
            lines.Add(string.Format(culture, AppResources.PayStubViewer_TipsTotalFormat, stub.TipPay));
        }

        // One shared heading serves both the tax and the deduction groups, and it prints if either
        // group is shown.
        if (options.ShowTaxes || options.ShowDeductions)
        {
            lines.Add(string.Empty);
            lines.Add(AppResources.PayStubViewer_TaxesDeductions);
        }

        if (options.ShowTaxes)
        {
            // The breakdown lists each withholding above zero. Without it, the five amounts are
            // summed into one line: 100 federal, 40 state, 0 local, 62 Social Security and 14.50
            // Medicare print as a single 216.50.
            if (options.ShowTaxWithholdingBreakdown)
            {
                if (stub.FederalWithholding > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_FederalFormat, stub.FederalWithholding));
                }

                if (stub.StateWithholding > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_StateFormat, stub.StateWithholding));
                }

                if (stub.LocalWithholding > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_LocalFormat, stub.LocalWithholding));
                }

                if (stub.SocialSecurityTax > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_SocialSecurityFormat, stub.SocialSecurityTax));
                }

                if (stub.MedicareTax > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_MedicareFormat, stub.MedicareTax));
                }
            }
            else
            {
                var lumpTaxes = stub.SocialSecurityTax
                    + stub.MedicareTax
                    + stub.FederalWithholding
                    + stub.StateWithholding
                    + stub.LocalWithholding;
                if (lumpTaxes > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_LumpTaxesFormat, lumpTaxes));
                }
            }

            // Employer FICA is estimated as the employee Social Security plus Medicare amounts,
            // and SUTA is computed from gross pay and the company rate.
            if (options.ShowEmployerTaxEstimates)
            {
                var employerFica = stub.SocialSecurityTax + stub.MedicareTax;
                if (employerFica > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_EmployerFicaFormat, employerFica));
                }

                var suta = EstimateSuta(stub.GrossPay, company);
                if (suta > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_EmployerSutaFormat, suta));
                }
            }
        }

        if (options.ShowDeductions)
        {
            if (stub.BenefitPreTaxDeductions > 0)
            {
                lines.Add(string.Format(culture, AppResources.PayStubViewer_BenefitsPreTaxFormat, stub.BenefitPreTaxDeductions));
            }

            if (stub.BenefitPostTaxDeductions > 0)
            {
                lines.Add(string.Format(culture, AppResources.PayStubViewer_BenefitsPostTaxFormat, stub.BenefitPostTaxDeductions));
            }

            if (stub.EmployerBenefitContributions > 0)
            {
                lines.Add(string.Format(culture, AppResources.PayStubViewer_EmployerBenefitsInfoFormat, stub.EmployerBenefitContributions));
            }

            if (stub.GarnishmentWithholding > 0)
            {
                lines.Add(string.Format(culture, AppResources.PayStubViewer_GarnishmentsFormat, stub.GarnishmentWithholding));
            }

            if (stub.OtherDeductions > 0)
            {
                lines.Add(string.Format(culture, AppResources.PayStubViewer_OtherFormat, stub.OtherDeductions));
            }
        }

        lines.Add(string.Empty);
        // Net pay always prints, whatever the options say.
        lines.Add(string.Format(culture, AppResources.PayStubViewer_NetFormat, stub.NetPay));

        if (options.ShowYtd)
        {
            lines.Add(string.Empty);
            lines.Add("Year to date");
            lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdGrossFormat, stub.YtdGross));

            // Year-to-date tax lines need both ShowTaxes and the breakdown, so lump-sum stubs show
            // no year-to-date taxes. Year-to-date gross and net print whenever ShowYtd is set.
            if (options.ShowTaxes && options.ShowTaxWithholdingBreakdown)
            {
                if (stub.YtdFederal > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdFederalFormat, stub.YtdFederal));
                }

                if (stub.YtdState > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdStateFormat, stub.YtdState));
                }

                if (stub.YtdSs > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdSsFormat, stub.YtdSs));
                }

                if (stub.YtdMedicare > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdMedicareFormat, stub.YtdMedicare));
                }
            }

            if (options.ShowDeductions)
            {
                if (stub.YtdBenefitEmployee > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdBenefitsEmpFormat, stub.YtdBenefitEmployee));
                }

                if (stub.YtdBenefitEmployer > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdBenefitsErFormat, stub.YtdBenefitEmployer));
                }

                if (stub.YtdGarnishment > 0)
                {
                    lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdGarnishmentsFormat, stub.YtdGarnishment));
                }
            }

            lines.Add(string.Format(culture, AppResources.PayStubViewer_YtdNetFormat, stub.YtdNet));
        }

        // The footer is left out in compact mode, so batch pages carry no per-stub footer.
        if (options.ShowPoweredByLabel && !compact)
        {
            lines.Add("Powered by brameTia Payroll");
        }

        return lines;
    }

    /// <summary>
    /// Returns "EIN: x | SUTA Acct: y", either part alone, or an empty string when both are blank,
    /// which BuildLines then skips.
    /// </summary>
    private static string BuildCompanyEinDisplay(Company company)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(company.FederalEIN))
        {
            parts.Add("EIN: " + company.FederalEIN.Trim());
        }

        if (!string.IsNullOrWhiteSpace(company.SUTAAccount))
        {
            parts.Add("SUTA Acct: " + company.SUTAAccount.Trim());
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Rates above 1 are read as percentages, and rates up to 1 as fractions, so exactly 1 means
    /// 100%. A rate of 2.7 becomes 0.027, so a gross of 1000 gives 27.00, the same result as
    /// passing 0.027. A zero or negative rate or gross returns 0. The result is rounded to cents
    /// with halves away from zero, so 0.005 becomes 0.01.
    /// </summary>
    private static decimal EstimateSuta(decimal grossPay, Company company)
    {
        if (company.SUTARate <= 0 || grossPay <= 0)
        {
            return 0;
        }

        var rate = company.SUTARate > 1 ? company.SUTARate / 100m : company.SUTARate;
        return Math.Round(grossPay * rate, 2, MidpointRounding.AwayFromZero);
    }
}
