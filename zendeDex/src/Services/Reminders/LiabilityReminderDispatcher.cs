/*
 * Sends upcoming liability reminders for all companies through the onboarding API and records what
 * was sent in the saved onboarding state. DispatchAsync first loads the state. It stops early
 * unless reminders are enabled, the user is signed in, a channel has a contact and twelve hours
 * have passed since the last run. It then walks each company's alerts inside the lead-day window.
 * Successful sends are keyed by alert Id and skipped on later runs, and the state is saved with a
 * new dispatch time. SendTestAsync sends a fixed message to the same contacts without touching
 * that state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Models.Onboarding;
using zendeDex.Models.Reminders;
using zendeDex.Resources.Strings;
using zendeDex.Services.Onboarding;

namespace zendeDex.Services.Reminders;

/// <summary>
/// Bridges local reminder alerts into SMS and/or email via the onboarding API.
/// It rate-limits itself with <see cref="MinimumDispatchInterval"/>.
/// </summary>
public sealed class LiabilityReminderDispatcher : ILiabilityReminderDispatcher
{
    private static readonly TimeSpan MinimumDispatchInterval = TimeSpan.FromHours(12);

    private readonly ICompanyService _companyService;
    private readonly IReminderEngineService _reminderEngine;
    private readonly OnboardingStateService _stateService;
    private readonly IOnboardingApiService _apiService;

    public LiabilityReminderDispatcher(
        ICompanyService companyService,
        IReminderEngineService reminderEngine,
        OnboardingStateService stateService,
        IOnboardingApiService apiService)
    {
        _companyService = companyService;
        _reminderEngine = reminderEngine;
        _stateService = stateService;
        _apiService = apiService;
    }

    /// <summary>
    /// Raised when a send fails with SMS error code out_of_credit. It carries the purchase URL and
    /// SMS error from the result.
    /// </summary>
    public event EventHandler<SmsOutOfCreditEventArgs>? OutOfCreditDetected;

    public async Task<int> DispatchAsync(CancellationToken cancellationToken = default)
    {
        // The state is loaded and saved with CancellationToken.None, so the caller's token cannot
        // interrupt reading or writing it.
        var state = await _stateService.LoadAsync(CancellationToken.None).ConfigureAwait(true);
        var prefs = state.LiabilityReminders;
        if (!prefs.Enabled || string.IsNullOrWhiteSpace(state.AuthToken))
        {
            return 0;
        }

        if (!prefs.SmsEnabled && !prefs.EmailEnabled)
        {
            return 0;
        }

        // At least one channel must be enabled and have a non-blank contact. For example, SMS
        // enabled with a blank phone and email disabled returns 0.
        if (!(prefs.SmsEnabled && !string.IsNullOrWhiteSpace(prefs.Phone))
            && !(prefs.EmailEnabled && !string.IsNullOrWhiteSpace(prefs.Email)))
        {
            return 0;
        }

        // A run within 12 hours of the last stamped dispatch sends nothing and leaves the stamp
        // unchanged.
        if (prefs.LastDispatchAtUtc is { } lastDispatch && DateTime.UtcNow - lastDispatch < MinimumDispatchInterval)
        {
            return 0;
        }

        // LeadDays is clamped to 1..30, so 0 becomes 1 and 45 becomes 30. The window runs from
        // today's UTC date to that many days ahead, both ends inclusive.
        var leadDays = Math.Max(1, Math.Min(30, prefs.LeadDays));
        var today = DateTime.UtcNow.Date;
        var horizon = today.AddDays(leadDays);

        var companies = await _companyService.GetAllAsync(cancellationToken).ConfigureAwait(true);
        if (companies.Count == 0)
        {
            return 0;
        }

        var sent = 0;
        foreach (var company in companies)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IReadOnlyList<ReminderAlert> alerts;
            try
            {
                // A company whose alerts cannot be generated is skipped, and the other companies
                // are still processed.
                alerts = await _reminderEngine.GenerateAlertsAsync(company.Id, today, cancellationToken).ConfigureAwait(true);
            }
            catch
            {
                continue;
            }

            foreach (var alert in alerts)
            {
                // Alerts are skipped if they have no due date, fall outside the window or are
                // already in SentAlerts. SentAlerts is keyed by AlertId alone, not by company.
                if (alert.DueDate is not { } due) continue;
                if (due.Date < today || due.Date > horizon) continue;
                if (prefs.SentAlerts.ContainsKey(alert.AlertId)) continue;

                var subject = string.Format(
                    AppResources.LiabilityReminders_NotificationSubjectFormat,
                    company.Name);
                // A blank alert message is shown as a dash. The due date is converted to local
                // time and formatted as a short date in the current culture.
                var body = string.Format(
                    AppResources.LiabilityReminders_NotificationBodyFormat,
                    alert.Title,
                    due.ToLocalTime().ToString("d"),
                    company.Name,
                    string.IsNullOrWhiteSpace(alert.Message) ? "—" : alert.Message);

                LiabilityReminderResult result;
                try
                {
                    // Contacts are sent only for enabled channels. A thrown send error skips just
                    // this alert, which is not recorded and so is tried again on a later run.
                    result = await _apiService.SendLiabilityReminderAsync(
                        state.AuthToken!,
                        new LiabilityReminderRequest
                        {
                            PhoneNumber = prefs.SmsEnabled ? prefs.Phone : null,
                            EmailAddress = prefs.EmailEnabled ? prefs.Email : null,
                            Subject = subject,
                            Body = body,
                        },
                        cancellationToken).ConfigureAwait(true);
                }
                catch
                {
                    continue;
                }

                // Only a send with at least one successful channel is recorded and counted. Out of
                // credit raises the event, stamps and saves the state, and returns at once,
                // leaving the remaining alerts for a later run. Any other failure is not recorded
                // and does not stop the loop.
                if (result.AnySuccess)
                {
                    prefs.SentAlerts[alert.AlertId] = DateTime.UtcNow;
                    sent++;
                }
                else if (string.Equals(result.SmsErrorCode, "out_of_credit", StringComparison.OrdinalIgnoreCase))
                {
                    OutOfCreditDetected?.Invoke(this, new SmsOutOfCreditEventArgs(result.PurchaseUrl, result.SmsError));
                    prefs.LastDispatchAtUtc = DateTime.UtcNow;
                    await _stateService.SaveAsync(state, CancellationToken.None).ConfigureAwait(true);
                    return sent;
                }
            }
        }

        // Reached after all companies. The stamp is set even when nothing was sent, which starts
        // the next 12-hour wait.
        prefs.LastDispatchAtUtc = DateTime.UtcNow;
        await _stateService.SaveAsync(state, CancellationToken.None).ConfigureAwait(true);
        return sent;
    }

    /// <summary>
    /// Ignores the Enabled switch, the rate limit and SentAlerts, and saves nothing. Only a 401
    /// from the API becomes a result; other exceptions reach the caller.
    /// </summary>
    public async Task<LiabilityReminderResult> SendTestAsync(CancellationToken cancellationToken = default)
    {
        var state = await _stateService.LoadAsync(CancellationToken.None).ConfigureAwait(true);
        var prefs = state.LiabilityReminders;

        if (string.IsNullOrWhiteSpace(state.AuthToken))
        {
            return new LiabilityReminderResult
            {
                SmsError = "Not signed in",
                EmailError = "Not signed in",
            };
        }

        var subject = AppResources.LiabilityReminders_TestSubject;
        var body = AppResources.LiabilityReminders_TestBody;

        try
        {
            return await _apiService.SendLiabilityReminderAsync(
                state.AuthToken!,
                new LiabilityReminderRequest
                {
                    PhoneNumber = prefs.SmsEnabled ? prefs.Phone : null,
                    EmailAddress = prefs.EmailEnabled ? prefs.Email : null,
                    Subject = subject,
                    Body = body,
                },
                cancellationToken).ConfigureAwait(true);
        }
        catch (OnboardingApiException ex) when ((int)ex.StatusCode == 401)
        {
            // The reason is the response's message or error text when present, otherwise a sign-in
            // prompt. It is set only on the channels that are enabled.
            var reason = TryExtractMessage(ex.ResponseBody) ?? "Sign in again to send reminders.";
            return new LiabilityReminderResult
            {
                SmsError = prefs.SmsEnabled ? reason : null,
                EmailError = prefs.EmailEnabled ? reason : null,
            };
        }
    }

    /// <summary>
    /// Returns the top-level "message" string, or else the "error" string, from a JSON object body.
    /// It returns null for a blank body, invalid JSON, non-object JSON, or when neither property is
    /// a string.
    /// </summary>
    private static string? TryExtractMessage(string? body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(body);
            if (doc.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                return null;
            }

            if (doc.RootElement.TryGetProperty("message", out var message)
                && message.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return message.GetString();
            }

            if (doc.RootElement.TryGetProperty("error", out var error)
                && error.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return error.GetString();
            }
        }
        catch (System.Text.Json.JsonException)
        {
        }

        return null;
    }
}
