/*
 * Sets an EF Core AppContext switch and touches both compiled model singletons once per process.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database.CompiledModels;

namespace zendeDex.Database;

internal static class CompiledModelWarmup
{
    private static bool _ready;

    /// <summary>
    /// Materializes compiled models early.
    /// </summary>
    internal static void EnsureReady()
    {
        // Later calls return at once.
        if (_ready) return;
        AppContext.SetSwitch("Microsoft.EntityFrameworkCore.Issue31751", true);
        _ = AppDbContextModel.Instance;
        _ = CompanyDbContextModel.Instance;
        _ready = true;
    }
}
