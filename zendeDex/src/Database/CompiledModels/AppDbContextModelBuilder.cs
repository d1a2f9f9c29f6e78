using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    public partial class AppDbContextModel
    {
        /// <summary>
        /// TryGetSwitch returns false when the switch was never set, so this flag is true only when
        /// the switch exists and is set to true. Static field initializers run before the static
        /// constructor body, so the flag is already fixed when the constructor reads it. Changing
        /// the switch after that has no effect.
        /// </summary>
        private static readonly bool _useOldBehavior31751 =
            System.AppContext.TryGetSwitch("Microsoft.EntityFrameworkCore.Issue31751", out var enabled31751) && enabled31751;

        /// <summary>
        /// The static constructor runs once per process, on first use of the type. If it throws,
        /// every later access to the type throws TypeInitializationException.
        /// </summary>
        static AppDbContextModel()
        {
            var model = new AppDbContextModel();

            if (_useOldBehavior31751)
            {
                model.Initialize();
            }
            else
            {
                // Initialize runs on its own thread with a stack of 10 * 1024 * 1024 = 10,485,760
                // bytes, so the stack it gets does not depend on which thread first touches the
                // type. Join blocks until Initialize returns, so Customize and FinalizeModel below
                // always see a fully built model.
                var thread = new System.Threading.Thread(RunInitialization, 10 * 1024 * 1024);
                thread.Start();
                thread.Join();

                void RunInitialization()
                {
                    model.Initialize();
                }
            }

            // Customize runs after Initialize and before FinalizeModel, so anything it changes is
            // part of the finalized model.
            model.Customize();
            // The cast assumes FinalizeModel returns this same model type. Any other result throws
            // InvalidCastException inside the static constructor.
            _instance = (AppDbContextModel)model.FinalizeModel();
        }

        private static AppDbContextModel _instance;
        public static IModel Instance => _instance;

        partial void Initialize();

        /// <summary>
        /// If no part of the class implements Customize, the compiler removes the call to it.
        /// </summary>
        partial void Customize();

        /// <summary>
        /// entityTypeCount is 20, matching the twenty Create calls in Initialize.
        /// </summary>
        private AppDbContextModel()
            : base(skipDetectChanges: false, modelId: new Guid("19f03ef7-0505-4ba4-b543-cad8c1fc9bc3"), entityTypeCount: 20)
        {
        }

        partial void Initialize()
        {
            // Every entity type is added before any annotations are set, so each CreateAnnotations
            // call runs against a model that already holds all twenty types.
            var accountMapping = AccountMappingEntityType.Create(this);
            var payrollExportHistory = PayrollExportHistoryEntityType.Create(this);
            var accountingEntry = AccountingEntryEntityType.Create(this);
            var backupMetadata = BackupMetadataEntityType.Create(this);
            var company = CompanyEntityType.Create(this);
            var companyAuditLog = CompanyAuditLogEntityType.Create(this);
            var companyDocument = CompanyDocumentEntityType.Create(this);
            var complianceScoreHistory = ComplianceScoreHistoryEntityType.Create(this);
            var eFileSubmissionRecord = EFileSubmissionRecordEntityType.Create(this);
            var eFileTransmissionRecord = EFileTransmissionRecordEntityType.Create(this);
            var payrollLiabilityAdjustment = PayrollLiabilityAdjustmentEntityType.Create(this);
            var paymentHistory = PaymentHistoryEntityType.Create(this);
            var payrollUser = PayrollUserEntityType.Create(this);
            var recoveryLog = RecoveryLogEntityType.Create(this);
            var reminderAlert = ReminderAlertEntityType.Create(this);
            var stateFilingHistory = StateFilingHistoryEntityType.Create(this);
            var submissionHistory = SubmissionHistoryEntityType.Create(this);
            var taxTable = TaxTableEntityType.Create(this);
            var snapshot = SnapshotEntityType.Create(this);
            var yearEndJob = YearEndJobEntityType.Create(this);

            AccountMappingEntityType.CreateAnnotations(accountMapping);
            PayrollExportHistoryEntityType.CreateAnnotations(payrollExportHistory);
            AccountingEntryEntityType.CreateAnnotations(accountingEntry);
            BackupMetadataEntityType.CreateAnnotations(backupMetadata);
            CompanyEntityType.CreateAnnotations(company);
            CompanyAuditLogEntityType.CreateAnnotations(companyAuditLog);
            CompanyDocumentEntityType.CreateAnnotations(companyDocument);
            ComplianceScoreHistoryEntityType.CreateAnnotations(complianceScoreHistory);
            EFileSubmissionRecordEntityType.CreateAnnotations(eFileSubmissionRecord);
            EFileTransmissionRecordEntityType.CreateAnnotations(eFileTransmissionRecord);
            PayrollLiabilityAdjustmentEntityType.CreateAnnotations(payrollLiabilityAdjustment);
            PaymentHistoryEntityType.CreateAnnotations(paymentHistory);
            PayrollUserEntityType.CreateAnnotations(payrollUser);
            RecoveryLogEntityType.CreateAnnotations(recoveryLog);
            ReminderAlertEntityType.CreateAnnotations(reminderAlert);
            StateFilingHistoryEntityType.CreateAnnotations(stateFilingHistory);
            SubmissionHistoryEntityType.CreateAnnotations(submissionHistory);
            TaxTableEntityType.CreateAnnotations(taxTable);
            SnapshotEntityType.CreateAnnotations(snapshot);
            YearEndJobEntityType.CreateAnnotations(yearEndJob);

            AddAnnotation("ProductVersion", "10.0.15");
        }
    }
}
