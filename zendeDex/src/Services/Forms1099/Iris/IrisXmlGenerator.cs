/*
 * Produces the IRIS XML filing for a company and year. The data mapper supplies the aggregate, and
 * Validate and ValidateXml collect problems. BuildPayloadXml renders the forms, and
 * BuildSubmissionEnvelope wraps that payload with a manifest. A zip holding the envelope and
 * payload is written under the year-end directory only when no problem is found. Both XML strings
 * are returned either way, so callers can inspect them even when the result carries errors.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using zendeDex.Models.Forms1099;
using static zendeDex.Services.TinDisplayHelper;

namespace zendeDex.Services.Forms1099.Iris;

public sealed partial class IrisXmlGenerator
{
    private readonly Forms1099DataMapper _mapper;

    public IrisXmlGenerator(Forms1099DataMapper mapper)
    {
        _mapper = mapper;
    }

    public async Task<IrisGenerationResult> GenerateAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var data = await _mapper.BuildAsync(companyId, year, cancellationToken);
        var validationErrors = Validate(data);

        var payloadXml = BuildPayloadXml(data);

        // Validate XML structure even if data validation has already found issues
        var xmlErrors = ValidateXml(payloadXml);
        validationErrors.AddRange(xmlErrors);

        var envelopeXml = BuildSubmissionEnvelope(payloadXml, year, data.Form1096.PayerEin);

        // Any error skips the directory and zip entirely, which is why PackagePath stays empty in
        // this result.
        if (validationErrors.Count > 0)
        {
            return new IrisGenerationResult
            {
                Xml = payloadXml,
                EnvelopeXml = envelopeXml,
                ValidationErrors = validationErrors
            };
        }

        // The folder name comes from the 1096 payer name, which the mapper takes from the 1096
        // summary. CreateDirectory does nothing if the folder already exists.
        var yearEndDir = YearEndOutputPaths.GetDefaultYearEndDirectory(data.Form1096.PayerName, year);
        Directory.CreateDirectory(yearEndDir);

        // The timestamp has one-second resolution, so two successful runs in the same second share
        // a name, and the later run replaces the earlier file through FileMode.Create.
        var packagePath = Path.Combine(
            yearEndDir,
            $"IRIS1099_{year}_{DateTime.UtcNow:yyyyMMddHHmmss}.zip");

        await SavePackageAsync(packagePath, envelopeXml, payloadXml, cancellationToken);

        return new IrisGenerationResult
        {
            Xml = payloadXml,
            EnvelopeXml = envelopeXml,
            PackagePath = packagePath,
            ValidationErrors = Array.Empty<string>()
        };
    }

    /// <summary>
    /// The payload is placed in a CDATA section, so it travels as text inside ReturnData rather
    /// than as child elements. CreatedUtc uses the round-trip "O" format.
    /// </summary>
    public string BuildSubmissionEnvelope(string payloadXml, int year, string payerEin)
    {
        var manifest = new XElement(
            "SubmissionManifest",
            new XElement("TaxYear", year),
            new XElement("PayerEIN", payerEin),
            new XElement("CreatedUtc", DateTime.UtcNow.ToString("O")),
            new XElement("SubmissionType", "1099-IRIS-Test"));

        var envelope = new XElement(
            "IRISSubmissionEnvelope",
            manifest,
            new XElement("ReturnData", new XCData(payloadXml)));

        return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), envelope).ToString();
    }

    private static async Task SavePackageAsync(string zipPath, string envelopeXml, string payloadXml, CancellationToken cancellationToken)
    {
        // Disposing the archive also closes the file stream because leaveOpen is false.
        await using var fs = new FileStream(zipPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        using var zip = new ZipArchive(fs, ZipArchiveMode.Create, leaveOpen: false);

        // In Create mode only one entry stream may be open at a time, so each writer is disposed
        // before the next entry is created. Encoding.UTF8 writes a byte order mark at the start of
        // each entry.
        var envelopeEntry = zip.CreateEntry("envelope.xml");
        await using (var es = envelopeEntry.Open())
        await using (var writer = new StreamWriter(es, Encoding.UTF8))
        {
            await writer.WriteAsync(envelopeXml.AsMemory(), cancellationToken);
        }

        var payloadEntry = zip.CreateEntry("iris_payload.xml");
        await using (var es = payloadEntry.Open())
        await using (var writer = new StreamWriter(es, Encoding.UTF8))
        {
            await writer.WriteAsync(payloadXml.AsMemory(), cancellationToken);
        }
    }

    /// <summary>
    /// All four section elements are emitted, and a section is empty when its list is empty. INT
    /// and DIV nodes carry only recipient and amount fields. Decimal amounts are written by
    /// XElement in invariant format.
    /// </summary>
    private static string BuildPayloadXml(Forms1099AggregateData data)
    {
        var necNodes = data.NecForms.Select(x => new XElement("Form1099NEC",
            new XElement("RecipientName", x.RecipientName),
            new XElement("RecipientTIN", x.RecipientTin),
            new XElement("Amount", x.NonEmployeeCompensation),
            new XElement("FederalWithholding", x.FederalWithholding)));

        var miscNodes = data.MiscForms.Select(x => new XElement("Form1099MISC",
            new XElement("RecipientName", x.RecipientName),
            new XElement("RecipientTIN", x.RecipientTin),
            new XElement("Rent", x.Rent),
            new XElement("Royalties", x.Royalties),
            new XElement("OtherIncome", x.OtherIncome),
            new XElement("FederalWithholding", x.FederalWithholding)));

        var intNodes = data.IntForms.Select(x => new XElement("Form1099INT",
            new XElement("RecipientName", x.RecipientName),
            new XElement("RecipientTIN", x.RecipientTin),
            new XElement("InterestIncome", x.InterestIncome)));

        var divNodes = data.DivForms.Select(x => new XElement("Form1099DIV",
            new XElement("RecipientName", x.RecipientName),
            new XElement("RecipientTIN", x.RecipientTin),
            new XElement("OrdinaryDividends", x.OrdinaryDividends),
            new XElement("QualifiedDividends", x.QualifiedDividends)));

        // Only the count, payment and federal totals are written; the model's state withholding
        // total and payer address stay out of the payload.
        var form1096Node = new XElement("Form1096",
            new XElement("TotalForms", data.Form1096.TotalForms),
            new XElement("TotalPayments", data.Form1096.TotalPayments),
            new XElement("TotalFederalWithholding", data.Form1096.TotalFederalWithholding));

        var root = new XElement(
            "IRISReturn",
            new XElement("ReturnHeader",
                new XElement("PayerName", data.Form1096.PayerName),
                new XElement("PayerEIN", data.Form1096.PayerEin),
                new XElement("TaxYear", data.Form1096.TaxYear)),
            new XElement("ReturnData",
                form1096Node,
                new XElement("Forms1099NEC", necNodes),
                new XElement("Forms1099MISC", miscNodes),
                new XElement("Forms1099INT", intNodes),
                new XElement("Forms1099DIV", divNodes)));

        return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToString();
    }

    /// <summary>
    /// Collects every problem instead of stopping at the first. It flags a payer EIN that is blank
    /// or not 9 characters, a TotalForms of zero or less, and each NEC or MISC recipient whose TIN
    /// does not come to 9 digits. INT and DIV recipients are not checked. Example: TotalForms 0
    /// plus two NEC recipients with 8-digit TINs gives three messages.
    /// </summary>
    private static List<string> Validate(Forms1099AggregateData data)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(data.Form1096.PayerEin) || data.Form1096.PayerEin.Length != 9)
            errors.Add("IRIS: Payer EIN must be 9 digits.");

        if (data.Form1096.TotalForms <= 0)
            errors.Add("IRIS: At least one form is required.");

        foreach (var nec in data.NecForms)
        {
            if (DigitsOnly(nec.RecipientTin).Length != 9)
                errors.Add($"IRIS: Invalid TIN for NEC recipient {nec.RecipientName}.");
        }

        foreach (var misc in data.MiscForms)
        {
            if (DigitsOnly(misc.RecipientTin).Length != 9)
                errors.Add($"IRIS: Invalid TIN for MISC recipient {misc.RecipientName}.");
        }

        return errors;
    }

    /// <summary>
    /// Checks that the XML document is well-formed.
    /// Returns a list of validation errors (empty if valid).
    /// </summary>
    private static List<string> ValidateXml(string xml)
    {
        var errors = new List<string>();

        try
        {
            // Prohibiting DTDs turns any DOCTYPE into an error; comments and processing
            // instructions are skipped while reading.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            };

            using var stringReader = new StringReader(xml);
            using var reader = XmlReader.Create(stringReader, settings);

            // Basic well-formed XML validation via read
            while (reader.Read())
            {
                // Pass through - just validate parsing succeeds
            }
        }
        catch (Exception ex)
        {
            // Reading stops at the first exception, so at most one parse message is added. An
            // XmlException message includes the line and position.
            errors.Add($"IRIS XML parse error: {ex.Message}");
        }

        return errors;
    }
}
