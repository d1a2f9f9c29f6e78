using System.IO.Compression;
using System.Net;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using zendeDex.EFile.Models;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.EFile;

/// <summary>
/// Tests in the "Home" collection never run in parallel with each other. Each test works under the
/// temporary Home folder this class inherits.
/// </summary>
[Collection("Home")]
public class FederalEFileTests : TempHome
{
    /// <summary>
    /// The XSDs are read from beside the test assembly, so they must be copied to the output folder
    /// under Resources/Schemas.
    /// </summary>
    private static string Schema(string name) => Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", name);

    [Fact]
    public async Task Form941_return_is_validated_enveloped_zipped_and_accepted_by_the_simulated_receiver()
    {
        var world = await EFileWorld.CreateAsync();
        // A May pay date falls in Q2, the quarter requested below. The later assertions expect the
        // two amounts summed as wages: 1000 + 2000 = 3000.
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m, 2000m);
        var report = await world.Reports.GenerateForm941Async(world.Company.Id, 2025, 2);

        var efile = new EFileService();
        efile.SetCompanyContext(world.Company);
        var xml = await efile.Generate941XmlAsync(report);
        // The collected validation errors become the failure message, so a schema break shows its
        // reasons.
        Assert.True(await efile.ValidateXmlAsync(xml, Schema("IRS941.xsd")), string.Join(" ", efile.ValidationErrors));

        var transmission = new TransmissionService(new DigitalSignatureService());
        var meta = new TransmissionMetadata
        {
            TimestampUtc = DateTime.UtcNow, SoftwareId = "zendeDex", SoftwareVersion = "1.0", ReturnType = "Form941",
            TaxYear = 2025, Period = "Q2", EmployerEIN = world.Company.EIN!, EmployerName = world.Company.Name,
            EroName = "ERO", EroId = "12345", EmployerPin = "54321"
        };
        // The envelope is built from the same XML and metadata that go into the zip alongside it.
        var envelope = await transmission.BuildIrsMeFEnvelopeAsync(xml, meta);
        var zip = await transmission.PackageAsZipAsync(envelope, xml, Path.Combine(Home, "Form941_Q2.zip"));

        var simulator = new SubmissionSimulatorService(new AckBuilderService(), world.App);
        var result = await simulator.SubmitIrsAsync(zip);
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal("ACCEPTED", XDocument.Parse(result.AckXml).Root!.Element("Status")!.Value);
        // Parsed with the invariant culture so the decimal separator does not depend on the
        // machine's culture.
        Assert.Equal(3000m, decimal.Parse(XDocument.Parse(xml).Root!.Element("TotalWages")!.Value, System.Globalization.CultureInfo.InvariantCulture));

        await simulator.RecordSubmissionAsync(new SubmissionHistory
        {
            CompanyId = world.Company.Id, ReturnType = "Form941", Year = 2025, Period = "Q2",
            TrackingId = result.TrackingId, Timestamp = result.Timestamp, Success = result.Success, AckXml = result.AckXml, ZipPath = zip
        });
        // Recording the result must produce exactly one history row carrying the simulator's
        // tracking id.
        Assert.Equal(result.TrackingId, Assert.Single(await simulator.GetSubmissionHistoryAsync(world.Company.Id)).TrackingId);

