/*
 * Builds W-3 totals for a company and tax year by reusing the EFW2 mapper, with the corrected flag
 * off, and summing the W-2 models it returns.
 */
using zendeDex.Models.EFW2;

namespace zendeDex.Services.EFW2;

public sealed class W3SummaryService
{
    private readonly Efw2PayrollMapper _mapper;

    public W3SummaryService(Efw2PayrollMapper mapper)
    {
        _mapper = mapper;
    }

    public async Task<W3SummaryModel> GenerateSummaryAsync(Guid companyId, int taxYear, CancellationToken cancellationToken = default)
    {
        var mapped = await _mapper.MapAsync(companyId, taxYear, false, cancellationToken);
        var company = mapped.Company;
        var w2Models = mapped.W2Models;

        return new W3SummaryModel
        {
            EmployerName = string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName,
            EmployerEin = Efw2FieldFormatter.DigitsOnly(company.EIN ?? company.FederalEIN),
            EmployerAddress = company.Address ?? string.Empty,
            TaxYear = taxYear,
            NumberOfW2s = w2Models.Count,
            TotalWages = w2Models.Sum(x => x.Wages),
            TotalFederalWithholding = w2Models.Sum(x => x.FederalWithholding),
            TotalSocialSecurityWages = w2Models.Sum(x => x.SocialSecurityWages),
            TotalSocialSecurityTax = w2Models.Sum(x => x.SocialSecurityTax),
            TotalMedicareWages = w2Models.Sum(x => x.MedicareWages),
            TotalMedicareTax = w2Models.Sum(x => x.MedicareTax)
        };
    }
}
