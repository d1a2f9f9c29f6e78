using zendeDex.Models;
using zendeDex.Models.YearEnd;

namespace zendeDex.Services.YearEnd;

/// <summary>Builds SSA-schema eFW2 XML from W2 rows + Company + W2 Submitter.</summary>
public interface IEfw2BuilderService
{
    /// <summary>Builds an eFW2 payroll XML document string.</summary>
    /// <param name="companyId">Employer.</param>
    /// <param name="year">Tax year.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Well-formed XML.</returns>
    Task<string> BuildAsync(Guid companyId, int year, CancellationToken cancellationToken = default);

    /// <summary>Builds XML from an explicit W2 list (for manual/batch tests).</summary>
    /// <param name="company">Employer.</param>
    /// <param name="year">Tax year.</param>
    /// <param name="w2s">W2 records.</param>
    /// <returns>XML string.</returns>
    string BuildFromW2Models(Company company, int year, IReadOnlyList<W2Model> w2s);
}
