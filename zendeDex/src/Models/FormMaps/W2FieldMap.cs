namespace zendeDex.Models.FormMaps;

/// <summary>
/// Print positions for the W-2, on the same grid as the 941 map: employee and employer blocks at X = 72, the
/// numbered amount boxes in two columns at X = 420 and X = 600, state and local boxes along the bottom.
/// </summary>
public static class W2FieldMap
{
    /// <summary>
    /// Keys repeat each FieldName and must match it; Page is never set, so all fields go on page 1.
    /// Amounts pair by row: wage box at X = 420 and its tax at X = 600, at Y = 160, 200 and 240.
    /// The three checkboxes sit 60 apart at Y = 360. State and local amounts share Y = 480, spaced
    /// 120 apart from X = 200. EmployerEIN and the amount rows line up with the W-3 map.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["Copy"] = new FormFieldPosition { FieldName = "Copy", X = 620, Y = 120, FontSize = 12 },
        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 700, Y = 120, FontSize = 12 },

        ["SSN"] = new FormFieldPosition { FieldName = "SSN", X = 72, Y = 160, FontSize = 11 },
        ["EmployerEIN"] = new FormFieldPosition { FieldName = "EmployerEIN", X = 72, Y = 200, FontSize = 11 },
        ["EmployerName"] = new FormFieldPosition { FieldName = "EmployerName", X = 72, Y = 232, FontSize = 10 },
        ["EmployerAddress"] = new FormFieldPosition { FieldName = "EmployerAddress", X = 72, Y = 252, FontSize = 10 },
        ["EmployeeName"] = new FormFieldPosition { FieldName = "EmployeeName", X = 72, Y = 320, FontSize = 11 },
        ["EmployeeAddress"] = new FormFieldPosition { FieldName = "EmployeeAddress", X = 72, Y = 344, FontSize = 10 },

        ["Wages"] = new FormFieldPosition { FieldName = "Wages", X = 420, Y = 160, FontSize = 11 },
        ["FederalWithholding"] = new FormFieldPosition { FieldName = "FederalWithholding", X = 600, Y = 160, FontSize = 11 },
        ["SocialSecurityWages"] = new FormFieldPosition { FieldName = "SocialSecurityWages", X = 420, Y = 200, FontSize = 11 },
        ["SocialSecurityTax"] = new FormFieldPosition { FieldName = "SocialSecurityTax", X = 600, Y = 200, FontSize = 11 },
        ["MedicareWages"] = new FormFieldPosition { FieldName = "MedicareWages", X = 420, Y = 240, FontSize = 11 },
        ["MedicareTax"] = new FormFieldPosition { FieldName = "MedicareTax", X = 600, Y = 240, FontSize = 11 },
        ["OtherCodes"] = new FormFieldPosition { FieldName = "OtherCodes", X = 600, Y = 320, FontSize = 10 },
        ["StatutoryEmployee"] = new FormFieldPosition { FieldName = "StatutoryEmployee", X = 420, Y = 360, FontSize = 11 },
        ["RetirementPlan"] = new FormFieldPosition { FieldName = "RetirementPlan", X = 480, Y = 360, FontSize = 11 },
        ["ThirdPartySickPay"] = new FormFieldPosition { FieldName = "ThirdPartySickPay", X = 540, Y = 360, FontSize = 11 },

        ["StateWages"] = new FormFieldPosition { FieldName = "StateWages", X = 200, Y = 480, FontSize = 10 },
        ["StateTax"] = new FormFieldPosition { FieldName = "StateTax", X = 320, Y = 480, FontSize = 10 },
        ["LocalWages"] = new FormFieldPosition { FieldName = "LocalWages", X = 440, Y = 480, FontSize = 10 },
        ["LocalTax"] = new FormFieldPosition { FieldName = "LocalTax", X = 560, Y = 480, FontSize = 10 }
    };
}
