using zendeDex.EFile.Models;
using zendeDex.Models;
using zendeDex.Models.Reports;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace zendeDex.Services.EFile;

/// <summary>Maps payroll reporting data into EFILE-safe mapper models for package assembly.</summary>
public sealed class PayrollToEFileMapper
{
    private readonly IReportService? _reportService;

    /// <summary>Initializes mapper for report-driven mapping workflows.</summary>
    /// <param name="reportService">Report service for Form 941/940/NC reports.</param>
    public PayrollToEFileMapper(IReportService? reportService = null)
    {
        _reportService = reportService;
    }

    /// <summary>Builds Form 941 EFILE model from generated report and company profile.</summary>
    /// <param name="companyId">Company id.</param>
    /// <param name="company">Company entity.</param>
    /// <param name="year">Year.</param>
    /// <param name="quarter">Quarter (1-4).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>941 EFILE model.</returns>
    public async Task<Irs941Return> MapForm941Async(Guid companyId, Company company, int year, int quarter, CancellationToken cancellationToken = default)
    {
        Form941Report report = await EnsureReportService().GenerateForm941Async(companyId, year, quarter, cancellationToken);
        return MapForm941(company, report);
    }

    /// <summary>Builds Form 940 EFILE model from generated report and company profile.</summary>
    /// <param name="companyId">Company id.</param>
    /// <param name="company">Company entity.</param>
    /// <param name="year">Year.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>940 EFILE model.</returns>
    public async Task<Irs940Return> MapForm940Async(Guid companyId, Company company, int year, CancellationToken cancellationToken = default)
    {
        Form940Report report = await EnsureReportService().GenerateForm940Async(companyId, year, cancellationToken);
        return MapForm940(company, report);
    }

    /// <summary>Builds NC-5 EFILE model from generated report and company profile.</summary>
    /// <param name="companyId">Company id.</param>
    /// <param name="company">Company entity.</param>
    /// <param name="year">Year.</param>
    /// <param name="quarter">Quarter (1-4).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>NC-5 EFILE model.</returns>
    public async Task<NcWithholdingReturn> MapNc5Async(Guid companyId, Company company, int year, int quarter, CancellationToken cancellationToken = default)
    {
        Nc5Report report = await EnsureReportService().GenerateNc5Async(companyId, year, new Nc5Period(Nc5PeriodKind.Quarter, quarter), cancellationToken);
        return MapNc5(company, report);
    }

    /// <summary>Builds NC-3 EFILE model from generated report and company profile.</summary>
    /// <param name="companyId">Company id.</param>
    /// <param name="company">Company entity.</param>
    /// <param name="year">Year.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>NC-3 EFILE model.</returns>
    public async Task<NcAnnualReconciliation> MapNc3Async(Guid companyId, Company company, int year, CancellationToken cancellationToken = default)
    {
        Nc3Report report = await EnsureReportService().GenerateNc3Async(companyId, year, cancellationToken);
        return MapNc3(company, report);
    }

    /// <summary>Maps report + company into IRS 941 EFILE model.</summary>
    /// <param name="company">Company entity.</param>
    /// <param name="report">941 report output.</param>
    /// <returns>IRS 941 return model.</returns>
    public Irs941Return MapForm941(Company company, Form941Report report)
    {
        // Deposits are always zero here, so the balance due equals the total liability and the
        // overpayment is always zero.
        decimal depositsMade = 0m;
        // Clamping at zero keeps exactly one of balance due or overpayment positive; a liability
        // of 1200 with deposits of 1500 would give 0 due and 300 overpaid.
        decimal balanceDue = Math.Max(0m, report.TotalTaxLiability - depositsMade);
        decimal overpayment = Math.Max(0m, depositsMade - report.TotalTaxLiability);

        return new Irs941Return
        {
            ReturnHeader94x = Build94xHeader(company, "941", report.Year, $"Q{report.Quarter}"),
            ReturnData941 = new ReturnData941
            {
                TotalWages = report.TotalWages,
                SocialSecurityWages = report.SocialSecurityWages,
                SocialSecurityTax = report.SocialSecurityTax,
                MedicareWages = report.MedicareWages,
                MedicareTax = report.MedicareTax,
                FederalIncomeTaxWithheld = report.FederalWithholding,
                TotalTaxLiability = report.TotalTaxLiability,
                DepositsMade = depositsMade,
                BalanceDue = balanceDue,
                Overpayment = overpayment,
            },
        };
    }

