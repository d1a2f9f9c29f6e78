/*
 * Generates and saves reminder alerts for every company once per calendar day. A text file in the
 * user's application data folder records the last completed day. RunIfDueAsync skips all work when
 * that file parses to the supplied day. When the file is missing, unparseable or holds another
 * day, it processes each company in turn and then writes the new date.
 */
using zendeDex.Models;

namespace zendeDex.Services.Scheduler;

public sealed class DailyReminderScheduler
{
    private readonly ICompanyService _companyService;
    private readonly IReminderEngineService _reminderEngineService;

    public DailyReminderScheduler(
        ICompanyService companyService,
        IReminderEngineService reminderEngineService)
    {
        _companyService = companyService;
        _reminderEngineService = reminderEngineService;
    }

    public async Task RunIfDueAsync(DateTime today, CancellationToken cancellationToken = default)
    {
        var markerPath = GetMarkerPath();
        var day = today.Date;

        if (File.Exists(markerPath))
        {
            var content = await File.ReadAllTextAsync(markerPath, cancellationToken);
            // The marker is written as yyyy-MM-dd, and TryParse reads it back with the current
            // culture. Any parse failure simply lets the run proceed.
            if (DateTime.TryParse(content, out var lastRun) &&
                lastRun.Date == day)
            {
                return;
            }
        }

        var companies = await _companyService.GetAllAsync(cancellationToken);
        foreach (var company in companies)
        {
            var alerts = await _reminderEngineService.GenerateAlertsAsync(company.Id, day, cancellationToken);
            await _reminderEngineService.SaveAlertsAsync(alerts, cancellationToken);
        }

        // The marker is written only after every company finishes. If any step throws, the next
        // call repeats the whole day, including companies already processed.
        Directory.CreateDirectory(Path.GetDirectoryName(markerPath)!);
        await File.WriteAllTextAsync(markerPath, day.ToString("yyyy-MM-dd"), cancellationToken);
    }

    private static string GetMarkerPath()
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        return Path.Combine(root, "zendeDex", "Scheduler", "daily-reminders-last-run.txt");
    }
}
