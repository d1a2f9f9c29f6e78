using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    [DbContext(typeof(CompanyDbContext))]
    public partial class CompanyDbContextModel
    {
        /// <summary>
        /// Read once, when the type is first touched. Only an AppContext switch of this name set to
        /// true selects the branch that runs Initialize on the calling thread. A missing switch or
        /// a false value keeps the dedicated-thread path. Changing the switch after the type has
        /// loaded has no effect.
        /// </summary>
        private static readonly bool _useOldBehavior31751 =
            System.AppContext.TryGetSwitch("Microsoft.EntityFrameworkCore.Issue31751", out var enabled31751) && enabled31751;

        /// <summary>
        /// The static constructor builds the model exactly once per process. The runtime runs it
        /// before any read of Instance, so callers never see a half-built model. If anything in
        /// here throws, the type fails to initialize, and every later access to Instance throws as
        /// well.
        /// </summary>
        static CompanyDbContextModel()
        {
            var model = new CompanyDbContextModel();

            if (_useOldBehavior31751)
            {
                model.Initialize();
            }
            else
            {
                // Initialize gets its own thread with a stack of 10 * 1024 * 1024 = 10,485,760
                // bytes. This gives it a known stack size instead of whatever stack the calling
                // thread happens to have.
                var thread = new System.Threading.Thread(RunInitialization, 10 * 1024 * 1024);
                thread.Start();
                // Join blocks until Initialize returns, so Customize and FinalizeModel below never
                // run against a partly populated model.
                thread.Join();

                // The local function captures model, which is why the thread delegate needs no
                // state argument.
                void RunInitialization()
                {
                    model.Initialize();
                }
            }

            // Customize runs after all entity types, foreign keys and annotations exist and before
            // finalizing. This is the last point where the model can still be changed. If no
            // implementing declaration exists, the language drops this call entirely.
            model.Customize();
            // Instance is only ever assigned the value FinalizeModel returns. The cast requires
            // that value to be a CompanyDbContextModel.
            _instance = (CompanyDbContextModel)model.FinalizeModel();
        }

        private static CompanyDbContextModel _instance;
        public static IModel Instance => _instance;

        /// <summary>
        /// Declaration only; the body is the partial implementation further down. Because the
        /// method returns void, a missing implementation would still compile and leave the model
        /// without entity types.
        /// </summary>
        partial void Initialize();

        partial void Customize();

        /// <summary>
        /// The order of the three blocks matters. Every entity type is created first. Foreign keys
        /// come second, because each one needs both of its entity types to exist already.
        /// Annotations come last, once keys and relationships are in place. A new entity type needs
        /// a line in the first and last blocks, and in the middle one if it has relationships.
        /// </summary>
        partial void Initialize()
        {
            var aIPriceOverride = AIPriceOverrideEntityType.Create(this);
            var aRCustomer = ARCustomerEntityType.Create(this);
            var aRInvoice = ARInvoiceEntityType.Create(this);
            var aRPaymentEntry = ARPaymentEntryEntityType.Create(this);
            var accountingIntegrityRun = AccountingIntegrityRunEntityType.Create(this);
            var accountingPeriodLock = AccountingPeriodLockEntityType.Create(this);
            var collectionsAutomationRun = CollectionsAutomationRunEntityType.Create(this);
            var auditTrailEntry = AuditTrailEntryEntityType.Create(this);
            var auditTrailLog = AuditTrailLogEntityType.Create(this);
            var bankFeedConnectionProfile = BankFeedConnectionProfileEntityType.Create(this);
            var bankFeedSyncRun = BankFeedSyncRunEntityType.Create(this);
            var bankMatchingThresholdProfile = BankMatchingThresholdProfileEntityType.Create(this);
            var bankReconciliationRecord = BankReconciliationRecordEntityType.Create(this);
            var bankStatementImport = BankStatementImportEntityType.Create(this);
            var bankTransactionEntry = BankTransactionEntryEntityType.Create(this);
            var reconciliationAuditTrail = ReconciliationAuditTrailEntityType.Create(this);
            var benefitContributionTransaction = BenefitContributionTransactionEntityType.Create(this);
            var benefitPlan = BenefitPlanEntityType.Create(this);
            var employeeBenefitEnrollment = EmployeeBenefitEnrollmentEntityType.Create(this);
            var billCategory = BillCategoryEntityType.Create(this);
            var billEntry = BillEntryEntityType.Create(this);
            var billPaymentEntry = BillPaymentEntryEntityType.Create(this);
            var billVendor = BillVendorEntityType.Create(this);
            var recurringBillEntry = RecurringBillEntryEntityType.Create(this);
            var company = CompanyEntityType.Create(this);
            var directDepositAccount = DirectDepositAccountEntityType.Create(this);
            var employee = EmployeeEntityType.Create(this);
            var employeeAuditLog = EmployeeAuditLogEntityType.Create(this);
            var employeeDocument = EmployeeDocumentEntityType.Create(this);
            var employeeEmergencyContact = EmployeeEmergencyContactEntityType.Create(this);
            var employeeLeaveBalances = EmployeeLeaveBalancesEntityType.Create(this);
            var employeePerformanceNote = EmployeePerformanceNoteEntityType.Create(this);
            var employeeTaxSetup = EmployeeTaxSetupEntityType.Create(this);
            var expenseCategory = ExpenseCategoryEntityType.Create(this);
            var expenseEntry = ExpenseEntryEntityType.Create(this);
            var expenseVendor = ExpenseVendorEntityType.Create(this);
            var garnishmentOrder = GarnishmentOrderEntityType.Create(this);
            var garnishmentTransaction = GarnishmentTransactionEntityType.Create(this);
            var incomeTransaction = IncomeTransactionEntityType.Create(this);
            var incomeType = IncomeTypeEntityType.Create(this);
            var paycheck = PaycheckEntityType.Create(this);
            var payrollBatch = PayrollBatchEntityType.Create(this);
            var payrollCorrection = PayrollCorrectionEntityType.Create(this);
            var payrollSettings = PayrollSettingsEntityType.Create(this);
            var payrollTaxComputationSnapshot = PayrollTaxComputationSnapshotEntityType.Create(this);
            var payrollTaxDeferralBalance = PayrollTaxDeferralBalanceEntityType.Create(this);
            var payrollTaxLiabilityAccrual = PayrollTaxLiabilityAccrualEntityType.Create(this);
            var payrollTaxRulesetVersion = PayrollTaxRulesetVersionEntityType.Create(this);
            var printedCheckHistory = PrintedCheckHistoryEntityType.Create(this);
            var printedPayStubHistory = PrintedPayStubHistoryEntityType.Create(this);
            var workersCompClassCode = WorkersCompClassCodeEntityType.Create(this);
            var checkLayoutSetting = CheckLayoutSettingEntityType.Create(this);
            var achProviderTransfer = AchProviderTransferEntityType.Create(this);
            var employeeI9Record = EmployeeI9RecordEntityType.Create(this);
            var providerAuditEvent = ProviderAuditEventEntityType.Create(this);
            var providerComplianceAlert = ProviderComplianceAlertEntityType.Create(this);
            var providerFilingSubmission = ProviderFilingSubmissionEntityType.Create(this);
            var providerTaxRuleVersionAudit = ProviderTaxRuleVersionAuditEntityType.Create(this);
            var federalTaxConfig = FederalTaxConfigEntityType.Create(this);
            var stateIncomeTaxConfig = StateIncomeTaxConfigEntityType.Create(this);
            var timeEntry = TimeEntryEntityType.Create(this);
            var timeTrackingSettings = TimeTrackingSettingsEntityType.Create(this);
            var vendor = VendorEntityType.Create(this);
            var vendor1099Payment = Vendor1099PaymentEntityType.Create(this);

            // Each call takes the dependent entity type first and the principal second; for
            // example, PaycheckEntityType.CreateForeignKey1(paycheck, employee) makes paycheck
            // depend on employee. GarnishmentTransaction depends on GarnishmentOrder, which in
            // turn depends on Employee, so both calls are needed for that chain.
            BenefitContributionTransactionEntityType.CreateForeignKey1(benefitContributionTransaction, employeeBenefitEnrollment);
            EmployeeBenefitEnrollmentEntityType.CreateForeignKey1(employeeBenefitEnrollment, benefitPlan);
            EmployeeBenefitEnrollmentEntityType.CreateForeignKey2(employeeBenefitEnrollment, employee);
            DirectDepositAccountEntityType.CreateForeignKey1(directDepositAccount, employee);
            EmployeeAuditLogEntityType.CreateForeignKey1(employeeAuditLog, employee);
            EmployeeDocumentEntityType.CreateForeignKey1(employeeDocument, employee);
            EmployeeEmergencyContactEntityType.CreateForeignKey1(employeeEmergencyContact, employee);
            EmployeeLeaveBalancesEntityType.CreateForeignKey1(employeeLeaveBalances, employee);
            EmployeePerformanceNoteEntityType.CreateForeignKey1(employeePerformanceNote, employee);
            EmployeeTaxSetupEntityType.CreateForeignKey1(employeeTaxSetup, employee);
            GarnishmentOrderEntityType.CreateForeignKey1(garnishmentOrder, employee);
            GarnishmentTransactionEntityType.CreateForeignKey1(garnishmentTransaction, garnishmentOrder);
            PaycheckEntityType.CreateForeignKey1(paycheck, employee);
            PayrollCorrectionEntityType.CreateForeignKey1(payrollCorrection, employee);
            TimeEntryEntityType.CreateForeignKey1(timeEntry, employee);
            Vendor1099PaymentEntityType.CreateForeignKey1(vendor1099Payment, vendor);

            // Every entity type created above gets exactly one CreateAnnotations call, in the same
            // order as the creation block.
            AIPriceOverrideEntityType.CreateAnnotations(aIPriceOverride);
            ARCustomerEntityType.CreateAnnotations(aRCustomer);
            ARInvoiceEntityType.CreateAnnotations(aRInvoice);
            ARPaymentEntryEntityType.CreateAnnotations(aRPaymentEntry);
            AccountingIntegrityRunEntityType.CreateAnnotations(accountingIntegrityRun);
            AccountingPeriodLockEntityType.CreateAnnotations(accountingPeriodLock);
            CollectionsAutomationRunEntityType.CreateAnnotations(collectionsAutomationRun);
            AuditTrailEntryEntityType.CreateAnnotations(auditTrailEntry);
            AuditTrailLogEntityType.CreateAnnotations(auditTrailLog);
            BankFeedConnectionProfileEntityType.CreateAnnotations(bankFeedConnectionProfile);
            BankFeedSyncRunEntityType.CreateAnnotations(bankFeedSyncRun);
            BankMatchingThresholdProfileEntityType.CreateAnnotations(bankMatchingThresholdProfile);
            BankReconciliationRecordEntityType.CreateAnnotations(bankReconciliationRecord);
            BankStatementImportEntityType.CreateAnnotations(bankStatementImport);
            BankTransactionEntryEntityType.CreateAnnotations(bankTransactionEntry);
            ReconciliationAuditTrailEntityType.CreateAnnotations(reconciliationAuditTrail);
            BenefitContributionTransactionEntityType.CreateAnnotations(benefitContributionTransaction);
            BenefitPlanEntityType.CreateAnnotations(benefitPlan);
            EmployeeBenefitEnrollmentEntityType.CreateAnnotations(employeeBenefitEnrollment);
            BillCategoryEntityType.CreateAnnotations(billCategory);
            BillEntryEntityType.CreateAnnotations(billEntry);
            BillPaymentEntryEntityType.CreateAnnotations(billPaymentEntry);
            BillVendorEntityType.CreateAnnotations(billVendor);
            RecurringBillEntryEntityType.CreateAnnotations(recurringBillEntry);
            CompanyEntityType.CreateAnnotations(company);
            DirectDepositAccountEntityType.CreateAnnotations(directDepositAccount);
            EmployeeEntityType.CreateAnnotations(employee);
            EmployeeAuditLogEntityType.CreateAnnotations(employeeAuditLog);
            EmployeeDocumentEntityType.CreateAnnotations(employeeDocument);
            EmployeeEmergencyContactEntityType.CreateAnnotations(employeeEmergencyContact);
            EmployeeLeaveBalancesEntityType.CreateAnnotations(employeeLeaveBalances);
            EmployeePerformanceNoteEntityType.CreateAnnotations(employeePerformanceNote);
            EmployeeTaxSetupEntityType.CreateAnnotations(employeeTaxSetup);
            ExpenseCategoryEntityType.CreateAnnotations(expenseCategory);
            ExpenseEntryEntityType.CreateAnnotations(expenseEntry);
            ExpenseVendorEntityType.CreateAnnotations(expenseVendor);
            GarnishmentOrderEntityType.CreateAnnotations(garnishmentOrder);
            GarnishmentTransactionEntityType.CreateAnnotations(garnishmentTransaction);
            IncomeTransactionEntityType.CreateAnnotations(incomeTransaction);
            IncomeTypeEntityType.CreateAnnotations(incomeType);
            PaycheckEntityType.CreateAnnotations(paycheck);
            PayrollBatchEntityType.CreateAnnotations(payrollBatch);
            PayrollCorrectionEntityType.CreateAnnotations(payrollCorrection);
            PayrollSettingsEntityType.CreateAnnotations(payrollSettings);
            PayrollTaxComputationSnapshotEntityType.CreateAnnotations(payrollTaxComputationSnapshot);
            PayrollTaxDeferralBalanceEntityType.CreateAnnotations(payrollTaxDeferralBalance);
            PayrollTaxLiabilityAccrualEntityType.CreateAnnotations(payrollTaxLiabilityAccrual);
            PayrollTaxRulesetVersionEntityType.CreateAnnotations(payrollTaxRulesetVersion);
            PrintedCheckHistoryEntityType.CreateAnnotations(printedCheckHistory);
            PrintedPayStubHistoryEntityType.CreateAnnotations(printedPayStubHistory);
            WorkersCompClassCodeEntityType.CreateAnnotations(workersCompClassCode);
            CheckLayoutSettingEntityType.CreateAnnotations(checkLayoutSetting);
            AchProviderTransferEntityType.CreateAnnotations(achProviderTransfer);
            EmployeeI9RecordEntityType.CreateAnnotations(employeeI9Record);
            ProviderAuditEventEntityType.CreateAnnotations(providerAuditEvent);
            ProviderComplianceAlertEntityType.CreateAnnotations(providerComplianceAlert);
            ProviderFilingSubmissionEntityType.CreateAnnotations(providerFilingSubmission);
            ProviderTaxRuleVersionAuditEntityType.CreateAnnotations(providerTaxRuleVersionAudit);
            FederalTaxConfigEntityType.CreateAnnotations(federalTaxConfig);
            StateIncomeTaxConfigEntityType.CreateAnnotations(stateIncomeTaxConfig);
            TimeEntryEntityType.CreateAnnotations(timeEntry);
            TimeTrackingSettingsEntityType.CreateAnnotations(timeTrackingSettings);
            VendorEntityType.CreateAnnotations(vendor);
            Vendor1099PaymentEntityType.CreateAnnotations(vendor1099Payment);

            // Stores the EF Core version string on the model itself, next to the per-entity
            // annotations.
            AddAnnotation("ProductVersion", "10.0.15");
        }
    }
}
