using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace zendeDex.Database;

/// <summary>
/// Used by EF Core command-line tools, which build a context without the app's own startup. It
/// points at a fixed local file and applies neither the compiled model nor the upgrade steps.
/// </summary>
public sealed class CompanyDbContextDesignTimeFactory : IDesignTimeDbContextFactory<CompanyDbContext>
{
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
    /// Every call opens the company's own file, creates it if absent, and runs the whole upgrade
    /// list before returning. The caller owns the returned context and must dispose it.
    /// </summary>
    public CompanyDbContext CreateDbContext(Guid companyId)
    {
        var companyPath = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
        // The compiled model must describe the same schema the steps below produce, or queries
        // will not match the tables.
        var options = new DbContextOptionsBuilder<CompanyDbContext>()
            .UseSqlite($"Data Source={companyPath}")
            .UseCompiledCompanyModel()
            .Options;
        var ctx = new CompanyDbContext(options);
        // Steps run in list order, all of them on every call, so each must leave an
        // already-upgraded database unchanged. EnsureCreated goes first. On a new file it builds
        // the full current schema from the model, and later steps must then tolerate finding their
        // tables and columns already there. On an existing file it alters nothing, and the steps
        // bring it forward. Append new steps at the end, after the steps whose tables they rely
        // on.
        CompanyMigrationDiagnostics.Run(companyId, new[]
        {
            ("EnsureCreated", new Action(() => ctx.Database.EnsureCreated())),
            ("EnsurePaycheckStateWithholdingColumn", new Action(() => CompanyDatabaseMigrationHelper.EnsurePaycheckStateWithholdingColumn(ctx))),
            ("EnsureVendor1099Tables", new Action(() => CompanyDatabaseMigrationHelper.EnsureVendor1099Tables(ctx))),
            ("EnsurePortalColumns", new Action(() => CompanyDatabaseMigrationHelper.EnsurePortalColumns(ctx))),
            ("EnsureEmployeeProfilePhase41", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeProfilePhase41(ctx))),
            ("EnsureTimeTrackingPhase42", new Action(() => CompanyDatabaseMigrationHelper.EnsureTimeTrackingPhase42(ctx))),
            ("EnsurePayrollPhase44", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollPhase44(ctx))),
            ("EnsureDirectDepositPhase45", new Action(() => CompanyDatabaseMigrationHelper.EnsureDirectDepositPhase45(ctx))),
            ("EnsurePayrollCorrectionsPhase46", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollCorrectionsPhase46(ctx))),
            ("EnsureGarnishmentsPhase48", new Action(() => CompanyDatabaseMigrationHelper.EnsureGarnishmentsPhase48(ctx))),
            ("EnsureBenefitsPhase49", new Action(() => CompanyDatabaseMigrationHelper.EnsureBenefitsPhase49(ctx))),
            ("EnsureEmployeeStatusPhase55", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeStatusPhase55(ctx))),
            ("EnsureEmployeeOnboardingPhase56", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeOnboardingPhase56(ctx))),
            ("EnsurePayrollApprovalPhase57", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollApprovalPhase57(ctx))),
            ("EnsureCheckPrintingPhase58", new Action(() => CompanyDatabaseMigrationHelper.EnsureCheckPrintingPhase58(ctx))),
            ("EnsurePayrollTipsPhase59", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTipsPhase59(ctx))),
            ("EnsureIncomeTrackerPhase60", new Action(() => CompanyDatabaseMigrationHelper.EnsureIncomeTrackerPhase60(ctx))),
            ("EnsureExpenseTrackerPhase61", new Action(() => CompanyDatabaseMigrationHelper.EnsureExpenseTrackerPhase61(ctx))),
            ("EnsureIncomeTypePhase62", new Action(() => CompanyDatabaseMigrationHelper.EnsureIncomeTypePhase62(ctx))),
            ("EnsureBillTrackerPhase63", new Action(() => CompanyDatabaseMigrationHelper.EnsureBillTrackerPhase63(ctx))),
            ("EnsureAccountsReceivablePhase64", new Action(() => CompanyDatabaseMigrationHelper.EnsureAccountsReceivablePhase64(ctx))),
            ("EnsureBankReconciliationPhase65", new Action(() => CompanyDatabaseMigrationHelper.EnsureBankReconciliationPhase65(ctx))),
            ("EnsureAuditTrailPhase66", new Action(() => CompanyDatabaseMigrationHelper.EnsureAuditTrailPhase66(ctx))),
            ("EnsureAiPricingPhase67", new Action(() => CompanyDatabaseMigrationHelper.EnsureAiPricingPhase67(ctx))),
            ("EnsureAccountingClosePhase68", new Action(() => CompanyDatabaseMigrationHelper.EnsureAccountingClosePhase68(ctx))),
            ("EnsureAccountingIntegrityHistoryPhase69", new Action(() => CompanyDatabaseMigrationHelper.EnsureAccountingIntegrityHistoryPhase69(ctx))),
            ("EnsureBankThresholdProfilesPhase70", new Action(() => CompanyDatabaseMigrationHelper.EnsureBankThresholdProfilesPhase70(ctx))),
            ("EnsureCollectionsAutomationRunsPhase71", new Action(() => CompanyDatabaseMigrationHelper.EnsureCollectionsAutomationRunsPhase71(ctx))),
            ("EnsureAiPricingCostLayerPhase72", new Action(() => CompanyDatabaseMigrationHelper.EnsureAiPricingCostLayerPhase72(ctx))),
            ("EnsurePerformanceIndexesPhase73", new Action(() => CompanyDatabaseMigrationHelper.EnsurePerformanceIndexesPhase73(ctx))),
            ("EnsurePayrollTaxSnapshotsPhase74", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxSnapshotsPhase74(ctx))),
            ("EnsurePayrollTaxRulesetVersionPhase75", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxRulesetVersionPhase75(ctx))),
            ("EnsureBankFeedSyncPhase76", new Action(() => CompanyDatabaseMigrationHelper.EnsureBankFeedSyncPhase76(ctx))),
            ("EnsurePayrollTaxDeferralPhase77", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxDeferralPhase77(ctx))),
            ("EnsureFederalW4VersionPhase78", new Action(() => CompanyDatabaseMigrationHelper.EnsureFederalW4VersionPhase78(ctx))),
            ("EnsureCompanyLegalEntityTypePhase79", new Action(() => CompanyDatabaseMigrationHelper.EnsureCompanyLegalEntityTypePhase79(ctx))),
            ("EnsurePayrollFinancePhase80", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollFinancePhase80(ctx))),
            ("EnsureWorkersCompPhase81", new Action(() => CompanyDatabaseMigrationHelper.EnsureWorkersCompPhase81(ctx))),
            ("EnsureWorkersCompEmployeeCertPhase84", new Action(() => CompanyDatabaseMigrationHelper.EnsureWorkersCompEmployeeCertPhase84(ctx))),
            ("EnsureVendorExtendedPhase85", new Action(() => CompanyDatabaseMigrationHelper.EnsureVendorExtendedPhase85(ctx))),
            ("EnsurePayrollTaxLiabilityAccrualPhase86", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxLiabilityAccrualPhase86(ctx))),
            ("EnsurePayrollTaxLiabilityAccrualPhase87_Extensions", new Action(() => CompanyDatabaseMigrationHelper.EnsurePayrollTaxLiabilityAccrualPhase87_Extensions(ctx))),
            ("EnsurePaycheckSupplementalWagesPhase88", new Action(() => CompanyDatabaseMigrationHelper.EnsurePaycheckSupplementalWagesPhase88(ctx))),
            ("EnsureEmployeeTaxSetupLegacyW4Phase89", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeTaxSetupLegacyW4Phase89(ctx))),
            ("EnsurePaycheckBenefitTaxBreakdownPhase90", new Action(() => CompanyDatabaseMigrationHelper.EnsurePaycheckBenefitTaxBreakdownPhase90(ctx))),
            ("EnsureEmployeeGenderPhase91", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeGenderPhase91(ctx))),
            ("EnsureEmployeeStateW4Phase92", new Action(() => CompanyDatabaseMigrationHelper.EnsureEmployeeStateW4Phase92(ctx))),
            ("EnsureMarylandLocalTaxPhase93", new Action(() => CompanyDatabaseMigrationHelper.EnsureMarylandLocalTaxPhase93(ctx))),
            ("EnsureSalonManagementPayrollImportPhase94", new Action(() => CompanyDatabaseMigrationHelper.EnsureSalonManagementPayrollImportPhase94(ctx))),
            ("EnsureProviderPlatformPhase95", new Action(() => CompanyDatabaseMigrationHelper.EnsureProviderPlatformPhase95(ctx))),
            ("EnsureProviderPlatformPhase96", new Action(() => CompanyDatabaseMigrationHelper.EnsureProviderPlatformPhase96(ctx)))
        });
        // Run catches each step's exception, so the context is returned even when steps failed.
        // CompanyMigrationDiagnostics.TryGetLatest shows which steps failed and why.
        return ctx;
    }
}
