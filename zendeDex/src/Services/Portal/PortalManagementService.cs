/*
 * Manages portal login accounts for a company's employees and vendors. The accounts live in a
 * separate SQLite file whose tables follow the ASP.NET Core Identity layout under Portal-prefixed
 * names. Every public method except GetPortalUrl first runs EnsurePortalSchemaAsync so the tables
 * exist, then opens its own short-lived connection through OpenPortalConnection. Invites and
 * password resets write an account row with a freshly hashed temporary password and hand the plain
 * password back to the caller. The linked Employee or Vendor entity in the company database,
 * reached through the context factory, then gets a matching invite status, with no transaction
 * spanning both databases.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Portal;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Portal;

public sealed class PortalManagementService : IPortalManagementService
{
    /// <summary>
    /// Supplies a per-company EF context, used only to update the Employee and Vendor entities that
    /// a portal account is linked to.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;
    /// <summary>
    /// One shared hasher for every call; the IdentityUser passed to it is built on the spot and
    /// only carries the email as UserName.
    /// </summary>
    private static readonly PasswordHasher<IdentityUser> PasswordHasher = new();

    /// <summary>
    /// Minimal projection of a PortalUsers row used for ownership checks and link lookups; a NULL
    /// CompanyId is mapped to Guid.Empty by the two readers that build it.
    /// </summary>
    private sealed class PortalUserRow
    {
        public string Id { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public Guid CompanyId { get; set; }
        public Guid? LinkedEmployeeId { get; set; }
        public Guid? LinkedVendorId { get; set; }
    }

    public PortalManagementService(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    /// <summary>
    /// Returns every account whose CompanyId text equals companyId.ToString(), sorted by email,
    /// which matches the format written in CreateOrUpdatePortalUserAsync.
    /// </summary>
    public async Task<IReadOnlyList<PortalUserSummary>> GetPortalUsersAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await EnsurePortalSchemaAsync(cancellationToken);
        await using var conn = OpenPortalConnection();

        var cmd = conn.CreateCommand();
        // The LEFT JOINs keep accounts without a role, which come back with an empty Role; IFNULL
        // defaults give an empty email and a 'Pending' status when the column is NULL.
        cmd.CommandText = @"SELECT u.Id,
       IFNULL(u.Email, ''),
       IFNULL(r.Name, ''),
       u.LinkedEmployeeId,
       u.LinkedVendorId,
       IFNULL(u.PortalInviteStatus, 'Pending'),
       u.LastPortalAccess,
       u.IsDisabled
FROM PortalUsers u
LEFT JOIN PortalUserRoles ur ON ur.UserId = u.Id
LEFT JOIN PortalRoles r ON r.Id = ur.RoleId
WHERE u.CompanyId = $companyId
ORDER BY u.Email;";
        cmd.Parameters.AddWithValue("$companyId", companyId.ToString());

        var rows = new List<PortalUserSummary>();
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            rows.Add(new PortalUserSummary
            {
                UserId = reader.GetString(0),
                Email = reader.GetString(1),
                Role = reader.GetString(2),
                LinkedEmployeeId = reader.IsDBNull(3) ? null : Guid.Parse(reader.GetString(3)),
                LinkedVendorId = reader.IsDBNull(4) ? null : Guid.Parse(reader.GetString(4)),
                InviteStatus = Enum.TryParse<PortalInviteStatus>(reader.GetString(5), true, out var status) ? status : PortalInviteStatus.Pending,
                LastPortalAccess = reader.IsDBNull(6) ? null : DateTime.Parse(reader.GetString(6)),
                IsDisabled = !reader.IsDBNull(7) && reader.GetInt64(7) == 1
            });
        }

        return rows;
    }

    public async Task<IReadOnlyList<PortalAccessLogEntry>> GetAccessLogsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await EnsurePortalSchemaAsync(cancellationToken);
        await using var conn = OpenPortalConnection();

        var cmd = conn.CreateCommand();
        // The inner join restricts entries to this company's accounts and drops log rows whose
        // account no longer exists; only the newest 200 by Timestamp are returned.
        cmd.CommandText = @"SELECT l.Id, l.PortalUserId, l.DocumentType, l.DocumentYear, l.Timestamp, l.IPAddress, l.UserAgent
FROM PortalAccessLog l
INNER JOIN PortalUsers u ON u.Id = l.PortalUserId
WHERE u.CompanyId = $companyId
ORDER BY l.Timestamp DESC
LIMIT 200;";
        cmd.Parameters.AddWithValue("$companyId", companyId.ToString());

        var rows = new List<PortalAccessLogEntry>();
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            rows.Add(new PortalAccessLogEntry
            {
                Id = Guid.Parse(reader.GetString(0)),
                PortalUserId = reader.GetString(1),
                DocumentType = reader.GetString(2),
                DocumentYear = reader.GetInt32(3),
                Timestamp = DateTime.Parse(reader.GetString(4)),
                IPAddress = reader.IsDBNull(5) ? null : reader.GetString(5),
                UserAgent = reader.IsDBNull(6) ? null : reader.GetString(6)
            });
        }

        return rows;
    }

    /// <summary>
    /// Returns the plain temporary password; it is not stored anywhere in readable form, so the
    /// caller must deliver it.
    /// </summary>
    public async Task<string> InviteEmployeeAsync(Guid companyId, Guid employeeId, string email, CancellationToken cancellationToken = default)
    {
        await EnsurePortalSchemaAsync(cancellationToken);
        var normalizedEmail = email.Trim().ToUpperInvariant();
        var tempPassword = GenerateTempPassword();
        // Links the account to the employee only; the vendor link is passed as null, so
        // re-inviting an existing vendor account as an employee clears its vendor link.
        var linkedUser = await CreateOrUpdatePortalUserAsync(
            companyId,
            email.Trim(),
            normalizedEmail,
            employeeId,
            null,
            "Employee",
            tempPassword,
            cancellationToken);

        await using var context = _companyDbFactory.CreateDbContext(companyId);
        // The portal account has already been written when this lookup runs, so a missing employee
        // throws without undoing that row.
        var employee = await context.Employees.FirstOrDefaultAsync(x => x.Id == employeeId, cancellationToken)
                       ?? throw new InvalidOperationException("Employee not found.");
        // userId may belong to an existing account that was taken over rather than a newly
        // inserted one.
        employee.PortalUserId = linkedUser.userId;
        employee.PortalInviteStatus = PortalInviteStatus.Pending;
        employee.LastPortalAccess = null;
        await context.SaveChangesAsync(cancellationToken);

        return tempPassword;
    }

    /// <summary>
    /// Same flow as InviteEmployeeAsync with the links swapped: the account gets the Vendor role
    /// and a vendor link, and its employee link is cleared.
    /// </summary>
    public async Task<string> InviteVendorAsync(Guid companyId, Guid vendorId, string email, CancellationToken cancellationToken = default)
    {
        await EnsurePortalSchemaAsync(cancellationToken);
        var normalizedEmail = email.Trim().ToUpperInvariant();
        var tempPassword = GenerateTempPassword();
        var linkedUser = await CreateOrUpdatePortalUserAsync(
            companyId,
            email.Trim(),
            normalizedEmail,
            null,
            vendorId,
            "Vendor",
            tempPassword,
            cancellationToken);

        await using var context = _companyDbFactory.CreateDbContext(companyId);
        var vendor = await context.Vendors.FirstOrDefaultAsync(x => x.Id == vendorId, cancellationToken)
                     ?? throw new InvalidOperationException("Vendor not found.");
        vendor.PortalUserId = linkedUser.userId;
        vendor.PortalInviteStatus = PortalInviteStatus.Pending;
        vendor.LastPortalAccess = null;
        await context.SaveChangesAsync(cancellationToken);

        return tempPassword;
    }

    /// <summary>
    /// Only resets accounts belonging to companyId; an unknown id or one owned by another company
    /// throws before anything changes.
    /// </summary>
    public async Task<string> ResetPasswordAsync(Guid companyId, string portalUserId, CancellationToken cancellationToken = default)
    {
        await EnsurePortalSchemaAsync(cancellationToken);
        var row = await GetPortalUserRowAsync(portalUserId, cancellationToken);
        if (row == null || row.CompanyId != companyId)
        {
            throw new InvalidOperationException("Portal user not found for company.");
        }

        var tempPassword = GenerateTempPassword();
        // The new password is hashed before the connection is opened, using the stored email as
        // UserName.
        var hash = PasswordHasher.HashPassword(new IdentityUser { UserName = row.Email }, tempPassword);

        await using var conn = OpenPortalConnection();
        var cmd = conn.CreateCommand();
        // Besides the new hash, this clears any lockout and failure count, re-enables the account
        // and marks it Active; replacing SecurityStamp lets Identity invalidate existing sign-ins
        // for it.
        cmd.CommandText = @"UPDATE PortalUsers
SET PasswordHash = $hash,
    SecurityStamp = $securityStamp,
    ConcurrencyStamp = $concurrencyStamp,
    LockoutEnd = NULL,
    AccessFailedCount = 0,
    IsDisabled = 0,
    PortalInviteStatus = 'Active'
WHERE Id = $id;";
        cmd.Parameters.AddWithValue("$hash", hash);
        cmd.Parameters.AddWithValue("$securityStamp", Guid.NewGuid().ToString("N"));
        cmd.Parameters.AddWithValue("$concurrencyStamp", Guid.NewGuid().ToString("N"));
        cmd.Parameters.AddWithValue("$id", portalUserId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);

        // Runs after the portal update commits and re-reads the account to find which employee or
        // vendor to mark Active.
        await UpdateLinkedInviteStatusAsync(companyId, portalUserId, PortalInviteStatus.Active, cancellationToken);
        return tempPassword;
    }

    /// <summary>
    /// Applies the same company ownership check as ResetPasswordAsync before disabling.
    /// </summary>
    public async Task DisableAccessAsync(Guid companyId, string portalUserId, CancellationToken cancellationToken = default)
    {
        await EnsurePortalSchemaAsync(cancellationToken);
        var row = await GetPortalUserRowAsync(portalUserId, cancellationToken);
        if (row == null || row.CompanyId != companyId)
        {
            throw new InvalidOperationException("Portal user not found for company.");
        }

        await using var conn = OpenPortalConnection();
        var cmd = conn.CreateCommand();
        cmd.CommandText = @"UPDATE PortalUsers
SET IsDisabled = 1,
    PortalInviteStatus = 'Disabled',
    LockoutEnabled = 1,
    LockoutEnd = $lockoutEnd
WHERE Id = $id;";
        // DateTimeOffset.MaxValue in round-trip format makes the lockout end far in the future, so
        // Identity treats the account as locked out until ResetPasswordAsync clears LockoutEnd.
        cmd.Parameters.AddWithValue("$lockoutEnd", DateTimeOffset.MaxValue.ToString("O"));
        cmd.Parameters.AddWithValue("$id", portalUserId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);

        await UpdateLinkedInviteStatusAsync(companyId, portalUserId, PortalInviteStatus.Disabled, cancellationToken);
    }

    public string GetPortalUrl() => PortalPathHelper.GetPortalBaseUrl();

    /// <summary>
    /// Six random bytes give 12 uppercase hex characters, so the result is always 17 characters:
    /// "Temp!" followed by the hex.
    /// </summary>
    private static string GenerateTempPassword() => "Temp!" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6));

    /// <summary>
    /// Either inserts a new account or takes over the one with the same normalized email, unless
    /// that account is held by another company. In both
    /// cases the password is replaced, the status becomes Pending and the account ends up with
    /// exactly the given role.
    /// </summary>
    private async Task<(string userId, string email)> CreateOrUpdatePortalUserAsync(
        Guid companyId,
        string email,
        string normalizedEmail,
        Guid? linkedEmployeeId,
        Guid? linkedVendorId,
        string roleName,
        string tempPassword,
        CancellationToken cancellationToken)
    {
        // Role lookup, email lookup and the insert or update all share this one connection, but
        // each statement commits on its own.
        await using var conn = OpenPortalConnection();
        var roleId = await EnsureRoleAsync(conn, roleName, cancellationToken);
        var existing = await GetPortalUserByEmailAsync(conn, normalizedEmail, cancellationToken);
        // The hash is computed from the email passed in, even when an existing account keeps its
        // own stored email.
        var passwordHash = PasswordHasher.HashPassword(new IdentityUser { UserName = email }, tempPassword);

        if (existing == null)
        {
            // The new id is a 32-character hex GUID with no dashes, the same format used for role
            // ids and stamps.
            var userId = Guid.NewGuid().ToString("N");
            var insertCmd = conn.CreateCommand();
            // UserName is set to the email, so the unique index on NormalizedUserName also rejects
            // a second account with the same normalized email.
            insertCmd.CommandText = @"INSERT INTO PortalUsers(
    Id, UserName, NormalizedUserName, Email, NormalizedEmail, EmailConfirmed,
    PasswordHash, SecurityStamp, ConcurrencyStamp, PhoneNumberConfirmed, TwoFactorEnabled,
    LockoutEnd, LockoutEnabled, AccessFailedCount, CompanyId, LinkedEmployeeId, LinkedVendorId,
    PortalInviteStatus, LastPortalAccess, IsDisabled)
VALUES (
    $id, $userName, $normalizedUserName, $email, $normalizedEmail, 1,
    $passwordHash, $securityStamp, $concurrencyStamp, 0, 0,
    NULL, 1, 0, $companyId, $linkedEmployeeId, $linkedVendorId,
    'Pending', NULL, 0);";
            insertCmd.Parameters.AddWithValue("$id", userId);
            insertCmd.Parameters.AddWithValue("$userName", email);
            insertCmd.Parameters.AddWithValue("$normalizedUserName", normalizedEmail);
            insertCmd.Parameters.AddWithValue("$email", email);
            insertCmd.Parameters.AddWithValue("$normalizedEmail", normalizedEmail);
            insertCmd.Parameters.AddWithValue("$passwordHash", passwordHash);
            insertCmd.Parameters.AddWithValue("$securityStamp", Guid.NewGuid().ToString("N"));
            insertCmd.Parameters.AddWithValue("$concurrencyStamp", Guid.NewGuid().ToString("N"));
            insertCmd.Parameters.AddWithValue("$companyId", companyId.ToString());
            // A null link is written as SQL NULL; the nullable Guid is converted to its string
            // form otherwise.
            insertCmd.Parameters.AddWithValue("$linkedEmployeeId", (object?)linkedEmployeeId?.ToString() ?? DBNull.Value);
            insertCmd.Parameters.AddWithValue("$linkedVendorId", (object?)linkedVendorId?.ToString() ?? DBNull.Value);
            await insertCmd.ExecuteNonQueryAsync(cancellationToken);
            await EnsureUserRoleAsync(conn, userId, roleId, cancellationToken);
            return (userId, email);
        }

        // Guid.Empty here stands for a NULL CompanyId, so an account with no company can be
        // claimed by any company.
        if (existing.CompanyId != Guid.Empty && existing.CompanyId != companyId)
        {
            throw new InvalidOperationException("Email is already in use by another portal account.");
        }

        var updateCmd = conn.CreateCommand();
        // Email and UserName are left unchanged, and both link columns are overwritten, so the
        // account ends up linked only to what this call supplies.
        updateCmd.CommandText = @"UPDATE PortalUsers
SET CompanyId = $companyId,
    LinkedEmployeeId = $linkedEmployeeId,
    LinkedVendorId = $linkedVendorId,
    PasswordHash = $passwordHash,
    SecurityStamp = $securityStamp,
    ConcurrencyStamp = $concurrencyStamp,
    IsDisabled = 0,
    PortalInviteStatus = 'Pending',
    LockoutEnd = NULL
WHERE Id = $id;";
        updateCmd.Parameters.AddWithValue("$companyId", companyId.ToString());
        updateCmd.Parameters.AddWithValue("$linkedEmployeeId", (object?)linkedEmployeeId?.ToString() ?? DBNull.Value);
        updateCmd.Parameters.AddWithValue("$linkedVendorId", (object?)linkedVendorId?.ToString() ?? DBNull.Value);
        updateCmd.Parameters.AddWithValue("$passwordHash", passwordHash);
        updateCmd.Parameters.AddWithValue("$securityStamp", Guid.NewGuid().ToString("N"));
        updateCmd.Parameters.AddWithValue("$concurrencyStamp", Guid.NewGuid().ToString("N"));
        updateCmd.Parameters.AddWithValue("$id", existing.Id);
        await updateCmd.ExecuteNonQueryAsync(cancellationToken);
        await EnsureUserRoleAsync(conn, existing.Id, roleId, cancellationToken);

        // Returns the stored email rather than the one passed in, so a casing difference in the
        // new invite does not show up here.
        return (existing.Id, existing.Email);
    }

    /// <summary>
    /// Finds a role by its upper-cased name ("Employee" becomes "EMPLOYEE") and creates it with a
    /// fresh id when absent; returns the role id either way.
    /// </summary>
    private static async Task<string> EnsureRoleAsync(SqliteConnection conn, string roleName, CancellationToken cancellationToken)
    {
        var normalized = roleName.ToUpperInvariant();
        var select = conn.CreateCommand();
        select.CommandText = "SELECT Id FROM PortalRoles WHERE NormalizedName = $name LIMIT 1;";
        select.Parameters.AddWithValue("$name", normalized);
        // ExecuteScalarAsync yields null when no row matches, and the nullable cast keeps that as
        // null.
        var existing = (string?)await select.ExecuteScalarAsync(cancellationToken);
        if (!string.IsNullOrWhiteSpace(existing))
        {
            return existing;
        }

        var roleId = Guid.NewGuid().ToString("N");
        var insert = conn.CreateCommand();
        insert.CommandText = "INSERT INTO PortalRoles (Id, Name, NormalizedName, ConcurrencyStamp) VALUES ($id, $name, $normalized, $stamp);";
        insert.Parameters.AddWithValue("$id", roleId);
        insert.Parameters.AddWithValue("$name", roleName);
        insert.Parameters.AddWithValue("$normalized", normalized);
        insert.Parameters.AddWithValue("$stamp", Guid.NewGuid().ToString("N"));
        await insert.ExecuteNonQueryAsync(cancellationToken);
        return roleId;
    }

    /// <summary>
    /// Deleting every role row for the user before inserting leaves exactly one role, so switching
    /// a user from Vendor to Employee drops the Vendor role.
    /// </summary>
    private static async Task EnsureUserRoleAsync(SqliteConnection conn, string userId, string roleId, CancellationToken cancellationToken)
    {
        var delete = conn.CreateCommand();
        delete.CommandText = "DELETE FROM PortalUserRoles WHERE UserId = $userId;";
        delete.Parameters.AddWithValue("$userId", userId);
        await delete.ExecuteNonQueryAsync(cancellationToken);

        var insert = conn.CreateCommand();
        insert.CommandText = "INSERT INTO PortalUserRoles (UserId, RoleId) VALUES ($userId, $roleId);";
        insert.Parameters.AddWithValue("$userId", userId);
        insert.Parameters.AddWithValue("$roleId", roleId);
        await insert.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Opens its own connection, so it can be called from methods that hold none; returns null when
    /// the id is unknown.
    /// </summary>
    private async Task<PortalUserRow?> GetPortalUserRowAsync(string userId, CancellationToken cancellationToken)
    {
        await using var conn = OpenPortalConnection();
        var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT Id, IFNULL(Email,''), CompanyId, LinkedEmployeeId, LinkedVendorId FROM PortalUsers WHERE Id = $id LIMIT 1;";
        cmd.Parameters.AddWithValue("$id", userId);
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
        if (!await reader.ReadAsync(cancellationToken))
        {
            return null;
        }

        return new PortalUserRow
        {
            Id = reader.GetString(0),
            Email = reader.GetString(1),
            CompanyId = reader.IsDBNull(2) ? Guid.Empty : Guid.Parse(reader.GetString(2)),
            LinkedEmployeeId = reader.IsDBNull(3) ? null : Guid.Parse(reader.GetString(3)),
            LinkedVendorId = reader.IsDBNull(4) ? null : Guid.Parse(reader.GetString(4))
        };
    }

    /// <summary>
    /// Reuses the caller's connection; LIMIT 1 takes the first match because the NormalizedEmail
    /// index alone is not unique.
    /// </summary>
    private static async Task<PortalUserRow?> GetPortalUserByEmailAsync(SqliteConnection conn, string normalizedEmail, CancellationToken cancellationToken)
    {
        var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT Id, IFNULL(Email,''), CompanyId, LinkedEmployeeId, LinkedVendorId FROM PortalUsers WHERE NormalizedEmail = $email LIMIT 1;";
        cmd.Parameters.AddWithValue("$email", normalizedEmail);
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
        if (!await reader.ReadAsync(cancellationToken))
        {
            return null;
        }

        return new PortalUserRow
        {
            Id = reader.GetString(0),
            Email = reader.GetString(1),
            CompanyId = reader.IsDBNull(2) ? Guid.Empty : Guid.Parse(reader.GetString(2)),
            LinkedEmployeeId = reader.IsDBNull(3) ? null : Guid.Parse(reader.GetString(3)),
            LinkedVendorId = reader.IsDBNull(4) ? null : Guid.Parse(reader.GetString(4))
        };
    }

    /// <summary>
    /// Mirrors status onto whichever linked employee or vendor exists in the company database;
    /// links pointing to missing entities are skipped and a missing account is a no-op.
    /// </summary>
    private async Task UpdateLinkedInviteStatusAsync(Guid companyId, string portalUserId, PortalInviteStatus status, CancellationToken cancellationToken)
    {
        var row = await GetPortalUserRowAsync(portalUserId, cancellationToken);
        if (row == null)
        {
            return;
        }

        await using var context = _companyDbFactory.CreateDbContext(companyId);

        if (row.LinkedEmployeeId is Guid employeeId)
        {
            var employee = await context.Employees.FirstOrDefaultAsync(x => x.Id == employeeId, cancellationToken);
            if (employee != null)
            {
                employee.PortalInviteStatus = status;
                // LastPortalAccess is stamped with the current UTC time whenever the status
                // changes through this method.
                employee.LastPortalAccess = DateTime.UtcNow;
            }
        }

        if (row.LinkedVendorId is Guid vendorId)
        {
            var vendor = await context.Vendors.FirstOrDefaultAsync(x => x.Id == vendorId, cancellationToken);
            if (vendor != null)
            {
                vendor.PortalInviteStatus = status;
                vendor.LastPortalAccess = DateTime.UtcNow;
            }
        }

        // Called even when nothing was linked or found, in which case EF has no changes to save.
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Each call opens a new connection to the portal database file; the caller owns it and
    /// disposes it with await using.
    /// </summary>
    private static SqliteConnection OpenPortalConnection()
    {
        var path = PortalPathHelper.GetPortalDatabaseFilePath();
        var conn = new SqliteConnection($"Data Source={path}");
        conn.Open();
        return conn;
    }

    /// <summary>
    /// Idempotent: every statement uses IF NOT EXISTS, so it can run before each operation without
    /// altering existing tables or data.
    /// </summary>
    private static async Task EnsurePortalSchemaAsync(CancellationToken cancellationToken)
    {
        await using var conn = OpenPortalConnection();
        var cmd = conn.CreateCommand();
        // Microsoft.Data.Sqlite runs all of these statements from this one command text in order;
        // the unique username index and the non-unique email and company indexes are created last,
        // after their tables exist.
        cmd.CommandText = @"CREATE TABLE IF NOT EXISTS PortalUsers(
    Id TEXT NOT NULL PRIMARY KEY,
    UserName TEXT NULL,
    NormalizedUserName TEXT NULL,
    Email TEXT NULL,
    NormalizedEmail TEXT NULL,
    EmailConfirmed INTEGER NOT NULL,
    PasswordHash TEXT NULL,
    SecurityStamp TEXT NULL,
    ConcurrencyStamp TEXT NULL,
    PhoneNumber TEXT NULL,
    PhoneNumberConfirmed INTEGER NOT NULL,
    TwoFactorEnabled INTEGER NOT NULL,
    LockoutEnd TEXT NULL,
    LockoutEnabled INTEGER NOT NULL,
    AccessFailedCount INTEGER NOT NULL,
    CompanyId TEXT NULL,
    LinkedEmployeeId TEXT NULL,
    LinkedVendorId TEXT NULL,
    PortalInviteStatus TEXT NOT NULL DEFAULT 'Pending',
    LastPortalAccess TEXT NULL,
    IsDisabled INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS PortalRoles(
    Id TEXT NOT NULL PRIMARY KEY,
    Name TEXT NULL,
    NormalizedName TEXT NULL,
    ConcurrencyStamp TEXT NULL
);

CREATE TABLE IF NOT EXISTS PortalUserRoles(
    UserId TEXT NOT NULL,
    RoleId TEXT NOT NULL,
    PRIMARY KEY(UserId, RoleId)
);

CREATE TABLE IF NOT EXISTS PortalUserClaims(
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    UserId TEXT NOT NULL,
    ClaimType TEXT NULL,
    ClaimValue TEXT NULL
);

CREATE TABLE IF NOT EXISTS PortalUserLogins(
    LoginProvider TEXT NOT NULL,
    ProviderKey TEXT NOT NULL,
    ProviderDisplayName TEXT NULL,
    UserId TEXT NOT NULL,
    PRIMARY KEY(LoginProvider, ProviderKey)
);

CREATE TABLE IF NOT EXISTS PortalUserTokens(
    UserId TEXT NOT NULL,
    LoginProvider TEXT NOT NULL,
    Name TEXT NOT NULL,
    Value TEXT NULL,
    PRIMARY KEY(UserId, LoginProvider, Name)
);

CREATE TABLE IF NOT EXISTS PortalRoleClaims(
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    RoleId TEXT NOT NULL,
    ClaimType TEXT NULL,
    ClaimValue TEXT NULL
);

CREATE TABLE IF NOT EXISTS PortalAccessLog(
    Id TEXT NOT NULL PRIMARY KEY,
    PortalUserId TEXT NOT NULL,
    DocumentType TEXT NOT NULL,
    DocumentYear INTEGER NOT NULL,
    Timestamp TEXT NOT NULL,
    IPAddress TEXT NULL,
    UserAgent TEXT NULL
);

CREATE UNIQUE INDEX IF NOT EXISTS IX_PortalUsers_NormalizedUserName ON PortalUsers (NormalizedUserName);
CREATE INDEX IF NOT EXISTS IX_PortalUsers_NormalizedEmail ON PortalUsers (NormalizedEmail);
CREATE INDEX IF NOT EXISTS IX_PortalUsers_CompanyId ON PortalUsers (CompanyId);
CREATE INDEX IF NOT EXISTS IX_PortalAccessLog_PortalUserId ON PortalAccessLog (PortalUserId);";
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }
}
