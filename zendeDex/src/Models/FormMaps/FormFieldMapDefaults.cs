/*
 * Turns a form name into a fresh, editable field map by picking one of the static tables and
 * copying each of its entries.
 */
namespace zendeDex.Models.FormMaps;

public static class FormFieldMapDefaults
{
    public static Dictionary<string, FormFieldPosition> Create(string formName)
    {
        // The name is upper-cased with invariant rules, so "form941" and "Form941" both match, but
        // spacing must be exact: "Form 941" falls through to the empty map. A null name throws
        // before the switch runs.
        var positions = formName.ToUpperInvariant() switch
        {
            "FORM941" => Form941FieldMap.Positions,
            "FORM940" => Form940FieldMap.Positions,
            "NC5" => Nc5FieldMap.Positions,
            "NC3" => Nc3FieldMap.Positions,
            "1099NEC" => Nec1099FieldMap.Positions,
            "1099MISC" => Misc1099FieldMap.Positions,
            "1096" => Form1096FieldMap.Positions,
            _ => new Dictionary<string, FormFieldPosition>()
        };

        // Each position is rebuilt as a new object, so callers never share entries with the static
        // tables. A Page of 0 or less becomes 1 (Page 0 gives 1, while Page 2 stays 2).
        return positions.ToDictionary(kv => kv.Key, kv => new FormFieldPosition
        {
            FieldName = kv.Value.FieldName,
            X = kv.Value.X,
            Y = kv.Value.Y,
            FontSize = kv.Value.FontSize,
            Page = kv.Value.Page <= 0 ? 1 : kv.Value.Page
        });
    }
}
