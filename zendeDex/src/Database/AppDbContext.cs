/*
 * Maps the application's payroll, tax, filing, payment, backup, recovery, versioning and e-file
 * records onto database tables through Entity Framework Core. Every SaveChanges override passes
 * the context to IncrementalRecoveryWriteTracker.TrackAsync before handing off to the base save,
 * so pending changes are reported to the tracker first. Properties typed List<string> are stored
 * as JSON text through the static helpers and given a shared value comparer so in-place edits are
 * detected. The model configuration sets keys, non-null columns, string-stored enums and decimal
 * precision for each entity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using zendeDex.Models;
using zendeDex.Models.Reminders;
using zendeDex.Models.Compliance;

namespace zendeDex.Database
{
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// The options, including the provider and connection, come entirely from the caller, since
        /// this class does not override OnConfiguring.
        /// </summary>
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Each set is an expression-bodied call to Set&lt;T&gt;(), so there is no settable
        /// property to leave null and every access returns the set this context owns for that type.
        /// </summary>
        public DbSet<Company> Companies => Set<Company>();
        public DbSet<PayrollUser> Users => Set<PayrollUser>();
        public DbSet<TaxTable> TaxTables => Set<TaxTable>();
        public DbSet<SubmissionHistory> SubmissionHistory => Set<SubmissionHistory>();
        public DbSet<PaymentHistory> PaymentHistory => Set<PaymentHistory>();
        public DbSet<Models.Liabilities.PayrollLiabilityAdjustment> PayrollLiabilityAdjustments => Set<Models.Liabilities.PayrollLiabilityAdjustment>();
        public DbSet<Models.AccountingEntry> AccountingEntries => Set<Models.AccountingEntry>();
        public DbSet<ReminderAlert> ReminderAlerts => Set<ReminderAlert>();
        public DbSet<ComplianceScoreHistory> ComplianceScoreHistory => Set<ComplianceScoreHistory>();
        public DbSet<Models.StateFiling.StateFilingHistory> StateFilingHistory => Set<Models.StateFiling.StateFilingHistory>();
        public DbSet<Models.YearEnd.YearEndJob> YearEndJobs => Set<Models.YearEnd.YearEndJob>();
        public DbSet<Models.Backup.BackupMetadata> BackupMetadata => Set<Models.Backup.BackupMetadata>();
        public DbSet<Models.Recovery.RecoveryLog> RecoveryLogs => Set<Models.Recovery.RecoveryLog>();
        public DbSet<Models.CompanyDocument> CompanyDocuments => Set<Models.CompanyDocument>();
        public DbSet<Models.CompanyAuditLog> CompanyAuditLogs => Set<Models.CompanyAuditLog>();
        public DbSet<Models.Accounting.AccountMapping> AccountMappings => Set<Models.Accounting.AccountMapping>();
        public DbSet<Models.Accounting.PayrollExportHistory> PayrollExportHistory => Set<Models.Accounting.PayrollExportHistory>();
        public DbSet<Models.Versioning.Snapshot> Snapshots => Set<Models.Versioning.Snapshot>();
        public DbSet<Models.EFileTransmissionRecord> EFileTransmissionRecords => Set<Models.EFileTransmissionRecord>();
        public DbSet<Models.EFileSubmissionRecord> EFileSubmissionRecords => Set<Models.EFileSubmissionRecord>();

        /// <summary>
        /// Treats null as an empty list, so null and [] compare equal, while order still matters:
        /// ["a","b"] against ["b","a"] returns false because SequenceEqual compares position by
        /// position.
        /// </summary>
        public static bool CompareStringLists(List<string> a, List<string> b)
        {
            return (a ?? new()).SequenceEqual(b ?? new());
        }

        /// <summary>
        /// Feeds each element into HashCode in order, so the hash agrees with CompareStringLists:
        /// null and [] add nothing and hash alike, and lists that compare equal hash equal.
        /// </summary>
        public static int GetStringListHashCode(List<string> values)
        {
            var hash = new HashCode();
            foreach (var value in values ?? new()) hash.Add(value);
            return hash.ToHashCode();
        }

        /// <summary>
        /// A null list is written as "[]" rather than the JSON literal null, so a stored column
        /// always holds an array; ["A","B"] becomes ["A","B"] as text.
        /// </summary>
        public static string SerializeStringList(List<string> values)
        {
            return System.Text.Json.JsonSerializer.Serialize(values ?? new List<string>());
        }

        /// <summary>
        /// Null, empty or whitespace text yields a new empty list, and the text "null" deserializes
        /// to null, which the final ?? also turns into an empty list; malformed JSON makes the
        /// serializer throw a JsonException.
        /// </summary>
        public static List<string> DeserializeStringList(string? json)
        {
            return string.IsNullOrWhiteSpace(json)
                ? new List<string>()
                : System.Text.Json.JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
        }

        /// <summary>
        /// Blocks on the async tracker with GetAwaiter().GetResult(), which rethrows the tracker's
        /// own exception rather than an AggregateException; if the tracker throws, base.SaveChanges
        /// is never reached and nothing is written.
        /// </summary>
        public override int SaveChanges()
        {
            IncrementalRecoveryWriteTracker.TrackAsync(this).GetAwaiter().GetResult();
            return base.SaveChanges();
        }

        /// <summary>
        /// Same ordering as the parameterless overload: the tracker call comes first, and the
        /// acceptAllChangesOnSuccess flag is passed unchanged to the base save.
        /// </summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            IncrementalRecoveryWriteTracker.TrackAsync(this).GetAwaiter().GetResult();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override async Task<int> SaveChangesAsync(
            bool acceptAllChangesOnSuccess,
            CancellationToken cancellationToken = default)
        {
            // The tracker runs while entries still carry their Added, Modified or Deleted states,
            // which a successful base save resets to Unchanged; the caller's cancellation token is
            // passed to both calls.
            await IncrementalRecoveryWriteTracker.TrackAsync(this, cancellationToken: cancellationToken);
            return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Base configuration is applied before the entity rules below, so these rules are the
            // ones the model ends up with.
            base.OnModelCreating(modelBuilder);
            // Without this comparer EF would compare list references, and adding an item to the
            // same List<string> instance would go unnoticed; the ToList snapshot gives change
            // tracking a separate copy to compare against.
            var listComparer = new ValueComparer<List<string>>((a, b) => AppDbContext.CompareStringLists(a, b), values => AppDbContext.GetStringListHashCode(values), values => values.ToList());

            modelBuilder.Entity<Company>(e =>
            {
                e.HasKey(c => c.Id);
                // IsRequired on a string makes the column NOT NULL, so inserting a company whose
                // Name is null fails in the database with a DbUpdateException.
                e.Property(c => c.Name).IsRequired();
                // The database default applies only when EF leaves the column out of the INSERT,
                // which happens when State still holds its CLR default of null.
                e.Property(c => c.State).HasDefaultValue("NC");
                // Enums are stored as their member names, so reordering enum members leaves stored
                // rows readable, but renaming a member makes rows written under the old name fail
                // to convert back.
                e.Property(c => c.DepositFrequency).HasConversion<string>();
                e.Property(c => c.FilingFrequency).HasConversion<string>();
                e.Property(c => c.PaySchedule).HasConversion<string>();
                e.Property(c => c.AccountType).HasConversion<string>();
                e.Property(c => c.Form8655Status).HasConversion<string>();
                // Precision 18 with scale 4 allows 14 digits before the decimal point and 4 after,
                // so a rate such as 0.0275 fits exactly.
                e.Property(c => c.SUTARate).HasPrecision(18, 4);
                // Only brings the property into the model under default conventions, with no extra
                // constraints.
                e.Property(c => c.PayrollAccountStoreId);
                // Each of these lists is stored in a single text column as a JSON array, read back
                // through DeserializeStringList, and compared with listComparer so in-place edits
                // are saved.
                e.Property(c => c.StoreList).HasConversion<string>(
                    v => SerializeStringList(v),
                    v => DeserializeStringList(v)
                ).Metadata.SetValueComparer(listComparer);
                e.Property(c => c.EnabledTaxFieldKeys).HasConversion<string>(
                    v => SerializeStringList(v),
                    v => DeserializeStringList(v)
                ).Metadata.SetValueComparer(listComparer);
                e.Property(c => c.EnabledPayrollFieldKeys).HasConversion<string>(
                    v => SerializeStringList(v),
                    v => DeserializeStringList(v)
                ).Metadata.SetValueComparer(listComparer);
            });

            modelBuilder.Entity<PayrollUser>(e =>
            {
                e.HasKey(u => u.Id);
                e.Property(u => u.Username).IsRequired();
                e.Property(u => u.PasswordHash).IsRequired();
                // Username, PasswordHash and Role must all be non-null before a user row can be
                // inserted.
                e.Property(u => u.Role).IsRequired();
            });

            modelBuilder.Entity<TaxTable>(e =>
            {
                e.HasKey(t => t.Id);
                e.Property(t => t.State).IsRequired();
                e.Property(t => t.JsonData).IsRequired();
                e.Property(t => t.UpdatedAt).IsRequired();
            });

            modelBuilder.Entity<SubmissionHistory>(e =>
            {
                e.HasKey(s => s.Id);
                e.Property(s => s.ReturnType).IsRequired();
                e.Property(s => s.TrackingId).IsRequired();
                e.Property(s => s.AckXml).IsRequired();
                e.Property(s => s.ZipPath).IsRequired();
            });

            modelBuilder.Entity<PaymentHistory>(e =>
            {
                e.HasKey(p => p.Id);
                e.Property(p => p.PaymentType).IsRequired();
                // Money amounts here and in the other entities share the 18,4 precision, keeping
                // four decimal places.
                e.Property(p => p.Amount).HasPrecision(18, 4);
                e.Property(p => p.TaxPeriod).IsRequired();
                e.Property(p => p.ConfirmationNumber).IsRequired();
                e.Property(p => p.PortalName).IsRequired();
                e.Property(p => p.JurisdictionType).HasConversion<string>();
                e.Property(p => p.Method).HasConversion<string>();
                e.Property(p => p.Status).HasConversion<string>();
                e.Property(p => p.EmployerName).IsRequired();
                e.Property(p => p.SubmittedByUser).IsRequired();
                e.Property(p => p.SubmittedFromIp).IsRequired();
                // These columns hold JSON already serialized by the caller as plain strings,
                // unlike the List<string> properties converted above, so a payment with no errors
                // still needs a non-null value such as "[]".
                e.Property(p => p.ErrorCodesJson).IsRequired();
                e.Property(p => p.ErrorMessagesJson).IsRequired();
                e.Property(p => p.RemainingBalanceAfterPayment).HasPrecision(18, 4);
            });

            modelBuilder.Entity<Models.Liabilities.PayrollLiabilityAdjustment>(e =>
            {
                e.HasKey(p => p.Id);
                e.Property(p => p.LiabilityId).IsRequired();
                e.Property(p => p.AdjustmentAmount).HasPrecision(18, 4);
                e.Property(p => p.Reason).IsRequired();
                e.Property(p => p.CreatedBy).IsRequired();
                // A non-unique composite index with CompanyId first: it serves lookups filtered by
                // company, or by company and liability together, but not by LiabilityId alone.
                e.HasIndex(p => new { p.CompanyId, p.LiabilityId });
            });

            modelBuilder.Entity<Models.AccountingEntry>(e =>
            {
                e.HasKey(a => a.Id);
                e.Property(a => a.EntryType).IsRequired();
                e.Property(a => a.Amount).HasPrecision(18, 4);
                e.Property(a => a.Description).IsRequired();
                e.Property(a => a.CreatedAt).IsRequired();
            });

            modelBuilder.Entity<Models.Reminders.ReminderAlert>(e =>
            {
                // Alerts are keyed by AlertId rather than a property named Id, so the key has to
                // be declared explicitly.
                e.HasKey(a => a.AlertId);
                e.Property(a => a.Title).IsRequired();
                e.Property(a => a.Message).IsRequired();
                e.Property(a => a.Jurisdiction).IsRequired();
                e.Property(a => a.AlertType).IsRequired();
                e.Property(a => a.Severity).HasConversion<string>();
                e.Property(a => a.CreatedAt).IsRequired();
            });

            modelBuilder.Entity<Models.Compliance.ComplianceScoreHistory>(e =>
            {
                e.HasKey(h => h.Id);
                e.Property(h => h.Score).IsRequired();
                e.Property(h => h.Timestamp).IsRequired();
            });

            modelBuilder.Entity<Models.StateFiling.StateFilingHistory>(e =>
            {
                e.HasKey(f => f.Id);
                e.Property(f => f.StateCode).IsRequired();
                e.Property(f => f.FilingType).IsRequired();
                e.Property(f => f.Period).IsRequired();
                e.Property(f => f.AmountFiled).HasPrecision(18, 4);
                e.Property(f => f.ConfirmationNumber).IsRequired();
                e.Property(f => f.Timestamp).IsRequired();
                e.Property(f => f.Status).HasConversion<string>();
            });

            modelBuilder.Entity<Models.YearEnd.YearEndJob>(e =>
            {
                // The job's key is JobId, and its three string lists below use the same JSON
                // conversion and comparer as the company lists.
                e.HasKey(j => j.JobId);
                e.Property(j => j.Status).HasConversion<string>();
                // Errors, GeneratedDocuments and GeneratedFiles each go into one text column; a
                // null list is saved as "[]" and comes back as an empty list.
                e.Property(j => j.Errors).HasConversion<string>(v => AppDbContext.SerializeStringList(v), v => AppDbContext.DeserializeStringList(v)).Metadata.SetValueComparer(listComparer);
                e.Property(j => j.GeneratedDocuments).HasConversion<string>(v => AppDbContext.SerializeStringList(v), v => AppDbContext.DeserializeStringList(v)).Metadata.SetValueComparer(listComparer);
                e.Property(j => j.GeneratedFiles).HasConversion<string>(v => AppDbContext.SerializeStringList(v), v => AppDbContext.DeserializeStringList(v)).Metadata.SetValueComparer(listComparer);
            });

            modelBuilder.Entity<Models.Backup.BackupMetadata>(e =>
            {
                // Backups are keyed by BackupId, and BackupType is stored as its enum member name.
                e.HasKey(x => x.BackupId);
                e.Property(x => x.CreatedBy).IsRequired();
                e.Property(x => x.BackupType).HasConversion<string>();
                e.Property(x => x.Version).IsRequired();
                e.Property(x => x.FileSize).IsRequired();
                e.Property(x => x.CreatedAt).IsRequired();
            });

            modelBuilder.Entity<Models.Recovery.RecoveryLog>(e =>
            {
                // Recovery log entries are keyed by LogId, and Severity is stored as text like the
                // other enums.
                e.HasKey(x => x.LogId);
                e.Property(x => x.Action).IsRequired();
                e.Property(x => x.Severity).HasConversion<string>();
                e.Property(x => x.Details).IsRequired();
                e.Property(x => x.Timestamp).IsRequired();
            });

            modelBuilder.Entity<Models.CompanyDocument>(e =>
            {
                e.HasKey(x => x.Id);
                // DocumentType is stored by name, and file name, path, uploader and upload time
                // must all be present.
                e.Property(x => x.DocumentType).HasConversion<string>();
                e.Property(x => x.FileName).IsRequired();
                e.Property(x => x.FilePath).IsRequired();
                e.Property(x => x.UploadedBy).IsRequired();
                e.Property(x => x.UploadedAt).IsRequired();
            });

            modelBuilder.Entity<Models.CompanyAuditLog>(e =>
            {
                e.HasKey(x => x.Id);
                e.Property(x => x.Action).IsRequired();
                e.Property(x => x.ChangedBy).IsRequired();
                e.Property(x => x.Details).IsRequired();
                e.Property(x => x.Timestamp).IsRequired();
            });

            modelBuilder.Entity<Models.Accounting.AccountMapping>(e =>
            {
                e.HasKey(x => x.Id);
                // ComponentKey, AccountCode and AccountName must all be non-null, and UpdatedBy
                // and UpdatedAt record who made the last change and when.
                e.Property(x => x.ComponentKey).IsRequired();
                e.Property(x => x.AccountCode).IsRequired();
                e.Property(x => x.AccountName).IsRequired();
                e.Property(x => x.UpdatedBy).IsRequired();
                e.Property(x => x.UpdatedAt).IsRequired();
            });

            modelBuilder.Entity<Models.Accounting.PayrollExportHistory>(e =>
            {
                e.HasKey(x => x.Id);
                e.Property(x => x.ExportFormat).IsRequired();
                e.Property(x => x.FilePath).IsRequired();
                e.Property(x => x.ExportedBy).IsRequired();
                e.Property(x => x.ExportedAt).IsRequired();
            });

            modelBuilder.Entity<Models.Versioning.Snapshot>(e =>
            {
                // Snapshots are keyed by SnapshotId, and the payload is kept as a required JSON
                // string in PayloadJson.
                e.HasKey(x => x.SnapshotId);
                e.Property(x => x.CreatedByUserId).IsRequired();
                e.Property(x => x.SnapshotType).HasConversion<string>();
                e.Property(x => x.Description).IsRequired();
                e.Property(x => x.PayloadJson).IsRequired();
                e.Property(x => x.CreatedAtUtc).IsRequired();
            });

            modelBuilder.Entity<Models.EFileTransmissionRecord>(e =>
            {
                e.HasKey(x => x.Id);
                e.Property(x => x.FormType).IsRequired();
                e.Property(x => x.Period).IsRequired();
                e.Property(x => x.EmployerName).IsRequired();
                e.Property(x => x.EmployerEIN).IsRequired();
                e.Property(x => x.Jurisdiction).IsRequired();
                e.Property(x => x.CreatedUtc).IsRequired();
                // Transmission Status is stored as its enum name, while the submission record's
                // Status further down is only marked required.
                e.Property(x => x.Status).HasConversion<string>();
                e.Property(x => x.PackagePath).IsRequired();
            });

            modelBuilder.Entity<Models.EFileSubmissionRecord>(e =>
            {
                e.HasKey(x => x.Id);
                e.Property(x => x.FormType).IsRequired();
                e.Property(x => x.Period).IsRequired();
                e.Property(x => x.EmployerName).IsRequired();
                e.Property(x => x.EmployerEIN).IsRequired();
                e.Property(x => x.Jurisdiction).IsRequired();
                e.Property(x => x.SubmittedUtc).IsRequired();
                // Unlike the transmission record's Status, this one gets no string conversion,
                // only a non-null constraint.
                e.Property(x => x.Status).IsRequired();
                e.Property(x => x.ErrorCodesJson).IsRequired();
                e.Property(x => x.ErrorMessagesJson).IsRequired();
                e.Property(x => x.ErrorFieldsJson).IsRequired();
                e.Property(x => x.SubmissionReceiptXml).IsRequired();
                e.Property(x => x.AcknowledgmentXml).IsRequired();
                e.Property(x => x.AuditTrailJson).IsRequired();
                e.Property(x => x.PackagePath).IsRequired();
                e.Property(x => x.IsProduction).IsRequired();
                // The production endpoint and production receipt columns are NOT NULL as well, so
                // a record must hold non-null values for them whatever IsProduction is set to.
                e.Property(x => x.ProductionEndpointUrl).IsRequired();
                e.Property(x => x.ProductionSubmissionReceiptXml).IsRequired();
                e.Property(x => x.ProductionAcknowledgmentXml).IsRequired();
                e.Property(x => x.SubmittedByUser).IsRequired();
                e.Property(x => x.SubmittedFromIp).IsRequired();
            });
        }
    }
}
