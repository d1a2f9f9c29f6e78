/*
 * Defines a payload describing a change to a record lock, and a background service that keeps
 * locks current. LockExpirationService runs a single loop on the thread pool. Every 60 seconds
 * that loop first prunes expired local locks, then renews all active locks through ILockService.
 * Start and StopAsync bracket the loop, and StopAsync must complete before Start can begin a new
 * one.
 */
using System.Net.Http.Json;
using zendeDex.Models;
using zendeDex.Models.Sync;
using Microsoft.AspNetCore.SignalR.Client;

namespace zendeDex.Services.Sync;

/// <summary>
/// Identifies the locked record by company, entity name and id, with an optional field name;
/// EventType is a free string and Lock is nullable.
/// </summary>
public sealed class RecordLockChangedEventArgs : EventArgs
{
    public Guid CompanyId { get; init; }
    public string EntityName { get; init; } = string.Empty;
    public string EntityId { get; init; } = string.Empty;
    public string? FieldName { get; init; }
    public string EventType { get; init; } = string.Empty;
    public RecordLock? Lock { get; init; }
}

public sealed class LockExpirationService
{
    private readonly ILockService _lockService;
    private CancellationTokenSource? _cts;
    private Task? _loop;

    public LockExpirationService(ILockService lockService)
    {
        _lockService = lockService;
    }

    /// <summary>
    /// Returns without effect while a loop exists, so repeated calls never start a second loop;
    /// only StopAsync clears _loop.
    /// </summary>
    public void Start()
    {
        if (_loop != null)
        {
            return;
        }

        _cts = new CancellationTokenSource();
        _loop = Task.Run(() => RunAsync(_cts.Token));
    }

    public async Task StopAsync()
    {
        if (_cts == null)
        {
            return;
        }

        // Cancelling ends the pending tick wait with OperationCanceledException, which RunAsync
        // catches and breaks on, so awaiting the loop completes rather than throws.
        _cts.Cancel();
        if (_loop != null)
        {
            await _loop;
        }

        _loop = null;
        _cts.Dispose();
        _cts = null;
    }

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(60));
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // WaitForNextTickAsync returns false only once the timer is disposed, which also
                // ends the loop.
                if (!await timer.WaitForNextTickAsync(cancellationToken))
                {
                    break;
                }

                _lockService.PruneExpiredLocalLocks();
                await _lockService.RenewAllActiveLocksAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                // Background maintenance should not crash the app.
            }
        }
    }
}
