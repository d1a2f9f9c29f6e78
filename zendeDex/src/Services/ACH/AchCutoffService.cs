/*
 * Converts a UTC instant to US Eastern time and returns the next ACH settlement moment in UTC. On
 * a weekday before 14:00 Eastern, it returns that same day's 14:00. Otherwise it returns the next
 * weekday, at 17:00 if now is a weekday at or before 17:00, or at 10:00 if not. Only Saturday and
 * Sunday are skipped.
 */
using zendeDex.Models.Provider;

namespace zendeDex.Services.ACH;

public sealed class AchCutoffService
{
    private static readonly TimeOnly EasternSameDayCutoff = new(14, 0);
    private static readonly TimeOnly EasternNextDayCutoff = new(17, 0);

    public DateTime ResolveNextSettlementUtc(DateTime utcNow)
    {
        var tz = ResolveEasternTimeZone();
        var eastern = TimeZoneInfo.ConvertTimeFromUtc(utcNow, tz);
        var day = DateOnly.FromDateTime(eastern);
        var time = TimeOnly.FromDateTime(eastern);
        if (IsBusinessDay(day) && time < EasternSameDayCutoff)
            return TimeZoneInfo.ConvertTimeToUtc(day.ToDateTime(EasternSameDayCutoff), tz);

        var nextDay = NextBusinessDay(day);
        // For example, Monday 15:30 gives Tuesday 17:00, Friday 18:00 gives Monday 10:00, and
        // Saturday 09:00 gives Monday 10:00.
        var nextCutoff = time <= EasternNextDayCutoff && IsBusinessDay(day)
            ? EasternNextDayCutoff
            : new TimeOnly(10, 0);
        return TimeZoneInfo.ConvertTimeToUtc(nextDay.ToDateTime(nextCutoff), tz);
    }

    private static DateOnly NextBusinessDay(DateOnly start)
    {
        var cursor = start.AddDays(1);
        while (!IsBusinessDay(cursor))
            cursor = cursor.AddDays(1);
        return cursor;
    }

    private static bool IsBusinessDay(DateOnly date)
        => date.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday);

    private static TimeZoneInfo ResolveEasternTimeZone()
    {
        // Tries the Windows zone id first and falls back to the IANA id when that lookup throws.
        try { return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"); }
        catch { return TimeZoneInfo.FindSystemTimeZoneById("America/New_York"); }
    }
}
