/*
 * Builds one result row per selected company for a bulk action without running it. The console
 * role is mapped to an app role and checked once against the bulk-action capability, and that one
 * answer marks every row as either a queued stub or blocked.
 */
using zendeDex.Models.Accountant;
using zendeDex.Models.Security;
using zendeDex.Services.Security;

namespace zendeDex.Services.Accountant;

public sealed class ClientConsoleBulkActionDispatcher : IClientConsoleBulkActionDispatcher
{
    private static readonly AppAuthorizationService Authorization = new();

    public Task<IReadOnlyList<ClientConsoleBulkActionItem>> DispatchAsync(
        ClientConsoleBulkActionType actionType,
        IReadOnlyCollection<ClientConsoleCompanyItem> companies,
        ClientConsoleRole role,
        CancellationToken cancellationToken = default)
    {
        var results = new List<ClientConsoleBulkActionItem>(companies.Count);
        // The role enum's name string is what gets resolved, so renaming an enum member changes
        // the lookup input.
        var appRole = Authorization.ResolveRole(role.ToString());
        var canExecuteBulkAction = Authorization.CanAccess(AppCapability.ClientConsoleBulkActions, appRole);

        foreach (var company in companies)
        {
            // Checked before each row, so a cancel partway through throws and the rows built so
            // far are discarded.
            cancellationToken.ThrowIfCancellationRequested();
            results.Add(new ClientConsoleBulkActionItem
            {
                ActionType = actionType,
                CompanyId = company.CompanyId,
                CompanyName = company.CompanyName,
                Status = canExecuteBulkAction ? "Queued (Stub)" : "Blocked",
                Message = canExecuteBulkAction
                    ? $"{actionType} was queued as a stub action for {company.CompanyName}."
                    : "Current role is not allowed to execute bulk actions."
            });
        }

        // The work is synchronous and is returned as an already completed task; an empty company
        // collection gives an empty list.
        return Task.FromResult<IReadOnlyList<ClientConsoleBulkActionItem>>(results);
    }
}
