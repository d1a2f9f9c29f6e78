using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.AI;
using zendeDex.Models.AR;
using zendeDex.Models.Accounting;
using zendeDex.Models.Audit;
using zendeDex.Models.Banking;
using zendeDex.Models.Benefits;
using zendeDex.Models.Bills;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Expenses;
using zendeDex.Models.Garnishments;
using zendeDex.Models.Income;
using zendeDex.Models.Payroll;
using zendeDex.Models.Printing;
using zendeDex.Models.Provider;
using zendeDex.Models.Tax;
using zendeDex.Models.TimeTracking;

namespace zendeDex.Database;

/// <summary>
/// EF Core context for one company's own SQLite file (see CompanyDbContextFactory). At run time the
/// compiled CompanyDbContextModel is used; OnModelCreating describes the same model for the
/// design-time tools.
/// </summary>
public class CompanyDbContext : DbContext
{
    public CompanyDbContext(DbContextOptions<CompanyDbContext> options) : base(options)
    {
    }

    public DbSet<Company> Companies => Set<Company>();
    /// <summary>
    /// Companies and Company return the same set over the same table. Queries through either see
    /// the same rows.
    /// </summary>
    public DbSet<Company> Company => Set<Company>();
    public DbSet<Employee> Employees => Set<Employee>();
    public DbSet<Paycheck> Paychecks => Set<Paycheck>();
    public DbSet<PayrollBatch> PayrollBatches => Set<PayrollBatch>();
    public DbSet<PayrollSettings> PayrollSettings => Set<PayrollSettings>();
    public DbSet<Vendor> Vendors => Set<Vendor>();
    public DbSet<Vendor1099Payment> Vendor1099Payments => Set<Vendor1099Payment>();
    public DbSet<EmployeeTaxSetup> EmployeeTaxSetups => Set<EmployeeTaxSetup>();
    public DbSet<EmployeeLeaveBalances> EmployeeLeaveBalances => Set<EmployeeLeaveBalances>();
    public DbSet<EmployeePerformanceNote> EmployeePerformanceNotes => Set<EmployeePerformanceNote>();
    public DbSet<EmployeeDocument> EmployeeDocuments => Set<EmployeeDocument>();
    public DbSet<EmployeeAuditLog> EmployeeAuditLogs => Set<EmployeeAuditLog>();
    public DbSet<EmployeeEmergencyContact> EmployeeEmergencyContacts => Set<EmployeeEmergencyContact>();
    public DbSet<TimeEntry> TimeEntries => Set<TimeEntry>();
    public DbSet<TimeTrackingSettings> TimeTrackingSettings => Set<TimeTrackingSettings>();
    public DbSet<PrintedCheckHistory> PrintedCheckHistories => Set<PrintedCheckHistory>();
    public DbSet<PrintedPayStubHistory> PrintedPayStubHistories => Set<PrintedPayStubHistory>();
    public DbSet<DirectDepositAccount> DirectDepositAccounts => Set<DirectDepositAccount>();
    public DbSet<PayrollCorrection> PayrollCorrections => Set<PayrollCorrection>();
    public DbSet<GarnishmentOrder> GarnishmentOrders => Set<GarnishmentOrder>();
    public DbSet<GarnishmentTransaction> GarnishmentTransactions => Set<GarnishmentTransaction>();
    public DbSet<BenefitPlan> BenefitPlans => Set<BenefitPlan>();
    public DbSet<EmployeeBenefitEnrollment> EmployeeBenefitEnrollments => Set<EmployeeBenefitEnrollment>();
    /// <summary>
    /// Same set as EmployeeBenefitEnrollments, which is why its table name is fixed below.
    /// </summary>
    public DbSet<EmployeeBenefitEnrollment> BenefitEnrollments => Set<EmployeeBenefitEnrollment>();
    public DbSet<BenefitContributionTransaction> BenefitContributionTransactions => Set<BenefitContributionTransaction>();
    public DbSet<WorkersCompClassCode> WorkersCompClassCodes => Set<WorkersCompClassCode>();
    public DbSet<IncomeTransaction> IncomeTransactions => Set<IncomeTransaction>();
    public DbSet<IncomeType> IncomeTypes => Set<IncomeType>();
    public DbSet<ExpenseEntry> ExpenseEntries => Set<ExpenseEntry>();
    public DbSet<ExpenseCategory> ExpenseCategories => Set<ExpenseCategory>();
    public DbSet<ExpenseVendor> ExpenseVendors => Set<ExpenseVendor>();
    public DbSet<BillEntry> BillEntries => Set<BillEntry>();
    public DbSet<BillPaymentEntry> BillPaymentEntries => Set<BillPaymentEntry>();
    /// <summary>
    /// Same set as BillPaymentEntries.
    /// </summary>
    public DbSet<BillPaymentEntry> BillPayments => Set<BillPaymentEntry>();
    public DbSet<RecurringBillEntry> RecurringBillEntries => Set<RecurringBillEntry>();
    public DbSet<BillCategory> BillCategories => Set<BillCategory>();
    public DbSet<BillVendor> BillVendors => Set<BillVendor>();
    public DbSet<ARCustomer> ARCustomers => Set<ARCustomer>();
    public DbSet<ARInvoice> ARInvoices => Set<ARInvoice>();
    public DbSet<ARPaymentEntry> ARPaymentEntries => Set<ARPaymentEntry>();
    public DbSet<BankStatementImport> BankStatementImports => Set<BankStatementImport>();
    public DbSet<BankTransactionEntry> BankTransactionEntries => Set<BankTransactionEntry>();
    public DbSet<BankReconciliationRecord> BankReconciliationRecords => Set<BankReconciliationRecord>();
    public DbSet<ReconciliationAuditTrail> ReconciliationAuditTrails => Set<ReconciliationAuditTrail>();
    public DbSet<BankMatchingThresholdProfile> BankMatchingThresholdProfiles => Set<BankMatchingThresholdProfile>();
    public DbSet<BankFeedConnectionProfile> BankFeedConnectionProfiles => Set<BankFeedConnectionProfile>();
    public DbSet<BankFeedSyncRun> BankFeedSyncRuns => Set<BankFeedSyncRun>();
    public DbSet<AuditTrailLog> AuditTrailLogs => Set<AuditTrailLog>();
    public DbSet<AuditTrailEntry> AuditTrailEntries => Set<AuditTrailEntry>();
    public DbSet<AIPriceOverride> AIPriceOverrides => Set<AIPriceOverride>();
    public DbSet<AccountingPeriodLock> AccountingPeriodLocks => Set<AccountingPeriodLock>();
    public DbSet<AccountingIntegrityRun> AccountingIntegrityRuns => Set<AccountingIntegrityRun>();
    public DbSet<CollectionsAutomationRun> CollectionsAutomationRuns => Set<CollectionsAutomationRun>();
    public DbSet<PayrollTaxComputationSnapshot> PayrollTaxComputationSnapshots => Set<PayrollTaxComputationSnapshot>();
    public DbSet<PayrollTaxRulesetVersion> PayrollTaxRulesetVersions => Set<PayrollTaxRulesetVersion>();
    public DbSet<PayrollTaxDeferralBalance> PayrollTaxDeferralBalances => Set<PayrollTaxDeferralBalance>();
    public DbSet<PayrollTaxLiabilityAccrual> PayrollTaxLiabilityAccruals => Set<PayrollTaxLiabilityAccrual>();
    public DbSet<FederalTaxConfig> FederalTaxConfigs => Set<FederalTaxConfig>();
    public DbSet<StateIncomeTaxConfig> StateIncomeTaxConfigs => Set<StateIncomeTaxConfig>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // Keys whose names EF Core would not find by convention, as in the CREATE TABLE statements
        // of CompanyDatabaseMigrationHelper.
        modelBuilder.Entity<TimeEntry>().HasKey(x => x.EntryId);
        modelBuilder.Entity<PrintedCheckHistory>().HasKey(x => x.CheckId);
        // Keyed on PaycheckId, so each paycheck has at most one stub history row. A second print
        // of the same paycheck must update that row, since inserting another one fails.
        modelBuilder.Entity<PrintedPayStubHistory>().HasKey(x => x.PaycheckId);
        modelBuilder.Entity<PayrollCorrection>().HasKey(x => x.CorrectionId);
        modelBuilder.Entity<GarnishmentOrder>().HasKey(x => x.GarnishmentId);
        modelBuilder.Entity<GarnishmentTransaction>().HasKey(x => x.TransactionId);
        modelBuilder.Entity<EmployeeBenefitEnrollment>().HasKey(x => x.EnrollmentId);
        modelBuilder.Entity<BenefitContributionTransaction>().HasKey(x => x.TransactionId);
        // The key is the employee's id, which together with the one-to-one below gives at most one
        // tax setup per employee. The row cannot exist without that employee.
        modelBuilder.Entity<EmployeeTaxSetup>().HasKey(x => x.EmployeeId);
        // Same rule as the tax setup: one leave balance row per employee.
        modelBuilder.Entity<EmployeeLeaveBalances>().HasKey(x => x.EmployeeId);
        modelBuilder.Entity<EmployeePerformanceNote>().HasKey(x => x.NoteId);
        // EmployeeI9Record has no DbSet, so this is its only mapping. The unique index allows at
        // most one I-9 row per employee, and saving a second row for the same EmployeeId fails.
        modelBuilder.Entity<EmployeeI9Record>().HasIndex(x => x.EmployeeId).IsUnique();

