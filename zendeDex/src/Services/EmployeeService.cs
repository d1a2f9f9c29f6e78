/*
 * Reads and writes employee records and their related data (tax setup, leave balances, notes,
 * documents, emergency contacts, audit logs and direct-deposit accounts) for one company at a
 * time. Every public method opens its own context from the factory for the given companyId and
 * disposes it before returning, so no tracked entities or state are shared between calls apart
 * from the factory. Reads use no-tracking queries and return detached objects. Writes either
 * attach what the caller passes or look up the stored row first and copy values onto it.
 * Direct-deposit routing and account numbers pass through AesFieldEncryption on the way in and
 * out.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;

namespace zendeDex.Services;

public partial class EmployeeService : IEmployeeService
{
    /// <summary>
    /// Produces a context scoped to one company; it is the only state the service keeps between
    /// calls.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public EmployeeService(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    /// <summary>
    /// Returns employees sorted by FullName, each with split names filled in. Unlike GetByIdAsync,
    /// it does not pass rows through DecryptSensitiveFields.
    /// </summary>
    public async Task<IReadOnlyList<Employee>> GetAllAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var employees = await db.Employees
            .AsNoTracking()
            .OrderBy(e => e.FullName)
            .ToListAsync(cancellationToken);
        
        foreach (var emp in employees)
        {
            HydrateSplitName(emp);
        }
        
        return employees;
    }

    /// <summary>
    /// Returns null when no row matches. A found row passes through DecryptSensitiveFields before
    /// HydrateSplitName, and the returned object is detached.
    /// </summary>
    public async Task<Employee?> GetByIdAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var employee = await db.Employees
            .AsNoTracking()
            .FirstOrDefaultAsync(e => e.Id == employeeId, cancellationToken);

        if (employee != null)
        {
            DecryptSensitiveFields(employee);
            HydrateSplitName(employee);
        }

        return employee;
    }

    /// <summary>
    /// When no setup is stored, returns a new unsaved object carrying only EmployeeId, so callers
    /// never get null. SaveTaxSetupAsync then inserts it because it finds no existing row.
    /// </summary>
    public async Task<EmployeeTaxSetup?> GetTaxSetupAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.EmployeeTaxSetups
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken) ?? new EmployeeTaxSetup { EmployeeId = employeeId };
    }

    /// <summary>
    /// As with tax setup, a missing row comes back as a fresh default object with just EmployeeId
    /// set.
    /// </summary>
    public async Task<EmployeeLeaveBalances> GetLeaveBalancesAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var balance = await db.EmployeeLeaveBalances
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken);

        return balance ?? new EmployeeLeaveBalances { EmployeeId = employeeId };
    }

    public async Task<IReadOnlyList<EmployeePerformanceNote>> GetPerformanceNotesAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.EmployeePerformanceNotes
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .OrderByDescending(x => x.Date)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<EmployeeDocument>> GetDocumentsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.EmployeeDocuments
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .OrderByDescending(x => x.UploadedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Sorting a bool descending puts primary contacts (true) ahead of the others, and names are
    /// alphabetical within each group.
    /// </summary>
    public async Task<IReadOnlyList<EmployeeEmergencyContact>> GetEmergencyContactsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.EmployeeEmergencyContacts
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .OrderByDescending(x => x.IsPrimary)
            .ThenBy(x => x.Name)
            .ToListAsync(cancellationToken);
    }


    public async Task<IReadOnlyList<EmployeeAuditLog>> GetAuditLogsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.EmployeeAuditLogs
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .OrderByDescending(x => x.Timestamp)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The boolean ordering places Remainder-type accounts first, then the rest by bank name.
    /// </summary>
    public async Task<IReadOnlyList<DirectDepositAccount>> GetDirectDepositAccountsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var accounts = await db.DirectDepositAccounts
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .OrderByDescending(x => x.DepositType == DepositAllocationType.Remainder)
            .ThenBy(x => x.BankName)
            .ToListAsync(cancellationToken);

        // After this loop the properties named Encrypted hold whatever AesFieldEncryption.Decrypt
        // returned. SaveDirectDepositAccountAsync expects those same values back and encrypts them
        // again.
        foreach (var account in accounts)
        {
            account.RoutingNumberEncrypted = Security.AesFieldEncryption.Decrypt(account.RoutingNumberEncrypted);
            account.AccountNumberEncrypted = Security.AesFieldEncryption.Decrypt(account.AccountNumberEncrypted);
        }

        return accounts;
    }

    /// <summary>
    /// The employee is saved first. The audit entry is then written through AddAuditLogAsync in a
    /// separate context and save, so if that second save fails, the employee row still exists.
    /// </summary>
    public async Task AddAsync(Guid companyId, Employee employee, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        NormalizeBeforeSave(employee);
        db.Employees.Add(employee);
        await db.SaveChangesAsync(cancellationToken);
        
        // Audit Log
        await AddAuditLogAsync(companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = employee.Id,
            Action = "EmployeeCreated",
            Details = $"Created profile for {employee.FullName}."
        }, cancellationToken);
    }

    public async Task UpdateAsync(Guid companyId, Employee employee, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        NormalizeBeforeSave(employee);
        // Update attaches the whole detached object as modified, so every mapped column is written
        // from the caller's values, not only the ones that changed.
        db.Employees.Update(employee);
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Upserts keyed on EmployeeId rather than the setup's own Id. The matching stored row is
    /// loaded and tracked, and SetValues copies the incoming scalar values onto it.
    /// </summary>
    public async Task SaveTaxSetupAsync(Guid companyId, EmployeeTaxSetup taxSetup, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.EmployeeTaxSetups.FirstOrDefaultAsync(x => x.EmployeeId == taxSetup.EmployeeId, cancellationToken);
        if (existing == null)
        {
            db.EmployeeTaxSetups.Add(taxSetup);
        }
        else
        {
            db.Entry(existing).CurrentValues.SetValues(taxSetup);
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task SaveLeaveBalancesAsync(Guid companyId, EmployeeLeaveBalances balances, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.EmployeeLeaveBalances.FirstOrDefaultAsync(x => x.EmployeeId == balances.EmployeeId, cancellationToken);
        if (existing == null)
        {
            db.EmployeeLeaveBalances.Add(balances);
        }
        else
        {
            db.Entry(existing).CurrentValues.SetValues(balances);
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task AddPerformanceNoteAsync(Guid companyId, EmployeePerformanceNote note, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.EmployeePerformanceNotes.Add(note);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task AddDocumentAsync(Guid companyId, EmployeeDocument document, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.EmployeeDocuments.Add(document);
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Upserts by the contact's Id. An Id not found in the table leads to an insert of the passed
    /// object.
    /// </summary>
    public async Task SaveEmergencyContactAsync(Guid companyId, EmployeeEmergencyContact contact, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.EmployeeEmergencyContacts.FirstOrDefaultAsync(x => x.Id == contact.Id, cancellationToken);
        if (existing == null)
        {
            db.EmployeeEmergencyContacts.Add(contact);
        }
        else
        {
            db.Entry(existing).CurrentValues.SetValues(contact);
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task SaveDirectDepositAccountAsync(Guid companyId, DirectDepositAccount account, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        
        // Encrypts in place on the caller's object, so after this method returns the caller's
        // instance holds the encrypted values and the new LastUpdated stamp.
        account.RoutingNumberEncrypted = Security.AesFieldEncryption.Encrypt(account.RoutingNumberEncrypted);
        account.AccountNumberEncrypted = Security.AesFieldEncryption.Encrypt(account.AccountNumberEncrypted);
        account.LastUpdated = DateTime.UtcNow;

        // The lookup runs after encryption so that SetValues copies the already-encrypted values
        // onto the stored row.
        var existing = await db.DirectDepositAccounts.FirstOrDefaultAsync(x => x.Id == account.Id, cancellationToken);
        if (existing == null)
        {
            db.DirectDepositAccounts.Add(account);
        }
        else
        {
            db.Entry(existing).CurrentValues.SetValues(account);
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// An unknown accountId is ignored silently, and no save is issued.
    /// </summary>
    public async Task DeleteDirectDepositAccountAsync(Guid companyId, Guid accountId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var account = await db.DirectDepositAccounts.FirstOrDefaultAsync(x => x.Id == accountId, cancellationToken);
        if (account != null)
        {
            db.DirectDepositAccounts.Remove(account);
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    public async Task DeleteEmergencyContactAsync(Guid companyId, Guid contactId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var contact = await db.EmployeeEmergencyContacts.FirstOrDefaultAsync(x => x.Id == contactId, cancellationToken);
        if (contact != null)
        {
            db.EmployeeEmergencyContacts.Remove(contact);
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    public async Task AddAuditLogAsync(Guid companyId, EmployeeAuditLog log, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.EmployeeAuditLogs.Add(log);
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// FindAsync checks the context's tracked entities before querying. Because the context is new
    /// here, it always queries. A missing employee is a no-op.
    /// </summary>
    public async Task DeleteAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var employee = await db.Employees.FindAsync(new object[] { employeeId }, cancellationToken);
        if (employee is not null)
        {
            db.Employees.Remove(employee);
            await db.SaveChangesAsync(cancellationToken);
        }
    }



    /// <summary>
    /// Runs only when both FirstName and LastName are blank. It splits FullName on spaces, skipping
    /// empty runs. "Mary Ann Lee" gives First "Mary", Middle "A", Last "Lee". "Cher" gives First
    /// "Cher" and an empty Last. With four or more words, only the second word supplies the
    /// initial, and the inner words after it are dropped.
    /// </summary>
    private static void HydrateSplitName(Employee employee)
    {
        if (!string.IsNullOrWhiteSpace(employee.FirstName) || !string.IsNullOrWhiteSpace(employee.LastName))
        {
            return;
        }

        var parts = (employee.FullName ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return;
        }

        employee.FirstName = parts[0];
        employee.LastName = parts.Length > 1 ? parts[^1] : string.Empty;
        if (parts.Length > 2)
        {
            // Taking the first character is safe because RemoveEmptyEntries guarantees each part
            // has at least one character.
            employee.MiddleInitial = parts[1][..1];
        }
    }

    /// <summary>
    /// Joins trimmed non-blank parts as "street, city state zip". For example, " 1 Main St ",
    /// "Springfield", "IL" and "62701" yield "1 Main St, Springfield IL 62701". If every part is
    /// blank, it returns the trimmed fallback, or null when the fallback is also blank.
    /// </summary>
    private static string? BuildAddress(string? street, string? city, string? state, string? zip, string fallback)
    {
        var streetAddress = string.IsNullOrWhiteSpace(street) ? string.Empty : street.Trim();
        var complement = string.Join(" ", new[] { city, state, zip }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!.Trim()));
        var combined = string.Join(", ", new[] { streetAddress, complement }.Where(x => !string.IsNullOrWhiteSpace(x)));
        if (!string.IsNullOrWhiteSpace(combined))
        {
            return combined;
        }

        return string.IsNullOrWhiteSpace(fallback) ? null : fallback.Trim();
    }

    /// <summary>
    /// Splits on commas, trims and drops empty pieces. "1 Main St, Springfield, IL 62701" yields
    /// street "1 Main St", city "Springfield", state "IL" and zip "62701". In the third piece, the
    /// first word is the state and the last word is the zip. Any pieces after the third are
    /// ignored. A single piece yields only a street.
    /// </summary>
    private static (string? Street, string? City, string? State, string? Zip) ParseAddress(string address)
    {
        var parts = address.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return (null, null, null, null);
        }

        var street = parts[0];
        if (parts.Length == 1)
        {
            return (street, null, null, null);
        }

        var city = parts[1];
        string? state = null;
        string? zip = null;
        if (parts.Length >= 3)
        {
            var tail = parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (tail.Length > 0) state = tail[0];
            if (tail.Length > 1) zip = tail[^1];
        }

        return (street, city, state, zip);
    }

    /// <summary>
    /// Loads a tracked entity, so only the two changed properties are written. An unknown employee
    /// returns without saving.
    /// </summary>
    public async Task SetSalonNailTechIdAsync(Guid companyId, Guid employeeId, int nailTechId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var emp = await db.Employees.FirstOrDefaultAsync(e => e.Id == employeeId, cancellationToken);
        if (emp == null) return;

        emp.SalonNailTechId = nailTechId;
        emp.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
    }
}
