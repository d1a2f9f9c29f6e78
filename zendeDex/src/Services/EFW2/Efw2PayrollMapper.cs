/*
 * Loads a company and its W-2 models for a tax year, then turns each model into one RW record and
 * one RV record. All of it is returned together in an Efw2MappedData bundle. MapRw splits the
 * employee name into first, middle and last parts, and MapRv stamps each record with the company's
 * state code. Both record lists follow the order of the W-2 models, so the RW and RV records at
 * the same index describe the same employee.
 */
using zendeDex.Models;
using zendeDex.Models.EFW2;
using zendeDex.Models.YearEnd;

namespace zendeDex.Services.EFW2;

public sealed class Efw2PayrollMapper
{
    private readonly ICompanyService _companyService;
    private readonly IYearEndSummaryService _yearEndSummaryService;

    public Efw2PayrollMapper(ICompanyService companyService, IYearEndSummaryService yearEndSummaryService)
    {
        _companyService = companyService;
        _yearEndSummaryService = yearEndSummaryService;
    }

    /// <summary>
    /// Throws InvalidOperationException when the company lookup returns null, before any W-2 models
    /// are fetched. The corrected flag is copied onto every RW record and onto the result.
    /// </summary>
    public async Task<Efw2MappedData> MapAsync(Guid companyId, int taxYear, bool generateCorrectedW2C, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");
        var w2Models = await _yearEndSummaryService.GenerateAllW2sAsync(companyId, taxYear, cancellationToken);

        var rwRecords = w2Models.Select(model => MapRw(model, generateCorrectedW2C)).ToList();
        // A blank or null company state falls back to NC. Otherwise the state is trimmed and
        // upper-cased, so " nc " becomes NC, and that one code goes on every RV record.
        var stateCode = string.IsNullOrWhiteSpace(company.State) ? "NC" : company.State.Trim().ToUpperInvariant();
        var rvRecords = w2Models.Select(model => MapRv(model, taxYear, stateCode)).ToList();

        return new Efw2MappedData
        {
            Company = company,
            TaxYear = taxYear,
            W2Models = w2Models,
            RWRecords = rwRecords,
            RVRecords = rvRecords,
            GenerateCorrectedW2C = generateCorrectedW2C
        };
    }

    /// <summary>
    /// Tips are always zero here, and the SSN keeps only its digits. The tax year comes from the
    /// model, whereas MapRv uses the year passed to MapAsync.
    /// </summary>
    private static RWRecord MapRw(W2Model model, bool corrected)
    {
        var (first, middle, last) = SplitName(model.EmployeeName);
        return new RWRecord
        {
            TaxYear = model.Year,
            EmployeeSsn = Efw2FieldFormatter.DigitsOnly(model.SSNMasked),
            EmployeeFirstName = first,
            EmployeeMiddleName = middle,
            EmployeeLastName = last,
            Wages = model.Wages,
            FederalWithholding = model.FederalWithholding,
            SocialSecurityWages = model.SocialSecurityWages,
            SocialSecurityTax = model.SocialSecurityTax,
            MedicareWages = model.MedicareWages,
            MedicareTax = model.MedicareTax,
            Tips = 0m,
            IsCorrectedW2C = corrected
        };
    }

    private static RVRecord MapRv(W2Model model, int year, string stateCode)
    {
        return new RVRecord
        {
            TaxYear = year,
            StateCode = stateCode,
            EmployeeSsn = Efw2FieldFormatter.DigitsOnly(model.SSNMasked),
            EmployeeName = model.EmployeeName,
            StateWages = model.StateWages,
            StateIncomeTax = model.StateTax,
            LocalWages = model.LocalWages,
            LocalIncomeTax = model.LocalTax
        };
    }

    /// <summary>
    /// Splits on spaces and drops empty pieces, so repeated spaces never yield empty name parts. A
    /// null or blank name gives three empty strings. One word is the first name only, and two words
    /// are first and last. With more words, everything between the first and last word is joined
    /// into the middle name; for example, "Mary Ann Lee Smith" gives Mary, "Ann Lee" and Smith.
    /// </summary>
    private static (string First, string Middle, string Last) SplitName(string fullName)
    {
        var parts = (fullName ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 0)
        {
            return (string.Empty, string.Empty, string.Empty);
        }

        if (parts.Length == 1)
        {
            return (parts[0], string.Empty, string.Empty);
        }

        if (parts.Length == 2)
        {
            return (parts[0], string.Empty, parts[1]);
        }

        return (parts[0], string.Join(' ', parts.Skip(1).Take(parts.Length - 2)), parts[^1]);
    }
}

/// <summary>
/// Holds the output of MapAsync. The defaults are empty collections, so an instance left unset has
/// no records rather than nulls.
/// </summary>
public sealed class Efw2MappedData
{
    public Company Company { get; init; } = new();
    public int TaxYear { get; init; }
    public bool GenerateCorrectedW2C { get; init; }
    public IReadOnlyList<W2Model> W2Models { get; init; } = Array.Empty<W2Model>();
    public IReadOnlyList<RWRecord> RWRecords { get; init; } = Array.Empty<RWRecord>();
    public IReadOnlyList<RVRecord> RVRecords { get; init; } = Array.Empty<RVRecord>();
}
