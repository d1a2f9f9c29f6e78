/*
 * Builds a zip package for one payroll tax return and records it as packaged but not sent, and
 * reads such packages back from disk. CreateTransmissionPackageAsync works out the period and
 * jurisdiction from the form type, then has the mapper build a payload that must pass schema
 * validation. It then wraps the payload in an envelope holding a single return and writes both
 * into a zip in the company's outbox. Only after the zip exists is a transmission record added to
 * the repository. The read methods depend on the entry names and the "{id:N}.zip" file name that
 * SavePackageAsync writes.
 */
using System.IO.Compression;
using System.Xml.Serialization;
using zendeDex.EFile.Models;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;

namespace zendeDex.Services.EFile;

public sealed class EFilePackagingService
{
    private readonly PayrollToEFileMapper _mapper;
    private readonly EFileXmlGenerator _xmlGenerator;
    private readonly IEFileTransmissionRepository _repository;

    public EFilePackagingService(
        PayrollToEFileMapper mapper,
        EFileXmlGenerator xmlGenerator,
        IEFileTransmissionRepository repository)
    {
        _mapper = mapper;
        _xmlGenerator = xmlGenerator;
        _repository = repository;
    }

    /// <summary>
    /// Steps run in a fixed order: validation errors throw before any file is written, and the
    /// repository record is added only after the zip is closed. If AddAsync throws, the zip is
    /// already in the outbox. Annual forms (940, Nc3) ignore quarter.
    /// </summary>
    public async Task<EFileTransmissionPackage> CreateTransmissionPackageAsync(
        Guid companyId,
        Company company,
        PayrollEFileFormType formType,
        int year,
        int quarter,
        EFileFilingType filingType = EFileFilingType.Original,
        CancellationToken cancellationToken = default)
    {
        // For example, Form941 with year 2024 and quarter 3 gives period "Q3", payload file
        // "Form941_2024_Q3.xml" and record period "2024-Q3". Form940 gives "Annual",
        // "Form940_2024_Annual.xml" and "2024".
        var period = ResolvePeriod(formType, quarter);
        // An unsupported form type throws here, because ResolvePeriod falls back to "Annual"
        // instead of throwing.
        var jurisdiction = ResolveJurisdiction(formType);
        var payloadFileName = BuildPayloadFileName(formType, year, period);

        var payloadXml = await GenerateAndValidatePayloadAsync(companyId, company, formType, year, quarter, cancellationToken);
        var envelope = BuildEnvelope(company, formType, year, period, jurisdiction, filingType, payloadFileName, payloadXml);

        var package = await SavePackageAsync(company, envelope, payloadXml, payloadFileName, cancellationToken);

        var transmissionRecord = new EFileTransmissionRecord
        {
            Id = Guid.NewGuid(),
            PackageId = package.PackageId,
            FormType = formType.ToString(),
            // The reconciliation gate reads "2024-Q3" as that quarter and "2024" as that year.
            Period = period == "Annual" ? $"{year}" : $"{year}-{period}",
            EmployerName = envelope.Returns[0].EmployerName,
            EmployerEIN = envelope.Returns[0].EmployerEIN,
            Jurisdiction = jurisdiction.ToString(),
            CreatedUtc = envelope.CreatedUtc,
            Status = EFileTransmissionStatus.PackagedNotSent,
            PackagePath = package.SerializedPackagePath
        };
        await _repository.AddAsync(transmissionRecord, cancellationToken);

        return package;
    }

    /// <summary>
    /// Throws FileNotFoundException if the file is absent, and InvalidOperationException if there
    /// is no "envelope.xml" entry or deserialization gives no envelope.
    /// </summary>
    public EFileEnvelope ReadEnvelopeFromPackage(string packagePath)
    {
        if (!File.Exists(packagePath)) throw new FileNotFoundException("Package file not found.", packagePath);

        using var archive = ZipFile.OpenRead(packagePath);
        var envelopeEntry = archive.GetEntry("envelope.xml") ?? throw new InvalidOperationException("Envelope entry not found in package.");
        using var stream = envelopeEntry.Open();
        using var reader = new StreamReader(stream);
        var xml = reader.ReadToEnd();
        var xmlSerializer = new XmlSerializer(typeof(EFileEnvelope));
        using var textReader = new StringReader(xml);
        return xmlSerializer.Deserialize(textReader) as EFileEnvelope ?? throw new InvalidOperationException("Envelope could not be parsed.");
    }

