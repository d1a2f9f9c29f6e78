/*
 * Places NC5 fields by X, Y and font size under each field's name, for FormFieldMapDefaults.Create
 * under "NC5".
 */
namespace zendeDex.Models.FormMaps;

public static class Nc5FieldMap
{
    /// <summary>
    /// The first five entries repeat Nc3FieldMap's header coordinates exactly. Period, at Y 300,
    /// sits only 16 below PrincipalOfficerLine, closer than the 28 step above it. The single total
    /// uses size 12.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["EmployerName"] = new FormFieldPosition { FieldName = "EmployerName", X = 72, Y = 200, FontSize = 11 },
        ["EIN"] = new FormFieldPosition { FieldName = "EIN", X = 72, Y = 228, FontSize = 11 },
        ["EmployerAddress"] = new FormFieldPosition { FieldName = "EmployerAddress", X = 72, Y = 256, FontSize = 10 },
        ["PrincipalOfficerLine"] = new FormFieldPosition { FieldName = "PrincipalOfficerLine", X = 72, Y = 284, FontSize = 9 },
        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 620, Y = 260, FontSize = 12 },
        ["Period"] = new FormFieldPosition { FieldName = "Period", X = 72, Y = 300, FontSize = 10 },
        ["TotalStateWithholding"] = new FormFieldPosition { FieldName = "TotalStateWithholding", X = 520, Y = 480, FontSize = 12 }
    };
}
