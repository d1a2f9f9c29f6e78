/*
 * Keeps named timestamps inside a time entry's Notes text as "[name:value]" markers. Setting a
 * marker first strips every marker of that name, so reading then finds a single one.
 */
namespace zendeDex.Services.TimeTracking;

using Models = zendeDex.Models.TimeTracking;

/// <summary>
/// Các mốc thời gian được lưu ngay trong <see cref="Models.TimeEntry"/> dưới dạng
/// marker trong Notes (vd "[AT:2026-01-31T08:00:00.0000000]").
/// </summary>
internal static class TimeEntryMarkerExtensions
{
    public static DateTime? NotesMarkerToDate(this Models.TimeEntry entry, string name)
    {
        // Null or whitespace-only Notes holds no markers.
        if (string.IsNullOrWhiteSpace(entry.Notes)) return null;
        var token = $"[{name}:";
        var start = entry.Notes.IndexOf(token, StringComparison.Ordinal);
        if (start < 0) return null;
        var end = entry.Notes.IndexOf(']', start);
        if (end < 0) return null;
        var raw = entry.Notes.Substring(start + token.Length, end - start - token.Length);
        // The text between the colon and the first following ']' is parsed; text that fails to
        // parse gives null rather than throwing.
        return DateTime.TryParse(raw, out var dt) ? dt : null;
    }

    public static void SetMarker(this Models.TimeEntry entry, string name, DateTime value)
    {
        entry.RemoveMarker(name);
        // The round-trip "O" format writes values like 2026-01-31T08:00:00.0000000, which
        // NotesMarkerToDate parses back.
        var marker = $"[{name}:{value:O}]";
        entry.Notes = string.IsNullOrWhiteSpace(entry.Notes) ? marker : entry.Notes + " " + marker;
    }

    public static void RemoveMarker(this Models.TimeEntry entry, string name)
    {
        if (string.IsNullOrWhiteSpace(entry.Notes)) return;
        var token = $"[{name}:";
        while (true)
        {
            var start = entry.Notes!.IndexOf(token, StringComparison.Ordinal);
            if (start < 0) break;
            var end = entry.Notes.IndexOf(']', start);
            // A token with no closing bracket ends the loop and stays in Notes.
            if (end < 0) break;
            // Trim only tidies the ends, so a removed middle marker leaves two adjacent spaces.
            entry.Notes = entry.Notes.Remove(start, end - start + 1).Trim();
        }
    }
}
