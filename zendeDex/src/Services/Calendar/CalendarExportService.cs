/*
 * Renders compliance events as one iCalendar text block of all-day events, ordered by start date
 * and then title. Each event gets its UID from StableUid, and its title and description pass
 * through Escape. A single UTC timestamp, taken before the loop, is stamped on every event from
 * the same call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using zendeDex.Models.Calendar;

namespace zendeDex.Services.Calendar
{
    public sealed class CalendarExportService : ICalendarExportService
    {
        public Task<string> GenerateIcsAsync(List<ComplianceCalendarEvent> events)
        {
            var sb = new StringBuilder();
            sb.AppendLine("BEGIN:VCALENDAR");
            sb.AppendLine("VERSION:2.0");
            sb.AppendLine("PRODID:-//zendeDex//Compliance Calendar//EN");
            sb.AppendLine("CALSCALE:GREGORIAN");
            sb.AppendLine("METHOD:PUBLISH");
            var stamp = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'");
            foreach (var evt in events.OrderBy(e => e.StartDate).ThenBy(e => e.Title))
            {
                var uid = $"{StableUid(evt)}@iquickpayroll.local";
                var startDate = evt.StartDate.Date.ToString("yyyyMMdd");
                // All-day end dates are exclusive in iCalendar, so one day is added: an event that
                // starts and ends on day D gets DTSTART D and DTEND D+1.
                var endExclusive = evt.EndDate.Date.AddDays(1).ToString("yyyyMMdd");
                var summary = Escape(evt.Title);
                var description = Escape(evt.Description);
                sb.AppendLine("BEGIN:VEVENT");
                sb.AppendLine($"UID:{uid}");
                sb.AppendLine($"DTSTAMP:{stamp}");
                sb.AppendLine($"DTSTART;VALUE=DATE:{startDate}");
                sb.AppendLine($"DTEND;VALUE=DATE:{endExclusive}");
                sb.AppendLine($"SUMMARY:{summary}");
                sb.AppendLine($"DESCRIPTION:{description}");
                sb.AppendLine("END:VEVENT");
            }
            sb.AppendLine("END:VCALENDAR");
            return Task.FromResult(sb.ToString());
        }

        private static string Escape(string value)
        {
            // Backslashes are doubled first so the backslashes added by later replacements stay
            // single. CRLF is replaced before LF so a Windows line break becomes one \n rather
            // than a stray CR followed by \n. For example, a,b;c becomes a\,b\;c.
            return value
                .Replace("\\", "\\\\", StringComparison.Ordinal)
                .Replace(";", "\\;", StringComparison.Ordinal)
                .Replace(",", "\\,", StringComparison.Ordinal)
                .Replace("\r\n", "\\n", StringComparison.Ordinal)
                .Replace("\n", "\\n", StringComparison.Ordinal);
        }

        /// <summary>
        /// Derives a UID from the event's dates, title, jurisdiction and type so the same event
        /// keeps the same UID across exports.
        /// </summary>
        private static string StableUid(ComplianceCalendarEvent evt)
        {
            var key = string.Join("|",
                evt.StartDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                evt.EndDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                evt.Title ?? string.Empty,
                evt.Jurisdiction ?? string.Empty,
                evt.LiabilityType ?? string.Empty);
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                // Only the first 16 of the 32 hash bytes are kept, giving 32 lowercase hex
                // characters.
                return BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
