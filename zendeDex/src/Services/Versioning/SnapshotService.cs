/*
 * Captures a company's data as encrypted snapshots, lists and reads them back, and can rebuild the
 * same payload from live data. Each public create method passes a snapshot type and target into
 * one core routine. That routine gathers rows into an envelope, serializes it to JSON, compresses
 * and encrypts it with a passphrase from settings, and saves the row. It then writes a company
 * audit entry and a recovery log entry, and starts a cloud upload that is not awaited. Reading
 * decrypts with the passphrase resolved at read time, so it must match the one used when the
 * snapshot was written.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Benefits;
using zendeDex.Models.Payroll;
using zendeDex.Models.Recovery;
using zendeDex.Models.Versioning;
using zendeDex.Services.Recovery;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Versioning;

public sealed class SnapshotService : ISnapshotService
{
    /// <summary>
    /// Web defaults give camelCase names. The same options are used both when a snapshot is written
    /// and when a live payload is rebuilt, so the two JSON texts line up when set side by side.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly IDbContextFactory<AppDbContext> _appContextFactory;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ISettingsService _settingsService;
    private readonly IRecoveryLogService _recoveryLogService;
    private readonly ICompanyService _companyService;

    public SnapshotService(
        IDbContextFactory<AppDbContext> appContextFactory,
        ICompanyDbContextFactory companyDbFactory,
        ISettingsService settingsService,
        IRecoveryLogService recoveryLogService,
        ICompanyService companyService)
    {
        _appContextFactory = appContextFactory;
        _companyDbFactory = companyDbFactory;
        _settingsService = settingsService;
        _recoveryLogService = recoveryLogService;
        _companyService = companyService;
    }

    public Task<Snapshot> CreateFullCompanySnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default)
        => CreateSnapshotCoreAsync(companyId, SnapshotType.Full, null, null, description, versionTag, createdByUserId, cancellationToken);

    public Task<Snapshot> CreateCompanySnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default)
        => CreateSnapshotCoreAsync(companyId, SnapshotType.Company, "Company", companyId.ToString("N"), description, versionTag, createdByUserId, cancellationToken);

    public Task<Snapshot> CreateEmployeesSnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default)
        => CreateSnapshotCoreAsync(companyId, SnapshotType.Employees, "Employees", companyId.ToString("N"), description, versionTag, createdByUserId, cancellationToken);

    /// <summary>
    /// A single-employee snapshot keeps the Employees type; the target name "Employee" is what
    /// makes the envelope builder fetch one employee instead of all of them.
    /// </summary>
    public Task<Snapshot> CreateEmployeeSnapshotAsync(Guid companyId, Guid employeeId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default)
        => CreateSnapshotCoreAsync(companyId, SnapshotType.Employees, "Employee", employeeId.ToString("N"), description, versionTag, createdByUserId, cancellationToken);

    public Task<Snapshot> CreatePayrollBatchSnapshotAsync(Guid companyId, Guid payrollBatchId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default)
        => CreateSnapshotCoreAsync(companyId, SnapshotType.PayrollBatch, "PayrollBatch", payrollBatchId.ToString("N"), description, versionTag, createdByUserId, cancellationToken);

    /// <summary>
    /// An empty company id marks a global settings snapshot, so the target id becomes "global"
    /// instead of an all-zero hex string.
    /// </summary>
    public Task<Snapshot> CreateSettingsSnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default)
        => CreateSnapshotCoreAsync(companyId, SnapshotType.Settings, "Settings", companyId == Guid.Empty ? "global" : companyId.ToString("N"), description, versionTag, createdByUserId, cancellationToken);

    /// <summary>
    /// Returns this company's snapshots together with global ones stored under an empty company id,
    /// newest first. Calling it with an empty id returns only the global rows.
    /// </summary>
    public async Task<IReadOnlyList<Snapshot>> ListSnapshotsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Set<Snapshot>()
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId || x.CompanyId == Guid.Empty)
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Yields null when no row has that id; the row comes back untracked, so editing it saves
    /// nothing.
    /// </summary>
    public async Task<Snapshot?> GetSnapshotAsync(Guid snapshotId, CancellationToken cancellationToken = default)
    {
        await using var db = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Set<Snapshot>()
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.SnapshotId == snapshotId, cancellationToken);
    }

    /// <summary>
    /// The passphrase is read from the current settings rather than stored with the snapshot, so
    /// decryption depends on the setting being unchanged since the snapshot was written.
    /// </summary>
    public async Task<string> GetDecryptedPayloadJsonAsync(Snapshot snapshot, CancellationToken cancellationToken = default)
    {
        var passphrase = await ResolvePassphraseAsync(cancellationToken);
        return SnapshotCrypto.DecryptAndDecompressFromBase64(snapshot.PayloadJson, passphrase);
    }

    /// <summary>
    /// Rebuilds the envelope from today's data using the snapshot's own company, type and target.
    /// The result has the shape the stored payload had when it was taken, but it is left
    /// unencrypted.
    /// </summary>
    public async Task<string> BuildCurrentPayloadJsonAsync(Snapshot snapshot, CancellationToken cancellationToken = default)
    {
        var envelope = await BuildPayloadEnvelopeAsync(snapshot.CompanyId, snapshot.SnapshotType, snapshot.TargetEntityName, snapshot.TargetEntityId, cancellationToken);
        return JsonSerializer.Serialize(envelope, JsonOptions);
    }

    /// <summary>
    /// The steps run in a fixed order: build, serialize, encrypt, save, audit, log, upload. The row
    /// is committed before the audit and log calls, so a failure in either of those leaves the
    /// snapshot stored but unaudited.
    /// </summary>
    private async Task<Snapshot> CreateSnapshotCoreAsync(Guid companyId, SnapshotType snapshotType, string? targetEntityName, string? targetEntityId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken)
    {
        var envelope = await BuildPayloadEnvelopeAsync(companyId, snapshotType, targetEntityName, targetEntityId, cancellationToken);
        var payloadJson = JsonSerializer.Serialize(envelope, JsonOptions);
        var passphrase = await ResolvePassphraseAsync(cancellationToken);
        var encryptedPayload = SnapshotCrypto.CompressAndEncryptToBase64(payloadJson, passphrase);

        // Blank inputs get defaults. A missing user falls back to the OS account name, and a
        // missing description becomes, for example, "PayrollBatch snapshot". A blank tag is stored
        // as null rather than as an empty string.
        var row = new Snapshot
        {
            SnapshotId = Guid.NewGuid(),
            CompanyId = companyId,
            CreatedAtUtc = DateTime.UtcNow,
            CreatedByUserId = string.IsNullOrWhiteSpace(createdByUserId) ? Environment.UserName : createdByUserId,
            SnapshotType = snapshotType,
            TargetEntityName = targetEntityName,
            TargetEntityId = targetEntityId,
            Description = string.IsNullOrWhiteSpace(description) ? $"{snapshotType} snapshot" : description.Trim(),
            PayloadJson = encryptedPayload,
            VersionTag = string.IsNullOrWhiteSpace(versionTag) ? null : versionTag.Trim()
        };

        // The context is disposed as soon as the row is saved, so the later audit and log calls
        // run outside this unit of work.
        await using (var db = await _appContextFactory.CreateDbContextAsync(cancellationToken))
        {
            db.Set<Snapshot>().Add(row);
            await db.SaveChangesAsync(cancellationToken);
        }

        // Global snapshots have no company to audit against, so they are only recorded in the
        // recovery log.
        if (companyId != Guid.Empty)
        {
            // For a payroll batch with no tag, Details reads "PayrollBatch snapshot created.
            // Tag=none; Target=PayrollBatch:" followed by the batch id in "N" format.
            await _companyService.AddAuditLogAsync(new CompanyAuditLog
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                Action = "SnapshotCreated",
                Details = $"{snapshotType} snapshot created. Tag={row.VersionTag ?? "none"}; Target={targetEntityName ?? "n/a"}:{targetEntityId ?? "n/a"}.",
                ChangedBy = row.CreatedByUserId
            }, cancellationToken);
        }

        await _recoveryLogService.WriteAsync("SnapshotCreated", RecoverySeverity.Info, $"{snapshotType} snapshot {row.SnapshotId} by {row.CreatedByUserId} on {Environment.MachineName}.");
        // The upload is started but not awaited, so the caller gets the row back before any
        // network call finishes. Its errors are absorbed inside the upload method.
        _ = TryUploadCloudAsync(row, cancellationToken);
        return row;
    }

    /// <summary>
    /// Fills only the parts of the envelope that the snapshot type calls for and leaves the rest
    /// null. A Company snapshot matches no case in the switch, so it carries just the company
    /// record.
    /// </summary>
    private async Task<SnapshotPayloadEnvelope> BuildPayloadEnvelopeAsync(Guid companyId, SnapshotType snapshotType, string? targetEntityName, string? targetEntityId, CancellationToken cancellationToken)
    {
        var envelope = new SnapshotPayloadEnvelope
        {
            CompanyId = companyId,
            SnapshotType = snapshotType
        };

        // Settings snapshots return early and never open a company database. The company record is
        // added only when there is a real company id.
        if (snapshotType == SnapshotType.Settings)
        {
            envelope.Settings = await _settingsService.LoadAsync(cancellationToken);
            envelope.Company = companyId == Guid.Empty ? null : await _companyService.GetByIdAsync(companyId, cancellationToken);
            return envelope;
        }

        if (companyId != Guid.Empty)
        {
            envelope.Company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        }

        // A company context is opened even when the company id is empty, as a Full snapshot with
        // no company would have it.
        await using var companyDb = _companyDbFactory.CreateDbContext(companyId);

        switch (snapshotType)
        {
            case SnapshotType.Employees:
                // The target name is compared case-insensitively, and the id must parse as a Guid.
                // Anything else, including an Employees snapshot taken for the whole company,
                // falls back to loading every employee table in full.
                if (string.Equals(targetEntityName, "Employee", StringComparison.OrdinalIgnoreCase)
                    && Guid.TryParse(targetEntityId, out var employeeId))
                {
                    // Each single lookup yields null when nothing matches, and benefit enrollments
                    // give a possibly empty list. A missing employee therefore still produces a
                    // snapshot, just one with empty fields.
                    envelope.Employee = await companyDb.Employees.AsNoTracking().FirstOrDefaultAsync(x => x.Id == employeeId, cancellationToken);
                    envelope.EmployeeTaxSetup = await companyDb.EmployeeTaxSetups.AsNoTracking().FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken);
                    envelope.EmployeeLeaveBalance = await companyDb.EmployeeLeaveBalances.AsNoTracking().FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken);
                    envelope.EmployeeBenefits = await companyDb.EmployeeBenefitEnrollments.AsNoTracking().Where(x => x.EmployeeId == employeeId).ToListAsync(cancellationToken);
                }
                else
                {
                    envelope.Employees = await companyDb.Employees.AsNoTracking().ToListAsync(cancellationToken);
                    envelope.EmployeeTaxSetups = await companyDb.EmployeeTaxSetups.AsNoTracking().ToListAsync(cancellationToken);
                    envelope.EmployeeLeaveBalances = await companyDb.EmployeeLeaveBalances.AsNoTracking().ToListAsync(cancellationToken);
                    envelope.EmployeeBenefitEnrollments = await companyDb.EmployeeBenefitEnrollments.AsNoTracking().ToListAsync(cancellationToken);
                }

                break;

            case SnapshotType.PayrollBatch:
                // If the target id does not parse as a Guid, the batch and paychecks stay null and
                // the snapshot is saved with no payroll data.
                if (Guid.TryParse(targetEntityId, out var batchId))
                {
                    envelope.PayrollBatch = await companyDb.PayrollBatches.AsNoTracking().FirstOrDefaultAsync(x => x.BatchId == batchId, cancellationToken);
                    envelope.Paychecks = await companyDb.Paychecks.AsNoTracking().Where(x => x.PayrollBatchId == batchId).ToListAsync(cancellationToken);
                }

                break;

            case SnapshotType.Full:
                envelope.Settings = await _settingsService.LoadAsync(cancellationToken);
                envelope.Employees = await companyDb.Employees.AsNoTracking().ToListAsync(cancellationToken);
                envelope.EmployeeTaxSetups = await companyDb.EmployeeTaxSetups.AsNoTracking().ToListAsync(cancellationToken);
                envelope.EmployeeLeaveBalances = await companyDb.EmployeeLeaveBalances.AsNoTracking().ToListAsync(cancellationToken);
                envelope.EmployeeBenefitEnrollments = await companyDb.EmployeeBenefitEnrollments.AsNoTracking().ToListAsync(cancellationToken);
                // A Full snapshot keeps every batch in the list field, and the single-batch field
                // is kept null so readers are not handed one batch out of many.
                envelope.PayrollBatch = null;
                envelope.PayrollBatches = await companyDb.PayrollBatches.AsNoTracking().ToListAsync(cancellationToken);
                envelope.Paychecks = await companyDb.Paychecks.AsNoTracking().ToListAsync(cancellationToken);
                break;
        }

        return envelope;
    }

    /// <summary>
    /// Falls back to a fixed built-in passphrase when the setting is blank or whitespace. Snapshots
    /// written under that fallback can only be read back while the setting stays blank.
    /// </summary>
    private async Task<string> ResolvePassphraseAsync(CancellationToken cancellationToken)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        return string.IsNullOrWhiteSpace(settings.BackupEncryptionPassphrase)
            ? "zendeDex.snapshot.default"
            : settings.BackupEncryptionPassphrase;
    }

    /// <summary>
    /// Sends the snapshot row to the backup portal only when both the base URL and the API key are
    /// set; otherwise it returns quietly.
    /// </summary>
    private async Task TryUploadCloudAsync(Snapshot snapshot, CancellationToken cancellationToken)
    {
        try
        {
            var settings = await _settingsService.LoadAsync(cancellationToken);
            if (string.IsNullOrWhiteSpace(settings.PortalBackupApiBaseUrl) || string.IsNullOrWhiteSpace(settings.PortalBackupApiKey))
            {
                return;
            }

            // Trimming slashes and appending exactly one keeps the base's last path segment when
            // the relative path is resolved. Without the trailing slash, a base ending in
            // "/backup" would have that segment replaced by "api".
            using var client = new HttpClient
            {
                BaseAddress = new Uri(settings.PortalBackupApiBaseUrl.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(30)
            };
            client.DefaultRequestHeaders.Add("X-Backup-Api-Key", settings.PortalBackupApiKey);

            // The payload sent is the same compressed, encrypted Base64 text stored locally, so
            // the portal never receives plain data.
            var request = new CloudSnapshotCreateRequest
            {
                SnapshotId = snapshot.SnapshotId,
                CompanyId = snapshot.CompanyId,
                CreatedAtUtc = snapshot.CreatedAtUtc,
                CreatedByUserId = snapshot.CreatedByUserId,
                SnapshotType = snapshot.SnapshotType.ToString(),
                TargetEntityName = snapshot.TargetEntityName,
                TargetEntityId = snapshot.TargetEntityId,
                Description = snapshot.Description,
                PayloadJson = snapshot.PayloadJson,
                VersionTag = snapshot.VersionTag
            };

            // The response is disposed without acting on its status, so a rejected upload looks
            // the same as a successful one.
            using var response = await client.PostAsJsonAsync("api/snapshots/create", request, cancellationToken);
            _ = response.IsSuccessStatusCode;
        }
        catch
        {
            // Local snapshot remains source of truth if cloud is unavailable.
        }
    }

    /// <summary>
    /// Wire shape of the upload body. It mirrors the Snapshot row, except that the type travels as
    /// the enum member's name rather than its number.
    /// </summary>
    private sealed class CloudSnapshotCreateRequest
    {
        public Guid SnapshotId { get; set; }
        public Guid CompanyId { get; set; }
        public DateTime CreatedAtUtc { get; set; }
        public string CreatedByUserId { get; set; } = string.Empty;
        public string SnapshotType { get; set; } = string.Empty;
        public string? TargetEntityName { get; set; }
        public string? TargetEntityId { get; set; }
        public string Description { get; set; } = string.Empty;
        public string PayloadJson { get; set; } = string.Empty;
        public string? VersionTag { get; set; }
    }
}
