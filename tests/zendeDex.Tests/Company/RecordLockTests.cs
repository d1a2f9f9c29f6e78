using zendeDex.Services;
using zendeDex.Services.Recovery;
using zendeDex.Services.Sync;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class RecordLockTests : TempHome
{
    [Fact]
    public async Task With_no_lock_server_set_a_device_only_lock_is_granted_logged_and_released()
    {
        var recovery = new RecoveryLogService(TestDatabases.CreateAppFactory());
        // Fresh settings name no lock server, so locks are granted for this device only.
        var locks = new LockService(new SettingsService(), recovery);
        var companyId = Guid.NewGuid();
        var events = new List<string>();
        locks.LockChanged += (_, e) => events.Add(e.EventType);

        var result = await locks.AcquireLockAsync(companyId, "PayrollBatch", "batch-1");

        Assert.True(result.Granted && result.IsOfflineMode);
        // Entity type and record id are compared ignoring case, and the lock covers only the
        // record it names.
        Assert.True(locks.CanEdit(companyId, "payrollbatch", "BATCH-1"));
        Assert.False(locks.CanEdit(companyId, "PayrollBatch", "batch-2"));
        // Exactly one event fires, and it carries the offline type.
        Assert.Equal(new[] { "acquired-offline" }, events);
        Assert.Contains(await recovery.GetRecentAsync(), l => l.Action == "LockAcquiredOffline");

        // Releasing clears every lock this service holds, not just one record.
        await locks.ReleaseAllActiveLocksAsync();
        Assert.False(locks.CanEdit(companyId, "PayrollBatch", "batch-1"));
    }
}
