/*
 * Stores and reads company records in AppDbContext, scoping them to the payroll account (store id)
 * kept in the onboarding state. Each public method opens its own short-lived context from the
 * factory and disposes it on return; most resolve the current store id first and then filter or
 * check by it. PrepareStoreScopeAsync also gives every company with no owner to the current store
 * before querying, so scoped reads see those rows. Writes go through NormalizeBeforeSave and
 * ValidateForSave, and returned entities go through NormalizeRead, which fills defaults and calls
 * FieldEncryption.Unprotect on the sensitive columns. With no onboarding service or no saved store
 * id, scoping is off and every company passes the ownership checks.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Database;
using zendeDex.Models.Onboarding;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Security;

namespace zendeDex.Services;

public class CompanyService : ICompanyService
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    /// <summary>
    /// Optional dependency; when it is null, ResolveCurrentStoreIdAsync returns null, so no query
    /// is filtered and BelongsToStore passes every company.
    /// </summary>
    private readonly OnboardingStateService? _onboardingStateService;

    public CompanyService(
        IDbContextFactory<AppDbContext> contextFactory,
        OnboardingStateService? onboardingStateService = null)
    {
        _contextFactory = contextFactory;
        _onboardingStateService = onboardingStateService;
    }

    public async Task<IReadOnlyList<Company>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // Must run before the query: rows with no owner are first given to the current store and
        // only then pass ApplyStoreScope's filter.
        var storeId = await PrepareStoreScopeAsync(db, cancellationToken).ConfigureAwait(false);
        var list = await ApplyStoreScope(db.Companies.AsNoTracking(), storeId)
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        // NormalizeRead changes these untracked objects only in memory; nothing is saved
        // afterwards.
        foreach (var c in list)
            NormalizeRead(c);
        return list;
    }

    public async Task<Company?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var storeId = await PrepareStoreScopeAsync(db, cancellationToken).ConfigureAwait(false);
        // The lookup is not filtered by store; ownership is checked afterwards, and a company
        // owned by another store returns null just like a missing one.
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id, cancellationToken).ConfigureAwait(false);
        if (company == null)
            return null;
        if (!BelongsToStore(company, storeId))
            return null;
        NormalizeRead(company);
        return company;
    }

    /// <summary>
    /// Moves the company to the current store whatever its previous owner was, and reactivates it.
    /// Returns false when no store id is saved or the id is unknown.
    /// </summary>
    public async Task<bool> AttachToCurrentAccountAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var storeId = await ResolveCurrentStoreIdAsync(cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(storeId))
            return false;

        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == id, cancellationToken).ConfigureAwait(false);
        if (company == null)
            return false;

        var previousOwnerStoreId = company.PayrollAccountStoreId;
        // Captured before the save for the audit text; LegalName is preferred and Name is the
        // fallback when it is blank.
        var companyName = string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName;
        company.PayrollAccountStoreId = storeId;
        company.IsActive = true;
        company.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Runs after the save on purpose: AddAuditLogAsync is gated by CanMutateCompanyAsync,
        // which passes now that the company belongs to the current store.
        await AddAccountLinkAuditLogAsync(id, companyName, previousOwnerStoreId, storeId, recoveredFromOrphanFile: false, cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Needs a saved store id and an existing per-company database file at DatabasePathHelper's
    /// path; otherwise returns null. An existing row is claimed and has its blank names filled in.
    /// A missing row is created from displayName.
    /// </summary>
    public async Task<Company?> RegisterOrphanDatabaseAsync(
        Guid id,
        string displayName,
        CancellationToken cancellationToken = default)
    {
        var storeId = await ResolveCurrentStoreIdAsync(cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(storeId))
            return null;

        var dbPath = DatabasePathHelper.GetCompanyDatabaseFilePath(id);
        if (!File.Exists(dbPath))
            return null;

        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == id, cancellationToken).ConfigureAwait(false);
        if (company != null)
        {
            var previousOwnerStoreId = company.PayrollAccountStoreId;
            company.PayrollAccountStoreId = storeId;
            company.IsActive = true;
            if (string.IsNullOrWhiteSpace(company.Name))
                company.Name = displayName;
            if (string.IsNullOrWhiteSpace(company.LegalName))
                company.LegalName = displayName;
            company.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            // The entity is still tracked, but no further save follows, so the unprotected values
            // stay in memory only.
            NormalizeRead(company);
            await AddAccountLinkAuditLogAsync(
                    id,
                    company.LegalName,
                    previousOwnerStoreId,
                    storeId,
                    recoveredFromOrphanFile: true,
                    cancellationToken)
                .ConfigureAwait(false);
            return company;
        }

        var now = DateTime.UtcNow;
        // A blank displayName uses the first 8 characters of the id's default string form, e.g. id
        // 3f2a9c1e-... gives "Company 3f2a9c1e"; otherwise the trimmed displayName is used.
        var fallbackName = string.IsNullOrWhiteSpace(displayName)
            ? "Company " + id.ToString()[..8]
            : displayName.Trim();
        // Inserted directly, without NormalizeBeforeSave or ValidateForSave, using fixed EIN and
        // State values and the current store as owner.
        var recovered = new Company
        {
            Id = id,
            Name = fallbackName,
            LegalName = fallbackName,
            EIN = "000000000",
            FederalEIN = "000000000",
            State = "NC",
            IsActive = true,
            PayrollAccountStoreId = storeId,
            CreatedAt = now,
            UpdatedAt = now
        };
        db.Companies.Add(recovered);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        NormalizeRead(recovered);
        // Previous owner is null because the row is new, so the audit text reads "previously
        // unassigned".
        await AddAccountLinkAuditLogAsync(
                id,
                fallbackName,
                null,
                storeId,
                recoveredFromOrphanFile: true,
                cancellationToken)
            .ConfigureAwait(false);
        return recovered;
    }

    /// <summary>
    /// Builds the audit text. A blank name becomes "Company" and a blank previous owner becomes
    /// "unassigned". recoveredFromOrphanFile chooses between the local-database wording and the
    /// account-move wording.
    /// </summary>
    private async Task AddAccountLinkAuditLogAsync(
        Guid companyId,
        string companyName,
        string? previousOwnerStoreId,
        string currentStoreId,
        bool recoveredFromOrphanFile,
        CancellationToken cancellationToken)
    {
        var name = string.IsNullOrWhiteSpace(companyName) ? "Company" : companyName.Trim();
        var previous = string.IsNullOrWhiteSpace(previousOwnerStoreId) ? "unassigned" : previousOwnerStoreId.Trim();
        var details = recoveredFromOrphanFile
            ? $"Linked local company database for {name} to payroll account {currentStoreId} (previously {previous})."
            : $"Linked {name} from payroll account {previous} to {currentStoreId} on this device.";
        // ChangedBy is the operating-system user name. The entry goes through AddAuditLogAsync, so
        // it is dropped without error if CanMutateCompanyAsync refuses the company.
        await AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "CompanyAccountLinked",
            ChangedBy = Environment.UserName,
            Details = details
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads the onboarding state on every call and returns the trimmed store id, or null when the
    /// service is missing or the id is blank.
    /// </summary>
    private async Task<string?> ResolveCurrentStoreIdAsync(CancellationToken cancellationToken)
    {
        if (_onboardingStateService == null)
            return null;
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(state.StoreId) ? null : state.StoreId.Trim();
    }

    /// <summary>
    /// Comparison is case-insensitive inside the database query: the input is upper-cased here and
    /// the column with ToUpper, e.g. " ab12 " becomes "AB12" and matches a stored "ab12". Rows with
    /// a null owner are excluded. A blank store id leaves the query unfiltered.
    /// </summary>
    private static IQueryable<Company> ApplyStoreScope(IQueryable<Company> query, string? storeId)
    {
        if (string.IsNullOrWhiteSpace(storeId))
            return query;
        var normalized = storeId.Trim().ToUpperInvariant();
        return query.Where(c =>
            c.PayrollAccountStoreId != null &&
            c.PayrollAccountStoreId.ToUpper() == normalized);
    }

    /// <summary>
    /// A blank store id means unscoped, so every company belongs.
    /// </summary>
    private static bool BelongsToStore(Company company, string? storeId)
    {
        if (string.IsNullOrWhiteSpace(storeId))
            return true;
        return StoreIdsEqual(company.PayrollAccountStoreId, storeId);
    }

    /// <summary>
    /// Either side blank gives false, so a company with no owner never matches a non-blank store
    /// id. Otherwise both sides are trimmed and compared ignoring case, e.g. "ab12 " equals "AB12".
    /// </summary>
    private static bool StoreIdsEqual(string? left, string? right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
            return false;
        return string.Equals(left.Trim(), right.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gives every company whose owner is null, empty or whitespace to the current store. It
    /// selects the ids first, then loads and updates those rows and saves once. Because it runs on
    /// every scoped read, the first read after a store id is set adopts the ownerless rows.
    /// </summary>
    private static async Task EnsureLegacyCompaniesOwnedAsync(
        AppDbContext db,
        string currentStoreId,
        CancellationToken cancellationToken)
    {
        var orphanIds = await db.Companies
            .Where(c => string.IsNullOrWhiteSpace(c.PayrollAccountStoreId))
            .Select(c => c.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        if (orphanIds.Count == 0)
            return;

        var rows = await db.Companies
            .Where(c => orphanIds.Contains(c.Id))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        foreach (var row in rows)
            row.PayrollAccountStoreId = currentStoreId;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Gates both reads and writes of documents and audit logs. A null owner value means either no
    /// such company or a company with a null owner, and both are allowed only when scoping is off.
    /// With a store set, ownerless rows have already been claimed by PrepareStoreScopeAsync.
    /// </summary>
    private async Task<bool> CanMutateCompanyAsync(Guid companyId, CancellationToken cancellationToken)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var storeId = await PrepareStoreScopeAsync(db, cancellationToken).ConfigureAwait(false);
        var ownerStoreId = await db.Companies
            .AsNoTracking()
            .Where(c => c.Id == companyId)
            .Select(c => c.PayrollAccountStoreId)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);
        if (ownerStoreId == null)
            return string.IsNullOrWhiteSpace(storeId);
        // Wraps the projected owner id in a temporary Company only to reuse BelongsToStore.
        return BelongsToStore(new Company { PayrollAccountStoreId = ownerStoreId }, storeId);
    }

    /// <summary>
    /// Has a write side effect: besides returning the trimmed store id or null, it saves ownership
    /// changes to the given context.
    /// </summary>
    private async Task<string?> PrepareStoreScopeAsync(AppDbContext db, CancellationToken cancellationToken)
    {
        var storeId = await ResolveCurrentStoreIdAsync(cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(storeId))
            await EnsureLegacyCompaniesOwnedAsync(db, storeId, cancellationToken).ConfigureAwait(false);
        return storeId;
    }

    public async Task<Company> AddAsync(Company company, CancellationToken cancellationToken = default)
    {
        // The current store overrides any owner set by the caller. When no store id is saved, the
        // caller's value is kept and later trimmed or set to null by NormalizeBeforeSave.
        var storeId = await ResolveCurrentStoreIdAsync(cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(storeId))
            company.PayrollAccountStoreId = storeId;

        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // Normalization runs before validation, so a Name alone meets the legal-name rule and
        // either EIN field fills the other. ValidateForSave throws before anything is inserted.
        NormalizeBeforeSave(company);
        ValidateForSave(company);
        db.Companies.Add(company);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // The caller's object is changed in place and returned holding the unprotected values.
        NormalizeRead(company);
        await AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = company.Id,
            Action = "CompanyCreated",
            ChangedBy = Environment.UserName,
            Details = $"Created company card for {company.Name}."
        }, cancellationToken).ConfigureAwait(false);
        return company;
    }

    public async Task UpdateAsync(Company company, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var storeId = await PrepareStoreScopeAsync(db, cancellationToken).ConfigureAwait(false);
        var existing = await db.Companies
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == company.Id, cancellationToken)
            .ConfigureAwait(false);
        // Throws instead of returning quietly, unlike the other mutators, when the company is
        // missing or owned by another store.
        if (existing == null || !BelongsToStore(existing, storeId))
            throw new InvalidOperationException("Company is not available for the current payroll account.");
        // If either passcode field is blank in the incoming object, all three passcode fields are
        // copied from the stored row as a set. Callers can then save edits without resending the
        // passcode.
        if (string.IsNullOrWhiteSpace(company.PasscodeHash) || string.IsNullOrWhiteSpace(company.PasscodeSalt))
        {
            company.PasscodeHash = existing.PasscodeHash;
            company.PasscodeSalt = existing.PasscodeSalt;
            company.PasscodeLastUpdated = existing.PasscodeLastUpdated;
        }
        NormalizeBeforeSave(company);
        ValidateForSave(company);
        // Set after normalization so the current store always wins; when unscoped, the caller's
        // trimmed value is kept.
        if (!string.IsNullOrWhiteSpace(storeId))
            company.PayrollAccountStoreId = storeId;
        // Update marks every property as modified, so every column is overwritten from the
        // incoming object, including the fields protected just above.
        db.Companies.Update(company);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Gives the caller's object its unprotected values again after they were protected for
        // saving.
        NormalizeRead(company);
    }

    public async Task SaveCheckSignaturePngAsync(Guid companyId, byte[]? signaturePngBytes, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // Only resolves the store id, without claiming ownerless rows, so an ownerless company
        // fails BelongsToStore here when a store id is set.
        var storeId = await ResolveCurrentStoreIdAsync(cancellationToken).ConfigureAwait(false);
        var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == companyId, cancellationToken).ConfigureAwait(false);
        if (company == null || !BelongsToStore(company, storeId))
            return;
        // Null or empty bytes clear the stored image. Otherwise the PNG is Base64-encoded and then
        // passed through FieldEncryption.Protect.
        if (signaturePngBytes == null || signaturePngBytes.Length == 0)
            company.CheckSignatureImageEncrypted = null;
        else
        {
            var b64 = Convert.ToBase64String(signaturePngBytes);
            company.CheckSignatureImageEncrypted = FieldEncryption.Protect(b64);
        }
        company.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task UpdateCheckPrintAppearanceAsync(Guid companyId, int checkSignatureScalePercent, int checkFaceFontScalePercent, CancellationToken cancellationToken = default)
    {
        // Values are clamped before any lookup, e.g. a signature scale of 400 becomes 300 and 20
        // becomes 50; a face scale of 260 becomes 250.
        var sig = Math.Clamp(checkSignatureScalePercent, 50, 300);
        var face = Math.Clamp(checkFaceFontScalePercent, 50, 250);
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var storeId = await ResolveCurrentStoreIdAsync(cancellationToken).ConfigureAwait(false);
        var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == companyId, cancellationToken).ConfigureAwait(false);
        if (company == null || !BelongsToStore(company, storeId))
            return;
        company.CheckSignatureScalePercent = sig;
        company.CheckFaceFontScalePercent = face;
        company.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> ValidatePasscodeAsync(Guid id, string passcode, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var storeId = await PrepareStoreScopeAsync(db, cancellationToken).ConfigureAwait(false);
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id, cancellationToken).ConfigureAwait(false);
        // Returns false for a missing company, a company owned by another store, or a company with
        // no passcode set.
        if (company == null || !BelongsToStore(company, storeId))
            return false;
        if (string.IsNullOrWhiteSpace(company.PasscodeHash) || string.IsNullOrWhiteSpace(company.PasscodeSalt))
            return false;
        return PasscodeSecurity.VerifyPasscode(passcode, company.PasscodeHash, company.PasscodeSalt);
    }

    public async Task SetPasscodeAsync(Guid id, string passcode, bool requireOnOpen, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var storeId = await PrepareStoreScopeAsync(db, cancellationToken).ConfigureAwait(false);
        var entity = await db.Companies.FirstOrDefaultAsync(c => c.Id == id, cancellationToken).ConfigureAwait(false);
        if (entity == null || !BelongsToStore(entity, storeId))
            return;
        // A blank passcode leaves the stored hash, salt and timestamp unchanged, so only
        // RequirePasscodeOnOpen and UpdatedAt change.
        if (!string.IsNullOrWhiteSpace(passcode))
        {
            var (hash, salt) = PasscodeSecurity.HashPasscode(passcode);
            entity.PasscodeHash = hash;
            entity.PasscodeSalt = salt;
            entity.PasscodeLastUpdated = DateTime.UtcNow;
        }
        entity.RequirePasscodeOnOpen = requireOnOpen;
        entity.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<CompanyDocument>> GetDocumentsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        // A refused company gives an empty list, not an exception. Results are ordered newest
        // upload first.
        if (!await CanMutateCompanyAsync(companyId, cancellationToken).ConfigureAwait(false))
            return Array.Empty<CompanyDocument>();
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        return await db.CompanyDocuments.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.UploadedAt)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<CompanyAuditLog>> GetAuditLogsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        // Same gating as documents; entries are ordered newest timestamp first.
        if (!await CanMutateCompanyAsync(companyId, cancellationToken).ConfigureAwait(false))
            return Array.Empty<CompanyAuditLog>();
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        return await db.CompanyAuditLogs.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.Timestamp)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task AddDocumentAsync(CompanyDocument document, CancellationToken cancellationToken = default)
    {
        // Returns without saving and without error when the company is refused.
        if (!await CanMutateCompanyAsync(document.CompanyId, cancellationToken).ConfigureAwait(false))
            return;
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        db.CompanyDocuments.Add(document);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task AddAuditLogAsync(CompanyAuditLog log, CancellationToken cancellationToken = default)
    {
        if (!await CanMutateCompanyAsync(log.CompanyId, cancellationToken).ConfigureAwait(false))
            return;
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        db.CompanyAuditLogs.Add(log);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var storeId = await ResolveCurrentStoreIdAsync(cancellationToken).ConfigureAwait(false);
        // FindAsync looks up by primary key. Nothing happens when the company is missing or owned
        // by another store.
        var company = await db.Companies.FindAsync(new object[] { id }, cancellationToken).ConfigureAwait(false);
        if (company != null && BelongsToStore(company, storeId))
        {
            db.Companies.Remove(company);
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Name is always set to the trimmed LegalName, or to the trimmed Name when LegalName is blank,
    /// e.g. LegalName "  " and Name " Foo " both become "Foo". Each blank EIN field copies the
    /// other. Paper size "a4" becomes "A4" and anything else becomes "Letter". A spread of 0
    /// becomes 4 and 60 is clamped to 52.
    /// </summary>
    private static void NormalizeBeforeSave(Company company)
    {
        company.LegalName = string.IsNullOrWhiteSpace(company.LegalName) ? (company.Name ?? string.Empty).Trim() : company.LegalName.Trim();
        company.Name = string.IsNullOrWhiteSpace(company.LegalName) ? string.Empty : company.LegalName;
        company.EIN = string.IsNullOrWhiteSpace(company.EIN) ? company.FederalEIN : company.EIN;
        company.FederalEIN = string.IsNullOrWhiteSpace(company.FederalEIN) ? company.EIN : company.FederalEIN;
        // The sensitive values are passed through FieldEncryption.Protect, and the same properties
        // hold unprotected text after NormalizeRead.
        company.RoutingNumberEncrypted = FieldEncryption.Protect(company.RoutingNumberEncrypted);
        company.AccountNumberEncrypted = FieldEncryption.Protect(company.AccountNumberEncrypted);
        company.OwnerPrincipalSsnEncrypted = FieldEncryption.Protect(company.OwnerPrincipalSsnEncrypted);
        company.CheckSignatureImageEncrypted = FieldEncryption.Protect(company.CheckSignatureImageEncrypted);
        company.OriginatingDFI = Normalize(company.OriginatingDFI);
        company.CompanyIdentification = Normalize(company.CompanyIdentification);
        // A blank entry description falls back to "PAYROLL"; the other ACH fields become null when
        // blank.
        company.CompanyEntryDescription = Normalize(company.CompanyEntryDescription) ?? "PAYROLL";
        company.CompanyDiscretionaryData = Normalize(company.CompanyDiscretionaryData);
        company.CheckPaperSize = string.Equals(company.CheckPaperSize, "A4", StringComparison.OrdinalIgnoreCase) ? "A4" : "Letter";
        if (company.CheckSignatureScalePercent <= 0)
            company.CheckSignatureScalePercent = 100;
        if (company.CheckFaceFontScalePercent <= 0)
            company.CheckFaceFontScalePercent = 100;
        company.StoreList ??= new List<string>();
        company.EnabledTaxFieldKeys ??= new List<string>();
        company.EnabledPayrollFieldKeys ??= new List<string>();
        if (company.FederalIncomeTaxCarryforwardSpreadPays <= 0)
            company.FederalIncomeTaxCarryforwardSpreadPays = 4;
        company.FederalIncomeTaxCarryforwardSpreadPays = Math.Clamp(company.FederalIncomeTaxCarryforwardSpreadPays, 1, 52);
        company.PayrollAccountStoreId = string.IsNullOrWhiteSpace(company.PayrollAccountStoreId)
            ? null
            : company.PayrollAccountStoreId.Trim();
    }

    /// <summary>
    /// Runs after normalization, so the EIN check fails only when both EIN fields are blank.
    /// </summary>
    private static void ValidateForSave(Company company)
    {
        if (string.IsNullOrWhiteSpace(company.LegalName))
            throw new InvalidOperationException("Legal name is required.");
        if (string.IsNullOrWhiteSpace(company.EIN) && string.IsNullOrWhiteSpace(company.FederalEIN))
            throw new InvalidOperationException("EIN is required.");
    }

    /// <summary>
    /// Mirrors the save rules for data coming out of the store, with one difference: Name is kept
    /// when present instead of being replaced by LegalName. It also unprotects the sensitive fields
    /// and repeats the defaults for paper size, scales, lists and spread.
    /// </summary>
    private static void NormalizeRead(Company company)
    {
        company.LegalName = string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName;
        company.Name = string.IsNullOrWhiteSpace(company.Name) ? company.LegalName : company.Name;
        company.FederalEIN = string.IsNullOrWhiteSpace(company.FederalEIN) ? company.EIN : company.FederalEIN;
        company.EIN = string.IsNullOrWhiteSpace(company.EIN) ? company.FederalEIN : company.EIN;
        company.RoutingNumberEncrypted = FieldEncryption.Unprotect(company.RoutingNumberEncrypted);
        company.AccountNumberEncrypted = FieldEncryption.Unprotect(company.AccountNumberEncrypted);
        company.OwnerPrincipalSsnEncrypted = FieldEncryption.Unprotect(company.OwnerPrincipalSsnEncrypted);
        company.CheckSignatureImageEncrypted = FieldEncryption.Unprotect(company.CheckSignatureImageEncrypted);
        company.CompanyEntryDescription = string.IsNullOrWhiteSpace(company.CompanyEntryDescription) ? "PAYROLL" : company.CompanyEntryDescription;
        company.CheckPaperSize = string.Equals(company.CheckPaperSize, "A4", StringComparison.OrdinalIgnoreCase) ? "A4" : "Letter";
        if (company.CheckSignatureScalePercent <= 0)
            company.CheckSignatureScalePercent = 100;
        if (company.CheckFaceFontScalePercent <= 0)
            company.CheckFaceFontScalePercent = 100;
        company.StoreList ??= new List<string>();
        company.EnabledTaxFieldKeys ??= new List<string>();
        company.EnabledPayrollFieldKeys ??= new List<string>();
        if (company.FederalIncomeTaxCarryforwardSpreadPays <= 0)
            company.FederalIncomeTaxCarryforwardSpreadPays = 4;
        company.FederalIncomeTaxCarryforwardSpreadPays = Math.Clamp(company.FederalIncomeTaxCarryforwardSpreadPays, 1, 52);
    }

    /// <summary>
    /// Turns blank values into null and trims all others.
    /// </summary>
    private static string? Normalize(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
