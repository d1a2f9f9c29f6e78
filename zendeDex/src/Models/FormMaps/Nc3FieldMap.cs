/*
 * Places NC3 fields by X, Y and font size under each field's name; FormFieldMapDefaults.Create
 * copies this table for the name "NC3".
 */
namespace zendeDex.Models.FormMaps;

public static class Nc3FieldMap
{
    /// <summary>
    /// Header rows step 28 in Y from 200 to 284, the same header layout as Nc5FieldMap. The X 520
    /// column steps 38 and holds EmployeeCount, a count, alongside the two money totals.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["EmployerName"] = new FormFieldPosition { FieldName = "EmployerName", X = 72, Y = 200, FontSize = 11 },
        ["EIN"] = new FormFieldPosition { FieldName = "EIN", X = 72, Y = 228, FontSize = 11 },
        ["EmployerAddress"] = new FormFieldPosition { FieldName = "EmployerAddress", X = 72, Y = 256, FontSize = 10 },
        ["PrincipalOfficerLine"] = new FormFieldPosition { FieldName = "PrincipalOfficerLine", X = 72, Y = 284, FontSize = 9 },
        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 620, Y = 260, FontSize = 12 },

        ["TotalStateWithholding"] = new FormFieldPosition { FieldName = "TotalStateWithholding", X = 520, Y = 400, FontSize = 11 },
        ["TotalWages"] = new FormFieldPosition { FieldName = "TotalWages", X = 520, Y = 438, FontSize = 11 },
        ["EmployeeCount"] = new FormFieldPosition { FieldName = "EmployeeCount", X = 520, Y = 476, FontSize = 11 }
    };
}
