/*
 * Collects one year's compliance events for a company from four sources in a fixed order: payroll
 * liabilities, the federal 941 deposit schedule, state deposit schedules and active reminder
 * alerts. Each source is mapped into ComplianceCalendarEvent objects in one list, which is then
 * de-duplicated and sorted by date and title. Building the calendar also generates and saves
 * reminder alerts, so it writes through the reminder service as well as reading from it.
 * GetSubscriptionUrl only formats a relative path from the company id.
 */
using zendeDex.Models.Calendar;
using zendeDex.Models.Liabilities;

namespace zendeDex.Services.Calendar
{
    public sealed class ComplianceCalendarBuilder : IComplianceCalendarBuilder
    {
        private readonly IPayrollLiabilityService _liabilityService;
        private readonly IReminderEngineService _reminderEngineService;
        private readonly IDepositFrequencyEngine _depositFrequencyEngine;
        private readonly ICompanyService _companyService;

        public ComplianceCalendarBuilder(
            IPayrollLiabilityService liabilityService,
            IReminderEngineService reminderEngineService,
            IDepositFrequencyEngine depositFrequencyEngine,
            ICompanyService companyService)
        {
            _liabilityService = liabilityService;
            _reminderEngineService = reminderEngineService;
            _depositFrequencyEngine = depositFrequencyEngine;
            _companyService = companyService;
        }

        public async Task<List<ComplianceCalendarEvent>> BuildCalendarAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
        {
            var events = new List<ComplianceCalendarEvent>();
            // The range runs from January 1 to December 31 of the requested year, and each
            // liability event uses its due date as both start and end.
            var range = new DateRange(new DateTime(year, 1, 1), new DateTime(year, 12, 31));
            var liabilities = await _liabilityService.GetLiabilitiesAsync(companyId, range, cancellationToken);
            foreach (var liability in liabilities)
            {
                events.Add(new ComplianceCalendarEvent
                {
                    Title = $"{liability.JurisdictionCode} {liability.LiabilityType} due",
                    Description = $"Amount Due: {liability.AmountDue:N2}\nPaid: {liability.AmountPaid:N2}\nStatus: {liability.Status}\nFrequency: {liability.ExpectedDepositFrequency}\n{liability.FrequencyNotes}",
                    StartDate = liability.DueDate.Date,
                    EndDate = liability.DueDate.Date,
                    Jurisdiction = liability.JurisdictionCode,
                    LiabilityType = liability.LiabilityType.ToString(),
                    Severity = MapSeverity(liability.Status, liability.IsNextDayRequired),
                    RelatedLiabilityId = liability.LiabilityId
                });
            }

            // Schedule events mark the date a deposit cadence takes effect rather than a payment,
            // so they carry Info severity and no linked liability.
            var federalSchedule = await _depositFrequencyEngine.GetFederal941DepositScheduleAsync(companyId, year, cancellationToken);
            events.Add(new ComplianceCalendarEvent
            {
                Title = $"Federal 941 deposit cadence: {federalSchedule.Frequency}",
                Description = federalSchedule.Notes,
                StartDate = federalSchedule.EffectiveFrom.Date,
                EndDate = federalSchedule.EffectiveFrom.Date,
                Jurisdiction = "FED",
                LiabilityType = "941",
                Severity = "Info",
                RelatedLiabilityId = null
            });

            foreach (var stateSchedule in await _depositFrequencyEngine.GetStateDepositSchedulesAsync(companyId, year, cancellationToken))
            {
                events.Add(new ComplianceCalendarEvent
                {
                    Title = $"{stateSchedule.JurisdictionCode} {stateSchedule.LiabilityType} cadence: {stateSchedule.Frequency}",
                    Description = stateSchedule.Notes,
                    StartDate = stateSchedule.EffectiveFrom.Date,
                    EndDate = stateSchedule.EffectiveFrom.Date,
                    Jurisdiction = stateSchedule.JurisdictionCode,
                    LiabilityType = stateSchedule.LiabilityType,
                    Severity = "Info",
                    RelatedLiabilityId = null
                });
            }

            // Alerts are generated as of today rather than for the requested year. They are saved
            // before the active list is read, so alerts created in this call can appear among the
            // active ones. Only alerts with a due date inside the year become events.
            var alerts = await _reminderEngineService.GenerateAlertsAsync(companyId, DateTime.Today, cancellationToken);
            await _reminderEngineService.SaveAlertsAsync(alerts, cancellationToken);
            var active = await _reminderEngineService.GetActiveAlertsAsync(companyId, cancellationToken);
            events.AddRange(active
                .Where(a => a.DueDate.HasValue && a.DueDate.Value.Year == year)
                .Select(a => new ComplianceCalendarEvent
                {
                    Title = a.Title,
                    Description = a.Message,
                    StartDate = a.DueDate!.Value.Date,
                    EndDate = a.DueDate!.Value.Date,
                    Jurisdiction = a.Jurisdiction,
                    LiabilityType = a.AlertType,
                    Severity = a.Severity.ToString(),
                    RelatedLiabilityId = a.RelatedLiabilityId
                }));

            // Events sharing title, start day, jurisdiction and liability type collapse to the
            // first one added. Because GroupBy keeps source order, a liability event wins over a
            // later schedule or alert with the same key. Differing end dates, descriptions or
            // severities on the dropped duplicates are lost.
            return events
                .GroupBy(e => $"{e.Title}|{e.StartDate:yyyyMMdd}|{e.Jurisdiction}|{e.LiabilityType}")
                .Select(g => g.First())
                .OrderBy(e => e.StartDate)
                .ThenBy(e => e.Title)
                .ToList();
        }

        public string GetSubscriptionUrl(Guid companyId) => $"/calendar/{companyId}/compliance.ics";

        /// <summary>
        /// The next-day flag overrides the status, so a liability needing next-day deposit is
        /// Critical whatever its status. Otherwise Overdue maps to Critical, Due to Warning and
        /// every other status to Info.
        /// </summary>
        private static string MapSeverity(PayrollLiabilityStatus status, bool nextDay)
        {
            if (nextDay) return "Critical";
            return status switch
            {
                PayrollLiabilityStatus.Overdue => "Critical",
                PayrollLiabilityStatus.Due => "Warning",
                _ => "Info"
            };
        }
    }
}
