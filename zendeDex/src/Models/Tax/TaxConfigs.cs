namespace zendeDex.Models.Tax;

/// <summary>One bracket of a rate schedule: income from Min up to Max taxed at Rate (0.22 = 22%).</summary>
public class FederalBracket
{
    public decimal Min { get; set; }
    public decimal Max { get; set; } = decimal.MaxValue;
    public decimal Rate { get; set; }
}

/// <summary>
/// Federal withholding figures for a year (IRS Pub 15-T): standard deductions and income tax rate
/// schedules per filing status (Brackets is single / married filing separately), the 2019-or-earlier
/// W-4 allowance value, the supplemental rate and the FICA limits.
/// </summary>
public class FederalTaxConfig
{
    public int TaxYear { get; set; }
    public decimal StandardDeduction { get; set; }
    public decimal StandardDeductionMarried { get; set; }
    public decimal StandardDeductionHeadOfHousehold { get; set; }
    public decimal WithholdingAllowanceAnnualValue { get; set; }
    public decimal SupplementalRate { get; set; }
    public decimal SocialSecurityWageBase { get; set; }
    public decimal MedicareAdditionalThreshold { get; set; }
    public List<FederalBracket> Brackets { get; set; } = new();
    public List<FederalBracket> BracketsMarried { get; set; } = new();
    public List<FederalBracket> BracketsHeadOfHousehold { get; set; } = new();
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}

/// <summary>A state's flat rate and standard deductions for a year.</summary>
public class FlatRateStateTaxConfig
{
    public int Year { get; set; }
    public decimal FlatRate { get; set; }
    public decimal StandardDeductionSingle { get; set; }
    public decimal StandardDeductionMarried { get; set; }
}

public class NcTaxConfig : FlatRateStateTaxConfig
{
}

/// <summary>
/// A state's wage withholding rules: "flat" (FlatRate) or "brackets" (progressive Brackets), a
/// deduction per withholding allowance, and resident local jurisdictions with their rates.
/// </summary>
public class StateIncomeTaxConfig : FlatRateStateTaxConfig
{
    public string StateCode { get; set; } = string.Empty;
    public int TaxYear { get; set; }
    public string CalculationMethod { get; set; } = "flat";
    public bool UsesBracketMethod =>
        CalculationMethod.StartsWith("bracket", StringComparison.OrdinalIgnoreCase)
        || CalculationMethod.Equals("progressive", StringComparison.OrdinalIgnoreCase);
    public bool HasNoIncomeTaxOnWages { get; set; }
    public decimal AllowanceAnnualCredit { get; set; }
    public List<FederalBracket> Brackets { get; set; } = new();
    public List<LocalTaxJurisdiction> LocalJurisdictions { get; set; } = new();
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}

public class LocalTaxJurisdiction
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public decimal Rate { get; set; }
}
