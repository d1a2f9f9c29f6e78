/*
 * Maps field names to the catalog's canonical forms. It resolves each field's position, visibility
 * and text override from a layout snapshot. A slot 2 or 3 field falls back to its slot-1
 * counterpart, and positions then fall back to the definition's default. Stored positions are
 * template points relative to a slot origin taken from CheckPrintFieldCatalog. ToTemplatePoint and
 * ToPagePoint move between those points and page coordinates with caller-supplied offsets.
 */
using System;
using System.Linq;
using zendeDex.Models.Printing;

namespace zendeDex.Services.Printing
{
	/// <summary>
	/// Field names and coordinate helpers for the check print layout (template points ↔ page points).
	/// </summary>
	public static class CheckPrintLayoutHelper
	{
		/// <summary>
		/// Trims, then rewrites short and slot-1 aliases to catalog names. Prefixes match
		/// case-insensitively and the remainder keeps its case. Examples: " s2_Memo " becomes
		/// "Slot2_Memo", "Slot1_Payee" becomes "Payee", and "Slot3_Memo" is unchanged. Null or
		/// blank gives an empty string.
		/// </summary>
		public static string NormalizeFieldName(string? fieldName)
		{
			if (string.IsNullOrWhiteSpace(fieldName))
				return string.Empty;

			var normalized = fieldName.Trim();
			if (normalized.StartsWith("Slot1_", StringComparison.OrdinalIgnoreCase))
				return normalized[6..];
			if (normalized.StartsWith("s1_", StringComparison.OrdinalIgnoreCase))
				return normalized[3..];
			if (normalized.StartsWith("s2_", StringComparison.OrdinalIgnoreCase))
				return "Slot2_" + normalized[3..];
			if (normalized.StartsWith("s3_", StringComparison.OrdinalIgnoreCase))
				return "Slot3_" + normalized[3..];

			return normalized;
		}

		/// <summary>
		/// Returns false for blank names and for the Payee, Amount, AmountNumeric, AmountWords,
		/// CheckDate, CheckNumber and MicrLine base names in any slot, so "Slot3_Payee" is locked
		/// like "Payee". This list comparison is case-sensitive.
		/// </summary>
		public static bool CanEditFieldText(string fieldName)
		{
			var normalized = NormalizeFieldName(fieldName);
			if (string.IsNullOrWhiteSpace(normalized))
				return false;

			var fieldKey = ThreeCheckFieldBaseName(normalized);
			return fieldKey != "Payee" &&
			       fieldKey != "AmountNumeric" &&
			       fieldKey != "Amount" &&
			       fieldKey != "AmountWords" &&
			       fieldKey != "CheckDate" &&
			       fieldKey != "CheckNumber" &&
			       fieldKey != "MicrLine";
		}

