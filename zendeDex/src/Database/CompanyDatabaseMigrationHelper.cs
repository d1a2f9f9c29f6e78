using zendeDex.Services;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Database;

/// <summary>
/// Static and stateless apart from two column-name constants; every method takes the
/// CompanyDbContext and works through db.Database, so each call acts on whatever SQLite database
/// that context is connected to.
/// </summary>
public static class CompanyDatabaseMigrationHelper
{
    /// <summary>
    /// Target column name, used only in the UPDATE text of RepairLocalTaxJurisdictionTypoColumn;
    /// that method's ColumnExists checks repeat the same name as string literals, so renaming it
    /// means changing both places.
    /// </summary>
    private const string LocalTaxJurisdictionCodeColumn = "LocalTaxJurisdictionCode";
    /// <summary>
    /// Source column name, one letter different from the constant above; the repair copies its
    /// values into LocalTaxJurisdictionCode and leaves this column in the table.
    /// </summary>
    private const string LocalTaxJurishdictionCodeColumn = "LocalTaxJurishdictionCode";

    public static void EnsurePaycheckStateWithholdingColumn(CompanyDbContext db)
    {
        try
        {
            var cn = db.Database.GetDbConnection();
            // A raw ADO.NET command needs an open connection, whereas EF opens and closes a closed
            // connection around each of its own calls; this opens it explicitly and leaves it open
            // for the rest of the work on this context.
            if (cn.State != System.Data.ConnectionState.Open)
            {
                cn.Open();
            }

            using var cmd = cn.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('Paychecks') WHERE name='StateWithholding';";
            var exists = Convert.ToInt64(cmd.ExecuteScalar()) != 0;
            if (exists)
            {
                return;
            }

            // SQLite accepts ADD COLUMN with NOT NULL only when a non-null DEFAULT is given; rows
            // that already exist read 0 in the new column.
            db.Database.ExecuteSqlRaw(
                "ALTER TABLE Paychecks ADD COLUMN StateWithholding REAL NOT NULL DEFAULT 0;");
        }
        catch
        {
            // Ignore migration ensure failures in legacy environments.
        }
    }

    /// <summary>
    /// Creates Vendors and then Vendor1099Payments, each only when sqlite_master has no table of
    /// that name.
    /// </summary>
    public static void EnsureVendor1099Tables(CompanyDbContext db)
    {
        try
        {
            var cn = db.Database.GetDbConnection();
            if (cn.State != System.Data.ConnectionState.Open)
            {
                cn.Open();
            }

            using (var cmdVendors = cn.CreateCommand())
            {
                cmdVendors.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Vendors';";
                // A count of 0 means no table named Vendors; an existing Vendors table keeps
                // whatever columns it has, and the later columns come from EnsurePortalColumns and
                // EnsureVendorExtendedColumns.
                if (Convert.ToInt64(cmdVendors.ExecuteScalar()) == 0)
                {
                    db.Database.ExecuteSqlRaw(@"CREATE TABLE Vendors (
  Id TEXT NOT NULL PRIMARY KEY,
  Name TEXT NOT NULL,
  Tin TEXT NOT NULL,
  Address TEXT NOT NULL,
  StateIdNumber TEXT NULL
);");
                }
            }

            using (var cmdPay = cn.CreateCommand())
            {
                cmdPay.CommandText =
                    "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Vendor1099Payments';";
                // A count above 0 returns early; because this is the last step, the return only
                // skips the CREATE below.
                if (Convert.ToInt64(cmdPay.ExecuteScalar()) != 0)
                {
                    return;
                }

                // With SQLite foreign-key enforcement on for the connection, deleting a vendor
                // cascades to its payments; SQLite accepts the REFERENCES clause at creation time
                // whether or not Vendors exists.
                db.Database.ExecuteSqlRaw(@"CREATE TABLE Vendor1099Payments (
  Id TEXT NOT NULL PRIMARY KEY,
  VendorId TEXT NOT NULL,
  PayDate TEXT NOT NULL,
  NonEmployeeCompensation REAL NOT NULL,
  Rent REAL NOT NULL,
  Royalties REAL NOT NULL,
  OtherIncome REAL NOT NULL,
  FederalWithholding REAL NOT NULL,
  StateWages REAL NOT NULL,
  StateTax REAL NOT NULL,
  FOREIGN KEY (VendorId) REFERENCES Vendors (Id) ON DELETE CASCADE
);");
            }
        }
        catch
        {
            // Ignore migration ensure failures in legacy environments.
        }
    }