        // The NC receiver refuses a federal package.
        var nc = await simulator.SubmitNcAsync(zip);
        Assert.False(nc.Success);
        Assert.Contains("REJECTED", nc.AckXml);
    }

    [Fact]
    public async Task A_401k_deferral_stays_in_the_941_social_security_and_medicare_wages()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m);
        await using (var db = world.CompanyDb.CreateDbContext(world.Company.Id))
        {
            // The single payment above made exactly one paycheck; SingleAsync throws if there are
            // none or several.
            var check = await db.Paychecks.SingleAsync();
            (check.BenefitEmployeeTraditional401k, check.BenefitPreTaxDeductions) = (100m, 100m);
            await db.SaveChangesAsync();
        }

        // Generated after the edit is saved. The 100 deferral, also counted in pre-tax deductions,
        // gives federal wages of 1000 − 100 = 900.
        var report = await world.Reports.GenerateForm941Async(world.Company.Id, 2025, 2);

        // The deferral leaves federal wages but is still subject to Social Security and Medicare.
        Assert.Equal((900m, 1000m, 1000m), (report.TotalWages, report.SocialSecurityWages, report.MedicareWages));
    }

    [Fact]
    public async Task Return_without_a_nine_digit_EIN_fails_the_bundled_schema()
    {
        // "12-34" is not nine digits, so the bundled 940 schema must reject the generated XML.
        var world = await EFileWorld.CreateAsync(ein: "12-34");
        var report = await world.Reports.GenerateForm940Async(world.Company.Id, 2025);
        var efile = new EFileService();
        efile.SetCompanyContext(world.Company);

        Assert.False(await efile.ValidateXmlAsync(await efile.Generate940XmlAsync(report), Schema("IRS940.xsd")));
        Assert.NotEmpty(efile.ValidationErrors);
    }

    [Fact]
    public async Task Outbox_package_is_built_submitted_with_the_local_fallback_receipt_and_acknowledged()
    {
        var world = await EFileWorld.CreateAsync();
        // A February pay date is in Q1, which matches the quarter packaged below.
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 2, 7), 4000m);
        var transmissions = new EFileTransmissionRepository(world.App);
        var packaging = new EFilePackagingService(new PayrollToEFileMapper(world.Reports), new EFileXmlGenerator(), transmissions);

        // Packaging writes the serialized file and adds one outbox row, which the next assertions
        // rely on.
        var package = await packaging.CreateTransmissionPackageAsync(world.Company.Id, world.Company, PayrollEFileFormType.Form941, 2025, 1);
        Assert.True(File.Exists(package.SerializedPackagePath));
        var outboxRow = Assert.Single(await transmissions.GetAllAsync());
        Assert.Equal("IRS", outboxRow.Jurisdiction);

        // The mock host does not resolve here; the service falls back to its own receipt.
        var submissions = new EFileSubmissionRepository(world.App);
        // Every request through this client throws, so the submission takes its local receipt
        // path, whose id starts with "MOCK-".
        var offline = new HttpClient(new UnreachableHandler());
        var record = await new EFileSubmissionService(submissions, packaging, offline).SubmitTransmissionRecordAsync(outboxRow);
        Assert.StartsWith("MOCK-", XDocument.Parse(record.SubmissionReceiptXml).Root!.Element("ReceiptId")!.Value);

        // The poll uses the same failing client and must still end with Accepted and a timestamp.
        await new EFileAcknowledgmentService(submissions, new EFileErrorMapper(), offline).PollAcknowledgmentAsync(record.Id);
        var acknowledged = (await submissions.GetByIdAsync(record.Id))!;
        Assert.Equal("Accepted", acknowledged.Status);
        Assert.NotNull(acknowledged.AcknowledgedUtc);

        var summary = await new EFileAnalyticsService(submissions).GetSummaryAsync(new EFileAnalyticsFilter { FormType = "Form941" });
        // One submission, accepted: 1 of 1 is 100 percent.
        Assert.Equal((1, 1, 100d), (summary.TotalSubmissions, summary.AcceptedCount, summary.SuccessRatePercent));
        // The only row is an IRS row, so an NC filter returns nothing.
        Assert.Empty((await new EFileAnalyticsService(submissions).GetSummaryAsync(new EFileAnalyticsFilter { Jurisdiction = "NC" })).FilteredSubmissions);
    }

    [Theory]
    [InlineData("R0000-500-01", "", "EIN", EFileCorrectionTarget.EmployerInfo, "EIN in the return header")]
    [InlineData("R0000-922-01", "", "", EFileCorrectionTarget.SignatureSettings, "signature")]
    [InlineData("F941-001", "Line 12 mismatch", "TotalTaxLiability", EFileCorrectionTarget.PayrollTotals, "Line 12 mismatch")]
    [InlineData("R0000-902-01", "", "TaxPeriod", EFileCorrectionTarget.FilingPeriod, "tax period")]
    [InlineData("Z9", "", "", EFileCorrectionTarget.CompanyInfo, "Filing error Z9")]
    public void Acknowledgment_errors_are_explained_and_routed_to_their_correction(string code, string message, string field, EFileCorrectionTarget target, string expectedText)
    {
        // Each row maps a code, message and field to a correction target. "Z9" is unknown to the
        // mapper and lands on CompanyInfo with a generic message naming the code.
        var error = new EFileErrorInterpreter(new EFileErrorMapper()).Interpret(code, message, field);
        Assert.Equal(target, error.CorrectionTarget);
        Assert.Contains(expectedText, error.Message, StringComparison.OrdinalIgnoreCase);
        // Every row, the unknown code included, must come back with a non-blank suggested
        // correction.
        Assert.False(string.IsNullOrWhiteSpace(error.SuggestedFix));
    }

    [Fact]
    public async Task Credential_vault_keeps_scopes_apart_encrypts_secrets_and_deletes_efile_files_only()
    {
        var vault = new zendeDex.Services.Security.CredentialVaultService(new zendeDex.Services.EFile.Compliance.EFileComplianceLogger());
        var companyId = Guid.NewGuid();
        // The leading symbol, inner space and trailing space check that the secret round-trips
        // exactly, with nothing trimmed.
        var secret = vault.EncryptSecret("p@ss word ");
        Assert.NotEqual("p@ss word ", secret);
        await vault.SaveIrsCredentialsAsync(companyId, new zendeDex.Models.EFile.Credentials.IrsCredentials { EFIN = "123456", MeFPasswordEncrypted = secret });
        await vault.SaveSsaCredentialsAsync(new zendeDex.Models.EFile.Credentials.SsaCredentials { BsoUsername = "bso" });
        await vault.SaveProviderPlatformCredentialsAsync(companyId, new ProviderPlatformCredentials { DwollaKey = "k" });

        // IRS credentials were saved for one company, so loading without a company id finds
        // nothing.
        Assert.Null(await vault.LoadIrsCredentialsAsync());
        var irs = (await vault.LoadIrsCredentialsAsync(companyId))!;
        Assert.Equal("p@ss word ", vault.DecryptSecret(irs.MeFPasswordEncrypted));
        // Input that is not Base64 decrypts to an empty string instead of throwing.
        Assert.Equal(string.Empty, vault.DecryptSecret("not base64!"));

        // The company delete removes only that company's IRS entry. The next call then finds only
        // the SSA entry left.
        Assert.Equal(1, await vault.DeleteEFileCredentialsAsync(companyId));
        Assert.Equal(1, await vault.DeleteAllEFileCredentialsAsync());
        Assert.Null(await vault.LoadSsaCredentialsAsync());
        // Provider platform credentials are not e-file credentials and survive both deletes.
        Assert.Equal("k", (await vault.LoadProviderPlatformCredentialsAsync(companyId))!.DwollaKey);
    }

    internal sealed class UnreachableHandler : HttpMessageHandler
    {
        /// <summary>
        /// Every request fails the way an unresolvable host does, with the host named in the
        /// message.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => throw new HttpRequestException("Name or service not known (" + request.RequestUri!.Host + ")");
    }
}
