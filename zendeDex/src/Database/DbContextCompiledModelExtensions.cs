/*
 * Lets each DbContext options builder use the prebuilt EF Core model instead of building one from
 * the entity classes at startup. If the model's Instance is null, configuration fails at once with
 * InvalidOperationException rather than later.
 */
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Database;

#pragma warning disable EF1001
internal static class DbContextCompiledModelExtensions
{
    public static DbContextOptionsBuilder<AppDbContext> UseCompiledAppModel(
        this DbContextOptionsBuilder<AppDbContext> builder)
    {
        var model = CompiledModels.AppDbContextModel.Instance
            ?? throw new InvalidOperationException("AppDbContext compiled model failed to initialize.");

        return builder.UseModel(model);
    }

    public static DbContextOptionsBuilder<CompanyDbContext> UseCompiledCompanyModel(
        this DbContextOptionsBuilder<CompanyDbContext> builder)
    {
        var model = CompiledModels.CompanyDbContextModel.Instance
            ?? throw new InvalidOperationException("CompanyDbContext compiled model failed to initialize.");

        return builder.UseModel(model);
    }
}
#pragma warning restore EF1001
