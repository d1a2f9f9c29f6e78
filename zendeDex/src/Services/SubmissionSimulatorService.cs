using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.EFile;

namespace zendeDex.Services;

/// <summary>
/// Plays the IRS and NC receivers for transmission ZIPs built by TransmissionService, without a
/// network: the package is opened and checked the way a receiver would (both entries present, the
/// envelope well formed with header, signature and payload, a nine-digit EIN, a return type the
/// receiver takes and a payload whose root matches it), and the outcome comes back as an
/// acknowledgement from AckBuilderService. Recorded submissions go to the SubmissionHistory table.
/// </summary>
public class SubmissionSimulatorService : ISubmissionSimulatorService
{
    /// <summary>
    /// Return types match with case, but the payload root comparison below ignores case.
    /// </summary>
    private static readonly string[] IrsReturnTypes = { "Form941", "Form940" };
    private static readonly string[] NcReturnTypes = { "NC5", "NC3" };

    private readonly IAckBuilderService _ackBuilder;
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public SubmissionSimulatorService(IAckBuilderService ackBuilder, IDbContextFactory<AppDbContext> dbFactory)
    {
        _ackBuilder = ackBuilder;
        _dbFactory = dbFactory;
    }

    public Task<SubmissionResult> SubmitIrsAsync(string zipPath)
    {
        // A tracking id is made even on failure, so the rejection acknowledgement carries one.
        var error = CheckPackage(zipPath, "MeFEnvelope", "EIN", IrsReturnTypes);
        var trackingId = NewTrackingId("IRS");
        var message = error ?? "Return accepted.";
        return Task.FromResult(new SubmissionResult
        {
            Success = error is null,
            TrackingId = trackingId,
            Timestamp = DateTime.UtcNow,
            AckXml = _ackBuilder.BuildIrsAck(trackingId, error is null, message),
            ErrorMessage = error ?? string.Empty,
        });
    }

    public Task<SubmissionResult> SubmitNcAsync(string zipPath)
    {
        var error = CheckPackage(zipPath, "NcEnvelope", "EmployerFEIN", NcReturnTypes);
        var trackingId = NewTrackingId("NC");
        var message = error ?? "Return accepted.";
        return Task.FromResult(new SubmissionResult
        {
            Success = error is null,
            TrackingId = trackingId,
            Timestamp = DateTime.UtcNow,
            AckXml = _ackBuilder.BuildNcAck(trackingId, error is null, message),
            ErrorMessage = error ?? string.Empty,
        });
    }

    public async Task RecordSubmissionAsync(SubmissionHistory history, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(history);
        // This changes the caller's object. An empty id is replaced before insert.
        if (history.Id == Guid.Empty)
            history.Id = Guid.NewGuid();

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        db.SubmissionHistory.Add(history);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<SubmissionHistory>> GetSubmissionHistoryAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var rows = await db.SubmissionHistory.AsNoTracking()
            .Where(h => h.CompanyId == companyId)
            .ToListAsync(cancellationToken);
        // Rows are sorted newest first in memory, after the query.
        return rows.OrderByDescending(h => h.Timestamp).ToList();
    }

    private static string NewTrackingId(string receiver) =>
        $"{receiver}-{DateTime.UtcNow:yyyyMMddHHmmss}-{Guid.NewGuid():N}"[..(receiver.Length + 24)].ToUpperInvariant();

    /// <summary>Returns the first problem a receiver would reject the package for, or null when it is accepted.</summary>
    private static string? CheckPackage(string zipPath, string envelopeRoot, string einElement, string[] returnTypes)
    {
        if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
            return "Transmission file not found.";

        try
        {
            using var archive = ZipFile.OpenRead(zipPath);
            // FullName includes any folder path, so entries inside a subfolder do not match. The
            // first match is used.
            var envelopeEntry = archive.Entries.FirstOrDefault(e => e.FullName.Equals("envelope.xml", StringComparison.OrdinalIgnoreCase));
            var payloadEntry = archive.Entries.FirstOrDefault(e => e.FullName.Equals("payload.xml", StringComparison.OrdinalIgnoreCase));
            if (envelopeEntry is null || payloadEntry is null)
                return "Package must contain envelope.xml and payload.xml.";

            var envelope = Load(envelopeEntry);
            var payload = Load(payloadEntry);
            var root = envelope.Root;
            // Only the local name is compared, so the root's namespace is ignored.
            if (root is null || root.Name.LocalName != envelopeRoot)
                return $"Envelope root must be {envelopeRoot}.";

            // Child lookups use names with no namespace, so Header, Signature and Payload count
            // only when they carry no namespace.
            var header = root.Element("Header");
            if (header is null || root.Element("Signature") is null || root.Element("Payload") is null)
                return "Envelope is missing Header, Signature or Payload.";

            if (string.IsNullOrWhiteSpace(root.Element("Signature")?.Element("DigitalSignature")?.Value))
                return "Envelope signature is empty.";

            // Only digits are kept from the first matching descendant, so "12-3456789" passes as
            // nine digits.
            var ein = new string((header.Descendants(einElement).FirstOrDefault()?.Value ?? string.Empty).Where(char.IsDigit).ToArray());
            if (ein.Length != 9)
                return "Employer EIN must be nine digits.";

            var returnType = header.Element("ReturnType")?.Value?.Trim() ?? string.Empty;
            if (!returnTypes.Contains(returnType, StringComparer.Ordinal))
                return $"Return type '{returnType}' is not accepted by this receiver.";

            var payloadRoot = payload.Root?.Name.LocalName ?? string.Empty;
            if (!string.Equals(payloadRoot, returnType, StringComparison.OrdinalIgnoreCase))
                return $"Payload root '{payloadRoot}' does not match return type '{returnType}'.";

            return null;
        }
        catch (Exception ex) when (ex is InvalidDataException or XmlException or IOException)
        {
            // Other exceptions, such as access denied, are not caught and escape to the caller.
            return "Transmission package could not be read: " + ex.Message;
        }
    }

    private static XDocument Load(ZipArchiveEntry entry)
    {
        using var stream = entry.Open();
        return XDocument.Load(stream);
    }
}