        // EnsureCreated builds the schema from this model, not from the compiled one, so every
        // table is named as in the compiled model. These types have no DbSet, or more than one,
        // so their table names are set here.
        modelBuilder.Entity<Company>().ToTable("Companies");
        modelBuilder.Entity<EmployeeBenefitEnrollment>().ToTable("EmployeeBenefitEnrollments");
        modelBuilder.Entity<BillPaymentEntry>().ToTable("BillPaymentEntries");
        modelBuilder.Entity<EmployeeI9Record>().ToTable("EmployeeI9Records");
        modelBuilder.Entity<AchProviderTransfer>().ToTable("AchProviderTransfers");
        modelBuilder.Entity<CheckLayoutSetting>().ToTable("CheckLayoutSettings");
        modelBuilder.Entity<ProviderAuditEvent>().ToTable("ProviderAuditEvents");
        modelBuilder.Entity<ProviderComplianceAlert>().ToTable("ProviderComplianceAlerts");
        modelBuilder.Entity<ProviderFilingSubmission>().ToTable("ProviderFilingSubmissions");
        modelBuilder.Entity<ProviderTaxRuleVersionAudit>().ToTable("ProviderTaxRuleVersionAudits");

        // Rows that belong to an employee are removed with it (ON DELETE CASCADE).
        modelBuilder.Entity<Paycheck>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<EmployeeTaxSetup>().HasOne<Employee>().WithOne().HasForeignKey<EmployeeTaxSetup>(x => x.EmployeeId);
        modelBuilder.Entity<EmployeeLeaveBalances>().HasOne<Employee>().WithOne().HasForeignKey<EmployeeLeaveBalances>(x => x.EmployeeId);
        modelBuilder.Entity<EmployeePerformanceNote>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<EmployeeDocument>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<EmployeeAuditLog>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<EmployeeEmergencyContact>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<TimeEntry>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<DirectDepositAccount>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<PayrollCorrection>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<GarnishmentOrder>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<GarnishmentTransaction>().HasOne<GarnishmentOrder>().WithMany().HasForeignKey(x => x.GarnishmentId);
        modelBuilder.Entity<EmployeeBenefitEnrollment>().HasOne<BenefitPlan>().WithMany().HasForeignKey(x => x.BenefitPlanId);
        modelBuilder.Entity<EmployeeBenefitEnrollment>().HasOne<Employee>().WithMany().HasForeignKey(x => x.EmployeeId);
        modelBuilder.Entity<BenefitContributionTransaction>().HasOne<EmployeeBenefitEnrollment>().WithMany().HasForeignKey(x => x.EnrollmentId);
        // Unlike the rows above, this link uses the Vendor navigation, so the vendor can be loaded
        // with Include.
        modelBuilder.Entity<Vendor1099Payment>().HasOne(x => x.Vendor).WithMany().HasForeignKey(x => x.VendorId);

