using zendeDex.Database;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Database;

/// <summary>
/// Safe startup DB upgrades (SQLite ALTER TABLE ADD COLUMN has no IF NOT EXISTS in older versions).
/// </summary>
public static class DatabaseMigrationHelper
{
    public static void EnsureTaxTableUpdatedAtColumn(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            var conn = db.Database.GetDbConnection();
            if (conn.State != System.Data.ConnectionState.Open)
                conn.Open();
            using var pragma = conn.CreateCommand();
            pragma.CommandText = "SELECT COUNT(*) FROM pragma_table_info('TaxTables') WHERE name='UpdatedAt';";
            var n = Convert.ToInt64(pragma.ExecuteScalar());
            if (n > 0)
                return;
            // SQLite refuses a non-constant default in ADD COLUMN, so the column takes a constant
            // default and existing rows are then stamped with the current time.
            db.Database.ExecuteSqlRaw("ALTER TABLE TaxTables ADD COLUMN UpdatedAt TEXT NOT NULL DEFAULT '';");
            // Only rows still holding the '' placeholder are stamped, and datetime('now') writes
            // UTC text such as '2020-01-02 03:04:05'. The ALTER and the UPDATE are separate
            // statements, so if the UPDATE fails after the ALTER succeeds, a later run returns at
            // the count check and does not try the backfill again.
            db.Database.ExecuteSqlRaw("UPDATE TaxTables SET UpdatedAt = datetime('now') WHERE UpdatedAt = '';");
        }
        catch
        {
            // ignore — table may be absent or column exists
        }
    }

    /// <summary>
    /// IF NOT EXISTS matches on the table name alone, so an existing SubmissionHistory with a
    /// different column set is left exactly as it is.
    /// </summary>
    public static void EnsureSubmissionHistoryTable(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS SubmissionHistory (
    Id TEXT NOT NULL CONSTRAINT PK_SubmissionHistory PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    ReturnType TEXT NOT NULL,
    Year INTEGER NOT NULL,
    Period TEXT NULL,
    TrackingId TEXT NOT NULL,
    Timestamp TEXT NOT NULL,
    Success INTEGER NOT NULL,
    AckXml TEXT NOT NULL,
    ZipPath TEXT NOT NULL
);
""");
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Creates or upgrades PaymentHistory, adds the liability adjustments table and its index,
    /// backfills PaymentHistory, and finally creates AccountingEntries. Unlike the column calls,
    /// the direct ExecuteSqlRaw statements share the outer catch. A failure in any of them skips
    /// everything after it: for example, a failed index creation leaves the backfills undone and
    /// AccountingEntries uncreated.
    /// </summary>
    public static void EnsurePaymentHistoryAndAccountingTables(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            // The CREATE lists the columns only up to RawResponse. On a fresh database, the calls
            // for StateCode through PortalName find those columns and return, and the columns from
            // DueDate onward arrive through the same ALTER path that an older table takes.
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS PaymentHistory (
    Id TEXT NOT NULL CONSTRAINT PK_PaymentHistory PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    PaymentType TEXT NOT NULL,
    Amount REAL NOT NULL,
    PaymentDate TEXT NOT NULL,
    TaxPeriod TEXT NOT NULL,
    ConfirmationNumber TEXT NOT NULL,
    StateCode TEXT NULL,
    JurisdictionType TEXT NOT NULL DEFAULT 'Federal',
    Method TEXT NOT NULL DEFAULT 'Electronic',
    CheckNumber TEXT NULL,
    BankAccount TEXT NULL,
    Memo TEXT NULL,
    PortalName TEXT NOT NULL DEFAULT 'EFTPS',
    Status TEXT NOT NULL,
    Timestamp TEXT NOT NULL,
    RawResponse TEXT NULL
);
""");
            // These calls go through EnsureColumnExistsSafe, so one failed ALTER is swallowed and
            // the rest still run. EnsureCompanyCard uses EnsureColumnExists directly, so
            // the first failure there skips every later column and both CREATE TABLE statements.
            EnsureColumnExistsSafe(db, "PaymentHistory", "StateCode", "TEXT NULL");
            // SQLite will not add a NOT NULL column without a non-null default, which is why each
            // NOT NULL column here carries one. Existing rows then read that default, for example
            // JurisdictionType = 'Federal'.
            EnsureColumnExistsSafe(db, "PaymentHistory", "JurisdictionType", "TEXT NOT NULL DEFAULT 'Federal'");
            EnsureColumnExistsSafe(db, "PaymentHistory", "Method", "TEXT NOT NULL DEFAULT 'Electronic'");
            EnsureColumnExistsSafe(db, "PaymentHistory", "CheckNumber", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "BankAccount", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "Memo", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "PortalName", "TEXT NOT NULL DEFAULT 'EFTPS'");
            // Added as nullable here, then filled from Timestamp by the UPDATE further down.
            EnsureColumnExistsSafe(db, "PaymentHistory", "DueDate", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "EmployerName", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExistsSafe(db, "PaymentHistory", "AutoPayEnabled", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExistsSafe(db, "PaymentHistory", "SubmittedUtc", "TEXT NULL");
            // Both spellings of the acknowledgement time are added, and the two UPDATEs below copy
            // values between them.
            EnsureColumnExistsSafe(db, "PaymentHistory", "AcknowledgedUtc", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "AcknowledgementUtc", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "SubmittedByUser", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExistsSafe(db, "PaymentHistory", "SubmittedFromIp", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExistsSafe(db, "PaymentHistory", "ErrorCodesJson", "TEXT NOT NULL DEFAULT '[]'");
            EnsureColumnExistsSafe(db, "PaymentHistory", "ErrorMessagesJson", "TEXT NOT NULL DEFAULT '[]'");
            EnsureColumnExistsSafe(db, "PaymentHistory", "IsPartial", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExistsSafe(db, "PaymentHistory", "RemainingBalanceAfterPayment", "REAL NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "LiabilityPeriodStart", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "LiabilityPeriodEnd", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "GlTransactionBatchId", "TEXT NULL");
            EnsureColumnExistsSafe(db, "PaymentHistory", "ReconciliationCategory", "TEXT NULL");
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS PayrollLiabilityAdjustments (
    Id TEXT NOT NULL CONSTRAINT PK_PayrollLiabilityAdjustments PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    LiabilityId TEXT NOT NULL,
    AdjustmentAmount REAL NOT NULL,
    Reason TEXT NOT NULL,
    GlTransactionBatchId TEXT NULL,
    CreatedUtc TEXT NOT NULL,
    CreatedBy TEXT NOT NULL
);
""");
            // The composite index serves lookups by company and liability. Because CompanyId is
            // its leading column, it also serves filters on CompanyId alone.
            db.Database.ExecuteSqlRaw("""
CREATE INDEX IF NOT EXISTS IX_PayrollLiabilityAdjustments_Company_Liability
ON PayrollLiabilityAdjustments (CompanyId, LiabilityId);
""");
            // The copy runs in both directions, so a row written with either column set ends up
            // with both. A row with only AcknowledgementUtc gets it copied into AcknowledgedUtc,
            // and the next statement then finds nothing to change for that row. Only nulls are
            // filled, so a row where both are set to different values keeps both.
            db.Database.ExecuteSqlRaw("""
UPDATE PaymentHistory
SET AcknowledgedUtc = AcknowledgementUtc
WHERE AcknowledgedUtc IS NULL
  AND AcknowledgementUtc IS NOT NULL;
""");
            db.Database.ExecuteSqlRaw("""
UPDATE PaymentHistory
SET AcknowledgementUtc = AcknowledgedUtc
WHERE AcknowledgementUtc IS NULL
  AND AcknowledgedUtc IS NOT NULL;
""");
            // Every row with a null DueDate takes its Timestamp value. Because this runs on every
            // call, rows inserted later with a null DueDate are filled on the next run as well.
            db.Database.ExecuteSqlRaw("""
UPDATE PaymentHistory
SET DueDate = Timestamp
WHERE DueDate IS NULL;
""");
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS AccountingEntries (
    Id TEXT NOT NULL CONSTRAINT PK_AccountingEntries PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    EntryDate TEXT NOT NULL,
    EntryType TEXT NOT NULL,
    Amount REAL NOT NULL,
    Description TEXT NOT NULL,
    ReferenceNumber TEXT NULL,
    CreatedAt TEXT NOT NULL
);
""");
        }
        catch
        {
            // ignore — best-effort upgrade
        }
    }

    /// <summary>
    /// Called only from the PaymentHistory upgrade. It discards any exception from the column check
    /// or the ALTER, for example a rejected definition, so the caller moves on to the next column.
    /// </summary>
    private static void EnsureColumnExistsSafe(AppDbContext db, string table, string column, string definition)
    {
        try
        {
            EnsureColumnExists(db, table, column, definition);
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// The key column is AlertId, not Id. DueDate, DismissedAt and the two Related ids are the only
    /// nullable columns, so every insert must supply the rest.
    /// </summary>
    public static void EnsureReminderAlertsTable(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS ReminderAlerts (
    AlertId TEXT NOT NULL CONSTRAINT PK_ReminderAlerts PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    Title TEXT NOT NULL,
    Message TEXT NOT NULL,
    Jurisdiction TEXT NOT NULL,
    DueDate TEXT NULL,
    Severity TEXT NOT NULL,
    CreatedAt TEXT NOT NULL,
    DismissedAt TEXT NULL,
    RelatedLiabilityId TEXT NULL,
    RelatedPaymentId TEXT NULL,
    AlertType TEXT NOT NULL
);
""");
        }
        catch
        {
            // best-effort upgrade
        }
    }
    /// <summary>
    /// Holds one row per recorded score. Score is an INTEGER, and Timestamp is stored as text like
    /// the other time columns here.
    /// </summary>
    public static void EnsureComplianceScoreHistoryTable(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS ComplianceScoreHistory (
    Id TEXT NOT NULL CONSTRAINT PK_ComplianceScoreHistory PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    Score INTEGER NOT NULL,
    Timestamp TEXT NOT NULL
);
""");
        }
        catch
        {
            // best-effort upgrade
        }
    }
    /// <summary>
    /// AmountFiled is a REAL, and RawResponse is the only nullable column, so every insert must
    /// supply a status and a confirmation number.
    /// </summary>
    public static void EnsureStateFilingHistoryTable(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS StateFilingHistory (
    Id TEXT NOT NULL CONSTRAINT PK_StateFilingHistory PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    StateCode TEXT NOT NULL,
    FilingType TEXT NOT NULL,
    Period TEXT NOT NULL,
    AmountFiled REAL NOT NULL,
    ConfirmationNumber TEXT NOT NULL,
    Timestamp TEXT NOT NULL,
    Status TEXT NOT NULL,
    RawResponse TEXT NULL
);
""");
        }
        catch
        {
            // best-effort upgrade
        }
    }

    /// <summary>
    /// Errors, GeneratedDocuments and GeneratedFiles are NOT NULL with no default, so each insert
    /// must supply them, even as empty text. CompletedAt stays null until something sets it.
    /// </summary>
    public static void EnsureYearEndJobsTable(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS YearEndJobs (
    JobId TEXT NOT NULL CONSTRAINT PK_YearEndJobs PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    Year INTEGER NOT NULL,
    Status TEXT NOT NULL,
    StartedAt TEXT NOT NULL,
    CompletedAt TEXT NULL,
    Errors TEXT NOT NULL,
    GeneratedDocuments TEXT NOT NULL,
    GeneratedFiles TEXT NOT NULL
);
""");
        }
        catch
        {
            // best-effort upgrade
        }
    }
    /// <summary>
    /// Creates a context and disposes it around the context overload, for callers that have no
    /// context of their own.
    /// </summary>
    public static void EnsureCompanyCard(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        EnsureCompanyCard(db);
    }

    /// <summary>
    /// Adds every Companies column, then creates CompanyDocuments and CompanyAuditLogs. The caller
    /// owns db and this method does not dispose it. ColumnExists opens the context's connection and
    /// leaves it open, so the connection stays open for the caller's later use of db until db is
    /// disposed.
    /// </summary>
    public static void EnsureCompanyCard(AppDbContext db)
    {
        try
        {
            // With DEFAULT '', existing companies get an empty legal name rather than null, which
            // meets the NOT NULL constraint.
            EnsureColumnExists(db, "Companies", "LegalName", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "Companies", "DBAName", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "LegalEntityType", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "BusinessType", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "BusinessCategory", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "NAICSCode", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "Website", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OwnerPrincipalName", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OwnerPrincipalTitle", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OwnerPrincipalEmail", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OwnerPrincipalPhone", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OwnerPrincipalHomeAddress", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OwnerPrincipalDateOfBirth", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OwnerPrincipalSsnEncrypted", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "AvatarImagePath", "TEXT NULL");
            // Existing rows take the default value 1 when this column is added.
            EnsureColumnExists(db, "Companies", "IsActive", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "FederalEIN", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "StateWithholdingAccount", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "SUTAAccount", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "SUTAState", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "SUTARate", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Companies", "DepositFrequency", "TEXT NOT NULL DEFAULT 'Monthly'");
            EnsureColumnExists(db, "Companies", "FilingFrequency", "TEXT NOT NULL DEFAULT 'Quarterly'");
            EnsureColumnExists(db, "Companies", "FirstPayrollYear", "INTEGER NULL");
            EnsureColumnExists(db, "Companies", "FirstPayrollDate", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "PaySchedule", "TEXT NOT NULL DEFAULT 'Biweekly'");
            EnsureColumnExists(db, "Companies", "AutoCreateDraftOnRunDate", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "DefaultPayType", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "DefaultOvertimeRules", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "PTOAccrualMethod", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "SickAccrualMethod", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "RequirePayrollApprovalBeforeFinalize", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "FederalIncomeTaxCarryforwardSpreadPays", "INTEGER NOT NULL DEFAULT 4");
            EnsureColumnExists(db, "Companies", "BankName", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "RoutingNumberEncrypted", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "AccountNumberEncrypted", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "AccountType", "TEXT NOT NULL DEFAULT 'Checking'");
            EnsureColumnExists(db, "Companies", "UsedForPayroll", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "UsedForTaxPayments", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "AutoPayEnabled", "INTEGER NOT NULL DEFAULT 0");
            // The three list columns default to the text '[]', so existing rows hold an empty JSON
            // array instead of null.
            EnsureColumnExists(db, "Companies", "StoreList", "TEXT NOT NULL DEFAULT '[]'");
            EnsureColumnExists(db, "Companies", "EnabledTaxFieldKeys", "TEXT NOT NULL DEFAULT '[]'");
            EnsureColumnExists(db, "Companies", "EnabledPayrollFieldKeys", "TEXT NOT NULL DEFAULT '[]'");
            EnsureColumnExists(db, "Companies", "DefaultStore", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "TimeTrackingSettings", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "PortalEnabled", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Companies", "PortalCompanyId", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "Form8655Status", "TEXT NOT NULL DEFAULT 'NotStarted'");
            EnsureColumnExists(db, "Companies", "Form8655ReferenceNumber", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "Form8655SignedAtUtc", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "Form8655ApprovedAtUtc", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "OriginatingDFI", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "CompanyIdentification", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "CompanyEntryDescription", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "CompanyDiscretionaryData", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "DirectDepositEnabled", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Companies", "CheckSignatureImageEncrypted", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "CheckSignatureScalePercent", "INTEGER NOT NULL DEFAULT 100");
            EnsureColumnExists(db, "Companies", "CheckFaceFontScalePercent", "INTEGER NOT NULL DEFAULT 100");
            EnsureColumnExists(db, "Companies", "RequirePasswordForSignaturePrint", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Companies", "CheckTemplateName", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "CheckThreeUpPreprintLayout", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Companies", "CheckPaperSize", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "StubShowHours", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "StubShowRate", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "StubShowYtd", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "StubShowTaxes", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "StubShowDeductions", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "StubShowPoweredByLabel", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Companies", "StubShowCheckNumber", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Companies", "StubEmployerMessage", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "StubDefaultProfile", "TEXT NOT NULL DEFAULT 'EmployeeCopy'");
            EnsureColumnExists(db, "Companies", "StubLockProfileAcrossRuns", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Companies", "PasscodeHash", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "PasscodeSalt", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "PasscodeLastUpdated", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "RequirePasscodeOnOpen", "INTEGER NOT NULL DEFAULT 0");

            // Neither table declares an index or a foreign key to Companies. CompanyId is plain
            // TEXT, so nothing at the database level ties these rows to an existing company.
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS CompanyDocuments (
    Id TEXT NOT NULL CONSTRAINT PK_CompanyDocuments PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    DocumentType TEXT NOT NULL,
    FileName TEXT NOT NULL,
    FilePath TEXT NOT NULL,
    UploadedAt TEXT NOT NULL,
    UploadedBy TEXT NOT NULL
);
""");
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS CompanyAuditLogs (
    Id TEXT NOT NULL CONSTRAINT PK_CompanyAuditLogs PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    Timestamp TEXT NOT NULL,
    Action TEXT NOT NULL,
    ChangedBy TEXT NOT NULL,
    Details TEXT NOT NULL
);
""");
        }
        catch
        {
            // best-effort upgrade — never crash startup
        }
    }
    /// <summary>
    /// Creates the two journal tables in order. If AccountMappings fails, PayrollExportHistory is
    /// not attempted because both share one catch.
    /// </summary>
    public static void EnsurePayrollJournal(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS AccountMappings (
    Id TEXT NOT NULL CONSTRAINT PK_AccountMappings PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    ComponentKey TEXT NOT NULL,
    AccountCode TEXT NOT NULL,
    AccountName TEXT NOT NULL,
    ExternalCode TEXT NULL,
    UpdatedAt TEXT NOT NULL,
    UpdatedBy TEXT NOT NULL
);
""");
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS PayrollExportHistory (
    Id TEXT NOT NULL CONSTRAINT PK_PayrollExportHistory PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    PayrollBatchId TEXT NOT NULL,
    ExportFormat TEXT NOT NULL,
    FilePath TEXT NOT NULL,
    ExportedAt TEXT NOT NULL,
    ExportedBy TEXT NOT NULL,
    EntryCount INTEGER NOT NULL
);
""");
        }
        catch
        {
            // best-effort upgrade
        }
    }

    /// <summary>
    /// Uses two separate try blocks, so the CompanyName step runs even if the CREATE fails. When
    /// BackupMetadata already exists without CompanyName, the CREATE does nothing and the second
    /// block adds the column. On a fresh database the column already exists, and the second block
    /// returns at the ColumnExists check.
    /// </summary>
    public static void EnsureBackupMetadata(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS BackupMetadata (
    BackupId TEXT NOT NULL CONSTRAINT PK_BackupMetadata PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    CompanyName TEXT NULL,
    CreatedAt TEXT NOT NULL,
    CreatedBy TEXT NOT NULL,
    BackupType TEXT NOT NULL,
    FileSize INTEGER NOT NULL,
    Version TEXT NOT NULL,
    Notes TEXT NULL
);
""");
        }
        catch
        {
        }
        try
        {
            EnsureColumnExists(db, "BackupMetadata", "CompanyName", "TEXT NULL");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unlike most tables created here, RecoveryLogs has no CompanyId column, so its rows are not
    /// scoped to a company. Repaired and BackupUsed are INTEGER columns with no default.
    /// </summary>
    public static void EnsureRecoveryLogs(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS RecoveryLogs (
    LogId TEXT NOT NULL CONSTRAINT PK_RecoveryLogs PRIMARY KEY,
    Timestamp TEXT NOT NULL,
    Action TEXT NOT NULL,
    Severity TEXT NOT NULL,
    Details TEXT NOT NULL,
    Repaired INTEGER NOT NULL,
    BackupUsed INTEGER NOT NULL
);
""");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Creates Snapshots and an index on CompanyId then CreatedAtUtc, which suits listing one
    /// company's snapshots by time. CreatedAtUtc is TEXT, so the index orders by string comparison,
    /// which matches time order only for fixed-width sortable formats such as ISO 8601.
    /// </summary>
    public static void EnsureVersioningSnapshots(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS Snapshots (
    SnapshotId TEXT NOT NULL CONSTRAINT PK_Snapshots PRIMARY KEY,
    CompanyId TEXT NOT NULL,
    CreatedAtUtc TEXT NOT NULL,
    CreatedByUserId TEXT NOT NULL,
    SnapshotType TEXT NOT NULL,
    TargetEntityName TEXT NULL,
    TargetEntityId TEXT NULL,
    Description TEXT NOT NULL,
    PayloadJson TEXT NOT NULL,
    VersionTag TEXT NULL
);
""");
            db.Database.ExecuteSqlRaw("""
CREATE INDEX IF NOT EXISTS IX_Snapshots_Company_CreatedAt
ON Snapshots(CompanyId, CreatedAtUtc);
""");
        }
        catch
        {
            // best-effort upgrade, do not crash startup
        }
    }

    /// <summary>
    /// Creates EFileTransmissionRecords and an index on CreatedUtc descending. If the CREATE TABLE
    /// throws, the index statement is skipped.
    /// </summary>
    public static void EnsureEFileTransmissionOutbox(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS EFileTransmissionRecords (
    Id TEXT NOT NULL CONSTRAINT PK_EFileTransmissionRecords PRIMARY KEY,
    PackageId TEXT NOT NULL,
    FormType TEXT NOT NULL,
    Period TEXT NOT NULL,
    EmployerName TEXT NOT NULL,
    EmployerEIN TEXT NOT NULL,
    Jurisdiction TEXT NOT NULL,
    CreatedUtc TEXT NOT NULL,
    Status TEXT NOT NULL,
    PackagePath TEXT NOT NULL
);
""");
            db.Database.ExecuteSqlRaw("""
CREATE INDEX IF NOT EXISTS IX_EFileTransmissionRecords_CreatedUtc
ON EFileTransmissionRecords(CreatedUtc DESC);
""");
        }
        catch
        {
            // best-effort upgrade, do not crash startup
        }
    }
    /// <summary>
    /// Creates a context and disposes it around the context overload.
    /// </summary>
    public static void EnsureMarylandLocalTax(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        EnsureMarylandLocalTax(db);
    }

    /// <summary>
    /// The rename repair runs before EnsureColumnExists. When only the misspelled column exists,
    /// the repair adds LocalTaxJurisdictionCode and copies values, and the EnsureColumnExists call
    /// then finds the column and returns. When there is no misspelled column, the repair returns at
    /// once and EnsureColumnExists adds the column empty. The misspelled column is never dropped.
    /// </summary>
    public static void EnsureMarylandLocalTax(AppDbContext db)
    {
        try
        {
            RepairLocalTaxJurisdictionTypoColumn(db, "Companies");
            EnsureColumnExists(db, "Companies", "LocalTaxJurisdictionCode", "TEXT NULL");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Creates a context and disposes it around the context overload.
    /// </summary>
    public static void EnsureWorkersCompCompanyPolicy(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        EnsureWorkersCompCompanyPolicy(db);
    }

    /// <summary>
    /// Adds five nullable Companies columns in order. They share one catch, so the first failure
    /// leaves the later columns unadded.
    /// </summary>
    public static void EnsureWorkersCompCompanyPolicy(AppDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Companies", "WorkersCompCarrierName", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "WorkersCompPolicyNumber", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "WorkersCompPolicyEffectiveDate", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "WorkersCompPolicyExpirationDate", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "WorkersCompSubscriberId", "TEXT NULL");
        }
        catch
        {
        }
    }

    /// <summary>
    /// The CREATE already holds every column that the ALTERs below add except AcknowledgementUtc,
    /// so on a fresh database that one column arrives through the ALTER. EnsureColumnExists is
    /// called directly under the single catch, so the first failure skips the later columns, both
    /// UPDATEs and the index.
    /// </summary>
    public static void EnsureEFileSubmissionHistory(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            db.Database.ExecuteSqlRaw("""
CREATE TABLE IF NOT EXISTS EFileSubmissionRecords (
    Id TEXT NOT NULL CONSTRAINT PK_EFileSubmissionRecords PRIMARY KEY,
    PackageId TEXT NOT NULL,
    EnvelopeId TEXT NOT NULL,
    ReturnId TEXT NOT NULL,
    AttemptNumber INTEGER NOT NULL,
    FormType TEXT NOT NULL,
    Period TEXT NOT NULL,
    EmployerName TEXT NOT NULL,
    EmployerEIN TEXT NOT NULL,
    Jurisdiction TEXT NOT NULL,
    SubmittedUtc TEXT NOT NULL,
    AcknowledgedUtc TEXT NULL,
    Status TEXT NOT NULL,
    ErrorCodesJson TEXT NOT NULL,
    ErrorMessagesJson TEXT NOT NULL,
    ErrorFieldsJson TEXT NOT NULL DEFAULT '[]',
    SubmissionReceiptXml TEXT NOT NULL,
    AcknowledgmentXml TEXT NOT NULL,
    AuditTrailJson TEXT NOT NULL DEFAULT '[]',
    PackagePath TEXT NOT NULL,
    IsProduction INTEGER NOT NULL DEFAULT 0,
    ProductionEndpointUrl TEXT NOT NULL DEFAULT '',
    ProductionSubmissionReceiptXml TEXT NOT NULL DEFAULT '',
    ProductionAcknowledgmentXml TEXT NOT NULL DEFAULT '',
    SubmittedByUser TEXT NOT NULL DEFAULT '',
    SubmittedFromIp TEXT NOT NULL DEFAULT ''
);
""");
            EnsureColumnExists(db, "EFileSubmissionRecords", "ErrorFieldsJson", "TEXT NOT NULL DEFAULT '[]'");
            EnsureColumnExists(db, "EFileSubmissionRecords", "AuditTrailJson", "TEXT NOT NULL DEFAULT '[]'");
            EnsureColumnExists(db, "EFileSubmissionRecords", "AcknowledgedUtc", "TEXT NULL");
            EnsureColumnExists(db, "EFileSubmissionRecords", "AcknowledgementUtc", "TEXT NULL");
            EnsureColumnExists(db, "EFileSubmissionRecords", "IsProduction", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "EFileSubmissionRecords", "ProductionEndpointUrl", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "EFileSubmissionRecords", "ProductionSubmissionReceiptXml", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "EFileSubmissionRecords", "ProductionAcknowledgmentXml", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "EFileSubmissionRecords", "SubmittedByUser", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "EFileSubmissionRecords", "SubmittedFromIp", "TEXT NOT NULL DEFAULT ''");
            // Uses the same two-way null-filling copy as PaymentHistory. A row with only
            // AcknowledgedUtc set gets it copied into AcknowledgementUtc by the second statement.
            db.Database.ExecuteSqlRaw("""
UPDATE EFileSubmissionRecords
SET AcknowledgedUtc = AcknowledgementUtc
WHERE AcknowledgedUtc IS NULL
  AND AcknowledgementUtc IS NOT NULL;
""");
            db.Database.ExecuteSqlRaw("""
UPDATE EFileSubmissionRecords
SET AcknowledgementUtc = AcknowledgedUtc
WHERE AcknowledgementUtc IS NULL
  AND AcknowledgedUtc IS NOT NULL;
""");
            // The descending index on SubmittedUtc serves newest-first listings, again ordered as
            // text.
            db.Database.ExecuteSqlRaw("""
CREATE INDEX IF NOT EXISTS IX_EFileSubmissionRecords_SubmittedUtc
ON EFileSubmissionRecords(SubmittedUtc DESC);
""");
        }
        catch
        {
            // best-effort upgrade, do not crash startup
        }
    }

    /// <summary>
    /// Takes only a factory, unlike the Companies steps that also have a context overload. All
    /// three columns are nullable, so existing companies read null.
    /// </summary>
    public static void EnsurePayrollAccountStoreScope(IDbContextFactory<AppDbContext> factory)
    {
        using var db = factory.CreateDbContext();
        try
        {
            EnsureColumnExists(db, "Companies", "PayrollAccountStoreId", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "SalonManagementBaseUrl", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "SalonManagementStaffApiKey", "TEXT NULL");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Acts only when the misspelled column exists and the correctly spelled one does not. Once the
    /// correct column exists, later runs return at this check, so the copy happens at most once per
    /// table while that column remains.
    /// </summary>
    private static void RepairLocalTaxJurisdictionTypoColumn(AppDbContext db, string table)
    {
        if (!ColumnExists(db, table, "LocalTaxJurishdictionCode") || ColumnExists(db, table, "LocalTaxJurisdictionCode"))
        {
            return;
        }
        EnsureColumnExists(db, table, "LocalTaxJurisdictionCode", "TEXT NULL");
        // Copies values from the misspelled column into the correctly spelled one only where the
        // new column is null or empty, so a value already set in the new column is kept. The
        // column names are fixed, so only the table name varies; it comes from the caller and is
        // not quoted.
        db.Database.ExecuteSqlRaw($"UPDATE {table} SET LocalTaxJurisdictionCode = LocalTaxJurishdictionCode WHERE LocalTaxJurishdictionCode IS NOT NULL AND (LocalTaxJurisdictionCode IS NULL OR LocalTaxJurisdictionCode = '');");
    }

    private static bool ColumnExists(AppDbContext db, string table, string column)
    {
        var conn = db.Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open)
        {
            conn.Open();
        }
        using var pragma = conn.CreateCommand();
        pragma.CommandText = "SELECT COUNT(*) FROM pragma_table_info(@table) WHERE name=@column;";
        var tableParameter = pragma.CreateParameter();
        tableParameter.ParameterName = "@table";
        tableParameter.Value = table;
        pragma.Parameters.Add(tableParameter);
        var columnParameter = pragma.CreateParameter();
        columnParameter.ParameterName = "@column";
        columnParameter.Value = column;
        pragma.Parameters.Add(columnParameter);
        return Convert.ToInt64(pragma.ExecuteScalar()) > 0;
    }

    /// <summary>
    /// Builds the ALTER by string interpolation with no parameters, so definition must be a valid
    /// SQLite column definition; a NOT NULL definition without a default throws to the caller. Each
    /// call is its own statement with no transaction spanning calls, so columns added before a
    /// failure stay in place.
    /// </summary>
    private static void EnsureColumnExists(AppDbContext db, string table, string column, string definition)
    {
        if (ColumnExists(db, table, column))
        {
            return;
        }
        db.Database.ExecuteSqlRaw($"ALTER TABLE {table} ADD COLUMN {column} {definition};");
    }
}
