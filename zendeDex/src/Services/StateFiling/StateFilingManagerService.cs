/*
 * Routes a filing request to the IStateFilingService chosen by its state code and supplies that
 * state's stored portal credentials. It saves the outcome as a StateFilingHistory row and, on
 * success, notifies the reminder engine. Unsupported states and missing credentials return a
 * failed result with a null history and write nothing; every result a service returns, success or
 * failure, is saved. Each call opens its own short-lived DbContext from the factory.
 */
using zendeDex.Database;
using zendeDex.Models.StateFiling;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.StateFiling;

public sealed class StateFilingManagerService : IStateFilingManagerService
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    private readonly IStatePortalCredentialStore _credentialStore;
    private readonly IReadOnlyDictionary<string, IStateFilingService> _filingServices;
    private readonly IReminderEngineService _reminderEngineService;

    public StateFilingManagerService(
        IDbContextFactory<AppDbContext> contextFactory,
        IStatePortalCredentialStore credentialStore,
        IEnumerable<IStateFilingService> filingServices,
        IReminderEngineService reminderEngineService)
    {
        _contextFactory = contextFactory;
        _credentialStore = credentialStore;
        // Keys are upper-cased to match the normalised request code; two services with the same
        // state code make ToDictionary throw when the service is constructed.
        _filingServices = filingServices.ToDictionary(s => s.StateCode.ToUpperInvariant(), s => s);
        _reminderEngineService = reminderEngineService;
    }

    public async Task<(StateFilingResult Result, StateFilingHistory? History)> SubmitFilingAsync(
        StateFilingRequest request,
        bool autoAccept = true,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // For example, " nc " becomes "NC", which matches the upper-cased dictionary keys.
        var state = request.StateCode.Trim().ToUpperInvariant();
        if (!_filingServices.TryGetValue(state, out var service))
        {
            return (new StateFilingResult
            {
                Success = false,
                Timestamp = DateTime.UtcNow,
                ErrorMessage = $"State filing automation not configured for '{state}'.",
                RawResponse = "{\"error\":\"state_not_supported\"}"
            }, null);
        }

        var credentials = await _credentialStore.LoadAsync(request.CompanyId, state, cancellationToken);
        if (credentials is null)
        {
            return (new StateFilingResult
            {
                Success = false,
                Timestamp = DateTime.UtcNow,
                ErrorMessage = $"No stored {state} portal credentials found.",
                RawResponse = "{\"error\":\"credentials_not_found\"}"
            }, null);
        }

        // Writes the normalised code back into the caller's request, so the service's confirmation
        // seed and the caller both see "NC" rather than the raw input.
        request.StateCode = state;
        var result = await service.SubmitFilingAsync(request, credentials);

        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var now = DateTime.UtcNow;
        // autoAccept only affects successful submissions: true records Accepted and false records
        // Submitted; any failure is recorded as Rejected.
        var status = result.Success
            ? (autoAccept ? StateFilingStatus.Accepted : StateFilingStatus.Submitted)
            : StateFilingStatus.Rejected;

        // AmountFiled rounds half away from zero, so 1234.565 becomes 1234.57 rather than 1234.56.
        // Timestamp falls back to now if the service left it at default. A failure without a raw
        // response stores the error message instead.
        var history = new StateFilingHistory
        {
            Id = Guid.NewGuid(),
            CompanyId = request.CompanyId,
            StateCode = state,
            FilingType = request.FilingType.ToString(),
            Period = request.Period,
            AmountFiled = decimal.Round(request.WithholdingAmount, 2, MidpointRounding.AwayFromZero),
            ConfirmationNumber = result.ConfirmationNumber,
            Timestamp = result.Timestamp == default ? now : result.Timestamp,
            Status = status,
            RawResponse = string.IsNullOrWhiteSpace(result.RawResponse) ? result.ErrorMessage : result.RawResponse
        };

        db.StateFilingHistory.Add(history);
        await db.SaveChangesAsync(cancellationToken);
        // The reminder runs only after the row is saved; if it throws, the exception reaches the
        // caller with the history already stored.
        if (result.Success)
        {
            await _reminderEngineService.HandleStateFilingSubmittedAsync(history, cancellationToken);
        }

        return (result, history);
    }

    public async Task<IReadOnlyList<StateFilingHistory>> GetHistoryAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // A read-only query ordered newest first; an unknown company gives an empty list.
        return await db.StateFilingHistory
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.Timestamp)
            .ToListAsync(cancellationToken);
    }
}
