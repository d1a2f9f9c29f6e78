/*
 * Shared enums for companies, employees, pay and payments, with each member given an explicit
 * integer value. Some sets carry the same members under different names, such as
 * CompanyPaySchedule and PayFrequency. These are still distinct types, so a value of one needs a
 * cast to become the other.
 */
namespace zendeDex.Models;

public enum CompanyAccountType
{
    Checking = 0,
    Savings = 1,
}

public enum CompanyDepositFrequency
{
    Monthly = 0,
    Semiweekly = 1,
}

public enum CompanyDocumentType
{
    EinLetter = 0,
    NcUiAccountLetter = 1,
    NcWhRegistration = 2,
    ScOrVaRegistration = 3,
    BankAuthorizationForm = 4,
    CompanyLogo = 5,
    Other = 6,
}

public enum CompanyFilingFrequency
{
    Monthly = 0,
    Quarterly = 1,
    Annual = 2,
}

public enum CompanyPaySchedule
{
    Weekly = 0,
    Biweekly = 1,
    SemiMonthly = 2,
    Monthly = 3,
}

/// <summary>
/// This enum has one member, so any other stored number has no name.
/// </summary>
public enum EFileTransmissionStatus
{
    PackagedNotSent = 0,
}

public enum EmployeeAccrualMethod
{
    PerPayPeriod = 0,
    Annual = 1,
    Manual = 2,
}

public enum EmployeeDocumentType
{
    W4 = 0,
    W9 = 1,
    DriversLicense = 2,
    DirectDepositForm = 3,
    Other = 4,
}

/// <summary>
/// Unspecified is zero, so an unset EmployeeGender field reads as Unspecified.
/// </summary>
public enum EmployeeGender
{
    Unspecified = 0,
    Male = 1,
    Female = 2,
    NonBinary = 3,
    PreferNotToSay = 4,
}

public enum EmployeePerformanceCategory
{
    General = 0,
    Attendance = 1,
    Performance = 2,
    Warning = 3,
}

/// <summary>
/// Active is zero, so default(EmployeeStatus) and an unset field read as Active.
/// </summary>
public enum EmployeeStatus
{
    Active = 0,
    Inactive = 1,
    Terminated = 2,
    OnLeave = 3,
}

public enum EmploymentType
{
    FullTime = 0,
    PartTime = 1,
    Contractor = 2,
}

public enum Form8655AuthorizationStatus
{
    NotStarted = 0,
    PendingSignature = 1,
    SubmittedToIrs = 2,
    Approved = 3,
    Rejected = 4,
    Expired = 5,
}

public enum LocalCompanyCandidateKind
{
    OtherAccount = 0,
    UnassignedRegistry = 1,
    OrphanDatabaseFile = 2,
}

public enum PayFrequency
{
    Weekly = 0,
    Biweekly = 1,
    SemiMonthly = 2,
    Monthly = 3,
}

/// <summary>
/// Hourly is zero and is therefore the default PayType.
/// </summary>
public enum PayType
{
    Hourly = 0,
    Salary = 1,
    Commission = 2,
    Hybrid = 3,
    PieceWork = 4,
}

public enum PaymentJurisdictionType
{
    Federal = 0,
    State = 1,
}

public enum PaymentMethod
{
    Electronic = 0,
    OwnerCheck = 1,
}

public enum PaymentScheduleStatus
{
    Scheduled = 0,
    Submitted = 1,
    Accepted = 2,
    Rejected = 3,
    Completed = 4,
    Failed = 5,
}
