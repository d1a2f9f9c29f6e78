/*
 * Builds XML transmission envelopes for IRS and NC filings, and packages an envelope with its
 * payload into a ZIP file. Each builder gets the payload's root name and checks the metadata. It
 * then requires the return type to be in its allowed set and to match that root, ignoring case.
 * Only then does it ask the injected signature service for a signature and assemble the envelope,
 * with the payload embedded as CDATA. PackageAsZipAsync rechecks an envelope string such as one
 * these builders return, writes three entries to a new archive, and reopens the file to confirm
 * the required entries. The only shared state is the signature service set in the constructor.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Xml.Linq;
using zendeDex.Models.EFile;

namespace zendeDex.Services;

public class TransmissionService : ITransmissionService
{
    // IRS electronic filing accepts only Form941 and Form940.
    private static readonly HashSet<string> IrsReturnTypes =
        new() { "Form941", "Form940" };
    // NC electronic filing accepts only NC5 and NC3.
    private static readonly HashSet<string> NcReturnTypes =
        new() { "NC5", "NC3" };

    private readonly IDigitalSignatureService _signatureService;

    public TransmissionService(IDigitalSignatureService signatureService)
    {
        _signatureService = signatureService;
    }

    public async Task<string> BuildIrsMeFEnvelopeAsync(string payloadXml, TransmissionMetadata meta)
    {
        // Throws on empty or whitespace text, and any parse error from XDocument.Parse propagates,
        // so a malformed payload stops the build here.
        var root         = ValidatePayloadXml(payloadXml);
        ValidateMetadata(meta);

        if (!IrsReturnTypes.Contains(meta.ReturnType))
            throw new InvalidOperationException($"Invalid IRS return type '{meta.ReturnType}'.");

        if (!string.Equals(root, meta.ReturnType, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException(
                $"Payload root '{root}' does not match ReturnType '{meta.ReturnType}'.");

        // The signature is requested only after every check has passed, so the service is never
        // called for rejected input.
        var signature = await GenerateDigitalSignaturePlaceholderAsync(meta);

        var document = new XDocument(
            new XDeclaration("1.0", "utf-8", "yes"),
            new XElement("MeFEnvelope",
                new XElement("Header",
                    new XElement("Timestamp",    meta.TimestampUtc.ToString("O")),
                    new XElement("SoftwareId",   meta.SoftwareId),
                    new XElement("SoftwareVersion", meta.SoftwareVersion),
                    new XElement("ReturnType",   meta.ReturnType),
                    new XElement("TaxYear",      meta.TaxYear),
                    new XElement("Employer",
                        new XElement("EIN",     meta.EmployerEIN),
                        new XElement("Name",    meta.EmployerName),
                        new XElement("Address", meta.EmployerAddress)),
                    new XElement("EROInfo",
                        new XElement("EROName",     meta.EroName),
                        new XElement("EROId",       meta.EroId),
                        new XElement("EmployerPIN", meta.EmployerPin))
                ),
                new XElement("Signature",
                    new XElement("DigitalSignature", signature)
                ),
                new XElement("Payload", new XCData(payloadXml))
            )
        );

        return document.ToString();
    }

    public async Task<string> BuildNcEnvelopeAsync(string payloadXml, TransmissionMetadata meta)
    {
        var root = ValidatePayloadXml(payloadXml);
        ValidateMetadata(meta);

        if (!NcReturnTypes.Contains(meta.ReturnType))
            throw new InvalidOperationException($"Invalid NC return type '{meta.ReturnType}'.");

        if (!string.Equals(root, meta.ReturnType, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException(
                $"Payload root '{root}' does not match ReturnType '{meta.ReturnType}'.");

        var signature = await GenerateDigitalSignaturePlaceholderAsync(meta);

        var document = new XDocument(
            new XDeclaration("1.0", "utf-8", "yes"),
            new XElement("NcEnvelope",
                new XElement("Header",
                    new XElement("EmployerFEIN", meta.EmployerEIN),
                    new XElement("EmployerName", meta.EmployerName),
                    new XElement("ReturnType",   meta.ReturnType),
                    new XElement("Period",       meta.Period),
                    new XElement("Year",         meta.TaxYear)
                ),
                new XElement("Signature",
                    new XElement("DigitalSignature", signature)
                ),
                new XElement("Payload", new XCData(payloadXml))
            )
        );

        return document.ToString();
    }

    /// <summary>
    /// Both envelope builders call this, so replacing the signature service changes the signature
    /// in every envelope.
    /// </summary>
    public Task<string> GenerateDigitalSignaturePlaceholderAsync(TransmissionMetadata meta)
        => _signatureService.GeneratePlaceholderSignatureAsync(meta);

    public async Task<string> PackageAsZipAsync(string envelopeXml, string payloadXml, string fileName)
    {
        // Parsing the envelope here rejects empty or malformed text before the structure check;
        // only the payload's root name is kept, for metadata.json.
        ValidatePayloadXml(envelopeXml);
        var payloadRoot = ValidatePayloadXml(payloadXml);
        ValidateEnvelopeStructure(envelopeXml);

        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException("Zip file path is required.", nameof(fileName));

        // For example, "out/q1" becomes "out/q1.zip", while "Q1.ZIP" is kept as given because the
        // suffix test ignores case.
        var targetPath = fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
            ? fileName
            : fileName + ".zip";

        // A bare file name has no directory part, so nothing is created and the archive goes to
        // the current directory.
        var directory = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrWhiteSpace(directory))
            Directory.CreateDirectory(directory);
        // Deleting first is required because FileMode.CreateNew below throws if the file already
        // exists.
        if (File.Exists(targetPath))
            File.Delete(targetPath);

        var metadata = new
        {
            GeneratedAtUtc = DateTime.UtcNow.ToString("O"),
            PayloadRoot = payloadRoot,
            EnvelopeRoot = XDocument.Parse(envelopeXml).Root?.Name.LocalName ?? "envelope"
        };

        await using var fileStream = new FileStream(targetPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        // The archive must be disposed before ValidateZipContents runs, since disposal writes the
        // central directory and, with leaveOpen false, closes the file stream.
        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, leaveOpen: false))
        {
            await WriteZipEntryAsync(archive, "envelope.xml", envelopeXml);
            await WriteZipEntryAsync(archive, "payload.xml", payloadXml);
            await WriteZipEntryAsync(archive, "metadata.json", JsonSerializer.Serialize(metadata, new JsonSerializerOptions
            {
                WriteIndented = true
            }));
        }

        // Only envelope.xml and payload.xml are required; metadata.json is not checked.
        ValidateZipContents(targetPath);
        return targetPath;
    }

    private static async Task WriteZipEntryAsync(ZipArchive archive, string entryName, string content)
    {
        var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
        await using var stream = entry.Open();
        // StreamWriter defaults to UTF-8 without a byte order mark, and it is disposed before the
        // entry stream, which flushes the text into the entry.
        await using var writer = new StreamWriter(stream);
        await writer.WriteAsync(content);
    }

    private static void ValidateEnvelopeStructure(string envelopeXml)
    {
        var document = XDocument.Parse(envelopeXml);
        var envelopeRoot = document.Root?.Name.LocalName ?? string.Empty;
        // The root name is compared case-sensitively here, unlike the payload-to-ReturnType
        // comparison in the builders.
        if (envelopeRoot is not ("MeFEnvelope" or "NcEnvelope"))
            throw new InvalidOperationException("Envelope XML root must be MeFEnvelope or NcEnvelope.");

        // Element lookups use names with no namespace, so blocks under a default namespace count
        // as missing.
        var hasHeader = document.Root?.Element("Header") is not null;
        var hasSignature = document.Root?.Element("Signature") is not null;
        var hasPayload = document.Root?.Element("Payload") is not null;

        if (!hasHeader || !hasSignature || !hasPayload)
            throw new InvalidOperationException("Envelope XML is missing Header, Signature, or Payload blocks.");
    }

    private static void ValidateZipContents(string zipPath)
    {
        using var archive = ZipFile.OpenRead(zipPath);
        var entryNames = archive.Entries.Select(e => e.FullName).ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (!entryNames.Contains("envelope.xml") || !entryNames.Contains("payload.xml"))
            throw new InvalidOperationException("ZIP package must include envelope.xml and payload.xml.");
    }

    private static string ValidatePayloadXml(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
            throw new InvalidOperationException("XML content cannot be empty.");

        // Returns the local name, so a root qualified with a namespace still compares against
        // ReturnType by its bare name.
        return XDocument.Parse(xml).Root?.Name.LocalName ?? string.Empty;
    }

    private static void ValidateMetadata(TransmissionMetadata meta)
    {
        if (meta is null)
            throw new InvalidOperationException("Transmission metadata is required.");
        if (string.IsNullOrWhiteSpace(meta.EmployerEIN))
            throw new InvalidOperationException("Employer EIN must be present.");
        if (string.IsNullOrWhiteSpace(meta.ReturnType))
            throw new InvalidOperationException("ReturnType is required.");
        // Zero and negative years are rejected; no upper bound is enforced.
        if (meta.TaxYear <= 0)
            throw new InvalidOperationException("TaxYear is required.");
        if (string.IsNullOrWhiteSpace(meta.SoftwareId))
            throw new InvalidOperationException("SoftwareId is required.");
        if (string.IsNullOrWhiteSpace(meta.SoftwareVersion))
            throw new InvalidOperationException("SoftwareVersion is required.");
    }
}
