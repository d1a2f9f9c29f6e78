using System.ComponentModel.DataAnnotations.Schema;
using zendeDex.Models.Portal;

namespace zendeDex.Models;

public class Employee
{
    public Guid Id { get; set; }
    public string? Address { get; set; }
    public string? AddressCity { get; set; }
    public string? AddressState { get; set; }
    public string? AddressStreet { get; set; }
    public string? AddressZip { get; set; }
    public string? AvatarImagePath { get; set; }
    public string? BankAccountEncrypted { get; set; }
    public string? BankRoutingEncrypted { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? DefaultCostCenter { get; set; }
    public string? Department { get; set; }
    public bool DirectDepositEnabled { get; set; }
    public DateTime? Dob { get; set; }
    public string? Email { get; set; }
    public EmploymentType EmploymentType { get; set; }
    public decimal FederalWithholdingPercent { get; set; }
    public string FirstName { get; set; } = string.Empty;
    /// <summary>
    /// Stored separately from FirstName and LastName; NameOrder reads those, not this.
    /// </summary>
    public string FullName { get; set; } = string.Empty;
    public EmployeeGender Gender { get; set; }
    public DateTime? HireDate { get; set; }
    public decimal HourlyRate { get; set; }
    public bool IsActive { get; set; }
    public string? JobTitle { get; set; }
    public string LastName { get; set; } = string.Empty;
    public DateTime? LastPortalAccess { get; set; }
    public string? LocalTaxJurisdictionCode { get; set; }
    public string? MiddleInitial { get; set; }
    public string? MiddleName { get; set; }
    public decimal OvertimeRate { get; set; }
    public PayFrequency PayFrequency { get; set; }
    public decimal PayRate { get; set; }
    public PayType PayType { get; set; }
    public string? Phone { get; set; }
    public PortalInviteStatus PortalInviteStatus { get; set; }
    /// <summary>
    /// Same enum type as PortalInviteStatus but a separate column; setting one leaves the other
    /// unchanged.
    /// </summary>
    public PortalInviteStatus PortalStatus { get; set; }
    public string? PortalUserId { get; set; }
    /// <summary>
    /// Ssn, SsnEncrypted and SSNLast4 are separate columns; none is filled from another here.
    /// </summary>
    public string? SSNLast4 { get; set; }
    public decimal SalaryAmount { get; set; }
    public int? SalonNailTechId { get; set; }
    public string Ssn { get; set; } = string.Empty;
    public string? SsnEncrypted { get; set; }
    public EmployeeStatus Status { get; set; }
    public string? StoreAssignment { get; set; }
    public DateTime? TerminationDate { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string? W9DocumentPath { get; set; }
    public DateTime? W9LastUpdated { get; set; }
    public bool W9OnFile { get; set; }
    public string? WorkersCompCertificateId { get; set; }
    public Guid? WorkersCompClassCodeId { get; set; }

    /// <summary>
    /// Not mapped: an alias of FullName, so Name and FullName always read the same value.
    /// </summary>
    [NotMapped]
    public string Name { get => FullName; set => FullName = value; }
    [NotMapped]
    public string? Store { get => StoreAssignment; set => StoreAssignment = value; }
    /// <summary>
    /// Not mapped, so a value set here is not saved and is gone when the employee is loaded again.
    /// </summary>
    [NotMapped]
    public string? EmployeeNumber { get; set; }
    [NotMapped]
    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>Contractors (1099) have no taxes withheld; everyone else does.</summary>
    [NotMapped]
    public bool IsIndependentContractor => EmploymentType == EmploymentType.Contractor;
    [NotMapped]
    public bool CalculateTaxes => !IsIndependentContractor;
    /// <summary>
    /// Employee1099 for contractors, W2 for every other employment type.
    /// </summary>
    [NotMapped]
    public TaxType TaxType => IsIndependentContractor ? TaxType.Employee1099 : TaxType.W2;
    /// <summary>
    /// Not mapped: every loaded employee starts as Single, whatever EmployeeTaxSetup.FilingStatus
    /// holds.
    /// </summary>
    [NotMapped]
    public FilingStatus FederalFilingStatus { get; set; } = FilingStatus.Single;
    /// <summary>
    /// Not mapped, so both allowances start at zero on load; EmployeeTaxSetup keeps persisted ones.
    /// </summary>
    [NotMapped]
    public decimal FederalWithholdingAllowances { get; set; }
    [NotMapped]
    public decimal StateWithholdingAllowances { get; set; }

    /// <summary>Display name in "Last, First" order.</summary>
    public string NameOrder() => $"{LastName}, {FirstName}";
}