    /// <summary>
    /// Payloads are read in the order of envelope.Returns. A return whose entry is missing is
    /// skipped, so RawPayloads can hold fewer items than Returns. The archive is opened a second
    /// time after ReadEnvelopeFromPackage has closed it.
    /// </summary>
    public EFileTransmissionPackage ReadPackageFromDisk(string packagePath)
    {
        var envelope = ReadEnvelopeFromPackage(packagePath);
        var payloads = new List<string>();

        using var archive = ZipFile.OpenRead(packagePath);
        foreach (var metadata in envelope.Returns)
        {
            var entry = archive.GetEntry(metadata.PayloadFileName);
            if (entry is null) continue;

            using var stream = entry.Open();
            using var reader = new StreamReader(stream);
            payloads.Add(reader.ReadToEnd());
        }

        // SavePackageAsync names files "{packageId:N}.zip", so a package it wrote gets its
        // original id back. Any other file name gets a new random id.
        var packageId = ExtractPackageIdFromPath(packagePath);
        return new EFileTransmissionPackage
        {
            PackageId = packageId,
            Envelope = envelope,
            RawPayloads = payloads,
            SerializedPackagePath = packagePath
        };
    }

    private async Task<string> GenerateAndValidatePayloadAsync(
        Guid companyId,
        Company company,
        PayrollEFileFormType formType,
        int year,
        int quarter,
        CancellationToken cancellationToken)
    {
        // The quarterly mappers (941, Nc5) take the quarter and the annual ones do not.
        object payload = formType switch
        {
            PayrollEFileFormType.Form941 => await _mapper.MapForm941Async(companyId, company, year, quarter, cancellationToken),
            PayrollEFileFormType.Form940 => await _mapper.MapForm940Async(companyId, company, year, cancellationToken),
            PayrollEFileFormType.Nc5 => await _mapper.MapNc5Async(companyId, company, year, quarter, cancellationToken),
            PayrollEFileFormType.Nc3 => await _mapper.MapNc3Async(companyId, company, year, cancellationToken),
            _ => throw new InvalidOperationException("Unsupported form type.")
        };

        var schemaPath = EFileXmlGenerator.ResolveSchemaPath(formType);
        var generationResult = _xmlGenerator.SerializeAndValidate(payload, schemaPath);
        if (!generationResult.IsValid)
        {
            // Every validation error is put on its own line, so the exception shows the complete
            // list.
            var errors = string.Join(Environment.NewLine, generationResult.ValidationErrors);
            throw new InvalidOperationException("Payload XML failed schema validation:" + Environment.NewLine + errors);
        }

        return generationResult.Xml;
    }

    private static EFileEnvelope BuildEnvelope(
        Company company,
        PayrollEFileFormType formType,
        int year,
        string period,
        EFileJurisdiction jurisdiction,
        EFileFilingType filingType,
        string payloadFileName,
        string payloadXml)
    {
        // A blank or whitespace LegalName falls back to Name. The result is also used as the
        // originator name.
        var employerName = string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName;
        // Uses EIN, then FederalEIN, then an empty string, so the envelope never holds a null EIN.
        var ein = company.EIN ?? company.FederalEIN ?? string.Empty;
        var returnMetadata = new EFileReturnMetadata
        {
            ReturnId = Guid.NewGuid(),
            FormType = formType,
            TaxYear = year,
            Period = period,
            EmployerName = employerName,
            EmployerEIN = ein,
            StateId = jurisdiction == EFileJurisdiction.NC ? company.State : null,
            PayloadFileName = payloadFileName,
            PayloadXml = payloadXml
        };

        return new EFileEnvelope
        {
            EnvelopeId = Guid.NewGuid(),
            CreatedUtc = DateTime.UtcNow,
            SoftwareId = "zendeDex-MeF-Placeholder",
            OriginatorName = employerName,
            OriginatorEIN = ein,
            FilingType = filingType,
            Jurisdiction = jurisdiction,
            Returns = [returnMetadata]
        };
    }

