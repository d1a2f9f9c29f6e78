namespace zendeDex.Models.FormMaps;

/// <summary>
/// Print positions for the W-3 transmittal, on the W-2 grid: employer block at X = 72 and the totals in
/// the W-2 box positions.
/// </summary>
public static class W3FieldMap
{
    /// <summary>
    /// Page is never set, so everything prints on page 1. EmployeeCount takes X = 72, Y = 160, the
    /// spot SSN holds on the W-2 map. State totals sit at X = 320 and 480, not at the W-2's 200 and
    /// 320, though they share Y = 480.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 700, Y = 120, FontSize = 12 },

        ["EmployerEIN"] = new FormFieldPosition { FieldName = "EmployerEIN", X = 72, Y = 200, FontSize = 11 },
        ["EmployerName"] = new FormFieldPosition { FieldName = "EmployerName", X = 72, Y = 232, FontSize = 10 },
        ["EmployerAddress"] = new FormFieldPosition { FieldName = "EmployerAddress", X = 72, Y = 252, FontSize = 10 },
        ["EmployeeCount"] = new FormFieldPosition { FieldName = "EmployeeCount", X = 72, Y = 160, FontSize = 11 },

        ["TotalWages"] = new FormFieldPosition { FieldName = "TotalWages", X = 420, Y = 160, FontSize = 11 },
        ["TotalFederalWithholding"] = new FormFieldPosition { FieldName = "TotalFederalWithholding", X = 600, Y = 160, FontSize = 11 },
        ["TotalSocialSecurityWages"] = new FormFieldPosition { FieldName = "TotalSocialSecurityWages", X = 420, Y = 200, FontSize = 11 },
        ["TotalSocialSecurityTax"] = new FormFieldPosition { FieldName = "TotalSocialSecurityTax", X = 600, Y = 200, FontSize = 11 },
        ["TotalMedicareWages"] = new FormFieldPosition { FieldName = "TotalMedicareWages", X = 420, Y = 240, FontSize = 11 },
        ["TotalMedicareTax"] = new FormFieldPosition { FieldName = "TotalMedicareTax", X = 600, Y = 240, FontSize = 11 },

        ["TotalStateWages"] = new FormFieldPosition { FieldName = "TotalStateWages", X = 320, Y = 480, FontSize = 10 },
        ["TotalStateTax"] = new FormFieldPosition { FieldName = "TotalStateTax", X = 480, Y = 480, FontSize = 10 }
    };
}
