/*
 * Keeps each company's payroll-to-ledger account mappings. Reads lay the company's saved rows over
 * a fixed set of defaults, and saves replace the company's whole stored set and then add an audit
 * entry through the company service. Each call opens its own context from the factory and disposes
 * it before returning, so calls share no tracked entities.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Accounting;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Accounting;

public sealed class AccountMappingService : IAccountMappingService
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    private readonly ICompanyService _companyService;

    public AccountMappingService(IDbContextFactory<AppDbContext> contextFactory, ICompanyService companyService)
    {
        _contextFactory = contextFactory;
        _companyService = companyService;
    }

    public async Task<IReadOnlyList<AccountMapping>> GetMappingsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var existing = await db.AccountMappings.AsNoTracking().Where(x => x.CompanyId == companyId).OrderBy(x => x.ComponentKey).ToListAsync(cancellationToken);
        // With nothing saved, the defaults are returned as built, in their declared order rather
        // than sorted by key, and their Id is still Guid.Empty.
        if (existing.Count == 0)
            return BuildDefaults(companyId);

        // Saved rows overwrite the default whose key matches ignoring case, and saved keys with no
        // default are added. For example, a stored "grosswages" row with code 6005 replaces the
        // GrossWages/6000 default, so eighteen defaults plus one extra stored key give nineteen
        // rows.
        var defaults = BuildDefaults(companyId).ToDictionary(x => x.ComponentKey, StringComparer.OrdinalIgnoreCase);
        foreach (var item in existing)
            defaults[item.ComponentKey] = item;
        return defaults.Values.OrderBy(x => x.ComponentKey).ToList();
    }

    public async Task SaveMappingsAsync(Guid companyId, IReadOnlyList<AccountMapping> mappings, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Every stored row for the company is deleted and the supplied list is inserted, both in
        // the single SaveChangesAsync below. An empty list therefore clears the company, and later
        // reads fall back to the defaults.
        var current = await db.AccountMappings.Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken);
        db.AccountMappings.RemoveRange(current);
        foreach (var mapping in mappings)
        {
            // These fields are set on the caller's own objects. Rows with an empty Id, such as
            // unsaved defaults, get a new Guid, and the rest keep theirs.
            mapping.Id = mapping.Id == Guid.Empty ? Guid.NewGuid() : mapping.Id;
            mapping.CompanyId = companyId;
            mapping.UpdatedAt = DateTime.UtcNow;
            mapping.UpdatedBy = Environment.UserName;
        }
        db.AccountMappings.AddRange(mappings);
        await db.SaveChangesAsync(cancellationToken);

        // The audit entry is written only after the save completes, so a save that throws leaves
        // no audit record. The count reported is the length of the supplied list.
        await _companyService.AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "AccountMappingsUpdated",
            ChangedBy = Environment.UserName,
            Details = $"Saved {mappings.Count} payroll account mappings."
        }, cancellationToken);
    }

    /// <summary>
    /// Fixed default chart. Expense accounts sit in the 6000s, payables and clearing accounts in
    /// the 2100s, and payroll checking at 1010. Saved rows are matched to these by ComponentKey.
    /// </summary>
    private static IReadOnlyList<AccountMapping> BuildDefaults(Guid companyId) =>
        new AccountMapping[]
        {
            New(companyId, "GrossWages", "6000", "Payroll Wages Expense"),
            New(companyId, "OvertimeWages", "6010", "Payroll Overtime Expense"),
            New(companyId, "PtoWages", "6020", "Payroll PTO Expense"),
            New(companyId, "SickWages", "6030", "Payroll Sick Expense"),
            New(companyId, "EmployerFica", "6100", "Employer FICA Expense"),
            New(companyId, "EmployerMedicare", "6110", "Employer Medicare Expense"),
            New(companyId, "Futa", "6120", "Employer FUTA Expense"),
            New(companyId, "Suta", "6130", "Employer SUTA Expense"),
            New(companyId, "FederalWithholdingLiability", "2100", "Federal Withholding Payable"),
            New(companyId, "StateWithholdingLiability", "2110", "State Withholding Payable"),
            New(companyId, "GarnishmentLiability", "2130", "Garnishment Payable"),
            New(companyId, "EmployeeBenefitsLiability", "2140", "Employee Benefits Payable"),
            New(companyId, "EmployerBenefitsExpense", "6140", "Employer Benefits Expense"),
            New(companyId, "EmployerBenefitsLiability", "2150", "Employer Benefits Payable"),
            New(companyId, "WorkersCompExpense", "6150", "Workers' Compensation Expense"),
            New(companyId, "WorkersCompLiability", "2160", "Workers' Compensation Payable"),
            New(companyId, "DirectDepositClearing", "2120", "Direct Deposit Clearing"),
            New(companyId, "PayrollChecking", "1010", "Payroll Checking Account")
        };

    /// <summary>
    /// Builds an unsaved mapping with no Id and no update stamp.
    /// </summary>
    private static AccountMapping New(Guid companyId, string key, string code, string name) =>
        new()
        {
            CompanyId = companyId,
            ComponentKey = key,
            AccountCode = code,
            AccountName = name
        };
}