    private async Task<EFileTransmissionPackage> SavePackageAsync(
        Company company,
        EFileEnvelope envelope,
        string payloadXml,
        string payloadFileName,
        CancellationToken cancellationToken)
    {
        var packageId = Guid.NewGuid();
        // The outbox folder depends on the company name. CreateDirectory does nothing if the
        // folder already exists.
        var outboxDir = EFileOutputPaths.GetOutboxDirectory(company.Name);
        Directory.CreateDirectory(outboxDir);
        var packagePath = Path.Combine(outboxDir, $"{packageId:N}.zip");

        // Serializing into memory first means a serializer failure happens before the zip file is
        // created.
        // The declaration states UTF-8, the encoding the zip entry is written in.
        var envelopeXml = _xmlGenerator.Serialize(envelope);

        // The zip is complete only when these using blocks dispose the archive and write its
        // central directory. The package is returned only after that point.
        using (var fileStream = new FileStream(packagePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, leaveOpen: false))
        {
            var envelopeEntry = archive.CreateEntry("envelope.xml");
            await using (var envelopeStream = envelopeEntry.Open())
            await using (var writer = new StreamWriter(envelopeStream))
            {
                await writer.WriteAsync(envelopeXml.AsMemory(), cancellationToken);
            }

            // The entry name matches PayloadFileName in the envelope, and ReadPackageFromDisk
            // finds the payload by that name.
            var payloadEntry = archive.CreateEntry(payloadFileName);
            await using (var payloadStream = payloadEntry.Open())
            await using (var writer = new StreamWriter(payloadStream))
            {
                await writer.WriteAsync(payloadXml.AsMemory(), cancellationToken);
            }
        }

        return new EFileTransmissionPackage
        {
            PackageId = packageId,
            Envelope = envelope,
            RawPayloads = [payloadXml],
            SerializedPackagePath = packagePath
        };
    }

    /// <summary>
    /// Maps 941 and 940 to IRS and Nc5 and Nc3 to NC. Any other form type throws.
    /// </summary>
    private static EFileJurisdiction ResolveJurisdiction(PayrollEFileFormType formType) =>
        formType switch
        {
            PayrollEFileFormType.Form941 or PayrollEFileFormType.Form940 => EFileJurisdiction.IRS,
            PayrollEFileFormType.Nc5 or PayrollEFileFormType.Nc3 => EFileJurisdiction.NC,
            _ => throw new InvalidOperationException("Unsupported form type.")
        };

    /// <summary>
    /// The quarter is not range-checked here: quarter 5 would give "Q5", so invalid values have to
    /// be caught elsewhere, such as in the mapper or the schema.
    /// </summary>
    private static string ResolvePeriod(PayrollEFileFormType formType, int quarter) =>
        formType switch
        {
            PayrollEFileFormType.Form941 => $"Q{quarter}",
            PayrollEFileFormType.Nc5 => $"Q{quarter}",
            PayrollEFileFormType.Form940 => "Annual",
            PayrollEFileFormType.Nc3 => "Annual",
            _ => "Annual"
        };

    private static string BuildPayloadFileName(PayrollEFileFormType formType, int year, string period)
    {
        // Removes spaces and hyphens so the period can be used in a file name. The current values
        // "Q1" to "Q4" and "Annual" pass through unchanged.
        var periodToken = period.Replace(" ", string.Empty).Replace("-", string.Empty);
        return $"{formType}_{year}_{periodToken}.xml";
    }

    private static Guid ExtractPackageIdFromPath(string packagePath)
    {
        var fileName = Path.GetFileNameWithoutExtension(packagePath);
        // A name that is not a 32-digit hex GUID gives a new random id rather than failing.
        return Guid.TryParseExact(fileName, "N", out var parsed) ? parsed : Guid.NewGuid();
    }
}
