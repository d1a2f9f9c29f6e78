/*
 * Moves direct deposit accounts through the prenote statuses Pending, Sent and Approved, opening a
 * separate per-company database context on each call and stamping LastUpdated with UTC time.
 * Pending and Approved changes are saved before an audit entry is written through the employee
 * service, so a failing audit call still leaves the new status stored. A missing account is
 * ignored without error, and listing accounts is handed straight to the employee service.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.DirectDeposit;

public sealed partial class PrenoteService : IPrenoteService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IEmployeeService _employeeService;

    public PrenoteService(ICompanyDbContextFactory companyDbFactory, IEmployeeService employeeService)
    {
        _companyDbFactory = companyDbFactory;
        _employeeService = employeeService;
    }

    public async Task MarkPendingAsync(Guid companyId, Guid employeeId, Guid accountId, CancellationToken cancellationToken = default)
    {
        // The context is disposed when the method ends, so no tracked entities outlive one call.
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var account = await db.DirectDepositAccounts.FirstOrDefaultAsync(x => x.Id == accountId, cancellationToken);
        if (account is null)
            return;

        account.PrenoteStatus = PrenoteStatus.Pending;
        account.LastUpdated = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
        await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = employeeId,
            Action = "PrenoteCreated",
            ChangedBy = Environment.UserName,
            Details = $"Prenote pending for account ending {Mask(account.AccountNumberEncrypted)}."
        }, cancellationToken);
    }

    public async Task MarkSentAsync(Guid companyId, IReadOnlyList<Guid> accountIds, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Ids with no matching row are skipped; an empty list loads nothing and the save has no
        // changes to write.
        var accounts = await db.DirectDepositAccounts
            .Where(x => accountIds.Contains(x.Id))
            .ToListAsync(cancellationToken);
        foreach (var account in accounts)
        {
            account.PrenoteStatus = PrenoteStatus.Sent;
            account.LastUpdated = DateTime.UtcNow;
        }
        // Unlike the other two transitions, marking accounts sent writes no audit entry.
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task ApproveAsync(Guid companyId, Guid employeeId, Guid accountId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var account = await db.DirectDepositAccounts.FirstOrDefaultAsync(x => x.Id == accountId, cancellationToken);
        if (account is null)
            return;

        // The current status is not checked, so an account in any prenote state is set directly to
        // Approved.
        account.PrenoteStatus = PrenoteStatus.Approved;
        account.LastUpdated = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
        await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = employeeId,
            Action = "PrenoteApproved",
            ChangedBy = Environment.UserName,
            Details = "Prenote approved and account enabled for live direct deposit."
        }, cancellationToken);
    }

    public Task<IReadOnlyList<DirectDepositAccount>> GetByEmployeeAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
        => _employeeService.GetDirectDepositAccountsAsync(companyId, employeeId, cancellationToken);
}
