/*
 * Turns a filing request into an IRIS-style XML payload and a submission envelope that carries the
 * payload text. BuildAsync dispatches on the form kind. For W-2 it reads the EFW2 file the
 * generator wrote and embeds its text; for W-3 it builds the payload from summary totals; for
 * 1099-NEC it takes the payload, envelope and package path ready-made from its generator. Each
 * successful path ends in ValidateWellFormed. The W-2 and W-3 paths also write both documents to a
 * folder for the company and tax year under local application data. Generator errors return early,
 * with only the errors set.
 */
using System.Text;
using System.Xml.Linq;
using zendeDex.Services.EFW2;
using zendeDex.Services.EFile;
using zendeDex.Services.Forms1099.Iris;

namespace zendeDex.Services.Filing;

/// <summary>
/// Builds final IRIS payload + wrapper envelope for supported provider forms.
/// </summary>
public sealed class IrisXmlBuilder
{
    private readonly Efw2GeneratorService _efw2Generator;
    private readonly W3SummaryService _w3Summary;
    private readonly IrisXmlGenerator _iris1099Generator;
    /// <summary>
    /// Used only for schema validation of payloads that are not W-2 or W-3 returns.
    /// </summary>
    private readonly EFileXmlGenerator _xmlValidator;

    public IrisXmlBuilder(
        Efw2GeneratorService efw2Generator,
        W3SummaryService w3Summary,
        IrisXmlGenerator iris1099Generator,
        EFileXmlGenerator? xmlValidator = null)
    {
        _efw2Generator = efw2Generator;
        _w3Summary = w3Summary;
        _iris1099Generator = iris1099Generator;
        // Falls back to a new instance when none is injected, so validation never depends on the
        // caller supplying one.
        _xmlValidator = xmlValidator ?? new EFileXmlGenerator();
    }

    public async Task<IrisXmlBuildResult> BuildAsync(IrisXmlBuildRequest request, CancellationToken cancellationToken = default)
    {
        // An unknown form kind calls no generator and returns a single error message.
        return request.FormKind switch
        {
            IrisProviderFormKind.W2 => await BuildW2Async(request, cancellationToken),
            IrisProviderFormKind.W3 => await BuildW3Async(request, cancellationToken),
            IrisProviderFormKind.Form1099Nec => await Build1099NecAsync(request, cancellationToken),
            _ => new IrisXmlBuildResult { ValidationErrors = ["Unsupported IRIS form kind."] }
        };
    }

    private async Task<IrisXmlBuildResult> BuildW2Async(IrisXmlBuildRequest request, CancellationToken cancellationToken)
    {
        var w2Result = await _efw2Generator.GenerateAsync(
            request.CompanyId,
            request.TaxYear,
            request.TestMode,
            generateCorrectedW2C: false,
            cancellationToken);

        // Returning here skips the file read, the envelope build and the package save.
        if (w2Result.ValidationErrors.Count > 0)
        {
            return new IrisXmlBuildResult { ValidationErrors = w2Result.ValidationErrors.ToList() };
        }

        // A blank or missing file path gives empty content, and the wrap still proceeds with an
        // empty CDATA section.
        var efw2Content = string.IsNullOrWhiteSpace(w2Result.FilePath) || !File.Exists(w2Result.FilePath)
            ? string.Empty
            : await File.ReadAllTextAsync(w2Result.FilePath, cancellationToken);

        // The payload must exist before the envelope because the envelope embeds the payload's
        // full text.
        var payload = WrapEfw2AsIrisPayload(efw2Content, request.TaxYear, "W2");
        var envelope = BuildIrisEnvelope(payload, request.TaxYear, "W2", request.TransmitterEfin, request.SoftwareId);
        var errors = ValidateWellFormed(payload, envelope);
        // The package is saved whether or not validation found errors; the path is null if writing
        // failed.
        var packagePath = SavePackage(request.CompanyId, request.TaxYear, "W2", envelope, payload);
        return new IrisXmlBuildResult
        {
            IsValid = errors.Count == 0,
            PayloadXml = payload,
            EnvelopeXml = envelope,
            PackagePath = packagePath,
            ValidationErrors = errors
        };
    }

