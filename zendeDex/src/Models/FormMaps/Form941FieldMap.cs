/*
 * Places each Form 941 field as an X, a Y and a font size under its name, from the employer header
 * and officer lines through the tax amount column to the three Schedule B accrual rows.
 * FormFieldMapDefaults.Create copies this table for "FORM941" in any letter case, so callers edit
 * their own copy and never these shared objects.
 */
namespace zendeDex.Models.FormMaps;

public static class Form941FieldMap
{
    /// <summary>
    /// Each key repeats its entry's FieldName, and an index initializer overwrites on a repeated
    /// key instead of throwing, so a duplicate would drop a field silently. Some pairs share a Y
    /// and differ only by X: EmployerState and EmployerZip at 292, Quarter and Year at 268, and the
    /// officer name and phone at 312. Tax amounts step 38 in Y from 420 to 648 at X 520.
    /// TotalTaxLiability sits at 720 in size 12, and the accrual rows step 22 from 760 at X 48.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["EmployerName"] = new FormFieldPosition { FieldName = "EmployerName", X = 72, Y = 200, FontSize = 11 },
        ["EIN"] = new FormFieldPosition { FieldName = "EIN", X = 72, Y = 232, FontSize = 11 },
        ["EmployerAddressStreet"] = new FormFieldPosition { FieldName = "EmployerAddressStreet", X = 72, Y = 252, FontSize = 10 },
        ["EmployerCity"] = new FormFieldPosition { FieldName = "EmployerCity", X = 72, Y = 272, FontSize = 10 },
        ["EmployerState"] = new FormFieldPosition { FieldName = "EmployerState", X = 72, Y = 292, FontSize = 11 },
        ["EmployerZip"] = new FormFieldPosition { FieldName = "EmployerZip", X = 168, Y = 292, FontSize = 11 },
        ["PrincipalOfficerName"] = new FormFieldPosition { FieldName = "PrincipalOfficerName", X = 72, Y = 312, FontSize = 10 },
        ["PrincipalOfficerTitle"] = new FormFieldPosition { FieldName = "PrincipalOfficerTitle", X = 72, Y = 328, FontSize = 10 },
        ["PrincipalOfficerPhone"] = new FormFieldPosition { FieldName = "PrincipalOfficerPhone", X = 320, Y = 312, FontSize = 10 },
        ["PrincipalOfficerEmail"] = new FormFieldPosition { FieldName = "PrincipalOfficerEmail", X = 320, Y = 328, FontSize = 9 },
        ["Line1NumberOfEmployees"] = new FormFieldPosition { FieldName = "Line1NumberOfEmployees", X = 420, Y = 338, FontSize = 10 },

        ["Quarter"] = new FormFieldPosition { FieldName = "Quarter", X = 620, Y = 268, FontSize = 12 },
        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 700, Y = 268, FontSize = 12 },

        ["TotalWages"] = new FormFieldPosition { FieldName = "TotalWages", X = 520, Y = 420, FontSize = 11 },
        ["FederalWithholding"] = new FormFieldPosition { FieldName = "FederalWithholding", X = 520, Y = 458, FontSize = 11 },
        ["SocialSecurityWages"] = new FormFieldPosition { FieldName = "SocialSecurityWages", X = 520, Y = 496, FontSize = 11 },
        ["SocialSecurityTax"] = new FormFieldPosition { FieldName = "SocialSecurityTax", X = 520, Y = 534, FontSize = 11 },
        ["MedicareWages"] = new FormFieldPosition { FieldName = "MedicareWages", X = 520, Y = 572, FontSize = 11 },
        ["MedicareTax"] = new FormFieldPosition { FieldName = "MedicareTax", X = 520, Y = 610, FontSize = 11 },
        ["Adjustments"] = new FormFieldPosition { FieldName = "Adjustments", X = 520, Y = 648, FontSize = 11 },
        ["TotalTaxLiability"] = new FormFieldPosition { FieldName = "TotalTaxLiability", X = 520, Y = 720, FontSize = 12 },

        ["AccrualMonth1ScheduleB"] = new FormFieldPosition { FieldName = "AccrualMonth1ScheduleB", X = 48, Y = 760, FontSize = 9 },
        ["AccrualMonth2ScheduleB"] = new FormFieldPosition { FieldName = "AccrualMonth2ScheduleB", X = 48, Y = 782, FontSize = 9 },
        ["AccrualMonth3ScheduleB"] = new FormFieldPosition { FieldName = "AccrualMonth3ScheduleB", X = 48, Y = 804, FontSize = 9 }
    };
}