    /// <summary>Maps report + company into IRS 940 EFILE model.</summary>
    /// <param name="company">Company entity.</param>
    /// <param name="report">940 report output.</param>
    /// <returns>IRS 940 return model.</returns>
    public Irs940Return MapForm940(Company company, Form940Report report)
    {
        // The same zero-deposit rule applies, so the balance due equals TotalDue.
        decimal depositsMade = 0m;
        decimal balanceDue = Math.Max(0m, report.TotalDue - depositsMade);
        decimal overpayment = Math.Max(0m, depositsMade - report.TotalDue);

        return new Irs940Return
        {
            ReturnHeader94x = Build94xHeader(company, "940", report.Year, "Annual"),
            ReturnData940 = new ReturnData940
            {
                FUTAWages = report.TotalFUTAWages,
                FUTATaxRate = report.FUTATaxRate,
                FUTATax = report.FUTATax,
                StateCreditReduction = report.CreditReduction,
                TotalTaxAfterAdjustments = report.TotalDue,
                DepositsMade = depositsMade,
                BalanceDue = balanceDue,
                Overpayment = overpayment,
            },
        };
    }

    /// <summary>Maps report + company into NC-5 withholding EFILE model.</summary>
    /// <param name="company">Company entity.</param>
    /// <param name="report">NC-5 report output.</param>
    /// <returns>NC-5 return model.</returns>
    public NcWithholdingReturn MapNc5(Company company, Nc5Report report)
    {
        return new NcWithholdingReturn
        {
            ReturnHeaderNc = BuildNcHeader(company, "NC-5", report.Year, report.Period),
            ReturnDataNc5 = new NcWithholdingData
            {
                NcWages = 0m,
                NcWithholding = report.TotalStateWithholding,
            },
        };
    }

    /// <summary>Maps report + company into NC-3 annual reconciliation EFILE model.</summary>
    /// <param name="company">Company entity.</param>
    /// <param name="report">NC-3 report output.</param>
    /// <returns>NC-3 return model.</returns>
    public NcAnnualReconciliation MapNc3(Company company, Nc3Report report)
    {
        return new NcAnnualReconciliation
        {
            ReturnHeaderNc = BuildNcHeader(company, "NC-3", report.Year, "Annual"),
            ReturnDataNc3 = new NcAnnualData
            {
                TotalNcWages = report.TotalWages,
                TotalNcWithholding = report.TotalStateWithholding,
                EmployeeCount = report.EmployeeCount,
            },
        };
    }

    private static ReturnHeader94x Build94xHeader(Company company, string returnType, int year, string period)
    {
        return new ReturnHeader94x
        {
            ReturnType = returnType,
            TaxYear = year,
            TaxPeriod = period,
            SoftwareName = "zendeDex",
            SoftwareVersion = "1.0",
            PreparedAtUtc = DateTime.UtcNow.ToString("O"),
            Employer = BuildEmployerInfo(company),
        };
    }

    private static ReturnHeaderNc BuildNcHeader(Company company, string returnType, int year, string period)
    {
        return new ReturnHeaderNc
        {
            ReturnType = returnType,
            TaxYear = year,
            TaxPeriod = period,
            PreparedAtUtc = DateTime.UtcNow.ToString("O"),
            Employer = BuildEmployerInfo(company),
        };
    }

    private static EmployerInfo BuildEmployerInfo(Company company)
    {
        return new EmployerInfo
        {
            EIN = company.EIN ?? company.FederalEIN ?? string.Empty,
            StateWithholdingAccount = company.StateWithholdingAccount ?? string.Empty,
            LegalName = string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName,
            Address = company.Address ?? string.Empty,
            PrincipalOfficerName = (company.OwnerPrincipalName ?? string.Empty).Trim(),
            PrincipalOfficerTitle = (company.OwnerPrincipalTitle ?? string.Empty).Trim(),
            PrincipalOfficerPhone = (company.OwnerPrincipalPhone ?? string.Empty).Trim(),
            PrincipalOfficerEmail = (company.OwnerPrincipalEmail ?? string.Empty).Trim(),
        };
    }

    /// <summary>
    /// The report-driven Map*Async methods need a report service, and they throw if it was not
    /// supplied; the synchronous Map methods work without one.
    /// </summary>
    private IReportService EnsureReportService()
    {
        if (_reportService == null)
        {
            throw new InvalidOperationException("IReportService is required for period-based mapping.");
        }

        return _reportService;
    }
}