		/// <summary>
		/// True for anything without a "Slot2_" or "Slot3_" prefix, including slot-1 names, the
		/// page label and an empty string.
		/// </summary>
		public static bool IsThreeCheckMasterFieldKey(string normalizedFieldName) =>
			!normalizedFieldName.StartsWith("Slot2_", StringComparison.OrdinalIgnoreCase) &&
			!normalizedFieldName.StartsWith("Slot3_", StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// Unlike MasterFieldNameForSlottedTag, this also strips "Slot1_" and returns unprefixed
		/// input as is.
		/// </summary>
		public static string ThreeCheckFieldBaseName(string normalizedFieldName)
		{
			if (normalizedFieldName.StartsWith("Slot2_", StringComparison.OrdinalIgnoreCase))
				return normalizedFieldName["Slot2_".Length..];
			if (normalizedFieldName.StartsWith("Slot3_", StringComparison.OrdinalIgnoreCase))
				return normalizedFieldName["Slot3_".Length..];
			if (normalizedFieldName.StartsWith("Slot1_", StringComparison.OrdinalIgnoreCase))
				return normalizedFieldName["Slot1_".Length..];
			return normalizedFieldName;
		}

		/// <summary>
		/// Lookup order: the exact name, then the slot-1 name for a "Slot2_" or "Slot3_" field,
		/// then the definition's default, so this always returns true. Example: with only "Memo"
		/// stored, "Slot3_Memo" takes Memo's point, so moving a slot-1 field also moves its copies
		/// that have no position of their own.
		/// </summary>
		public static bool TryResolveFieldPosition(string fieldName, CheckLayoutSnapshot snapshot, CheckFieldDefinition definition, out LayoutPoint point)
		{
			if (snapshot.FieldPositions.TryGetValue(fieldName, out point))
				return true;

			var master = MasterFieldNameForSlottedTag(fieldName);
			if (master != null && snapshot.FieldPositions.TryGetValue(master, out point))
				return true;

			point = new LayoutPoint(definition.DefaultX, definition.DefaultY);
			return true;
		}

		/// <summary>
		/// Hiding a slot-1 field also hides its slot 2 and 3 copies, but hiding "Slot2_Memo" leaves
		/// "Memo" visible.
		/// </summary>
		public static bool IsFieldHidden(string fieldName, CheckLayoutSnapshot snapshot)
		{
			if (snapshot.HiddenFields.Contains(fieldName))
				return true;
			var master = MasterFieldNameForSlottedTag(fieldName);
			return master != null && snapshot.HiddenFields.Contains(master);
		}

		/// <summary>
		/// Same fallback as positions, but with no default: returns false and an empty string when
		/// neither name has an override.
		/// </summary>
		public static bool TryResolveFieldTextOverride(string fieldName, CheckLayoutSnapshot snapshot, out string text)
		{
			if (snapshot.FieldTextOverrides.TryGetValue(fieldName, out text))
				return true;
			var master = MasterFieldNameForSlottedTag(fieldName);
			if (master != null && snapshot.FieldTextOverrides.TryGetValue(master, out text))
				return true;
			text = string.Empty;
			return false;
		}

		/// <summary>
		/// Inverse of ToPagePoint for the same definition and offsets. Example: slot 2 at page
		/// (100, 500) with zero offsets gives (100 - 28, 500 - 375) = (72, 125).
		/// </summary>
		public static LayoutPoint ToTemplatePoint(string fieldName, CheckFieldDefinition definition, double pageX, double pageY, double horizontalOffset, double verticalOffset)
		{
			var slotOriginX = definition.SlotIndex == 0 ? 0 : CheckPrintFieldCatalog.SlotOriginX;
			var slotOriginY = CheckPrintFieldCatalog.GetSlotOriginY(definition.SlotIndex);
			return new LayoutPoint(pageX - horizontalOffset - slotOriginX, pageY - verticalOffset - slotOriginY);
		}

		/// <summary>
		/// Slot 0 uses x origin 0 and y origin 4; other slots use x 28 and GetSlotOriginY.
		/// Continuing the example, (72, 125) in slot 2 returns (100, 500).
		/// </summary>
		public static (double PageX, double PageY) ToPagePoint(CheckFieldDefinition definition, LayoutPoint templatePoint, double horizontalOffset, double verticalOffset)
		{
			var slotOriginX = definition.SlotIndex == 0 ? 0 : CheckPrintFieldCatalog.SlotOriginX;
			var slotOriginY = CheckPrintFieldCatalog.GetSlotOriginY(definition.SlotIndex);
			return (slotOriginX + templatePoint.X + horizontalOffset, slotOriginY + templatePoint.Y + verticalOffset);
		}

		/// <summary>
		/// Only the "Slot2_" and "Slot3_" forms match. Bare, "Slot1_" and "s2_" names return null
		/// and so get no fallback.
		/// </summary>
		private static string? MasterFieldNameForSlottedTag(string fieldName)
		{
			if (fieldName.StartsWith("Slot2_", StringComparison.OrdinalIgnoreCase))
				return fieldName["Slot2_".Length..];
			if (fieldName.StartsWith("Slot3_", StringComparison.OrdinalIgnoreCase))
				return fieldName["Slot3_".Length..];
			return null;
		}
	}
}
