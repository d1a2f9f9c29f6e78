/*
 * Places 1099-MISC fields by X, Y and font size under each field's name, for
 * FormFieldMapDefaults.Create under "1099MISC". The amount keys match Form1099Misc property names
 * such as Rent and StateTax. The two party blocks use Vendor and Company keys.
 */
namespace zendeDex.Models.FormMaps;

public static class Misc1099FieldMap
{
    /// <summary>
    /// Vendor fields at X 72 and company fields at X 390 share the Ys 220, 250 and 280, which sets
    /// the two blocks side by side. Amounts step 40 in Y from 340 to 540 at X 520. StateIdNumber,
    /// at X 72 and Y 520, falls between the StateWages and StateTax rows.
    /// </summary>
    public static readonly Dictionary<string, FormFieldPosition> Positions = new()
    {
        ["VendorName"] = new FormFieldPosition { FieldName = "VendorName", X = 72, Y = 220, FontSize = 10 },
        ["VendorTIN"] = new FormFieldPosition { FieldName = "VendorTIN", X = 72, Y = 250, FontSize = 10 },
        ["VendorAddress"] = new FormFieldPosition { FieldName = "VendorAddress", X = 72, Y = 280, FontSize = 9 },

        ["Rent"] = new FormFieldPosition { FieldName = "Rent", X = 520, Y = 340, FontSize = 11 },
        ["Royalties"] = new FormFieldPosition { FieldName = "Royalties", X = 520, Y = 380, FontSize = 11 },
        ["OtherIncome"] = new FormFieldPosition { FieldName = "OtherIncome", X = 520, Y = 420, FontSize = 11 },
        ["FederalWithholding"] = new FormFieldPosition { FieldName = "FederalWithholding", X = 520, Y = 460, FontSize = 11 },
        ["StateWages"] = new FormFieldPosition { FieldName = "StateWages", X = 520, Y = 500, FontSize = 11 },
        ["StateTax"] = new FormFieldPosition { FieldName = "StateTax", X = 520, Y = 540, FontSize = 11 },
        ["StateIdNumber"] = new FormFieldPosition { FieldName = "StateIdNumber", X = 72, Y = 520, FontSize = 10 },

        ["CompanyName"] = new FormFieldPosition { FieldName = "CompanyName", X = 390, Y = 220, FontSize = 10 },
        ["CompanyEIN"] = new FormFieldPosition { FieldName = "CompanyEIN", X = 390, Y = 250, FontSize = 10 },
        ["CompanyAddress"] = new FormFieldPosition { FieldName = "CompanyAddress", X = 390, Y = 280, FontSize = 9 },

        ["Year"] = new FormFieldPosition { FieldName = "Year", X = 620, Y = 180, FontSize = 11 }
    };
}