        modelBuilder.Entity<PayrollBatch>(e =>
        {
            // BatchId is the key because no property here is named Id or PayrollBatchId.
            e.HasKey(x => x.BatchId);
            // Status and ApprovalStatus are stored as enum member names rather than numbers.
            // Renaming a member leaves existing rows with text that no longer converts back, while
            // reordering members is harmless.
            e.Property(x => x.Status).HasConversion<string>();
            e.Property(x => x.ApprovalStatus).HasConversion<string>();
            // The whole employee list of a batch is one JSON text column, so it cannot be filtered
            // or joined in SQL. EF Core compares the list by reference, so edits made inside the
            // same list object may go unsaved; assigning a new list marks the column modified.
            e.Property(x => x.Employees).HasConversion(v => SerializeJson(v), v => DeserializeJson<PayrollBatchEmployeeItem>(v));
        });

        // Tax configuration rows are only read, newest first, so they have no key. The bracket and
        // jurisdiction lists are stored as JSON text.
        modelBuilder.Entity<FederalTaxConfig>(e =>
        {
            // A keyless entity type is never tracked, so rows cannot be added, changed or deleted
            // through this context, only queried.
            e.HasNoKey();
            e.Property(x => x.Brackets).HasConversion(v => SerializeJson(v), v => DeserializeJson<FederalBracket>(v));
            e.Property(x => x.BracketsMarried).HasConversion(v => SerializeJson(v), v => DeserializeJson<FederalBracket>(v));
            e.Property(x => x.BracketsHeadOfHousehold).HasConversion(v => SerializeJson(v), v => DeserializeJson<FederalBracket>(v));
        });
        modelBuilder.Entity<StateIncomeTaxConfig>(e =>
        {
            e.HasNoKey();
            // State brackets reuse the FederalBracket element type, so both tables share one JSON
            // shape. Changing FederalBracket changes how both columns are read.
            e.Property(x => x.Brackets).HasConversion(v => SerializeJson(v), v => DeserializeJson<FederalBracket>(v));
            e.Property(x => x.LocalJurisdictions).HasConversion(v => SerializeJson(v), v => DeserializeJson<LocalTaxJurisdiction>(v));
        });
    }

    /// <summary>
    /// A null list is written as "[]" rather than SQL NULL, so the column always holds a JSON
    /// array. For example, null becomes "[]" and two brackets become a two-element array.
    /// </summary>
    public static string SerializeJson<T>(List<T> values) =>
        System.Text.Json.JsonSerializer.Serialize(values ?? new List<T>());

    /// <summary>
    /// Null, empty or whitespace text reads as an empty list, and so does the JSON literal null.
    /// Malformed text throws JsonException while the row is being loaded. Both directions use
    /// default serializer options, so property names must match exactly.
    /// </summary>
    public static List<T> DeserializeJson<T>(string? json) =>
        string.IsNullOrWhiteSpace(json)
            ? new List<T>()
            : System.Text.Json.JsonSerializer.Deserialize<List<T>>(json) ?? new List<T>();
}
