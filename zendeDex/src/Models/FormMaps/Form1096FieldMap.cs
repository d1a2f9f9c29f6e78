/*
 * Holds the fixed placement table for Form 1096 output, giving each field an X, a Y and a font
 * size under its name; FormFieldMapDefaults.Create hands out copies of it for the name "1096".
 */
namespace zendeDex.Models.FormMaps;

public static class Form1096FieldMap
{
    /// <summary>
    /// Each key repeats its entry's FieldName. Index initializers overwrite instead of throwing, so
    /// a repeated key would silently replace the earlier entry. The contact rows at X 72 share Y
    /// 400 with TotalFederalWithholding at X 520.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["CompanyName"] = new FormFieldPosition { FieldName = "CompanyName", X = 72, Y = 200, FontSize = 11 },
        ["CompanyEIN"] = new FormFieldPosition { FieldName = "CompanyEIN", X = 72, Y = 232, FontSize = 11 },
        ["CompanyAddress"] = new FormFieldPosition { FieldName = "CompanyAddress", X = 72, Y = 260, FontSize = 10 },

        ["TotalForms"] = new FormFieldPosition { FieldName = "TotalForms", X = 520, Y = 360, FontSize = 11 },
        ["TotalFederalWithholding"] = new FormFieldPosition { FieldName = "TotalFederalWithholding", X = 520, Y = 400, FontSize = 11 },
        ["TotalPayments"] = new FormFieldPosition { FieldName = "TotalPayments", X = 520, Y = 440, FontSize = 11 },

        ["ContactName"] = new FormFieldPosition { FieldName = "ContactName", X = 72, Y = 400, FontSize = 10 },
        ["ContactPhone"] = new FormFieldPosition { FieldName = "ContactPhone", X = 72, Y = 432, FontSize = 10 },

        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 620, Y = 180, FontSize = 12 }
    };
}
