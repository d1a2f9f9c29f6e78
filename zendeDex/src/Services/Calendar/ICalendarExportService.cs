/*
 * Contract that turns a list of compliance calendar events into a string.
 */
using zendeDex.Models.Calendar;

namespace zendeDex.Services.Calendar
{
    public interface ICalendarExportService
    {
        Task<string> GenerateIcsAsync(List<ComplianceCalendarEvent> events);
    }
}
