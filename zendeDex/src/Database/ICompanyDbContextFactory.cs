/*
 * Creates a CompanyDbContext for one company id; the async default just wraps the synchronous
 * call.
 */
using System;

namespace zendeDex.Database;

public interface ICompanyDbContextFactory
{
    CompanyDbContext CreateDbContext(Guid companyId);

    Task<CompanyDbContext> CreateDbContextAsync(Guid companyId, CancellationToken cancellationToken = default) =>
        Task.FromResult(CreateDbContext(companyId));
}
