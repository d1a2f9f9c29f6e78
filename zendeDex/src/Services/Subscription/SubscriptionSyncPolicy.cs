namespace zendeDex.Services.Subscription;

/// <summary>
/// Policy constants and predicates for subscription sync-status enforcement.
/// </summary>
public static class SubscriptionSyncPolicy
{
    /// <summary>
    /// Number of days after the last sync before the sync status is considered stale.
    /// </summary>
    public const int OfflineGraceDays = 7;

    /// <summary>
    /// Returns true when the sync status is too old to be considered current,
    /// i.e. the last sync happened more than <see cref="OfflineGraceDays"/> ago
    /// or was never recorded.
    /// </summary>
    public static bool IsSyncStale(DateTime? lastSyncUtc, DateTime utcNow)
    {
        if (lastSyncUtc is null)
        {
            return true;
        }

        // Strict: exactly seven days old is still current. A lastSyncUtc in the future gives a
        // negative span and never counts as stale.
        return utcNow - lastSyncUtc.Value > TimeSpan.FromDays(OfflineGraceDays);
    }
}
