/*
 * Builds the SQLite options and context factory the app uses, and makes sure the database exists
 * before anyone gets the factory. Initialize first runs the model warmup and font setup, then
 * builds the options and creates the database. It hands the options back through the out parameter
 * and returns a factory over those same options. RunSchemaMigrations then takes that factory and
 * applies the DatabaseMigrationHelper steps one after another.
 */
using zendeDex.Database;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Reports;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Bootstrap;

public static class AppDatabaseBootstrap
{
    public static AppDbContextFactory Initialize(out DbContextOptions<AppDbContext> options)
    {
        // Both calls run before the options are built and before the first AppDbContext is opened
        // below.
        CompiledModelWarmup.EnsureReady();
        PdfSharpFontBootstrapper.EnsureConfigured();

        // One options object is both returned through the out parameter and given to the factory,
        // so both share one connection string and model.
        options = new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(DatabasePathHelper.GetSqliteConnectionString())
            .UseCompiledAppModel()
            .Options;

        // EnsureCreated builds the schema only when the database is missing and adds nothing to an
        // existing one, so later tables come from RunSchemaMigrations.
        EnsureAppDatabaseCreatedSafely(options);
        return new AppDbContextFactory(options);
    }

    /// <summary>
    /// The steps run in a fixed order, so a later step may depend on tables created by an earlier
    /// one. Call this after Initialize.
    /// </summary>
    public static void RunSchemaMigrations(AppDbContextFactory contextFactory)
    {
        DatabaseMigrationHelper.EnsureTaxTableUpdatedAtColumn(contextFactory);
        DatabaseMigrationHelper.EnsureSubmissionHistoryTable(contextFactory);
        DatabaseMigrationHelper.EnsurePaymentHistoryAndAccountingTables(contextFactory);
        DatabaseMigrationHelper.EnsureReminderAlertsTable(contextFactory);
        DatabaseMigrationHelper.EnsureComplianceScoreHistoryTable(contextFactory);
        DatabaseMigrationHelper.EnsureStateFilingHistoryTable(contextFactory);
        DatabaseMigrationHelper.EnsureYearEndJobsTable(contextFactory);
        DatabaseMigrationHelper.EnsureCompanyCard(contextFactory);
        DatabaseMigrationHelper.EnsureMarylandLocalTax(contextFactory);
        DatabaseMigrationHelper.EnsureWorkersCompCompanyPolicy(contextFactory);
        DatabaseMigrationHelper.EnsurePayrollJournal(contextFactory);
        DatabaseMigrationHelper.EnsureBackupMetadata(contextFactory);
        DatabaseMigrationHelper.EnsureRecoveryLogs(contextFactory);
        DatabaseMigrationHelper.EnsureVersioningSnapshots(contextFactory);
        DatabaseMigrationHelper.EnsureEFileTransmissionOutbox(contextFactory);
        DatabaseMigrationHelper.EnsureEFileSubmissionHistory(contextFactory);
        DatabaseMigrationHelper.EnsurePayrollAccountStoreScope(contextFactory);
    }

    private static void EnsureAppDatabaseCreatedSafely(DbContextOptions<AppDbContext> options)
    {
        try
        {
            // The using declaration disposes this context once EnsureCreated returns or throws;
            // only the factory is kept.
            using var context = new AppDbContext(options);
            context.Database.EnsureCreated();
        }
        catch (Exception ex)
        {
            CrashLog.Write("AppDatabaseBootstrap.EnsureCreated", ex);
            // The bare throw keeps the original stack trace after the crash log entry, so startup
            // still fails.
            throw;
        }
    }
}
