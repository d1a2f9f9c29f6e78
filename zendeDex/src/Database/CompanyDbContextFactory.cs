/*
 * Builds SQLite-backed CompanyDbContext instances in two ways. The design-time factory implements
 * IDesignTimeDbContextFactory, which EF Core tooling discovers, and points at one fixed local file
 * with nothing else added. The runtime factory opens the database file for a given company with
 * the compiled model. It then runs EnsureCreated and a long, ordered list of named schema helper
 * steps through CompanyMigrationDiagnostics.Run before handing the context back. Failed steps are
 * caught and recorded there, so callers always get a context and must read the diagnostic report
 * to learn whether anything failed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace zendeDex.Database;

/// <summary>
/// Serves EF Core design-time commands. It takes no company id, so it never touches any company's
/// own database file.
/// </summary>
public sealed class CompanyDbContextDesignTimeFactory : IDesignTimeDbContextFactory<CompanyDbContext>
{
    /// <summary>
    /// The tooling's args are ignored. The relative Data Source resolves against the process
    /// working directory. No compiled model is attached, so EF builds the model from the context's
    /// own configuration.
    /// </summary>
    public CompanyDbContext CreateDbContext(string[] args)
    {
        var options = new DbContextOptionsBuilder<CompanyDbContext>()
            .UseSqlite("Data Source=design-time-company.db")
            .Options;
        return new CompanyDbContext(options);
    }
}

public class CompanyDbContextFactory : ICompanyDbContextFactory
{
    /// <summary>
    /// Every call reruns the full step list, so opening a context costs all of those steps each
    /// time. All steps work through the same ctx instance that is returned.
    /// </summary>
    public CompanyDbContext CreateDbContext(Guid companyId)
    {
        // The path is derived from companyId alone. Nothing here checks that the file exists
        // beforehand.
        var companyPath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
        // Unlike the design-time factory, this builder attaches the compiled company model through
        // UseCompiledCompanyModel.
        var options = new DbContextOptionsBuilder<CompanyDbContext>()
            .UseSqlite($"Data Source={companyPath}")
            .UseCompiledCompanyModel()
            .Options;
        // The context is created before the steps so the lambdas below can capture it. None of
        // them runs until Run invokes it.
        var ctx = new CompanyDbContext(options);
        // Steps execute strictly in array order, and a throwing step does not stop the ones after
        // it. A step appended to the end therefore runs after all existing ones. EnsureCreated
        // stays first: EF Core creates the whole schema with it only when the database does not
        // exist yet, and otherwise leaves the file as it is. The report Run returns is discarded
        // here, but Run also stores it as this company's latest.
        CompanyMigrationDiagnostics.Run(companyId, new[]
        {
            ("EnsureCreated", new Action(() => ctx.Database.EnsureCreated())),
            ("EnsurePaycheckStateWithholdingColumn", new Action(() => CompanyDatabaseMigrationHelper.EnsurePaycheckStateWithholdingColumn(ctx))),
            ("EnsureVendor1099Tables", new Action(() => CompanyDatabaseMigrationHelper.EnsureVendor1099Tables(ctx))),
            ("EnsurePortalColumns", new Action(() => CompanyDatabaseMigrationHelper.EnsurePortalColumns(ctx))),
            ("EnsureEmployeeProfile", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeProfile(ctx))),
            ("EnsureTimeTracking", new Action(() => CompanyDatabaseMigrationHelper.EnsureTimeTracking(ctx))),
            ("EnsurePayrollBatches", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollBatches(ctx))),
            ("EnsureDirectDeposit", new Action(() => CompanyDatabaseMigrationHelper.EnsureDirectDeposit(ctx))),
            ("EnsurePayrollCorrections", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollCorrections(ctx))),
            ("EnsureGarnishments", new Action(() => CompanyDatabaseMigrationHelper.EnsureGarnishments(ctx))),
            ("EnsureBenefits", new Action(() => CompanyDatabaseMigrationHelper.EnsureBenefits(ctx))),
            ("EnsureEmployeeStatus", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeStatus(ctx))),
            ("EnsureEmployeeOnboarding", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeOnboarding(ctx))),
            ("EnsurePayrollApproval", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollApproval(ctx))),
            ("EnsureCheckPrinting", new Action(() => CompanyDatabaseMigrationHelper.EnsureCheckPrinting(ctx))),
            ("EnsurePayrollTips", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTips(ctx))),
            ("EnsureIncomeTracker", new Action(() => CompanyDatabaseMigrationHelper.EnsureIncomeTracker(ctx))),
            ("EnsureExpenseTracker", new Action(() => CompanyDatabaseMigrationHelper.EnsureExpenseTracker(ctx))),
            ("EnsureIncomeType", new Action(() => CompanyDatabaseMigrationHelper.EnsureIncomeType(ctx))),
            ("EnsureBillTracker", new Action(() => CompanyDatabaseMigrationHelper.EnsureBillTracker(ctx))),
            ("EnsureAccountsReceivable", new Action(() => CompanyDatabaseMigrationHelper.EnsureAccountsReceivable(ctx))),
            ("EnsureBankReconciliation", new Action(() => CompanyDatabaseMigrationHelper.EnsureBankReconciliation(ctx))),
            ("EnsureAuditTrail", new Action(() => CompanyDatabaseMigrationHelper.EnsureAuditTrail(ctx))),
            ("EnsureAiPricing", new Action(() => CompanyDatabaseMigrationHelper.EnsureAiPricing(ctx))),
            ("EnsureAccountingClose", new Action(() => CompanyDatabaseMigrationHelper.EnsureAccountingClose(ctx))),
            ("EnsureAccountingIntegrityHistory", new Action(() => CompanyDatabaseMigrationHelper.EnsureAccountingIntegrityHistory(ctx))),
            ("EnsureBankThresholdProfiles", new Action(() => CompanyDatabaseMigrationHelper.EnsureBankThresholdProfiles(ctx))),
            ("EnsureCollectionsAutomationRuns", new Action(() => CompanyDatabaseMigrationHelper.EnsureCollectionsAutomationRuns(ctx))),
            ("EnsureAiPricingCostLayer", new Action(() => CompanyDatabaseMigrationHelper.EnsureAiPricingCostLayer(ctx))),
            ("EnsurePerformanceIndexes", new Action(() => CompanyDatabaseMigrationHelper.EnsurePerformanceIndexes(ctx))),
            ("EnsurePayrollTaxSnapshots", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxSnapshots(ctx))),
            ("EnsurePayrollTaxRulesetVersion", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxRulesetVersion(ctx))),
            ("EnsureBankFeedSync", new Action(() => CompanyDatabaseMigrationHelper.EnsureBankFeedSync(ctx))),
            ("EnsurePayrollTaxDeferral", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxDeferral(ctx))),
            ("EnsureFederalW4Version", new Action(() => CompanyDatabaseMigrationHelper.EnsureFederalW4Version(ctx))),
            ("EnsureCompanyLegalEntityType", new Action(() => CompanyDatabaseMigrationHelper.EnsureCompanyLegalEntityType(ctx))),
            ("EnsurePayrollFinance", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollFinance(ctx))),
            ("EnsureWorkersComp", new Action(() => CompanyDatabaseMigrationHelper.EnsureWorkersComp(ctx))),
            ("EnsureWorkersCompEmployeeCert", new Action(() => CompanyDatabaseMigrationHelper.EnsureWorkersCompEmployeeCert(ctx))),
            ("EnsureVendorExtendedColumns", new Action(() => CompanyDatabaseMigrationHelper.EnsureVendorExtendedColumns(ctx))),
            ("EnsurePayrollTaxLiabilityAccrualTable", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxLiabilityAccrualTable(ctx))),
            ("EnsurePayrollTaxLiabilityAccrualPeriodAndGlColumns", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxLiabilityAccrualPeriodAndGlColumns(ctx))),
            ("EnsurePaycheckSupplementalWages", new Action(() => CompanyDatabaseMigrationHelper.EnsurePaycheckSupplementalWages(ctx))),
            ("EnsureEmployeeTaxSetupLegacyW4", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeTaxSetupLegacyW4(ctx))),
            ("EnsurePaycheckBenefitTaxBreakdown", new Action(() => CompanyDatabaseMigrationHelper.EnsurePaycheckBenefitTaxBreakdown(ctx))),
            ("EnsureEmployeeGender", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeGender(ctx))),
            ("EnsureEmployeeStateW4", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeStateW4(ctx))),
            ("EnsureMarylandLocalTax", new Action(() => CompanyDatabaseMigrationHelper.EnsureMarylandLocalTax(ctx))),
            ("EnsureSalonManagementPayrollImport", new Action(() => CompanyDatabaseMigrationHelper.EnsureSalonManagementPayrollImport(ctx))),
            ("EnsureProviderPlatformTables", new Action(() => CompanyDatabaseMigrationHelper.EnsureProviderPlatformTables(ctx))),
            ("EnsureProviderPlatformAchColumns", new Action(() => CompanyDatabaseMigrationHelper.EnsureProviderPlatformAchColumns(ctx)))
        });
        // This is returned even when some steps failed. Call
        // CompanyMigrationDiagnostics.TryGetLatest with the same company id and check HasFailures
        // to find out.
        return ctx;
    }
}
