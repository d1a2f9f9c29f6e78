/*
 * Stores and loads each company's check-print calibration: field positions, text overrides, hidden
 * fields and page offsets, kept per template and printer. Each database method opens its own
 * company context from the factory and disposes it on return. Saving packs the three collections
 * into one JSON column. Loading unpacks either that object or an older flat name-to-point map,
 * then rewrites older per-copy key prefixes. The row is chosen by a fallback chain that favours
 * rows with real calibration, and the field edit methods change only the in-memory snapshot until
 * it is passed to SaveLayoutAsync.
 */
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models.Printing;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Printing;

public sealed class CheckLayoutService : ICheckLayoutService
{
    private readonly ICompanyDbContextFactory _factory;

    public CheckLayoutService(ICompanyDbContextFactory factory) => _factory = factory;

    public object LoadTemplate(string templateName) =>
        throw new NotSupportedException("Check template visual loading is implemented in Phase 3 MAUI UI.");

    public async Task<bool> HasLayoutsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _factory.CreateDbContext(companyId);
        // True when the company has any stored row, for any template or printer, whether or not it
        // holds calibration.
        return await db.Set<CheckLayoutSetting>().AsNoTracking().AnyAsync(x => x.CompanyId == companyId, cancellationToken);
    }

    public async Task<CheckLayoutSnapshot> GetLayoutAsync(Guid companyId, string templateName, string printerName, CancellationToken cancellationToken = default)
    {
        // Blank inputs fall back to the classic three-check template and the Default printer, and
        // other names are trimmed. Both the lookups below and the returned snapshot use these
        // cleaned names.
        var template = string.IsNullOrWhiteSpace(templateName) ? "StandardThreeCheckClassic" : templateName.Trim();
        var printer = string.IsNullOrWhiteSpace(printerName) ? "Default" : printerName.Trim();
        await using var db = _factory.CreateDbContext(companyId);

        var row = await FindBestLayoutRowAsync(db, companyId, template, printer, cancellationToken);

        // The classic and preprint variants fall back to StandardThreeCheck rows only when no row
        // exists at all for the requested template; an existing uncalibrated row still wins. The
        // snapshot keeps the requested name, so a later save writes under it rather than under
        // StandardThreeCheck.
        if (row is null && IsThreeUpSplitTemplateKey(template))
            row = await FindBestLayoutRowAsync(db, companyId, "StandardThreeCheck", printer, cancellationToken);

        // With no stored row, only the two names are set and every other member keeps the snapshot
        // type's defaults.
        if (row is null)
            return new CheckLayoutSnapshot { TemplateName = template, PrinterName = printer };

        var state = Deserialize(row.FieldPositionsJson);
        // Runs on every load, so callers see plain and Slot2_/Slot3_ keys in case-insensitive
        // collections even when the stored JSON still uses s1_, s2_ or Slot1_ keys.
        NormalizeLegacyThreeUpKeys(state);
        return new CheckLayoutSnapshot
        {
            TemplateName = template,
            PrinterName = printer,
            FieldPositions = state.FieldPositions,
            FieldTextOverrides = state.FieldTextOverrides,
            HiddenFields = state.HiddenFields,
            HorizontalOffset = row.HorizontalOffset,
            VerticalOffset = row.VerticalOffset,
        };
    }

    public async Task SaveLayoutAsync(Guid companyId, CheckLayoutSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        await using var db = _factory.CreateDbContext(companyId);
        // Matches on the snapshot's names exactly as given, without the trimming and Default
        // substitution done in GetLayoutAsync. The query tracks the row, so the edits below are
        // written by SaveChangesAsync.
        var row = await db.Set<CheckLayoutSetting>().FirstOrDefaultAsync(x =>
            x.CompanyId == companyId &&
            x.TemplateName == snapshot.TemplateName &&
            x.PrinterName == snapshot.PrinterName,
            cancellationToken);
        if (row is null)
        {
            row = new CheckLayoutSetting
            {
                CompanyId = companyId,
                TemplateName = snapshot.TemplateName,
                PrinterName = snapshot.PrinterName,
            };
            db.Add(row);
        }

        // Default serializer options write property names that match the nameof checks in
        // Deserialize; with a naming policy here, saved state would be read back as a flat legacy
        // map.
        row.FieldPositionsJson = JsonSerializer.Serialize(new CheckLayoutFieldState
        {
            FieldPositions = snapshot.FieldPositions,
            FieldTextOverrides = snapshot.FieldTextOverrides,
            HiddenFields = snapshot.HiddenFields
        });
        row.HorizontalOffset = snapshot.HorizontalOffset;
        row.VerticalOffset = snapshot.VerticalOffset;
        // UpdatedAt drives the newest-first ordering that FindBestLayoutRowAsync uses when falling
        // back to other rows.
        row.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task EnsureLayoutSeededAsync(Guid companyId, CheckLayoutSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        await using var db = _factory.CreateDbContext(companyId);
        bool exists = await db.Set<CheckLayoutSetting>().AnyAsync(x =>
            x.CompanyId == companyId &&
            x.TemplateName == snapshot.TemplateName &&
            x.PrinterName == snapshot.PrinterName,
            cancellationToken);
        // Seeding never overwrites: an existing row for the same company, template and printer is
        // left as it is, calibrated or not.
        if (exists) return;

        db.Add(new CheckLayoutSetting
        {
            CompanyId = companyId,
            TemplateName = snapshot.TemplateName,
            PrinterName = snapshot.PrinterName,
            FieldPositionsJson = JsonSerializer.Serialize(new CheckLayoutFieldState
            {
                FieldPositions = snapshot.FieldPositions,
                FieldTextOverrides = snapshot.FieldTextOverrides,
                HiddenFields = snapshot.HiddenFields
            }),
            HorizontalOffset = snapshot.HorizontalOffset,
            VerticalOffset = snapshot.VerticalOffset,
            UpdatedAt = DateTime.UtcNow,
        });
        await db.SaveChangesAsync(cancellationToken);
    }

    public void ApplyLayout(object root, CheckLayoutSnapshot snapshot)
    {
    }

    private static bool TryResolveFieldPosition(string fieldName, CheckLayoutSnapshot snapshot, out LayoutPoint point)
    {
        if (snapshot.FieldPositions.TryGetValue(fieldName, out point))
            return true;

        var master = MasterFieldNameForSlottedTag(fieldName);
        if (master is not null && snapshot.FieldPositions.TryGetValue(master, out point))
            return true;

        return false;
    }

    private static bool IsFieldHiddenForApply(string fieldName, CheckLayoutSnapshot snapshot)
    {
        if (snapshot.HiddenFields.Contains(fieldName)) return true;
        var master = MasterFieldNameForSlottedTag(fieldName);
        return master is not null && snapshot.HiddenFields.Contains(master);
    }

    private static bool TryResolveFieldTextOverride(string fieldName, CheckLayoutSnapshot snapshot, out string text)
    {
        if (snapshot.FieldTextOverrides.TryGetValue(fieldName, out text!))
            return true;

        var master = MasterFieldNameForSlottedTag(fieldName);
        if (master is not null && snapshot.FieldTextOverrides.TryGetValue(master, out text!))
            return true;

        return false;
    }

    /// <summary>
    /// Keys like <c>Slot2_ProviderAddressLine1</c> should fall back to <c>ProviderAddressLine1</c> when no slotted row exists yet.
    /// </summary>
    private static string? MasterFieldNameForSlottedTag(string fieldName)
    {
        if (fieldName.StartsWith("Slot2_", StringComparison.Ordinal))
            return fieldName["Slot2_".Length..];
        if (fieldName.StartsWith("Slot3_", StringComparison.Ordinal))
            return fieldName["Slot3_".Length..];
        return null;
    }

    public void SetFieldPosition(CheckLayoutSnapshot snapshot, string fieldName, LayoutPoint point)
    {
        // Blank field names are ignored. Key case sensitivity follows the snapshot dictionary's
        // comparer, which is case-insensitive for snapshots built by GetLayoutAsync from a stored
        // row.
        if (string.IsNullOrWhiteSpace(fieldName))
            return;
        snapshot.FieldPositions[fieldName] = point;
    }

    public void SetFieldText(CheckLayoutSnapshot snapshot, string fieldName, string text)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
            return;
        // A null text is stored as an empty string, so the override key is present with empty text
        // rather than null.
        snapshot.FieldTextOverrides[fieldName] = text ?? string.Empty;
    }

    public void SetFieldHidden(CheckLayoutSnapshot snapshot, string fieldName, bool hidden)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
            return;
        // Hiding an already hidden name or unhiding an absent one changes nothing, so repeated
        // calls are harmless.
        if (hidden)
            snapshot.HiddenFields.Add(fieldName);
        else
            snapshot.HiddenFields.Remove(fieldName);
    }

    private static CheckLayoutFieldState Deserialize(string json)
    {
        // Blank or whitespace JSON yields an empty state instead of reaching the parser.
        if (string.IsNullOrWhiteSpace(json))
            return new CheckLayoutFieldState();
        try
        {
            // This reads the current object shape with positions, overrides and hidden fields.
            // Null collections from older payloads are replaced with case-insensitive empty ones,
            // so callers never get null.
            // An object without any of the state property names is the flat name-to-point map.
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // TryGetProperty is case-sensitive, so a root holding only fieldPositions in lower
            // camel case counts as the flat map. A non-object root such as an array goes to the
            // state deserializer, fails to bind and lands in the catch. A literal null ends as an
            // empty legacy map.
            bool isCurrentShape = root.ValueKind != JsonValueKind.Object
                || root.TryGetProperty(nameof(CheckLayoutFieldState.FieldPositions), out _)
                || root.TryGetProperty(nameof(CheckLayoutFieldState.FieldTextOverrides), out _)
                || root.TryGetProperty(nameof(CheckLayoutFieldState.HiddenFields), out _);
            var current = isCurrentShape ? JsonSerializer.Deserialize<CheckLayoutFieldState>(json) : null;
            if (current is not null)
            {
                current.FieldPositions ??= new Dictionary<string, LayoutPoint>(StringComparer.OrdinalIgnoreCase);
                current.FieldTextOverrides ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                current.HiddenFields ??= new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                return current;
            }

            // Example: {"PayeeName":{…}} has none of the three state names, so it becomes the
            // FieldPositions map on its own. The deserialized dictionary uses the default
            // case-sensitive comparer until NormalizeLegacyThreeUpKeys rebuilds it.
            var legacy = JsonSerializer.Deserialize<Dictionary<string, LayoutPoint>>(json)
                ?? new Dictionary<string, LayoutPoint>(StringComparer.OrdinalIgnoreCase);
            return new CheckLayoutFieldState { FieldPositions = legacy };
        }
        catch
        {
            // Any parse or binding failure yields an empty state, so a corrupt row reads as
            // uncalibrated unless its offsets are non-zero.
            return new CheckLayoutFieldState();
        }
    }

    private static bool HasMeaningfulCalibration(CheckLayoutSetting? row)
    {
        if (row is null) return false;
        // Offsets within 0.0001 of zero count as no adjustment: 0.00005 is ignored while 0.001
        // marks the row as calibrated. Failing that, any stored position, override or hidden field
        // does.
        if (Math.Abs(row.HorizontalOffset) > 0.0001 || Math.Abs(row.VerticalOffset) > 0.0001) return true;
        var state = Deserialize(row.FieldPositionsJson);
        return state.FieldPositions.Count > 0 || state.FieldTextOverrides.Count > 0 || state.HiddenFields.Count > 0;
    }

    private static async Task<CheckLayoutSetting?> FindBestLayoutRowAsync(
        DbContext db,
        Guid companyId,
        string template,
        string printer,
        CancellationToken cancellationToken)
    {
        // Repeats the Default substitution, so a printer name that was not already cleaned gives
        // the same result.
        var normalizedPrinter = string.IsNullOrWhiteSpace(printer) ? "Default" : printer.Trim();

        var exact = await db.Set<CheckLayoutSetting>().AsNoTracking().FirstOrDefaultAsync(x =>
            x.CompanyId == companyId &&
            x.TemplateName == template &&
            x.PrinterName == normalizedPrinter, cancellationToken);

        // Fallback order: the exact printer's calibrated row, then the newest calibrated
        // Default-printer row, then the newest calibrated row from any printer for this template.
        // Example: an HP row with zero offsets and empty JSON is passed over when the Default row
        // has a 0.5 horizontal offset.
        if (HasMeaningfulCalibration(exact))
            return exact;

        CheckLayoutSetting? defPrinterRow = null;
        // When the requested printer is already Default, this lookup would repeat the exact one,
        // so it is skipped.
        if (!string.Equals(normalizedPrinter, "Default", StringComparison.OrdinalIgnoreCase))
        {
            var byPrinter = await db.Set<CheckLayoutSetting>().AsNoTracking()
                .Where(x => x.CompanyId == companyId && x.TemplateName == template && x.PrinterName == "Default")
                .OrderByDescending(x => x.UpdatedAt)
                .FirstOrDefaultAsync(cancellationToken);
            defPrinterRow = byPrinter;
            if (HasMeaningfulCalibration(byPrinter))
                return byPrinter;
        }

        // Loads every row for the template, including the two already checked, and deserializes
        // each row's JSON until a calibrated one turns up.
        var rows = await db.Set<CheckLayoutSetting>()
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.TemplateName == template)
            .OrderByDescending(x => x.UpdatedAt)
            .ToListAsync(cancellationToken);

        foreach (var r in rows)
        {
            if (HasMeaningfulCalibration(r))
                return r;
        }

        // With no calibrated row, an existing row is still preferred in the same order, so null
        // comes back only when the company has no rows for this template.
        return exact ?? defPrinterRow ?? rows.FirstOrDefault();
    }

    private static bool IsThreeUpSplitTemplateKey(string template) =>
        string.Equals(template, "StandardThreeCheckClassic", StringComparison.OrdinalIgnoreCase)
        || string.Equals(template, "StandardThreeCheckPreprint", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Older 3-up layouts stored per-copy artifacts (<c>s1_</c> / <c>s2_</c> / <c>s3_</c> / <c>Slot1_</c>); runtime preview/save uses plain payload keys per slot.
    /// </summary>
    private static void NormalizeLegacyThreeUpKeys(CheckLayoutFieldState state)
    {
        static string NormalizeKey(string key)
        {
            // Prefix checks are case-sensitive, so S1_ keys stay as they are. s1_ and Slot1_ drop
            // the prefix because the first copy uses plain keys, while s2_ and s3_ become Slot2_
            // and Slot3_; for example, s2_PayeeName becomes Slot2_PayeeName.
            if (key.StartsWith("s1_", StringComparison.Ordinal)) return key[3..];
            if (key.StartsWith("s2_", StringComparison.Ordinal)) return "Slot2_" + key[3..];
            if (key.StartsWith("s3_", StringComparison.Ordinal)) return "Slot3_" + key[3..];
            if (key.StartsWith("Slot1_", StringComparison.Ordinal)) return key["Slot1_".Length..];
            return key;
        }

        // Rebuilt with a case-insensitive comparer. When a legacy key and a current key normalize
        // to the same name, such as s1_Amount and Amount, the value enumerated later wins.
        var positions = new Dictionary<string, LayoutPoint>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in state.FieldPositions)
            positions[NormalizeKey(kvp.Key)] = kvp.Value;
        state.FieldPositions = positions;

        var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in state.FieldTextOverrides)
            texts[NormalizeKey(kvp.Key)] = kvp.Value;
        state.FieldTextOverrides = texts;

        // Hidden names are merged the same way, and names that match after normalizing collapse
        // into one entry.
        var hidden = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in state.HiddenFields)
            hidden.Add(NormalizeKey(kvp));
        state.HiddenFields = hidden;
    }
}
