/*
 * Supplies the fixed geometry for printed checks: page sizes, the vertical origin of each check
 * slot, the bands a page splits into, and the field definitions with their default placements. Any
 * template name containing "ThreeCheck" selects the three-slot layout. In that layout, slot 2 and
 * slot 3 fields carry "Slot2_" and "Slot3_" prefixes and slot 1 uses bare names. Every other name
 * selects the single-check layout. Slot 0 holds only the page label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Graphics;

namespace zendeDex.Services.Printing
{
    public static class CheckPrintFieldCatalog
    {
	    /// <summary>
	    /// Default page size, used for any paper size other than "A4".
	    /// </summary>
	    public const double PageWidth = 816;
	    public const double PageHeight = 1056;
	    public const double A4PageWidth = 793.7;
	    public const double A4PageHeight = 1122.5;
	    /// <summary>
	    /// Horizontal origin for slotted fields. GetCheckBands also uses it as the total vertical
	    /// margin when it splits a page into three bands.
	    /// </summary>
	    public const double SlotOriginX = 28;

	    /// <summary>
	    /// Vertical origins of slots 1 to 3, read only through GetSlotOriginY.
	    /// </summary>
	    private static readonly double[] SlotOriginY = { 32, 375, 718 };

	    /// <summary>
	    /// The match is case-insensitive. Null or any value but "A4" gives the default size.
	    /// </summary>
	    public static (double Width, double Height) GetPageDimensions(string? paperSize) =>
		    string.Equals(paperSize, "A4", StringComparison.OrdinalIgnoreCase)
			    ? (A4PageWidth, A4PageHeight)
			    : (PageWidth, PageHeight);

	    /// <summary>
	    /// Slot 0 sits at 4, and slots 1 to 3 map to 32, 375 and 718. Any other index, negative
	    /// ones included, falls back to slot 1's 32.
	    /// </summary>
	    public static double GetSlotOriginY(int slotIndex) =>
		    slotIndex switch
		    {
			    0 => 4,
			    1 => SlotOriginY[0],
			    2 => SlotOriginY[1],
			    3 => SlotOriginY[2],
			    _ => SlotOriginY[0]
		    };

	    /// <summary>
	    /// The name must not be null, since Contains is called on it. A name like
	    /// "StandardThreeCheck" or "threecheckA" picks the 34-entry three-slot list.
	    /// </summary>
	    public static IReadOnlyList<CheckFieldDefinition> GetDefinitions(string layoutStorageTemplateName) =>
		    layoutStorageTemplateName.Contains("ThreeCheck", StringComparison.OrdinalIgnoreCase) ||
		    string.Equals(layoutStorageTemplateName, "StandardThreeCheck", StringComparison.OrdinalIgnoreCase)
			    ? ThreeCheckDefinitions
			    : SingleCheckDefinitions;

	    public static IReadOnlyList<Rect> GetCheckBands(string layoutStorageTemplateName, string? paperSize = null)
	    {
		    var (width, height) = GetPageDimensions(paperSize);
		    if (layoutStorageTemplateName.Contains("ThreeCheck", StringComparison.OrdinalIgnoreCase) ||
		        string.Equals(layoutStorageTemplateName, "StandardThreeCheck", StringComparison.OrdinalIgnoreCase))
		    {
			    // Example on the default page: (1056 - 28) / 3 = 342.67, so the bands start at y
			    // 24, 366.67 and 709.33, each 792 wide from x 12.
			    var bandHeight = (height - SlotOriginX) / 3;
			    return new[]
			    {
				    new Rect(12, 24, width - 24, bandHeight),
				    new Rect(12, 24 + bandHeight, width - 24, bandHeight),
				    new Rect(12, 24 + (bandHeight * 2), width - 24, bandHeight)
			    };
		    }

		    // Single layout: one band inset 12 on every side, which is 792 by 1032 on the default
		    // page.
		    return new[] { new Rect(12, 12, width - 24, height - 24) };
	    }

	    /// <summary>
	    /// Result: the page label, then eleven fields per slot in the same order, 34 entries in
	    /// all.
	    /// </summary>
	    private static IReadOnlyList<CheckFieldDefinition> BuildThreeCheckDefinitions()
	    {
		    var list = new List<CheckFieldDefinition>
		    {
			    new("PageLabel", 16, 4, 0, 10, false, false, 180, 18)
		    };

		    // Slot 1 gets no prefix, so its names match the single-check list and the bare names
		    // that NormalizeFieldName produces from "Slot1_" and "s1_".
		    AddSlot(list, 1, string.Empty);
		    AddSlot(list, 2, "Slot2_");
		    AddSlot(list, 3, "Slot3_");
		    return list;
	    }

	    /// <summary>
	    /// Every slot repeats the same values; only the slot index and name prefix differ.
	    /// Placement relative to the slot origin is therefore identical across slots.
	    /// </summary>
	    private static void AddSlot(ICollection<CheckFieldDefinition> list, int slot, string prefix)
	    {
		    list.Add(new CheckFieldDefinition($"{prefix}CompanyName", 16, 12, slot, 13, true, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}CompanyAddress", 16, 30, slot, 11, false, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}CheckDate", 618, 12, slot, 12, false, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}CheckNumber", 708, 12, slot, 12, false, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}Payee", 16, 68, slot, 13, true, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}AmountWords", 16, 88, slot, 11, false, false, 640, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}AmountNumeric", 690, 68, slot, 13, true, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}Memo", 16, 112, slot, 11, false, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}BottomNote", 16, 132, slot, 10, false, false, 180, 18));
		    list.Add(new CheckFieldDefinition($"{prefix}SignatureImage", 564, 118, slot, 11, false, true, 120, 40));
		    list.Add(new CheckFieldDefinition($"{prefix}MicrLine", 16, 156, slot, 11, false, false, 760, 18));
	    }

	    /// <summary>
	    /// Built once during type initialization; every three-check GetDefinitions call returns
	    /// this same instance.
	    /// </summary>
	    private static readonly IReadOnlyList<CheckFieldDefinition> ThreeCheckDefinitions = BuildThreeCheckDefinitions();

	    /// <summary>
	    /// Same values as slot 1 of the three-check list, plus the slot-0 page label: 12 entries.
	    /// </summary>
	    private static readonly IReadOnlyList<CheckFieldDefinition> SingleCheckDefinitions = new[]
	    {
		    new CheckFieldDefinition("PageLabel", 16, 4, 0, 10, false, false, 180, 18),
		    new CheckFieldDefinition("CompanyName", 16, 12, 1, 13, true, false, 180, 18),
		    new CheckFieldDefinition("CompanyAddress", 16, 30, 1, 11, false, false, 180, 18),
		    new CheckFieldDefinition("CheckDate", 618, 12, 1, 12, false, false, 180, 18),
		    new CheckFieldDefinition("CheckNumber", 708, 12, 1, 12, false, false, 180, 18),
		    new CheckFieldDefinition("Payee", 16, 68, 1, 13, true, false, 180, 18),
		    new CheckFieldDefinition("AmountWords", 16, 88, 1, 11, false, false, 640, 18),
		    new CheckFieldDefinition("AmountNumeric", 690, 68, 1, 13, true, false, 180, 18),
		    new CheckFieldDefinition("Memo", 16, 112, 1, 11, false, false, 180, 18),
		    new CheckFieldDefinition("BottomNote", 16, 132, 1, 10, false, false, 180, 18),
		    new CheckFieldDefinition("SignatureImage", 564, 118, 1, 11, false, true, 120, 40),
		    new CheckFieldDefinition("MicrLine", 16, 156, 1, 11, false, false, 760, 18)
	    };
    }
}