    private async Task<IrisXmlBuildResult> BuildW3Async(IrisXmlBuildRequest request, CancellationToken cancellationToken)
    {
        var w3 = await _w3Summary.GenerateSummaryAsync(request.CompanyId, request.TaxYear, cancellationToken);
        // The payload is built straight from the W-3 totals. XElement writes decimal content in
        // invariant form, so the output does not depend on the current culture.
        var payload = new XElement("IRISReturn",
            new XElement("ReturnHeader",
                new XElement("TaxYear", request.TaxYear),
                new XElement("FormType", "W3")),
            new XElement("ReturnData", new XElement("FormW3",
                new XElement("TotalWages", w3.TotalWages),
                new XElement("TotalFederalWithholding", w3.TotalFederalWithholding),
                new XElement("TotalSocialSecurityWages", w3.TotalSocialSecurityWages),
                new XElement("TotalSocialSecurityTax", w3.TotalSocialSecurityTax),
                new XElement("TotalMedicareWages", w3.TotalMedicareWages),
                new XElement("TotalMedicareTax", w3.TotalMedicareTax),
                new XElement("EmployeeCount", w3.NumberOfW2s)))).ToString();
        var envelope = BuildIrisEnvelope(payload, request.TaxYear, "W3", request.TransmitterEfin, request.SoftwareId);
        var errors = ValidateWellFormed(payload, envelope);
        var packagePath = SavePackage(request.CompanyId, request.TaxYear, "W3", envelope, payload);
        return new IrisXmlBuildResult
        {
            IsValid = errors.Count == 0,
            PayloadXml = payload,
            EnvelopeXml = envelope,
            PackagePath = packagePath,
            ValidationErrors = errors
        };
    }

    private async Task<IrisXmlBuildResult> Build1099NecAsync(IrisXmlBuildRequest request, CancellationToken cancellationToken)
    {
        // This generator supplies the envelope and package path itself, so this path writes no
        // files of its own.
        var generated = await _iris1099Generator.GenerateAsync(request.CompanyId, request.TaxYear, cancellationToken);
        if (generated.ValidationErrors.Count > 0)
        {
            return new IrisXmlBuildResult { ValidationErrors = generated.ValidationErrors.ToList() };
        }

        var payload = generated.Xml;
        var envelope = generated.EnvelopeXml;
        // A blank envelope from the generator is skipped by the check, so only the payload is
        // validated.
        var errors = ValidateWellFormed(payload, envelope);
        return new IrisXmlBuildResult
        {
            IsValid = errors.Count == 0,
            PayloadXml = payload,
            EnvelopeXml = envelope,
            PackagePath = generated.PackagePath,
            ValidationErrors = errors
        };
    }

