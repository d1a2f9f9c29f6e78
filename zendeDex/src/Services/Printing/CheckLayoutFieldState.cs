/*
 * Holds a layout's per-field edits: moved positions, replacement text and hidden fields, each
 * keyed by field name compared without regard to case.
 */
using System;
using System.Collections.Generic;
using zendeDex.Models.Printing;

namespace zendeDex.Services.Printing
{
    public sealed class CheckLayoutFieldState
    {
	    public Dictionary<string, LayoutPoint> FieldPositions { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	    public Dictionary<string, string> FieldTextOverrides { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	    public HashSet<string> HiddenFields { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