    /// <summary>
    /// Adds the same three portal columns to Employees and to Vendors. Vendors comes from
    /// EnsureVendor1099Tables; if it is absent, the Employees columns stay added and the first
    /// Vendors ALTER throws, so the other two Vendors columns are not added.
    /// </summary>
    public static void EnsurePortalColumns(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Employees", "PortalUserId", "TEXT NULL");
            // NOT NULL columns carry a DEFAULT so ADD COLUMN works on a table that already has
            // rows; existing employees start as 'Pending'.
            EnsureColumnExists(db, "Employees", "PortalInviteStatus", "TEXT NOT NULL DEFAULT 'Pending'");
            EnsureColumnExists(db, "Employees", "LastPortalAccess", "TEXT NULL");

            EnsureColumnExists(db, "Vendors", "PortalUserId", "TEXT NULL");
            EnsureColumnExists(db, "Vendors", "PortalInviteStatus", "TEXT NOT NULL DEFAULT 'Pending'");
            EnsureColumnExists(db, "Vendors", "LastPortalAccess", "TEXT NULL");
        }
        catch
        {
            // Ignore if columns already exist or DB alteration is restricted.
        }
    }

    /// <summary>
    /// Widens Employees with profile, pay and document columns, then creates six tables keyed to
    /// employees. Any failing step ends the method there, so if Employees does not exist its first
    /// ALTER throws and none of the tables below is created.
    /// </summary>
    public static void EnsureEmployeeProfile(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Employees", "FirstName", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "Employees", "LastName", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "Employees", "MiddleInitial", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "SsnEncrypted", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "Dob", "TEXT NULL");
            // IsActive defaults to 1, so rows that existed before the column was added count as
            // active; EnsureEmployeeStatus later derives Status from this value.
            EnsureColumnExists(db, "Employees", "IsActive", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumnExists(db, "Employees", "HireDate", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "TerminationDate", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "JobTitle", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "Department", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "EmploymentType", "TEXT NOT NULL DEFAULT 'FullTime'");
            EnsureColumnExists(db, "Employees", "PayRate", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Employees", "OvertimeRate", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Employees", "DirectDepositEnabled", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Employees", "BankRoutingEncrypted", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "BankAccountEncrypted", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "W9OnFile", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Employees", "W9DocumentPath", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "W9LastUpdated", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "AvatarImagePath", "TEXT NULL");

            // EmployeeId is the primary key, so each employee has at most one tax setup row; the
            // cascade removes it with the employee when foreign keys are enforced.
            EnsureTableExists(db, "EmployeeTaxSetups", @"CREATE TABLE EmployeeTaxSetups (
  EmployeeId TEXT NOT NULL PRIMARY KEY,
  FilingStatus TEXT NOT NULL,
  MultipleJobsCheckbox INTEGER NOT NULL DEFAULT 0,
  DependentsAmount REAL NOT NULL DEFAULT 0,
  OtherIncome REAL NOT NULL DEFAULT 0,
  Deductions REAL NOT NULL DEFAULT 0,
  ExtraWithholding REAL NOT NULL DEFAULT 0,
  Exempt INTEGER NOT NULL DEFAULT 0,
  W4OnFile INTEGER NOT NULL DEFAULT 0,
  W4DocumentPath TEXT NULL,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");

            // Also one row per employee. Accrued, taken and remaining are separate columns that
            // each default to 0, so the schema enforces no arithmetic relation between them.
            EnsureTableExists(db, "EmployeeLeaveBalances", @"CREATE TABLE EmployeeLeaveBalances (
  EmployeeId TEXT NOT NULL PRIMARY KEY,
  PTOAccrued REAL NOT NULL DEFAULT 0,
  PTOTaken REAL NOT NULL DEFAULT 0,
  PTORemaining REAL NOT NULL DEFAULT 0,
  SickAccrued REAL NOT NULL DEFAULT 0,
  SickTaken REAL NOT NULL DEFAULT 0,
  SickRemaining REAL NOT NULL DEFAULT 0,
  AccrualMethod TEXT NOT NULL DEFAULT 'PerPayPeriod',
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");

            // Keyed by NoteId rather than EmployeeId, so one employee can have any number of
            // notes.
            EnsureTableExists(db, "EmployeePerformanceNotes", @"CREATE TABLE EmployeePerformanceNotes (
  NoteId TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  Date TEXT NOT NULL,
  EnteredBy TEXT NOT NULL,
  Category TEXT NOT NULL,
  NoteText TEXT NOT NULL,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");

            EnsureTableExists(db, "EmployeeDocuments", @"CREATE TABLE EmployeeDocuments (
  Id TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  DocumentType TEXT NOT NULL,
  FileName TEXT NOT NULL,
  FilePath TEXT NOT NULL,
  UploadedAt TEXT NOT NULL,
  UploadedBy TEXT NOT NULL,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");

            EnsureTableExists(db, "EmployeeAuditLogs", @"CREATE TABLE EmployeeAuditLogs (
  Id TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  Timestamp TEXT NOT NULL,
  Action TEXT NOT NULL,
  ChangedBy TEXT NOT NULL,
  Details TEXT NOT NULL,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");

            // IsPrimary is a plain integer flag; nothing in the schema limits an employee to a
            // single primary contact.
            EnsureTableExists(db, "EmployeeEmergencyContacts", @"CREATE TABLE EmployeeEmergencyContacts (
  Id TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  Name TEXT NOT NULL,
  Relationship TEXT NOT NULL,
  Phone TEXT NOT NULL,
  IsPrimary INTEGER NOT NULL DEFAULT 0,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates the time-entry and settings tables, then seeds one settings row. ClockIn, CreatedAt
    /// and UpdatedAt on TimeEntries are NOT NULL without defaults, so every insert must supply
    /// them.
    /// </summary>
    public static void EnsureTimeTracking(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "TimeEntries", @"CREATE TABLE TimeEntries (
  EntryId TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  StoreId TEXT NOT NULL,
  ClockIn TEXT NOT NULL,
  ClockOut TEXT NULL,
  BreakMinutes INTEGER NOT NULL DEFAULT 0,
  LunchMinutes INTEGER NOT NULL DEFAULT 0,
  RegularHours REAL NOT NULL DEFAULT 0,
  OvertimeHours REAL NOT NULL DEFAULT 0,
  Notes TEXT NULL,
  Status TEXT NOT NULL DEFAULT 'Pending',
  ApprovedBy TEXT NULL,
  ApprovedAt TEXT NULL,
  EntryType TEXT NOT NULL DEFAULT 'Work',
  IsBreakPaid INTEGER NOT NULL DEFAULT 1,
  AutoDeductBreak INTEGER NOT NULL DEFAULT 0,
  AutoDeductLunch INTEGER NOT NULL DEFAULT 1,
  IsSynced INTEGER NOT NULL DEFAULT 1,
  CreatedAt TEXT NOT NULL,
  UpdatedAt TEXT NOT NULL,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");

            EnsureTableExists(db, "TimeTrackingSettings", @"CREATE TABLE TimeTrackingSettings (
  Id TEXT NOT NULL PRIMARY KEY,
  BreakPaidByDefault INTEGER NOT NULL DEFAULT 1,
  AutoDeductBreak INTEGER NOT NULL DEFAULT 0,
  AutoDeductLunch INTEGER NOT NULL DEFAULT 1,
  EnableDailyOvertime INTEGER NOT NULL DEFAULT 0,
  DailyOvertimeThresholdHours REAL NOT NULL DEFAULT 8,
  EnableDoubleTime INTEGER NOT NULL DEFAULT 0,
  DoubleTimeThresholdHours REAL NOT NULL DEFAULT 12
);");

            // Runs on every call. After the first call the fixed Id collides with the primary key,
            // so OR IGNORE skips the row, the table keeps one seed row, and later edits to that
            // row are not overwritten. The inserted values equal the column defaults above, e.g. 8
            // and 12 for the two thresholds.
            db.Database.ExecuteSqlRaw(@"INSERT OR IGNORE INTO TimeTrackingSettings (
    Id, BreakPaidByDefault, AutoDeductBreak, AutoDeductLunch,
    EnableDailyOvertime, DailyOvertimeThresholdHours, EnableDoubleTime, DoubleTimeThresholdHours
) VALUES (
    '00000000-0000-0000-0000-000000000042', 1, 0, 1, 0, 8, 0, 12
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// The later steps that add PayrollBatches columns depend on this table being created here
    /// first.
    /// </summary>
    public static void EnsurePayrollBatches(CompanyDbContext db)
    {
        try
        {
            // Paychecks must already exist. If it does not, this first ALTER throws and
            // PayrollBatches is never created, which then makes the PayrollBatches ALTERs in
            // EnsureDirectDeposit, EnsurePayrollCorrections, EnsurePayrollFinance,
            // EnsurePayrollApproval and EnsureProviderPlatformAchColumns fail as well.
            EnsureColumnExists(db, "Paychecks", "LocalWithholding", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "AdditionalDeductions", "REAL NOT NULL DEFAULT 0");
            // Nullable and without a foreign key, so paychecks that existed before batches hold
            // NULL here.
            EnsureColumnExists(db, "Paychecks", "PayrollBatchId", "TEXT NULL");
            EnsureColumnExists(db, "Paychecks", "IsDirectDeposit", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "CheckNumber", "INTEGER NULL");
            EnsureColumnExists(db, "Paychecks", "IsVoid", "INTEGER NOT NULL DEFAULT 0");

            // Employees is a single TEXT column on the batch rather than a link table, so the
            // schema does not tie batch members to rows in Employees.
            EnsureTableExists(db, "PayrollBatches", @"CREATE TABLE PayrollBatches (
  BatchId TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  PayPeriodStart TEXT NOT NULL,
  PayPeriodEnd TEXT NOT NULL,
  PayDate TEXT NOT NULL,
  Employees TEXT NOT NULL,
  TotalGross REAL NOT NULL,
  TotalNet REAL NOT NULL,
  TotalTaxes REAL NOT NULL,
  Status TEXT NOT NULL,
  CreatedAt TEXT NOT NULL,
  FinalizedAt TEXT NULL
);");

            // Neither history table declares foreign keys. CheckId and PaycheckId are the primary
            // keys, so each check or paycheck has at most one history row; a reprint can change
            // that row, for example its ReprintedAt, but cannot add a second one.
            EnsureTableExists(db, "PrintedCheckHistories", @"CREATE TABLE PrintedCheckHistories (
  CheckId TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  PayrollBatchId TEXT NOT NULL,
  CheckNumber INTEGER NOT NULL,
  PrintedAt TEXT NOT NULL,
  ReprintedAt TEXT NULL,
  VoidStatus INTEGER NOT NULL DEFAULT 0
);");

            EnsureTableExists(db, "PrintedPayStubHistories", @"CREATE TABLE PrintedPayStubHistories (
  PaycheckId TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  PayrollBatchId TEXT NOT NULL,
  PayDate TEXT NOT NULL,
  PrintedAt TEXT NOT NULL,
  ReprintedAt TEXT NULL,
  PrintLayout TEXT NOT NULL DEFAULT 'Single'
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds NACHA tracking columns to PayrollBatches and creates DirectDepositAccounts. EmployeeId
    /// is not the primary key of that table, so one employee can hold several accounts.
    /// </summary>
    public static void EnsureDirectDeposit(CompanyDbContext db)
    {
        try
        {
            // Needs PayrollBatches from EnsurePayrollBatches. If that table is absent, the first
            // ALTER throws and the DirectDepositAccounts table is not created either.
            EnsureColumnExists(db, "PayrollBatches", "NachaFilePath", "TEXT NULL");
            // These columns are added one by one; if one ALTER fails, the columns before it stay
            // and the ones after it wait for the next call.
            EnsureColumnExists(db, "PayrollBatches", "NachaGeneratedAt", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "NachaSentAt", "TEXT NULL");
            // NOT NULL with DEFAULT 0, so batches that existed before this column read a direct
            // deposit total of 0.
            EnsureColumnExists(db, "PayrollBatches", "DirectDepositTotal", "REAL NOT NULL DEFAULT 0");

            EnsureTableExists(db, "DirectDepositAccounts", @"CREATE TABLE DirectDepositAccounts (
  Id TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  BankName TEXT NOT NULL,
  RoutingNumberEncrypted TEXT NOT NULL,
  AccountNumberEncrypted TEXT NOT NULL,
  AccountType TEXT NOT NULL,
  DepositType TEXT NOT NULL,
  DepositValue REAL NOT NULL,
  PrenoteStatus TEXT NOT NULL DEFAULT 'Pending',
  LastUpdated TEXT NOT NULL,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Flags paychecks and batches that come from corrections, then creates PayrollCorrections. The
    /// two PayrollBatches ALTERs need EnsurePayrollBatches first; if that table is absent, the
    /// Paychecks columns are added but the method stops before PayrollCorrections exists.
    /// </summary>
    public static void EnsurePayrollCorrections(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Paychecks", "IsCorrection", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "PayrollCorrectionId", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "IsCorrectionBatch", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "PayrollBatches", "CorrectionSourceBatchId", "TEXT NULL");

            // Every Delta and Adjustment column defaults to 0, so a correction row need only set
            // the amounts it changes; Status starts as 'Draft' when omitted.
            EnsureTableExists(db, "PayrollCorrections", @"CREATE TABLE PayrollCorrections (
  CorrectionId TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  OriginalPayrollBatchId TEXT NOT NULL,
  CorrectionType TEXT NOT NULL,
  Description TEXT NOT NULL,
  RegularHoursDelta REAL NOT NULL DEFAULT 0,
  OvertimeHoursDelta REAL NOT NULL DEFAULT 0,
  PtoHoursDelta REAL NOT NULL DEFAULT 0,
  SickHoursDelta REAL NOT NULL DEFAULT 0,
  BonusDelta REAL NOT NULL DEFAULT 0,
  CommissionDelta REAL NOT NULL DEFAULT 0,
  FederalIncomeTaxAdjustment REAL NOT NULL DEFAULT 0,
  FicaAdjustment REAL NOT NULL DEFAULT 0,
  MedicareAdjustment REAL NOT NULL DEFAULT 0,
  StateTaxAdjustment REAL NOT NULL DEFAULT 0,
  NetPayDelta REAL NOT NULL DEFAULT 0,
  CreatedAt TEXT NOT NULL,
  CreatedBy TEXT NOT NULL,
  Status TEXT NOT NULL DEFAULT 'Draft',
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds the per-paycheck garnishment total, then creates orders and their transactions. If
    /// Paychecks is absent the ALTER throws and neither table is created.
    /// </summary>
    public static void EnsureGarnishments(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Paychecks", "GarnishmentWithholding", "REAL NOT NULL DEFAULT 0");

            // MaxWithholdingPercent and Priority both default to 100 when an insert omits them;
            // EndDate is nullable for open-ended orders.
            EnsureTableExists(db, "GarnishmentOrders", @"CREATE TABLE GarnishmentOrders (
  GarnishmentId TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  Type TEXT NOT NULL,
  IssuingAgency TEXT NOT NULL,
  CaseNumber TEXT NOT NULL,
  StartDate TEXT NOT NULL,
  EndDate TEXT NULL,
  OrderAmountType TEXT NOT NULL,
  OrderAmountValue REAL NOT NULL DEFAULT 0,
  MaxWithholdingPercent REAL NOT NULL DEFAULT 100,
  Priority INTEGER NOT NULL DEFAULT 100,
  Frequency TEXT NOT NULL DEFAULT 'PerPaycheck',
  Active INTEGER NOT NULL DEFAULT 1,
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE
);");

            // With foreign keys enforced, deleting an order removes its transactions through the
            // cascade; PayrollBatchId carries no foreign key.
            EnsureTableExists(db, "GarnishmentTransactions", @"CREATE TABLE GarnishmentTransactions (
  TransactionId TEXT NOT NULL PRIMARY KEY,
  GarnishmentId TEXT NOT NULL,
  PayrollBatchId TEXT NOT NULL,
  AmountWithheld REAL NOT NULL DEFAULT 0,
  DisposableEarnings REAL NOT NULL DEFAULT 0,
  Timestamp TEXT NOT NULL,
  RemittanceStatus TEXT NOT NULL DEFAULT 'Pending',
  FOREIGN KEY (GarnishmentId) REFERENCES GarnishmentOrders (GarnishmentId) ON DELETE CASCADE
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds three benefit totals to Paychecks, then creates plans, enrollments and contribution
    /// transactions in the order their foreign keys point: enrollments reference plans, and
    /// transactions reference enrollments.
    /// </summary>
    public static void EnsureBenefits(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Paychecks", "BenefitPreTaxDeductions", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "BenefitPostTaxDeductions", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "EmployerBenefitContributions", "REAL NOT NULL DEFAULT 0");

            // IsPreTax and IsPostTax are separate flags that default to 1 and 0; the schema does
            // not prevent both from being set.
            EnsureTableExists(db, "BenefitPlans", @"CREATE TABLE BenefitPlans (
  BenefitPlanId TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Name TEXT NOT NULL,
  Type TEXT NOT NULL,
  Code TEXT NOT NULL,
  IsPreTax INTEGER NOT NULL DEFAULT 1,
  IsPostTax INTEGER NOT NULL DEFAULT 0,
  EmployeeContributionType TEXT NOT NULL,
  EmployeeContributionValue REAL NOT NULL DEFAULT 0,
  EmployerContributionType TEXT NOT NULL DEFAULT 'None',
  EmployerContributionValue REAL NOT NULL DEFAULT 0,
  AnnualLimitType TEXT NOT NULL DEFAULT 'None',
  AnnualLimitAmount REAL NULL,
  Active INTEGER NOT NULL DEFAULT 1
);");

            // The override columns are nullable, so NULL, meaning no override, is kept distinct
            // from an explicit override of 0.
            EnsureTableExists(db, "EmployeeBenefitEnrollments", @"CREATE TABLE EmployeeBenefitEnrollments (
  EnrollmentId TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  BenefitPlanId TEXT NOT NULL,
  EffectiveDate TEXT NOT NULL,
  EndDate TEXT NULL,
  EmployeeContributionOverrideType TEXT NULL,
  EmployeeContributionOverrideValue REAL NULL,
  EmployerContributionOverrideValue REAL NULL,
  Status TEXT NOT NULL DEFAULT 'Active',
  FOREIGN KEY (EmployeeId) REFERENCES Employees (Id) ON DELETE CASCADE,
  FOREIGN KEY (BenefitPlanId) REFERENCES BenefitPlans (BenefitPlanId) ON DELETE CASCADE
);");

            // With foreign keys enforced, deleting a plan cascades to its enrollments and from
            // there to these transactions.
            EnsureTableExists(db, "BenefitContributionTransactions", @"CREATE TABLE BenefitContributionTransactions (
  TransactionId TEXT NOT NULL PRIMARY KEY,
  EnrollmentId TEXT NOT NULL,
  PayrollBatchId TEXT NOT NULL,
  PayDate TEXT NOT NULL,
  EmployeeContributionAmount REAL NOT NULL DEFAULT 0,
  EmployerContributionAmount REAL NOT NULL DEFAULT 0,
  IsPreTax INTEGER NOT NULL DEFAULT 0,
  IsPostTax INTEGER NOT NULL DEFAULT 0,
  CreatedAt TEXT NOT NULL,
  FOREIGN KEY (EnrollmentId) REFERENCES EmployeeBenefitEnrollments (EnrollmentId) ON DELETE CASCADE
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    public static void EnsureEmployeeStatus(CompanyDbContext db)
    {
        try
        {
            // Measured before the ALTER on the next line. Measured afterwards it would always be
            // false, and a freshly added column would keep the 'Active' default on every row,
            // including inactive ones.
            var statusColumnAdded = !ColumnExists(db, "Employees", "Status");
            EnsureColumnExists(db, "Employees", "Status", "TEXT NOT NULL DEFAULT 'Active'");

            // Rewrites Status from IsActive for rows where Status is null or blank, and for every
            // row when the Status column was just added here. Otherwise rows holding any other
            // value are kept as they are. The statement reads IsActive, so the Employees columns from
            // EnsureEmployeeProfile must already exist, or it throws and is ignored.
            db.Database.ExecuteSqlRaw(@"UPDATE Employees
SET Status = CASE
    WHEN IsActive = 1 THEN 'Active'
    ELSE 'Inactive'
END
WHERE Status IS NULL OR TRIM(Status) = '' OR {0} = 1;", statusColumnAdded ? 1 : 0);
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds onboarding columns to Employees and one to EmployeeTaxSetups, then copies Department
    /// into StoreAssignment where StoreAssignment is blank.
    /// </summary>
    public static void EnsureEmployeeOnboarding(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Employees", "MiddleName", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "SSNLast4", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "AddressStreet", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "AddressCity", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "AddressState", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "AddressZip", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "StoreAssignment", "TEXT NULL");
            EnsureColumnExists(db, "Employees", "DefaultCostCenter", "TEXT NULL");
            // EmployeeTaxSetups comes from EnsureEmployeeProfile. If it is absent this ALTER
            // throws and the backfill below is skipped, while the Employees columns added above
            // stay.
            EnsureColumnExists(db, "EmployeeTaxSetups", "StateTaxStatus", "TEXT NULL");

            // Only fills blanks and never overwrites. Example: StoreAssignment NULL with
            // Department 'Main' becomes 'Main'; StoreAssignment 'North' is left alone; Department
            // of only spaces leaves StoreAssignment blank. A second run changes nothing, because
            // the rows it filled no longer match.
            db.Database.ExecuteSqlRaw(@"UPDATE Employees
SET StoreAssignment = Department
WHERE (StoreAssignment IS NULL OR TRIM(StoreAssignment) = '')
  AND Department IS NOT NULL
  AND TRIM(Department) <> '';");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Needs PayrollBatches from EnsurePayrollBatches; if it is absent, the ALTER throws and the
    /// catch hides it.
    /// </summary>
    public static void EnsurePayrollFinance(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "PayrollBatches", "EmployerPayrollTaxRemittanceDate", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds only a nullable certificate reference, with no foreign key declared.
    /// </summary>
    public static void EnsureWorkersCompEmployeeCert(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Employees", "WorkersCompCertificateId", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Needs Vendors from EnsureVendor1099Tables. IsContractor is NOT NULL with DEFAULT 0, so
    /// existing vendors read as not contractors.
    /// </summary>
    public static void EnsureVendorExtendedColumns(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Vendors", "IsContractor", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Vendors", "Email", "TEXT NULL");
            EnsureColumnExists(db, "Vendors", "Phone", "TEXT NULL");
            EnsureColumnExists(db, "Vendors", "Notes", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds class code references to Employees and Paychecks, then creates the class code table; if
    /// Employees or Paychecks is absent, the method stops before WorkersCompClassCodes is created.
    /// </summary>
    public static void EnsureWorkersComp(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Employees", "WorkersCompClassCodeId", "TEXT NULL");
            EnsureColumnExists(db, "Paychecks", "EmployerWorkersCompPremium", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "WorkersCompClassCodeId", "TEXT NULL");

            // No foreign keys tie the two ClassCodeId columns to this table, and no unique index
            // limits a company to one row per ClassCode; RatePerHundred defaults to 0.
            EnsureTableExists(db, "WorkersCompClassCodes", @"CREATE TABLE WorkersCompClassCodes (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  StateCode TEXT NOT NULL DEFAULT 'NC',
  ClassCode TEXT NOT NULL,
  Description TEXT NOT NULL,
  RatePerHundred REAL NOT NULL DEFAULT 0,
  Active INTEGER NOT NULL DEFAULT 1
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds review, approval and period-lock columns to PayrollBatches. Existing batches read
    /// ApprovalStatus 'NotReviewed' and IsPeriodLocked 0; if PayrollBatches is absent, the first
    /// ALTER throws and none of these columns is added.
    /// </summary>
    public static void EnsurePayrollApproval(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "PayrollBatches", "ApprovalStatus", "TEXT NOT NULL DEFAULT 'NotReviewed'");
            EnsureColumnExists(db, "PayrollBatches", "ReviewedBy", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "ReviewedAt", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "ApprovedBy", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "ApprovedAt", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "IsPeriodLocked", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "PayrollBatches", "PeriodLockedBy", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "PeriodLockedAt", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates one table. FieldPositionsJson, PrinterName and UpdatedAt have no defaults, so every
    /// insert must supply them.
    /// </summary>
    public static void EnsureCheckPrinting(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "CheckLayoutSettings", @"CREATE TABLE CheckLayoutSettings (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  TemplateName TEXT NOT NULL,
  PrinterName TEXT NOT NULL,
  FieldPositionsJson TEXT NOT NULL,
  HorizontalOffset REAL NOT NULL DEFAULT 0,
  VerticalOffset REAL NOT NULL DEFAULT 0,
  UpdatedAt TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Four REAL columns on Paychecks, each defaulting to 0, so older paychecks read 0 in each.
    /// </summary>
    public static void EnsurePayrollTips(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Paychecks", "TipPay", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "TipCash", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "TipCheck", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "PieceWork", "REAL NOT NULL DEFAULT 0");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates IncomeTransactions; EnsureIncomeType alters it and EnsurePerformanceIndexes indexes
    /// it, so this method must run before both.
    /// </summary>
    public static void EnsureIncomeTracker(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "IncomeTransactions", @"CREATE TABLE IncomeTransactions (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  TransactionDate TEXT NOT NULL,
  Store TEXT NOT NULL,
  Category TEXT NOT NULL,
  PaymentMethod TEXT NOT NULL,
  Amount REAL NOT NULL DEFAULT 0,
  ReferenceNumber TEXT NOT NULL DEFAULT '',
  Description TEXT NOT NULL DEFAULT '',
  CreatedAt TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates three expense tables with no foreign keys between them; Vendor and Category on
    /// ExpenseEntries are plain text, not links to ExpenseVendors or ExpenseCategories.
    /// </summary>
    public static void EnsureExpenseTracker(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "ExpenseEntries", @"CREATE TABLE ExpenseEntries (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  ExpenseDate TEXT NOT NULL,
  Vendor TEXT NOT NULL,
  Category TEXT NOT NULL,
  Description TEXT NOT NULL DEFAULT '',
  Amount REAL NOT NULL DEFAULT 0,
  PaymentMethod TEXT NOT NULL,
  StoreLocation TEXT NOT NULL DEFAULT 'Main',
  Notes TEXT NOT NULL DEFAULT '',
  ReceiptPath TEXT NULL,
  IsRecurring INTEGER NOT NULL DEFAULT 0,
  RecurrenceRule TEXT NOT NULL DEFAULT 'None',
  CreatedAt TEXT NOT NULL
);");

            EnsureTableExists(db, "ExpenseCategories", @"CREATE TABLE ExpenseCategories (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Name TEXT NOT NULL,
  CreatedAt TEXT NOT NULL
);");

            EnsureTableExists(db, "ExpenseVendors", @"CREATE TABLE ExpenseVendors (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Name TEXT NOT NULL,
  DefaultCategory TEXT NOT NULL DEFAULT 'General',
  DefaultPaymentMethod TEXT NOT NULL DEFAULT 'Card',
  CreatedAt TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    public static void EnsureIncomeType(CompanyDbContext db)
    {
        try
        {
            // IncomeTransactions comes from EnsureIncomeTracker. If that table is missing,
            // the ALTER throws and IncomeTypes is not created.
            EnsureColumnExists(db, "IncomeTransactions", "IncomeType", "TEXT NOT NULL DEFAULT 'Other Income'");
            EnsureTableExists(db, "IncomeTypes", @"CREATE TABLE IncomeTypes (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Name TEXT NOT NULL,
  DefaultCategory TEXT NOT NULL DEFAULT 'General',
  DefaultStore TEXT NOT NULL DEFAULT 'Main',
  CreatedAt TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates five bill tables with no foreign keys. BillEntryId on BillPaymentEntries is a plain
    /// column, so deleting a bill leaves its payment rows, and the schema does not keep
    /// BillEntries.AmountPaid equal to the sum of its payments.
    /// </summary>
    public static void EnsureBillTracker(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "BillEntries", @"CREATE TABLE BillEntries (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  BillDate TEXT NOT NULL,
  DueDate TEXT NOT NULL,
  Vendor TEXT NOT NULL,
  Category TEXT NOT NULL,
  Description TEXT NOT NULL DEFAULT '',
  Amount REAL NOT NULL DEFAULT 0,
  AmountPaid REAL NOT NULL DEFAULT 0,
  Status TEXT NOT NULL DEFAULT 'Unpaid',
  PaymentMethod TEXT NULL,
  StoreLocation TEXT NOT NULL DEFAULT 'Main',
  PaymentTerms TEXT NOT NULL DEFAULT 'Net 30',
  Notes TEXT NOT NULL DEFAULT '',
  InvoicePath TEXT NULL,
  CreatedAt TEXT NOT NULL,
  UpdatedAt TEXT NOT NULL
);");

            EnsureTableExists(db, "BillPaymentEntries", @"CREATE TABLE BillPaymentEntries (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  BillEntryId TEXT NOT NULL,
  PaymentDate TEXT NOT NULL,
  AmountPaid REAL NOT NULL DEFAULT 0,
  PaymentMethod TEXT NOT NULL DEFAULT 'Card',
  Notes TEXT NOT NULL DEFAULT '',
  CreatedAt TEXT NOT NULL
);");

            // NextDueDate has no default, so each recurring template must be inserted with one.
            EnsureTableExists(db, "RecurringBillEntries", @"CREATE TABLE RecurringBillEntries (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Vendor TEXT NOT NULL,
  Category TEXT NOT NULL,
  Description TEXT NOT NULL DEFAULT '',
  Amount REAL NOT NULL DEFAULT 0,
  PaymentTerms TEXT NOT NULL DEFAULT 'Net 30',
  StoreLocation TEXT NOT NULL DEFAULT 'Main',
  Frequency TEXT NOT NULL DEFAULT 'Monthly',
  NextDueDate TEXT NOT NULL,
  IsActive INTEGER NOT NULL DEFAULT 1,
  CreatedAt TEXT NOT NULL
);");

            EnsureTableExists(db, "BillCategories", @"CREATE TABLE BillCategories (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Name TEXT NOT NULL,
  CreatedAt TEXT NOT NULL
);");

            EnsureTableExists(db, "BillVendors", @"CREATE TABLE BillVendors (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Name TEXT NOT NULL,
  DefaultCategory TEXT NOT NULL DEFAULT 'General',
  DefaultPaymentTerms TEXT NOT NULL DEFAULT 'Net 30',
  CreatedAt TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates customers, invoices and invoice payments. ARInvoices stores CustomerName as text
    /// rather than an ARCustomers Id, and ARPaymentEntries.InvoiceId has no foreign key, so the
    /// schema enforces neither link.
    /// </summary>
    public static void EnsureAccountsReceivable(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "ARCustomers", @"CREATE TABLE ARCustomers (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  Name TEXT NOT NULL,
  Email TEXT NOT NULL DEFAULT '',
  Phone TEXT NOT NULL DEFAULT '',
  Address TEXT NOT NULL DEFAULT '',
  DefaultPaymentTerms TEXT NOT NULL DEFAULT 'Net 30',
  DefaultCategory TEXT NOT NULL DEFAULT 'Service',
  StoreLocation TEXT NOT NULL DEFAULT 'Main',
  CreatedAt TEXT NOT NULL
);");

            // LineItemsJson defaults to '[]', an empty JSON array, so an invoice inserted without
            // lines still holds parseable JSON.
            EnsureTableExists(db, "ARInvoices", @"CREATE TABLE ARInvoices (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  InvoiceDate TEXT NOT NULL,
  DueDate TEXT NOT NULL,
  CustomerName TEXT NOT NULL,
  Category TEXT NOT NULL DEFAULT 'Service',
  StoreLocation TEXT NOT NULL DEFAULT 'Main',
  Notes TEXT NOT NULL DEFAULT '',
  Subtotal REAL NOT NULL DEFAULT 0,
  TaxAmount REAL NOT NULL DEFAULT 0,
  TotalAmount REAL NOT NULL DEFAULT 0,
  AmountPaid REAL NOT NULL DEFAULT 0,
  Status TEXT NOT NULL DEFAULT 'Unpaid',
  LineItemsJson TEXT NOT NULL DEFAULT '[]',
  CreatedAt TEXT NOT NULL,
  UpdatedAt TEXT NOT NULL
);");

            EnsureTableExists(db, "ARPaymentEntries", @"CREATE TABLE ARPaymentEntries (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  InvoiceId TEXT NOT NULL,
  PaymentDate TEXT NOT NULL,
  AmountPaid REAL NOT NULL DEFAULT 0,
  PaymentMethod TEXT NOT NULL DEFAULT 'Card',
  Notes TEXT NOT NULL DEFAULT '',
  CreatedAt TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates four reconciliation tables keyed by text Ids with no foreign keys; StatementId in
    /// the transaction and record tables refers to BankStatementImports only by value.
    /// </summary>
    public static void EnsureBankReconciliation(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "BankStatementImports", @"CREATE TABLE BankStatementImports (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  StatementName TEXT NOT NULL,
  BankAccountName TEXT NOT NULL DEFAULT 'Primary',
  StatementDate TEXT NOT NULL,
  PeriodStart TEXT NOT NULL,
  PeriodEnd TEXT NOT NULL,
  BeginningBalance REAL NOT NULL DEFAULT 0,
  EndingBalance REAL NOT NULL DEFAULT 0,
  SourceFileName TEXT NOT NULL DEFAULT '',
  ImportedAt TEXT NOT NULL
);");

            // MatchedLedgerTransactionId is nullable so unmatched rows can hold NULL;
            // MatchConfidence defaults to 0 and ReviewStatus to 'Uncleared'.
            EnsureTableExists(db, "BankTransactionEntries", @"CREATE TABLE BankTransactionEntries (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  StatementId TEXT NOT NULL,
  TransactionDate TEXT NOT NULL,
  Description TEXT NOT NULL DEFAULT '',
  Amount REAL NOT NULL DEFAULT 0,
  TransactionType TEXT NOT NULL DEFAULT 'Unknown',
  ExternalReference TEXT NOT NULL DEFAULT '',
  ReviewStatus TEXT NOT NULL DEFAULT 'Uncleared',
  IsIgnored INTEGER NOT NULL DEFAULT 0,
  MatchedLedgerTransactionId TEXT NULL,
  MatchConfidence REAL NOT NULL DEFAULT 0,
  CreatedAt TEXT NOT NULL,
  UpdatedAt TEXT NOT NULL
);");

            EnsureTableExists(db, "BankReconciliationRecords", @"CREATE TABLE BankReconciliationRecords (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  StatementId TEXT NOT NULL,
  PeriodStart TEXT NOT NULL,
  PeriodEnd TEXT NOT NULL,
  BeginningBookBalance REAL NOT NULL DEFAULT 0,
  BankEndingBalance REAL NOT NULL DEFAULT 0,
  ClearedBalance REAL NOT NULL DEFAULT 0,
  DepositsInTransit REAL NOT NULL DEFAULT 0,
  OutstandingChecks REAL NOT NULL DEFAULT 0,
  AdjustedBookBalance REAL NOT NULL DEFAULT 0,
  Difference REAL NOT NULL DEFAULT 0,
  IsFinalized INTEGER NOT NULL DEFAULT 0,
  FinalizedAt TEXT NULL,
  FinalizedBy TEXT NOT NULL DEFAULT '',
  CreatedAt TEXT NOT NULL,
  Notes TEXT NOT NULL DEFAULT ''
);");

            // ReconciliationId is nullable, so an audit row can exist without belonging to any
            // reconciliation.
            EnsureTableExists(db, "ReconciliationAuditTrails", @"CREATE TABLE ReconciliationAuditTrails (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  ReconciliationId TEXT NULL,
  ActionType TEXT NOT NULL,
  EntityType TEXT NOT NULL,
  EntityId TEXT NOT NULL,
  Message TEXT NOT NULL,
  CreatedAt TEXT NOT NULL,
  CreatedBy TEXT NOT NULL DEFAULT 'System'
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Moves older audit tables to the name AuditTrailEntries, then creates that table if it is
    /// still absent.
    /// </summary>
    public static void EnsureAuditTrail(CompanyDbContext db)
    {
        try
        {
            // The renames run in this order. If both legacy tables exist, AuditTrailEntry is
            // renamed, and the second call then finds AuditTrailEntries present and leaves
            // AuditTrailEntities as it is. A renamed table keeps its own columns, because
            // EnsureTableExists below finds the name and skips the CREATE.
            TryRenameLegacyTable(db, "AuditTrailEntry", "AuditTrailEntries");
            TryRenameLegacyTable(db, "AuditTrailEntities", "AuditTrailEntries");

            EnsureTableExists(db, "AuditTrailEntries", @"CREATE TABLE AuditTrailEntries (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  TimestampUtc TEXT NOT NULL,
  UserId TEXT NOT NULL DEFAULT 'System',
  UserName TEXT NOT NULL DEFAULT 'System',
  UserRole TEXT NOT NULL DEFAULT 'System',
  Module TEXT NOT NULL DEFAULT 'General',
  ActionType TEXT NOT NULL DEFAULT 'Update',
  EntityType TEXT NOT NULL DEFAULT '',
  EntityId TEXT NOT NULL DEFAULT '',
  StoreLocation TEXT NOT NULL DEFAULT 'Main',
  DeviceId TEXT NOT NULL DEFAULT '',
  IpAddress TEXT NOT NULL DEFAULT '127.0.0.1',
  SessionId TEXT NOT NULL DEFAULT '',
  RiskLevel TEXT NOT NULL DEFAULT 'Low',
  RiskScore REAL NOT NULL DEFAULT 0,
  Reference TEXT NOT NULL DEFAULT '',
  SourceTransactionId TEXT NOT NULL DEFAULT '',
  SourceLedgerEntryId TEXT NOT NULL DEFAULT '',
  OldValuesJson TEXT NOT NULL DEFAULT '{}',
  NewValuesJson TEXT NOT NULL DEFAULT '{}',
  FieldChangesJson TEXT NOT NULL DEFAULT '[]'
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Renames oldTableName to newTableName only when the new name is free and the old table
    /// exists. It has no try of its own, so a failing rename throws into the caller's catch and
    /// ends EnsureAuditTrail before its CREATE.
    /// </summary>
    private static void TryRenameLegacyTable(CompanyDbContext db, string oldTableName, string newTableName)
    {
        var conn = db.Database.GetDbConnection();
        // Local function that counts tables in sqlite_master with exactly this name, giving 0 or
        // 1.
        static long Exists(System.Data.Common.DbConnection cn, string tableName)
        {
            using var cmd = cn.CreateCommand();
            cmd.CommandText = $"SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='{tableName}';";
            return Convert.ToInt64(cmd.ExecuteScalar());
        }
        if (conn.State != System.Data.ConnectionState.Open) conn.Open();
        // Returns when the new table exists or the old one does not. Example: AuditTrailEntries
        // absent (count 0) and AuditTrailEntry present (count 1) passes both tests, so the ALTER
        // runs.
        if (Exists(conn, newTableName) > 0 || Exists(conn, oldTableName) == 0) return;
        db.Database.ExecuteSqlRaw($"ALTER TABLE {oldTableName} RENAME TO {newTableName};");
    }

    /// <summary>
    /// Creates AIPriceOverrides; EnsureAiPricingCostLayer alters it and EnsurePerformanceIndexes
    /// indexes it afterwards.
    /// </summary>
    public static void EnsureAiPricing(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "AIPriceOverrides", @"CREATE TABLE AIPriceOverrides (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  ItemName TEXT NOT NULL,
  Category TEXT NOT NULL DEFAULT 'General',
  StoreLocation TEXT NOT NULL DEFAULT 'Main',
  OldPrice REAL NOT NULL DEFAULT 0,
  NewPrice REAL NOT NULL DEFAULT 0,
  ExpectedRevenueImpact REAL NOT NULL DEFAULT 0,
  ExpectedMarginImpact REAL NOT NULL DEFAULT 0,
  Scope TEXT NOT NULL DEFAULT 'SingleStore',
  AppliedBy TEXT NOT NULL DEFAULT 'System',
  AppliedAt TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates lock ranges per company. IsLocked defaults to 1, so a row inserted without it counts
    /// as a lock; nothing in the schema stops StartDate to EndDate ranges from overlapping.
    /// </summary>
    public static void EnsureAccountingClose(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "AccountingPeriodLocks", @"CREATE TABLE AccountingPeriodLocks (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  StartDate TEXT NOT NULL,
  EndDate TEXT NOT NULL,
  IsLocked INTEGER NOT NULL DEFAULT 1,
  Reason TEXT NOT NULL DEFAULT '',
  LockedBy TEXT NOT NULL DEFAULT 'System',
  LockedAtUtc TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates the integrity run history; the four counts default to 0 and IssuesJson to an empty
    /// JSON array.
    /// </summary>
    public static void EnsureAccountingIntegrityHistory(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "AccountingIntegrityRuns", @"CREATE TABLE AccountingIntegrityRuns (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  RunType TEXT NOT NULL DEFAULT 'Scan',
  StartDate TEXT NOT NULL,
  EndDate TEXT NOT NULL,
  CriticalCount INTEGER NOT NULL DEFAULT 0,
  WarningCount INTEGER NOT NULL DEFAULT 0,
  InfoCount INTEGER NOT NULL DEFAULT 0,
  FixedCount INTEGER NOT NULL DEFAULT 0,
  IssuesJson TEXT NOT NULL DEFAULT '[]',
  TriggeredBy TEXT NOT NULL DEFAULT 'System',
  CreatedAtUtc TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates threshold profiles with a unique index on CompanyId and ProfileKey, so each company
    /// has at most one profile per key.
    /// </summary>
    public static void EnsureBankThresholdProfiles(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "BankMatchingThresholdProfiles", @"CREATE TABLE BankMatchingThresholdProfiles (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  ProfileKey TEXT NOT NULL DEFAULT 'Default',
  HighConfidencePercent REAL NOT NULL DEFAULT 90,
  MediumConfidencePercent REAL NOT NULL DEFAULT 72,
  AutoClearThresholdPercent REAL NOT NULL DEFAULT 88,
  SuspiciousDateDistanceDays INTEGER NOT NULL DEFAULT 14,
  SuspiciousDescriptionSimilarityPercent REAL NOT NULL DEFAULT 35,
  UpdatedAtUtc TEXT NOT NULL
);");
            // IF NOT EXISTS makes repeats no-ops. If duplicate CompanyId and ProfileKey pairs
            // already exist, building the unique index fails, the catch hides it, and the table
            // stays without the index.
            db.Database.ExecuteSqlRaw(@"CREATE UNIQUE INDEX IF NOT EXISTS IX_BankMatchingThresholdProfiles_CompanyId_ProfileKey
ON BankMatchingThresholdProfiles (CompanyId, ProfileKey);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates one table; its index on CompanyId, CreatedAtUtc and RunType comes from
    /// EnsurePerformanceIndexes, which must run after this.
    /// </summary>
    public static void EnsureCollectionsAutomationRuns(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "CollectionsAutomationRuns", @"CREATE TABLE CollectionsAutomationRuns (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  RunType TEXT NOT NULL DEFAULT 'ARReminderBatch',
  TriggeredByRole TEXT NOT NULL DEFAULT 'System',
  ItemCount INTEGER NOT NULL DEFAULT 0,
  TotalAmount REAL NOT NULL DEFAULT 0,
  Notes TEXT NOT NULL DEFAULT '',
  CreatedAtUtc TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// The table comes from EnsureAiPricing, so that method must run first or these ALTERs
    /// throw.
    /// </summary>
    public static void EnsureAiPricingCostLayer(CompanyDbContext db)
    {
        try
        {
            // Each added column is NOT NULL with a default, so existing overrides read 0, or
            // 'Average' for CostLayerMode.
            EnsureColumnExists(db, "AIPriceOverrides", "EffectiveUnitCost", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "AIPriceOverrides", "CostDeltaPercent", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "AIPriceOverrides", "CostLayerMode", "TEXT NOT NULL DEFAULT 'Average'");
            EnsureColumnExists(db, "AIPriceOverrides", "StockConstraintPercent", "REAL NOT NULL DEFAULT 0");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Each index needs its table and columns to exist already. IncomeType, for example, comes from
    /// EnsureIncomeType. One failing statement skips every index after it in this method. IF
    /// NOT EXISTS makes the statements that succeed harmless to repeat.
    /// </summary>
    public static void EnsurePerformanceIndexes(CompanyDbContext db)
    {
        try
        {
            // Every index leads with CompanyId, so SQLite can use it for queries that filter on
            // one company and then on the following columns, such as a TransactionDate range.
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_IncomeTransactions_CompanyId_TransactionDate ON IncomeTransactions (CompanyId, TransactionDate);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_IncomeTransactions_CompanyId_Store_Category_TransactionDate ON IncomeTransactions (CompanyId, Store, Category, TransactionDate);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_IncomeTransactions_CompanyId_IncomeType_TransactionDate ON IncomeTransactions (CompanyId, IncomeType, TransactionDate);");

            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_ExpenseEntries_CompanyId_ExpenseDate ON ExpenseEntries (CompanyId, ExpenseDate);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_ExpenseEntries_CompanyId_StoreLocation_Category_ExpenseDate ON ExpenseEntries (CompanyId, StoreLocation, Category, ExpenseDate);");

            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_ARInvoices_CompanyId_DueDate_Status ON ARInvoices (CompanyId, DueDate, Status);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_ARInvoices_CompanyId_CustomerName_InvoiceDate ON ARInvoices (CompanyId, CustomerName, InvoiceDate);");

            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankTransactionEntries_CompanyId_TransactionDate_ReviewStatus ON BankTransactionEntries (CompanyId, TransactionDate, ReviewStatus);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankTransactionEntries_CompanyId_StatementId_TransactionDate ON BankTransactionEntries (CompanyId, StatementId, TransactionDate);");

            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankReconciliationRecords_CompanyId_PeriodEnd ON BankReconciliationRecords (CompanyId, PeriodEnd);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankReconciliationRecords_CompanyId_StatementId_PeriodStart_PeriodEnd ON BankReconciliationRecords (CompanyId, StatementId, PeriodStart, PeriodEnd);");

            // A table renamed from a legacy name by EnsureAuditTrail keeps its own columns; if it
            // lacks Module, the second statement here fails and every index after it is skipped.
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_AuditTrailEntries_CompanyId_TimestampUtc ON AuditTrailEntries (CompanyId, TimestampUtc);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_AuditTrailEntries_CompanyId_Module_TimestampUtc ON AuditTrailEntries (CompanyId, Module, TimestampUtc);");

            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_AIPriceOverrides_CompanyId_AppliedAt ON AIPriceOverrides (CompanyId, AppliedAt);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_AIPriceOverrides_CompanyId_ItemName_StoreLocation ON AIPriceOverrides (CompanyId, ItemName, StoreLocation);");

            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_AccountingPeriodLocks_CompanyId_StartDate_EndDate ON AccountingPeriodLocks (CompanyId, StartDate, EndDate);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_AccountingIntegrityRuns_CompanyId_CreatedAtUtc ON AccountingIntegrityRuns (CompanyId, CreatedAtUtc);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_CollectionsAutomationRuns_CompanyId_CreatedAtUtc_RunType ON CollectionsAutomationRuns (CompanyId, CreatedAtUtc, RunType);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates one tax snapshot table and two indexes: a unique one allowing at most one snapshot
    /// per paycheck within a batch and company, and a plain one ordering a company's snapshots by
    /// CapturedAtUtc.
    /// </summary>
    public static void EnsurePayrollTaxSnapshots(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "PayrollTaxComputationSnapshots", @"CREATE TABLE PayrollTaxComputationSnapshots (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  PayrollBatchId TEXT NOT NULL,
  PaycheckId TEXT NOT NULL,
  EmployeeId TEXT NOT NULL,
  TaxYear INTEGER NOT NULL,
  FederalRulesetVersion TEXT NOT NULL DEFAULT '',
  StateRulesetVersion TEXT NOT NULL DEFAULT '',
  FilingStatus TEXT NOT NULL DEFAULT 'Unknown',
  GrossPay REAL NOT NULL DEFAULT 0,
  TaxableWages REAL NOT NULL DEFAULT 0,
  FederalWithholding REAL NOT NULL DEFAULT 0,
  StateWithholding REAL NOT NULL DEFAULT 0,
  SocialSecurityTax REAL NOT NULL DEFAULT 0,
  MedicareTax REAL NOT NULL DEFAULT 0,
  NetPay REAL NOT NULL DEFAULT 0,
  ValidationStatus TEXT NOT NULL DEFAULT 'Pass',
  TraceJson TEXT NOT NULL DEFAULT '{}',
  CapturedAtUtc TEXT NOT NULL
);");
            // If duplicate CompanyId, PayrollBatchId and PaycheckId rows already exist, this
            // statement fails and the catch skips the CapturedAtUtc index too.
            db.Database.ExecuteSqlRaw(@"CREATE UNIQUE INDEX IF NOT EXISTS IX_PayrollTaxComputationSnapshots_CompanyId_PayrollBatchId_PaycheckId
ON PayrollTaxComputationSnapshots (CompanyId, PayrollBatchId, PaycheckId);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_PayrollTaxComputationSnapshots_CompanyId_CapturedAtUtc
ON PayrollTaxComputationSnapshots (CompanyId, CapturedAtUtc);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates one row per ruleset version; the unique index rejects a second row with the same
    /// company, jurisdiction, tax year and VersionKey.
    /// </summary>
    public static void EnsurePayrollTaxRulesetVersion(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "PayrollTaxRulesetVersions", @"CREATE TABLE PayrollTaxRulesetVersions (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  JurisdictionCode TEXT NOT NULL,
  TaxYear INTEGER NOT NULL,
  VersionKey TEXT NOT NULL,
  SourceUpdatedAtUtc TEXT NULL,
  CapturedAtUtc TEXT NOT NULL
);");
            db.Database.ExecuteSqlRaw(@"CREATE UNIQUE INDEX IF NOT EXISTS IX_PayrollTaxRulesetVersions_CompanyId_JurisdictionCode_TaxYear_VersionKey
ON PayrollTaxRulesetVersions (CompanyId, JurisdictionCode, TaxYear, VersionKey);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates bank feed connection profiles and sync runs, then four non-unique indexes that lead
    /// with CompanyId.
    /// </summary>
    public static void EnsureBankFeedSync(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "BankFeedConnectionProfiles", @"CREATE TABLE BankFeedConnectionProfiles (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  ProviderName TEXT NOT NULL DEFAULT 'Manual',
  AccountName TEXT NOT NULL DEFAULT 'Primary',
  ExternalAccountId TEXT NOT NULL DEFAULT '',
  FeedEndpointUrl TEXT NOT NULL DEFAULT '',
  ApiToken TEXT NOT NULL DEFAULT '',
  IsActive INTEGER NOT NULL DEFAULT 1,
  LastSyncAtUtc TEXT NULL,
  LastSyncStatus TEXT NOT NULL DEFAULT 'Never',
  CreatedAtUtc TEXT NOT NULL,
  UpdatedAtUtc TEXT NOT NULL
);");
            // When BankFeedConnectionProfiles already existed without these two columns, the
            // CREATE above is skipped and these ALTERs add them; when the table was just created,
            // they find the columns and do nothing.
            EnsureColumnExists(db, "BankFeedConnectionProfiles", "FeedEndpointUrl", "TEXT NOT NULL DEFAULT ''");
            EnsureColumnExists(db, "BankFeedConnectionProfiles", "ApiToken", "TEXT NOT NULL DEFAULT ''");
            // ConnectionProfileId has no foreign key to BankFeedConnectionProfiles; ErrorMessage
            // defaults to '' rather than NULL.
            EnsureTableExists(db, "BankFeedSyncRuns", @"CREATE TABLE BankFeedSyncRuns (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  ConnectionProfileId TEXT NOT NULL,
  ProviderName TEXT NOT NULL DEFAULT '',
  AccountName TEXT NOT NULL DEFAULT '',
  StartedAtUtc TEXT NOT NULL,
  CompletedAtUtc TEXT NULL,
  Status TEXT NOT NULL DEFAULT 'Running',
  ImportedStatementId TEXT NULL,
  ImportedTransactionCount INTEGER NOT NULL DEFAULT 0,
  ErrorMessage TEXT NOT NULL DEFAULT '',
  TriggeredBy TEXT NOT NULL DEFAULT 'System'
);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankFeedConnectionProfiles_CompanyId_IsActive_UpdatedAtUtc
ON BankFeedConnectionProfiles (CompanyId, IsActive, UpdatedAtUtc);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankFeedConnectionProfiles_CompanyId_ProviderName_AccountName
ON BankFeedConnectionProfiles (CompanyId, ProviderName, AccountName);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankFeedSyncRuns_CompanyId_StartedAtUtc
ON BankFeedSyncRuns (CompanyId, StartedAtUtc);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_BankFeedSyncRuns_CompanyId_ConnectionProfileId_StartedAtUtc
ON BankFeedSyncRuns (CompanyId, ConnectionProfileId, StartedAtUtc);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds fifteen REAL columns to Paychecks, each defaulting to 0, then creates outstanding
    /// balances per employee; if Paychecks is absent, the method stops at the first ALTER.
    /// </summary>
    public static void EnsurePayrollTaxDeferral(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Paychecks", "DeferredFederalWithholdingAccrued", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "DeferredStateWithholdingAccrued", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "CatchUpFederalWithholdingApplied", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "CatchUpStateWithholdingApplied", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "FederalIncomeTaxComputed", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "FederalCarryforwardAccrued", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "FederalCarryforwardRecoveryApplied", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "SocialSecurityTaxComputed", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "MedicareTaxComputed", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "SocialSecurityShortfallAccrued", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "MedicareShortfallAccrued", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "SocialSecuritySurplusRecoveryApplied", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "MedicareSurplusRecoveryApplied", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "CatchUpSocialSecurityApplied", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "CatchUpMedicareApplied", "REAL NOT NULL DEFAULT 0");

            EnsureTableExists(db, "PayrollTaxDeferralBalances", @"CREATE TABLE PayrollTaxDeferralBalances (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  EmployeeId TEXT NOT NULL,
  TaxType TEXT NOT NULL,
  OutstandingAmount REAL NOT NULL DEFAULT 0,
  LastAccruedAtUtc TEXT NOT NULL,
  LastAppliedAtUtc TEXT NULL,
  LastReason TEXT NOT NULL DEFAULT ''
);");
            // One balance row per company, employee and TaxType; an insert that repeats all three
            // violates this index.
            db.Database.ExecuteSqlRaw(@"CREATE UNIQUE INDEX IF NOT EXISTS IX_PayrollTaxDeferralBalances_CompanyId_EmployeeId_TaxType
ON PayrollTaxDeferralBalances (CompanyId, EmployeeId, TaxType);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds FederalW4Version to EmployeeTaxSetups and fills blank values.
    /// </summary>
    public static void EnsureFederalW4Version(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "EmployeeTaxSetups", "FederalW4Version", "TEXT NOT NULL DEFAULT '2020OrLater'");
            // Rows that exist when the ALTER runs take '2020OrLater' from the column default, so
            // this UPDATE only changes rows where the column was already present and holds NULL,
            // '' or only spaces.
            db.Database.ExecuteSqlRaw(
                @"UPDATE EmployeeTaxSetups
SET FederalW4Version = '2020OrLater'
WHERE FederalW4Version IS NULL OR TRIM(FederalW4Version) = '';");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Needs Companies; adds one nullable column.
    /// </summary>
    public static void EnsureCompanyLegalEntityType(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Companies", "LegalEntityType", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Creates the payroll tax liability accruals and their two indexes.
    /// </summary>
    public static void EnsurePayrollTaxLiabilityAccrualTable(CompanyDbContext db)
    {
        try
        {
            EnsureTableExists(db, "PayrollTaxLiabilityAccruals", @"CREATE TABLE PayrollTaxLiabilityAccruals (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  PayrollBatchId TEXT NOT NULL,
  FinalizedUtc TEXT NOT NULL,
  PayDate TEXT NOT NULL,
  TaxYear INTEGER NOT NULL,
  TaxQuarter INTEGER NOT NULL,
  LiabilityMonth INTEGER NOT NULL,
  FederalWithholding REAL NOT NULL DEFAULT 0,
  StateWithholding REAL NOT NULL DEFAULT 0,
  Form941SocialSecurityTax REAL NOT NULL DEFAULT 0,
  Form941MedicareTax REAL NOT NULL DEFAULT 0
);");
            // The unique index covers PayrollBatchId alone, without CompanyId, so a batch Id can
            // appear in only one accrual row across all companies in this database.
            db.Database.ExecuteSqlRaw(@"CREATE UNIQUE INDEX IF NOT EXISTS IX_PayrollTaxLiabilityAccruals_PayrollBatchId
ON PayrollTaxLiabilityAccruals (PayrollBatchId);");
            db.Database.ExecuteSqlRaw(@"CREATE INDEX IF NOT EXISTS IX_PayrollTaxLiabilityAccruals_CompanyId_TaxYear_TaxQuarter
ON PayrollTaxLiabilityAccruals (CompanyId, TaxYear, TaxQuarter);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// One REAL column on Paychecks that defaults to 0.
    /// </summary>
    public static void EnsurePaycheckSupplementalWages(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Paychecks", "SupplementalWagesAmount", "REAL NOT NULL DEFAULT 0");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Needs EmployeeTaxSetups from EnsureEmployeeProfile; FederalLegacyWithholdAsSingle is a 0 or
    /// 1 integer defaulting to 0.
    /// </summary>
    public static void EnsureEmployeeTaxSetupLegacyW4(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "EmployeeTaxSetups", "FederalWithholdingAllowances", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "EmployeeTaxSetups", "FederalLegacyWithholdAsSingle", "INTEGER NOT NULL DEFAULT 0");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Five REAL columns on Paychecks, each defaulting to 0; if one ALTER fails, the ones after it
    /// are not run.
    /// </summary>
    public static void EnsurePaycheckBenefitTaxBreakdown(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Paychecks", "BenefitEmployeeTraditional401k", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "BenefitEmployeeRoth401k", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "BenefitEmployeeSection125", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "BenefitEmployeeHsa", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "Paychecks", "BenefitImputedIncome", "REAL NOT NULL DEFAULT 0");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Existing employees read 'Unspecified' once the column is added.
    /// </summary>
    public static void EnsureEmployeeGender(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Employees", "Gender", "TEXT NOT NULL DEFAULT 'Unspecified'");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Needs EmployeeTaxSetups; both added columns default to 0.
    /// </summary>
    public static void EnsureEmployeeStateW4(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "EmployeeTaxSetups", "StateWithholdingAllowances", "REAL NOT NULL DEFAULT 0");
            EnsureColumnExists(db, "EmployeeTaxSetups", "StateExtraWithholding", "REAL NOT NULL DEFAULT 0");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    public static void EnsureMarylandLocalTax(CompanyDbContext db)
    {
        try
        {
            // Must run before the EnsureColumnExists below. Once LocalTaxJurisdictionCode exists,
            // the repair returns at its first check, and values held in LocalTaxJurishdictionCode
            // would not be copied.
            RepairLocalTaxJurisdictionTypoColumn(db, "Employees");
            EnsureColumnExists(db, "Employees", "LocalTaxJurisdictionCode", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Adds a nullable integer to Employees and two nullable text columns to Companies; if
    /// Employees is absent, the method stops before Companies is touched.
    /// </summary>
    public static void EnsureSalonManagementPayrollImport(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "Employees", "SalonNailTechId", "INTEGER NULL");
            EnsureColumnExists(db, "Companies", "SalonManagementBaseUrl", "TEXT NULL");
            EnsureColumnExists(db, "Companies", "SalonManagementStaffApiKey", "TEXT NULL");
        }
        catch
        {
            // Ignore migration failures for restricted environments.
        }
    }

    /// <summary>
    /// Creates six tables in sequence, none with foreign keys; a failing CREATE skips the ones
    /// after it until a later call.
    /// </summary>
    public static void EnsureProviderPlatformTables(CompanyDbContext db)
    {
        try
        {
            // The timestamps other than CreatedAtUtc and the receipt Id are nullable, while the
            // XML and JSON columns default to '' or '[]' rather than NULL.
            EnsureTableExists(db, "ProviderFilingSubmissions", @"CREATE TABLE ProviderFilingSubmissions (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  FormType TEXT NOT NULL,
  Period TEXT NOT NULL DEFAULT '',
  TaxYear INTEGER NOT NULL DEFAULT 0,
  Status TEXT NOT NULL DEFAULT 'Draft',
  JurisdictionCode TEXT NOT NULL DEFAULT 'US',
  PackagePath TEXT NULL,
  PayloadXml TEXT NOT NULL DEFAULT '',
  TransmissionReceiptId TEXT NULL,
  AcknowledgmentXml TEXT NOT NULL DEFAULT '',
  ValidationErrorsJson TEXT NOT NULL DEFAULT '[]',
  AuditTrailJson TEXT NOT NULL DEFAULT '[]',
  CreatedAtUtc TEXT NOT NULL,
  SubmittedAtUtc TEXT NULL,
  AcknowledgedAtUtc TEXT NULL
);");
            EnsureTableExists(db, "ProviderComplianceAlerts", @"CREATE TABLE ProviderComplianceAlerts (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  EmployeeId TEXT NULL,
  Category TEXT NOT NULL DEFAULT '',
  Code TEXT NOT NULL DEFAULT '',
  Message TEXT NOT NULL DEFAULT '',
  Severity TEXT NOT NULL DEFAULT 'Warning',
  IsResolved INTEGER NOT NULL DEFAULT 0,
  CreatedAtUtc TEXT NOT NULL,
  ResolvedAtUtc TEXT NULL
);");
            EnsureTableExists(db, "EmployeeI9Records", @"CREATE TABLE EmployeeI9Records (
  Id TEXT NOT NULL PRIMARY KEY,
  EmployeeId TEXT NOT NULL,
  Section1CompletedOn TEXT NULL,
  Section2CompletedOn TEXT NULL,
  DocumentListJson TEXT NOT NULL DEFAULT '[]',
  StoragePath TEXT NULL,
  IsComplete INTEGER NOT NULL DEFAULT 0,
  UpdatedAtUtc TEXT NOT NULL
);");
            EnsureTableExists(db, "ProviderTaxRuleVersionAudits", @"CREATE TABLE ProviderTaxRuleVersionAudits (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  JurisdictionCode TEXT NOT NULL DEFAULT '',
  TaxYear INTEGER NOT NULL DEFAULT 0,
  VersionKey TEXT NOT NULL DEFAULT '',
  ChangeSummary TEXT NOT NULL DEFAULT '',
  Source TEXT NOT NULL DEFAULT '',
  AppliedAtUtc TEXT NOT NULL
);");
            // PayrollBatchId and EmployeeId are both nullable; Direction, Status and Amount take
            // their defaults when an insert omits them.
            EnsureTableExists(db, "AchProviderTransfers", @"CREATE TABLE AchProviderTransfers (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  PayrollBatchId TEXT NULL,
  EmployeeId TEXT NULL,
  Direction TEXT NOT NULL DEFAULT 'EmployerDebit',
  Status TEXT NOT NULL DEFAULT 'Scheduled',
  Amount REAL NOT NULL DEFAULT 0,
  ProviderName TEXT NOT NULL DEFAULT 'Dwolla',
  ProviderTransferId TEXT NULL,
  ReturnCode TEXT NULL,
  ReturnReason TEXT NULL,
  ScheduledForUtc TEXT NOT NULL,
  SubmittedAtUtc TEXT NULL,
  SettledAtUtc TEXT NULL,
  CreatedAtUtc TEXT NOT NULL
);");
            EnsureTableExists(db, "ProviderAuditEvents", @"CREATE TABLE ProviderAuditEvents (
  Id TEXT NOT NULL PRIMARY KEY,
  CompanyId TEXT NOT NULL,
  EventType TEXT NOT NULL DEFAULT '',
  EntityType TEXT NOT NULL DEFAULT '',
  EntityId TEXT NULL,
  DetailJson TEXT NOT NULL DEFAULT '{}',
  OccurredAtUtc TEXT NOT NULL
);");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Needs DirectDepositAccounts from EnsureDirectDeposit; if it is absent, the first ALTER
    /// throws and the two PayrollBatches columns are not added.
    /// </summary>
    public static void EnsureProviderPlatformAchColumns(CompanyDbContext db)
    {
        try
        {
            EnsureColumnExists(db, "DirectDepositAccounts", "ProviderFundingSourceId", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "AchProviderSubmittedAtUtc", "TEXT NULL");
            EnsureColumnExists(db, "PayrollBatches", "AchProviderStatus", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Extends the table from EnsurePayrollTaxLiabilityAccrualTable, which must run first.
    /// </summary>
    public static void EnsurePayrollTaxLiabilityAccrualPeriodAndGlColumns(CompanyDbContext db)
    {
        try
        {
            // All three columns are nullable, so existing accruals hold NULL in them.
            EnsureColumnExists(db, "PayrollTaxLiabilityAccruals", "PeriodStart", "TEXT NULL");
            EnsureColumnExists(db, "PayrollTaxLiabilityAccruals", "PeriodEnd", "TEXT NULL");
            EnsureColumnExists(db, "PayrollTaxLiabilityAccruals", "GlTransactionId", "TEXT NULL");
        }
        catch
        {
            // Ignore migration ensure failures for restricted DB access.
        }
    }

    /// <summary>
    /// Copies values from LocalTaxJurishdictionCode into LocalTaxJurisdictionCode in the given
    /// table. It has no try, so failures reach the caller's catch.
    /// </summary>
    private static void RepairLocalTaxJurisdictionTypoColumn(CompanyDbContext db, string table)
    {
        // Returns when the source column is absent or the target already exists; only a table with
        // the source column and no target column goes on.
        if (!ColumnExists(db, table, "LocalTaxJurishdictionCode")
            || ColumnExists(db, table, "LocalTaxJurisdictionCode"))
        {
            return;
        }

        // Adds the target column. The source column is not dropped, so both remain afterwards.
        EnsureColumnExists(db, table, "LocalTaxJurisdictionCode", "TEXT NULL");
        // Fills only where the source has a value and the target is NULL or ''. The target was
        // just added and is NULL on every row, so every non-null source value is copied: source
        // 'A1' gives 'A1', and source NULL leaves NULL.
        db.Database.ExecuteSqlRaw(
            $"UPDATE {table} SET {LocalTaxJurisdictionCodeColumn} = {LocalTaxJurishdictionCodeColumn} WHERE {LocalTaxJurishdictionCodeColumn} IS NOT NULL AND ({LocalTaxJurisdictionCodeColumn} IS NULL OR {LocalTaxJurisdictionCodeColumn} = '');");
    }

    private static bool ColumnExists(CompanyDbContext db, string table, string column)
    {
        var cn = db.Database.GetDbConnection();
        if (cn.State != System.Data.ConnectionState.Open)
        {
            cn.Open();
        }

        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"SELECT COUNT(*) FROM pragma_table_info('{table}') WHERE name='{column}';";
        return Convert.ToInt64(cmd.ExecuteScalar()) != 0;
    }

    /// <summary>
    /// Issues ALTER TABLE ADD COLUMN only when ColumnExists is false. The definition is appended as
    /// given, so it must be valid SQLite column syntax, and a NOT NULL definition needs a DEFAULT
    /// for the ALTER to succeed.
    /// </summary>
    private static void EnsureColumnExists(CompanyDbContext db, string table, string column, string definition)
    {
        if (ColumnExists(db, table, column))
        {
            return;
        }

        db.Database.ExecuteSqlRaw(
            $"ALTER TABLE {table} ADD COLUMN {column} {definition};");
    }

    /// <summary>
    /// Runs createSql only when sqlite_master lists no table with this name. Only the name is
    /// checked, so an existing table with other columns is kept as it is and needs
    /// EnsureColumnExists for new ones. createSql must create this same name; otherwise every call
    /// runs it again and fails once that table exists.
    /// </summary>
    private static void EnsureTableExists(CompanyDbContext db, string table, string createSql)
    {
        var cn = db.Database.GetDbConnection();
        if (cn.State != System.Data.ConnectionState.Open)
        {
            cn.Open();
        }

        using var cmd = cn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='" + table + "';";
        if (Convert.ToInt64(cmd.ExecuteScalar()) != 0)
        {
            return;
        }

        db.Database.ExecuteSqlRaw(createSql);
    }
}
