/*
 * Assembles one company's 1099 data for a tax year into a single aggregate. The company record
 * supplies payer name, EIN and address. The summary service supplies per-vendor NEC and MISC
 * figures and the 1096 totals, which are copied into typed form models. INT and DIV forms are
 * derived from the mapped MISC list rather than fetched, and the 1096 state total is summed from
 * the mapped forms. The mapper keeps only its two injected services, so each BuildAsync call
 * stands on its own.
 */
using zendeDex.Models;
using zendeDex.Models.Forms1099;

namespace zendeDex.Services.Forms1099;

public sealed class Forms1099DataMapper
{
    private readonly ICompanyService _companyService;
    private readonly IYearEnd1099SummaryService _summaryService;

    public Forms1099DataMapper(ICompanyService companyService, IYearEnd1099SummaryService summaryService)
    {
        _companyService = companyService;
        _summaryService = summaryService;
    }

    /// <summary>
    /// Awaits the company lookup and then the three summary calls one after another, so a missing
    /// company throws before any summary is generated. Each list is materialized with ToList, so
    /// enumerating the aggregate does not re-run the projections.
    /// </summary>
    public async Task<Forms1099AggregateData> BuildAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
                      ?? throw new InvalidOperationException("Company not found.");

        var nec = await _summaryService.GenerateAll1099NecAsync(companyId, year, cancellationToken);
        var misc = await _summaryService.GenerateAll1099MiscAsync(companyId, year, cancellationToken);
        var form1096 = await _summaryService.Generate1096Async(companyId, year, cancellationToken);

        // Each NEC summary row becomes one form. The payer EIN uses EIN and falls back to
        // FederalEIN only when EIN is null, not when it is empty. A null company address becomes
        // an empty string.
        var necForms = nec.Select(x => new Form1099Nec
        {
            VendorId = x.VendorId,
            TaxYear = year,
            PayerName = company.Name,
            PayerEin = TinDisplayHelper.DigitsOnly(company.EIN ?? company.FederalEIN),
            PayerAddress = company.Address ?? string.Empty,
            RecipientName = x.VendorName,
            RecipientTin = x.VendorTinRaw,
            RecipientAddress = x.VendorAddress,
            NonEmployeeCompensation = x.NonEmployeeCompensation,
            FederalWithholding = x.FederalWithholding,
            StateWages = x.StateWages,
            StateTax = x.StateTax,
            StateIdNumber = x.StateIdNumber
        }).ToList();

        // MISC rows are mapped the same way, so NEC and MISC forms take their payer fields from
        // the same company record.
        var miscForms = misc.Select(x => new Form1099Misc
        {
            VendorId = x.VendorId,
            TaxYear = year,
            PayerName = company.Name,
            PayerEin = TinDisplayHelper.DigitsOnly(company.EIN ?? company.FederalEIN),
            PayerAddress = company.Address ?? string.Empty,
            RecipientName = x.VendorName,
            RecipientTin = x.VendorTinRaw,
            RecipientAddress = x.VendorAddress,
            Rent = x.Rent,
            Royalties = x.Royalties,
            OtherIncome = x.OtherIncome,
            FederalWithholding = x.FederalWithholding,
            StateWages = x.StateWages,
            StateTax = x.StateTax,
            StateIdNumber = x.StateIdNumber
        }).ToList();

        // EFile has no dedicated vendor-profile INT/DIV source model yet.
        // Generate typed placeholders so downstream IRIS/FIRE mapping stays ready.
        var intForms = miscForms.Select(x => new Form1099Int
        {
            VendorId = x.VendorId,
            TaxYear = x.TaxYear,
            PayerName = x.PayerName,
            PayerEin = x.PayerEin,
            RecipientName = x.RecipientName,
            RecipientTin = x.RecipientTin,
            RecipientAddress = x.RecipientAddress,
            InterestIncome = 0m,
            EarlyWithdrawalPenalty = 0m,
            FederalWithholding = 0m,
            StateTaxWithheld = 0m
        }).ToList();

        // The DIV list mirrors the INT list: one entry per MISC form with that form's vendor,
        // payer and recipient fields and every amount zero, so both lists match the MISC count.
        var divForms = miscForms.Select(x => new Form1099Div
        {
            VendorId = x.VendorId,
            TaxYear = x.TaxYear,
            PayerName = x.PayerName,
            PayerEin = x.PayerEin,
            RecipientName = x.RecipientName,
            RecipientTin = x.RecipientTin,
            RecipientAddress = x.RecipientAddress,
            OrdinaryDividends = 0m,
            QualifiedDividends = 0m,
            FederalWithholding = 0m,
            StateTaxWithheld = 0m
        }).ToList();

        // Payer name, EIN and address here come from the 1096 summary, not the company record. The
        // state total is recomputed from the mapped forms: NEC state tax of 100 and 50 plus MISC
        // state tax of 25 gives 175.
        var f96 = new Form1096
        {
            TaxYear = year,
            PayerName = form1096.CompanyName,
            PayerEin = TinDisplayHelper.DigitsOnly(form1096.CompanyEIN),
            PayerAddress = form1096.CompanyAddress,
            TotalForms = form1096.TotalForms,
            TotalPayments = form1096.TotalPayments,
            TotalFederalWithholding = form1096.TotalFederalWithholding,
            TotalStateWithholding = necForms.Sum(x => x.StateTax) + miscForms.Sum(x => x.StateTax)
        };

        return new Forms1099AggregateData
        {
            Form1096 = f96,
            NecForms = necForms,
            MiscForms = miscForms,
            IntForms = intForms,
            DivForms = divForms
        };
    }
}

/// <summary>
/// Every property defaults to an empty list or a new Form1096, so an instance created without some
/// lists can still be enumerated without null checks.
/// </summary>
public sealed class Forms1099AggregateData
{
    public Form1096 Form1096 { get; init; } = new();
    public IReadOnlyList<Form1099Nec> NecForms { get; init; } = Array.Empty<Form1099Nec>();
    public IReadOnlyList<Form1099Misc> MiscForms { get; init; } = Array.Empty<Form1099Misc>();
    public IReadOnlyList<Form1099Int> IntForms { get; init; } = Array.Empty<Form1099Int>();
    public IReadOnlyList<Form1099Div> DivForms { get; init; } = Array.Empty<Form1099Div>();
}
