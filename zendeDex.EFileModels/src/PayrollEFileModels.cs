/*
 * XML-serializable shapes for four payroll returns: two federal ones sharing ReturnHeader94x and
 * two state ones sharing ReturnHeaderNc, with both headers embedding EmployerInfo. XmlSerializer
 * turns each public read/write property into a child element named after the property, and the
 * XmlRoot attributes fix the outer element names. Amounts are decimals, so they serialize through
 * invariant-culture formatting, with no rounding or scale applied by these classes.
 */
using System.Xml.Serialization;

namespace zendeDex.EFile.Models;

public enum PayrollEFileFormType
{
    Form941,
    Form940,
    Nc5,
    Nc3
}

public sealed class EmployerInfo
{
    public string EIN { get; set; } = string.Empty;
    public string StateWithholdingAccount { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string PrincipalOfficerName { get; set; } = string.Empty;
    public string PrincipalOfficerTitle { get; set; } = string.Empty;
    public string PrincipalOfficerPhone { get; set; } = string.Empty;
    public string PrincipalOfficerEmail { get; set; } = string.Empty;
}

public sealed class ReturnHeader94x
{
    public string ReturnType { get; set; } = string.Empty;
    public int TaxYear { get; set; }
    public string TaxPeriod { get; set; } = string.Empty;
    public string SoftwareName { get; set; } = string.Empty;
    public string SoftwareVersion { get; set; } = string.Empty;
    /// <summary>
    /// A string rather than a DateTime, so XmlSerializer writes exactly the text the caller
    /// supplies, in whatever format it was given.
    /// </summary>
    public string PreparedAtUtc { get; set; } = string.Empty;
    /// <summary>
    /// Initialized to an empty EmployerInfo, so serialization emits an Employer element with empty
    /// child elements instead of leaving it out, as would happen for a null reference.
    /// </summary>
    public EmployerInfo Employer { get; set; } = new();
}

public sealed class ReturnData941
{
    public decimal TotalWages { get; set; }
    public decimal SocialSecurityWages { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal MedicareWages { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal FederalIncomeTaxWithheld { get; set; }
    public decimal TotalTaxLiability { get; set; }
    public decimal DepositsMade { get; set; }
    public decimal BalanceDue { get; set; }
    public decimal Overpayment { get; set; }
}

/// <summary>
/// Without XmlRoot the root element would take the class name Irs941Return; this attribute sets it
/// to IRS941Return.
/// </summary>
[XmlRoot("IRS941Return")]
public sealed class Irs941Return
{
    /// <summary>
    /// The element name comes from the property name, which here matches its type name, so the XML
    /// reads ReturnHeader94x.
    /// </summary>
    public ReturnHeader94x ReturnHeader94x { get; set; } = new();
    public ReturnData941 ReturnData941 { get; set; } = new();
}

public sealed class ReturnData940
{
    public decimal FUTAWages { get; set; }
    public decimal FUTATaxRate { get; set; }
    public decimal FUTATax { get; set; }
    public decimal StateCreditReduction { get; set; }
    public decimal TotalTaxAfterAdjustments { get; set; }
    public decimal DepositsMade { get; set; }
    public decimal BalanceDue { get; set; }
    public decimal Overpayment { get; set; }
}

[XmlRoot("IRS940Return")]
public sealed class Irs940Return
{
    public ReturnHeader94x ReturnHeader94x { get; set; } = new();
    public ReturnData940 ReturnData940 { get; set; } = new();
}

public sealed class ReturnHeaderNc
{
    public int TaxYear { get; set; }
    public string ReturnType { get; set; } = string.Empty;
    public string TaxPeriod { get; set; } = string.Empty;
    public string PreparedAtUtc { get; set; } = string.Empty;
    public EmployerInfo Employer { get; set; } = new();
}

public sealed class NcWithholdingData
{
    public decimal NcWages { get; set; }
    public decimal NcWithholding { get; set; }
}

/// <summary>
/// The root element is NC5Return, even though the class is NcWithholdingReturn.
/// </summary>
[XmlRoot("NC5Return")]
public sealed class NcWithholdingReturn
{
    public ReturnHeaderNc ReturnHeaderNc { get; set; } = new();
    /// <summary>
    /// The element is named after the property, so the XML shows ReturnDataNc5 rather than the type
    /// name NcWithholdingData.
    /// </summary>
    public NcWithholdingData ReturnDataNc5 { get; set; } = new();
}

public sealed class NcAnnualData
{
    public decimal TotalNcWages { get; set; }
    public decimal TotalNcWithholding { get; set; }
    public int EmployeeCount { get; set; }
}

[XmlRoot("NC3Return")]
public sealed class NcAnnualReconciliation
{
    public ReturnHeaderNc ReturnHeaderNc { get; set; } = new();
    /// <summary>
    /// As with the withholding return, the element name ReturnDataNc3 comes from the property, not
    /// from NcAnnualData.
    /// </summary>
    public NcAnnualData ReturnDataNc3 { get; set; } = new();
}