    private static string WrapEfw2AsIrisPayload(string efw2Content, int taxYear, string formType)
    {
        // The raw EFW2 text goes into CDATA so its characters need no XML escaping. SourceFormat
        // marks that ReturnData holds EFW2 text rather than XML elements.
        var doc = new XElement("IRISReturn",
            new XElement("ReturnHeader",
                new XElement("TaxYear", taxYear),
                new XElement("FormType", formType),
                new XElement("SourceFormat", "EFW2")),
            new XElement("ReturnData", new XCData(efw2Content)));
        return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), doc).ToString();
    }

    private static string BuildIrisEnvelope(string payloadXml, int taxYear, string formType, string? efin = null, string? softwareId = null)
    {
        // CreatedUtc uses the round-trip "O" format, so two builds from the same input still
        // produce different envelopes.
        var manifest = new XElement("SubmissionManifest",
            new XElement("TaxYear", taxYear),
            new XElement("FormType", formType),
            new XElement("TransmissionType", "ProviderPlatform"),
            new XElement("CreatedUtc", DateTime.UtcNow.ToString("O")));
        // The EFIN and software ID are added only when non-blank, and they are trimmed first.
        if (!string.IsNullOrWhiteSpace(efin))
            manifest.Add(new XElement("TransmitterEfin", efin.Trim()));
        if (!string.IsNullOrWhiteSpace(softwareId))
            manifest.Add(new XElement("SoftwareId", softwareId.Trim()));

        // The payload string sits as CDATA inside ReturnData, so parsing the envelope does not
        // parse the payload.
        var root = new XElement("IRISSubmissionEnvelope",
            manifest,
            new XElement("ReturnData", new XCData(payloadXml)));
        return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToString();
    }

    /// <summary>
    /// When the schema file exists and the payload is not a W2 or W3 return, the payload is checked
    /// against it; otherwise only a parse is tried. A blank envelope skips the envelope check.
    /// </summary>
    private List<string> ValidateWellFormed(string payloadXml, string envelopeXml)
    {
        var errors = new List<string>();
        // W-2 and W-3 payloads are only parsed. Other payloads are checked against IRIS1099.xsd
        // when that file exists beside the application, and are only parsed when it does not.
        var schemaPath = IsW2OrW3Payload(payloadXml) ? string.Empty : ResolveIrisSchemaPath();
        if (!string.IsNullOrWhiteSpace(schemaPath))
        {
            errors.AddRange(_xmlValidator.Validate(payloadXml, schemaPath));
        }
        else
        {
            // A parse failure becomes a message in the list rather than an exception to the
            // caller.
            try { XDocument.Parse(payloadXml); }
            catch (Exception ex) { errors.Add($"Payload XML parse error: {ex.Message}"); }
        }

        if (!string.IsNullOrWhiteSpace(envelopeXml))
        {
            try { XDocument.Parse(envelopeXml); }
            catch (Exception ex) { errors.Add($"Envelope XML parse error: {ex.Message}"); }
        }
        return errors;
    }

    private static bool IsW2OrW3Payload(string payloadXml)
    {
        try
        {
            // The form type is read from ReturnHeader/FormType. An unparseable payload returns
            // false, so it goes to the schema check when one is available.
            var formType = XDocument.Parse(payloadXml).Root?.Element("ReturnHeader")?.Element("FormType")?.Value;
            return formType is "W2" or "W3";
        }
        catch
        {
            return false;
        }
    }

    private static string ResolveIrisSchemaPath()
    {
        var schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "IRIS1099.xsd");
        // An empty string signals that no schema file is present.
        return File.Exists(schemaPath) ? schemaPath : string.Empty;
    }

    private static string? SavePackage(Guid companyId, int taxYear, string formType, string envelope, string payload)
    {
        try
        {
            // The folder is grouped by company and year. Format "N" gives the GUID as 32 hex
            // digits without hyphens, so the path looks like .../zendeDex/ProviderFiling/<32
            // hex>/<year>.
            var baseDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "zendeDex",
                "ProviderFiling",
                companyId.ToString("N"),
                taxYear.ToString());
            Directory.CreateDirectory(baseDir);

            // The stamp has second resolution, so two builds of the same form within one second
            // write to the same file names and the second overwrites the first.
            var stamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            var stem = $"IRIS_{formType}_{stamp}";
            var envelopePath = Path.Combine(baseDir, stem + "_envelope.xml");
            var payloadPath = Path.Combine(baseDir, stem + "_payload.xml");
            File.WriteAllText(envelopePath, envelope, Encoding.UTF8);
            File.WriteAllText(payloadPath, payload, Encoding.UTF8);
            // Returns the shared stem without a suffix; the actual files are the stem plus
            // "_envelope.xml" and "_payload.xml".
            return Path.Combine(baseDir, stem);
        }
        catch
        {
            // Any directory or write failure yields null instead of an exception, so a build still
            // returns its XML.
            return null;
        }
    }
}
