/*
 * Prepares and submits provider ACH payments for finalized payroll batches.
 * ListEligibleBatchesAsync picks candidate batches. BuildPreviewAsync turns a batch's direct
 * deposit paychecks into rows, each carrying an employee's net pay, approved account and provider
 * funding source, or an issue that blocks submission. SubmitBatchAsync rebuilds that preview and
 * merges caller overrides. It validates the rows and resolves the employer funding source before
 * handing employee credits to AchProviderService, then stamps the batch and writes a company audit
 * entry. ProvisionMissingFundingSourcesAsync uses the optional Dwolla sandbox service to create
 * funding sources for rows that lack them, and each method opens its own company DbContext.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Payroll;
using zendeDex.Models.Provider;
using zendeDex.Services;
using zendeDex.Services.Audit;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Provider;
using zendeDex.Services.Security;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.ACH;

public sealed class PayrollBatchAchService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;
    private readonly IPrenoteService _prenoteService;
    private readonly IEmployeeService _employeeService;
    private readonly AchProviderService _achProvider;
    private readonly IProviderPlatformRepository _repository;
    private readonly CredentialVaultService _credentialVault;
    private readonly ProviderAuditService _auditService;
    /// <summary>
    /// Optional dependency: when null, only ProvisionMissingFundingSourcesAsync is affected, and it
    /// throws.
    /// </summary>
    private readonly DwollaSandboxProvisioningService? _dwollaProvisioning;

    public PayrollBatchAchService(
        ICompanyDbContextFactory companyDbFactory,
        ICompanyService companyService,
        IPrenoteService prenoteService,
        IEmployeeService employeeService,
        AchProviderService achProvider,
        IProviderPlatformRepository repository,
        CredentialVaultService credentialVault,
        ProviderAuditService auditService,
        DwollaSandboxProvisioningService? dwollaProvisioning = null)
    {
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
        _prenoteService = prenoteService;
        _employeeService = employeeService;
        _achProvider = achProvider;
        _repository = repository;
        _credentialVault = credentialVault;
        _auditService = auditService;
        _dwollaProvisioning = dwollaProvisioning;
    }

    public async Task<IReadOnlyList<PayrollBatchAchBatchSummary>> ListEligibleBatchesAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Open batches and batches with a zero or negative direct deposit total are excluded, and
        // the result is capped at the 50 newest by pay date, then creation time.
        var batches = await db.PayrollBatches.AsNoTracking()
            .Where(x => x.Status != Models.Payroll.PayrollBatchStatus.Open && x.DirectDepositTotal > 0)
            .OrderByDescending(x => x.PayDate)
            .ThenByDescending(x => x.CreatedAt)
            .Take(50)
            .ToListAsync(cancellationToken);

        var result = new List<PayrollBatchAchBatchSummary>();
        foreach (var batch in batches)
        {
            // One repository call per listed batch, so up to 50 round trips.
            var transfers = await _repository.ListAchTransfersAsync(companyId, batch.BatchId, cancellationToken);
            // Only an employer debit that is Pending, Processing or Completed counts as submitted;
            // a debit in any other status does not.
            var pushCompleted = transfers.Any(x => x.Direction == AchTransferDirection.EmployerDebit
                && x.Status is AchTransferStatus.Pending or AchTransferStatus.Processing or AchTransferStatus.Completed);

            result.Add(new PayrollBatchAchBatchSummary
            {
                BatchId = batch.BatchId,
                PayDate = batch.PayDate,
                PayPeriodStart = batch.PayPeriodStart,
                PayPeriodEnd = batch.PayPeriodEnd,
                Status = batch.Status,
                DirectDepositTotal = batch.DirectDepositTotal,
                AchAlreadySubmitted = pushCompleted || batch.AchProviderSubmittedAtUtc.HasValue,
                AchProviderStatus = batch.AchProviderStatus
            });
        }

        return result;
    }

    public async Task<PayrollBatchAchPreview> BuildPreviewAsync(
        Guid companyId,
        Guid payrollBatchId,
        CancellationToken cancellationToken = default)
    {
        // Throws for a missing company, disabled direct deposit, a missing batch or an Open batch,
        // in that order, before any rows are built.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");
        if (!company.DirectDepositEnabled)
            throw new InvalidOperationException("Enable Direct Deposit in company settings before provider ACH submission.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var batch = await db.PayrollBatches.AsNoTracking()
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken)
            ?? throw new InvalidOperationException("Payroll batch not found.");

        if (batch.Status == PayrollBatchStatus.Open)
            throw new InvalidOperationException("Finalize the payroll batch before submitting provider ACH.");

        // Voided paychecks and paychecks not paid by direct deposit never produce a row.
        var checks = await db.Paychecks.AsNoTracking()
            .Where(x => x.PayrollBatchId == payrollBatchId && x.IsDirectDeposit && !x.IsVoid)
            .ToListAsync(cancellationToken);

        var rows = new List<PayrollBatchAchPreviewRow>();
        foreach (var check in checks)
        {
            // Paychecks whose employee no longer resolves get a row with an issue, so they block
            // submission in ValidateRows.
            var employee = await _employeeService.GetByIdAsync(companyId, check.EmployeeId, cancellationToken);
            if (employee == null)
            {
                rows.Add(new PayrollBatchAchPreviewRow
                {
                    EmployeeId = check.EmployeeId,
                    EmployeeName = check.EmployeeId.ToString(),
                    NetPay = check.NetPay,
                    DirectDepositAccountId = null,
                    ProviderFundingSourceId = string.Empty,
                    Issue = "Employee not found."
                });
                continue;
            }

            var accounts = await _prenoteService.GetByEmployeeAsync(companyId, check.EmployeeId, cancellationToken);
            var approved = ResolvePrimaryApprovedAccount(accounts);
            // Trimmed, and empty when there is no approved account or the account has no funding
            // source.
            var sourceId = approved?.ProviderFundingSourceId?.Trim() ?? string.Empty;
            string? issue = null;
            // A missing approved account takes precedence over a missing funding source, so a row
            // carries at most one issue.
            if (approved == null)
                issue = "No approved direct deposit account.";
            else if (string.IsNullOrWhiteSpace(sourceId))
                issue = "Missing provider funding source ID (Dwolla sandbox).";

            rows.Add(new PayrollBatchAchPreviewRow
            {
                EmployeeId = check.EmployeeId,
                EmployeeName = employee.FullName,
                NetPay = check.NetPay,
                DirectDepositAccountId = approved?.Id,
                ProviderFundingSourceId = sourceId,
                Issue = issue
            });
        }

        var transfers = await _repository.ListAchTransfersAsync(companyId, payrollBatchId, cancellationToken);
        // Same submitted rule as ListEligibleBatchesAsync; SubmitBatchAsync refuses the batch when
        // this is true.
        var alreadySubmitted = transfers.Any(x => x.Direction == AchTransferDirection.EmployerDebit
            && x.Status is AchTransferStatus.Pending or AchTransferStatus.Processing or AchTransferStatus.Completed)
            || batch.AchProviderSubmittedAtUtc.HasValue;

        return new PayrollBatchAchPreview
        {
            PayrollBatchId = payrollBatchId,
            PayDate = batch.PayDate,
            Status = batch.Status,
            DirectDepositTotal = batch.DirectDepositTotal,
            AlreadySubmitted = alreadySubmitted,
            Rows = rows
        };
    }

    public async Task<PayrollBatchAchSubmissionResult> SubmitBatchAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<PayrollBatchAchPreviewRow>? rowOverrides = null,
        bool persistFundingSourceIds = true,
        CancellationToken cancellationToken = default)
    {
        // The preview is rebuilt from current data rather than taken from the caller, so overrides
        // can change only funding source IDs, never amounts or accounts.
        var preview = await BuildPreviewAsync(companyId, payrollBatchId, cancellationToken);
        if (preview.AlreadySubmitted)
            throw new InvalidOperationException("Provider ACH was already submitted for this payroll batch.");

        var blended = ApplyOverrides(preview.Rows, rowOverrides);
        ValidateRows(blended);
        // Looked up after validation, so row problems are reported before a missing employer
        // source.
        var sourceId = await ResolveEmployerFundingSourceIdAsync(companyId, cancellationToken);
        if (string.IsNullOrWhiteSpace(sourceId))
            throw new InvalidOperationException("Employer funding source ID is not configured in Provider Admin credentials.");

        // IDs are written before the provider call, so they stay saved even if that call later
        // throws.
        if (persistFundingSourceIds)
            await PersistFundingSourceIdsAsync(companyId, blended, cancellationToken);

        // Rows with zero net pay pass validation but are not sent: net pays of 1200, 0 and 800
        // give two credits totalling 2000.
        var employeeUpdates = blended
            .Where(x => x.NetPay > 0)
            .Select(x => (x.EmployeeId, x.NetPay, x.ProviderFundingSourceId.Trim()))
            .ToList();

        var push = await _achProvider.RunEmployerToEmployeeFlowAsync(
            companyId,
            payrollBatchId,
            employeeUpdates,
            sourceId,
            cancellationToken);

        // A new context is opened after the push; the batch is loaded with tracking so the two
        // field changes are saved.
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var batch = await db.PayrollBatches.FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);
        if (batch != null)
        {
            // From here on BuildPreviewAsync reports AlreadySubmitted, even if no debit transfer
            // record matches.
            batch.AchProviderSubmittedAtUtc = DateTime.UtcNow;
            batch.AchProviderStatus = "Submitted";
            await db.SaveChangesAsync(cancellationToken);
        }

        await _companyService.AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "PayrollBatchAchSubmitted",
            ChangedBy = Environment.UserName,
            Details = $"Provider ACH submitted for batch {payrollBatchId:N}. Employees: {employeeUpdates.Count}, Amount: {employeeUpdates.Sum(x => x.NetPay):C}."
        }, cancellationToken);

        return new PayrollBatchAchSubmissionResult
        {
            PayrollBatchId = payrollBatchId,
            EmployerDebitTransferId = push.TransferId,
            EmployeeCreditCount = employeeUpdates.Count,
            TotalAmount = employeeUpdates.Sum(x => x.NetPay),
            ProviderTransferId = push.ProviderTransferId
        };
    }

    /// <summary>
    /// Returns how many funding sources were created and saved for this batch.
    /// </summary>
    public async Task<int> ProvisionMissingFundingSourcesAsync(
        Guid companyId,
        Guid payrollBatchId,
        CancellationToken cancellationToken = default)
    {
        if (_dwollaProvisioning == null)
            throw new InvalidOperationException("Dwolla sandbox provisioning is not configured.");

        var preview = await BuildPreviewAsync(companyId, payrollBatchId, cancellationToken);
        // Rows for unknown employees or without an approved account also have blank IDs, but their
        // null account ID makes the loop skip them.
        var missing = preview.Rows.Where(x => string.IsNullOrWhiteSpace(x.ProviderFundingSourceId)).ToList();
        var provisioned = 0;
        foreach (var row in missing)
        {
            if (row.DirectDepositAccountId == null)
                continue;

            // The preview row carries only IDs, so the employee and account are loaded again; a
            // throw here ends the loop, but sources already provisioned stay saved.
            var employee = await _employeeService.GetByIdAsync(companyId, row.EmployeeId, cancellationToken)
                ?? throw new InvalidOperationException($"Employee {row.EmployeeId} not found.");
            var accounts = await _prenoteService.GetByEmployeeAsync(companyId, row.EmployeeId, cancellationToken);
            var account = accounts.FirstOrDefault(x => x.Id == row.DirectDepositAccountId.Value)
                ?? throw new InvalidOperationException("Direct deposit account not found.");

            var (first, last) = SplitName(employee.FullName);
            var result = await _dwollaProvisioning.ProvisionFundingSourceAsync(
                companyId,
                row.EmployeeId,
                account.Id,
                first,
                last,
                employee.Email ?? string.Empty,
                account,
                cancellationToken);

            // Saved one row at a time, so progress survives a later failure in the loop.
            await PersistFundingSourceIdsAsync(
                companyId,
                new[]
                {
                    new PayrollBatchAchPreviewRow
                    {
                        // Only the fields PersistFundingSourceIdsAsync reads are set.
                        EmployeeId = row.EmployeeId,
                        DirectDepositAccountId = account.Id,
                        ProviderFundingSourceId = result.FundingSourceId
                    }
                },
                cancellationToken);
            provisioned++;
        }

        return provisioned;
    }

    /// <summary>
    /// Splits on spaces only: "Ana Maria Lopez" gives ("Ana", "Maria Lopez"), "Cher" gives ("Cher",
    /// "Employee"), and a blank name gives ("Employee", "Sandbox").
    /// </summary>
    private static (string First, string Last) SplitName(string fullName)
    {
        var parts = fullName.Split(' ', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return ("Employee", "Sandbox");
        if (parts.Length == 1)
            return (parts[0], "Employee");
        return (parts[0], string.Join(' ', parts.Skip(1)));
    }

    /// <summary>
    /// Always returns clones, so the preview's own rows are never modified.
    /// </summary>
    public static List<PayrollBatchAchPreviewRow> ApplyOverrides(
        IReadOnlyList<PayrollBatchAchPreviewRow> rows,
        IReadOnlyList<PayrollBatchAchPreviewRow>? overrides)
    {
        if (overrides == null || overrides.Count == 0)
            return rows.Select(CloneRow).ToList();

        // ToDictionary throws if the overrides list the same employee twice.
        var map = overrides.ToDictionary(x => x.EmployeeId, x => x.ProviderFundingSourceId?.Trim() ?? string.Empty);
        return rows.Select(row =>
        {
            var updated = CloneRow(row);
            // A blank override leaves the row as it was; a non-blank one replaces the funding
            // source and clears whatever issue the row had.
            if (map.TryGetValue(row.EmployeeId, out var sourceId) && !string.IsNullOrWhiteSpace(sourceId))
            {
                updated.ProviderFundingSourceId = sourceId;
                updated.Issue = null;
            }

            return updated;
        }).ToList();
    }

    /// <summary>
    /// An empty row list is an error, and so is any row whose IsReady is false.
    /// </summary>
    public static void ValidateRows(IReadOnlyList<PayrollBatchAchPreviewRow> rows)
    {
        if (rows.Count == 0)
            throw new InvalidOperationException("No direct deposit paychecks found for this batch.");

        var blocked = rows.Where(x => !x.IsReady).ToList();
        if (blocked.Count > 0)
        {
            // The message counts every blocked row but names at most three, e.g. five blocked rows
            // yield "5 employee(s)" followed by three names.
            var detail = string.Join(", ", blocked.Take(3).Select(x => x.EmployeeName));
            throw new InvalidOperationException(
                $"Cannot submit ACH — {blocked.Count} employee(s) not ready (e.g. {detail}).");
        }
    }

    /// <summary>
    /// Field-by-field copy so ApplyOverrides can edit rows without touching the originals.
    /// </summary>
    private static PayrollBatchAchPreviewRow CloneRow(PayrollBatchAchPreviewRow row) => new()
    {
        EmployeeId = row.EmployeeId,
        EmployeeName = row.EmployeeName,
        NetPay = row.NetPay,
        DirectDepositAccountId = row.DirectDepositAccountId,
        ProviderFundingSourceId = row.ProviderFundingSourceId,
        Issue = row.Issue
    };

    /// <summary>
    /// Only Approved prenotes qualify; among those a Remainder allocation wins, otherwise the first
    /// approved account in the order the prenote service returned them.
    /// </summary>
    private static DirectDepositAccount? ResolvePrimaryApprovedAccount(IReadOnlyList<DirectDepositAccount> accounts)
    {
        var approved = accounts.Where(x => x.PrenoteStatus == PrenoteStatus.Approved).ToList();
        if (approved.Count == 0)
            return null;

        return approved.FirstOrDefault(x => x.DepositType == DepositAllocationType.Remainder)
            ?? approved.FirstOrDefault();
    }

    /// <summary>
    /// Company credentials win whenever they exist, even if their funding source is null; the
    /// global credentials are read only when no company record is found.
    /// </summary>
    private async Task<string?> ResolveEmployerFundingSourceIdAsync(
        Guid companyId,
        CancellationToken cancellationToken)
    {
        var tenant = await _credentialVault.LoadProviderPlatformCredentialsAsync(companyId, cancellationToken);
        if (tenant != null)
            return tenant.EmployerFundingSourceId?.Trim();

        var global = await _credentialVault.LoadProviderPlatformCredentialsAsync(cancellationToken);
        return global?.EmployerFundingSourceId?.Trim();
    }

    /// <summary>
    /// Rows without an account ID or with a blank funding source are skipped, as are accounts no
    /// longer in the database; one SaveChanges commits every update together.
    /// </summary>
    private async Task PersistFundingSourceIdsAsync(
        Guid companyId,
        IReadOnlyList<PayrollBatchAchPreviewRow> rows,
        CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        foreach (var row in rows.Where(x => x.DirectDepositAccountId.HasValue && !string.IsNullOrWhiteSpace(x.ProviderFundingSourceId)))
        {
            var account = await db.DirectDepositAccounts
                .FirstOrDefaultAsync(x => x.Id == row.DirectDepositAccountId!.Value, cancellationToken);
            if (account == null)
                continue;

            account.ProviderFundingSourceId = row.ProviderFundingSourceId.Trim();
            account.LastUpdated = DateTime.UtcNow;
        }

        await db.SaveChangesAsync(cancellationToken);
    }
}

/// <summary>
/// One row for the batch picker built by ListEligibleBatchesAsync.
/// </summary>
public sealed class PayrollBatchAchBatchSummary
{
    public Guid BatchId { get; set; }
    public DateTime PayDate { get; set; }
    public DateTime PayPeriodStart { get; set; }
    public DateTime PayPeriodEnd { get; set; }
    public PayrollBatchStatus Status { get; set; }
    public decimal DirectDepositTotal { get; set; }
    public bool AchAlreadySubmitted { get; set; }
    public string? AchProviderStatus { get; set; }
    /// <summary>
    /// Display line with the period start as month/day, the period end and pay date as
    /// month/day/year, and the direct deposit total in current-culture currency, with " · ACH
    /// submitted" appended when applicable.
    /// </summary>
    public string Summary =>
        $"{PayPeriodStart:MM/dd} – {PayPeriodEnd:MM/dd/yyyy} · Pay {PayDate:MM/dd/yyyy} · DD {DirectDepositTotal:C}"
        + (AchAlreadySubmitted ? " · ACH submitted" : "");
}

/// <summary>
/// Returned by SubmitBatchAsync; both transfer IDs come from the provider flow's result, and the
/// count and total cover only rows with positive net pay.
/// </summary>
public sealed class PayrollBatchAchSubmissionResult
{
    public Guid PayrollBatchId { get; init; }
    public Guid EmployerDebitTransferId { get; init; }
    public int EmployeeCreditCount { get; init; }
    public decimal TotalAmount { get; init; }
    public string? ProviderTransferId { get; init; }
}
