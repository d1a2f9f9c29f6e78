/*
 * Places each Form 940 field by X, Y and font size under its name; FormFieldMapDefaults.Create
 * copies this table when given "Form940" in any letter case.
 */
namespace zendeDex.Models.FormMaps;

public static class Form940FieldMap
{
    /// <summary>
    /// Amount rows sit in an X 520 column that steps 38 in Y (440, 478, 516, 554). TotalDue jumps
    /// to 620 and uses the larger size 12. Page is left unset here, and Create turns any Page of 0
    /// or less into 1.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["EmployerName"] = new FormFieldPosition { FieldName = "EmployerName", X = 72, Y = 200, FontSize = 11 },
        ["EIN"] = new FormFieldPosition { FieldName = "EIN", X = 72, Y = 232, FontSize = 11 },
        ["EmployerAddress"] = new FormFieldPosition { FieldName = "EmployerAddress", X = 72, Y = 260, FontSize = 10 },
        ["PrincipalOfficerLine"] = new FormFieldPosition { FieldName = "PrincipalOfficerLine", X = 72, Y = 288, FontSize = 9 },
        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 620, Y = 268, FontSize = 12 },

        ["TotalFUTAWages"] = new FormFieldPosition { FieldName = "TotalFUTAWages", X = 520, Y = 440, FontSize = 11 },
        ["FUTATaxRate"] = new FormFieldPosition { FieldName = "FUTATaxRate", X = 520, Y = 478, FontSize = 11 },
        ["FUTATax"] = new FormFieldPosition { FieldName = "FUTATax", X = 520, Y = 516, FontSize = 11 },
        ["CreditReduction"] = new FormFieldPosition { FieldName = "CreditReduction", X = 520, Y = 554, FontSize = 11 },
        ["TotalDue"] = new FormFieldPosition { FieldName = "TotalDue", X = 520, Y = 620, FontSize = 12 }
    };
}
