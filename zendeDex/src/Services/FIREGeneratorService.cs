using zendeDex.Services.Forms1099;
using zendeDex.Services.Forms1099.Fire;

namespace zendeDex.Services;

/// <summary>
/// The FIRE (Pub 1220) 1099 file for a company and year, as text. The records come from
/// FireFileGenerator over the same 1099 summaries the IRIS generator reads, which also keeps the
/// generated file in the year-end folder; validation errors are thrown together.
/// </summary>
public sealed class FIREGeneratorService : IFIREGeneratorService
{
    private readonly FireFileGenerator _generator;

    public FIREGeneratorService(ICompanyService companyService, IYearEnd1099SummaryService yearEnd1099SummaryService)
    {
        _generator = new FireFileGenerator(new Forms1099DataMapper(companyService, yearEnd1099SummaryService));
    }

    public async Task<string> GenerateFIREAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var result = await _generator.GenerateAsync(companyId, year, cancellationToken);
        if (result.ValidationErrors.Count > 0 || string.IsNullOrEmpty(result.FilePath))
            throw new InvalidOperationException("FIRE file validation failed: " + string.Join(" ", result.ValidationErrors));

        return await File.ReadAllTextAsync(result.FilePath, cancellationToken);
    }
}
