// Stand-in for the filing agencies' production endpoints: IRS MeF (SOAP envelope with Basic auth),
// SSA Business Services Online (multipart EFW2 upload with Basic auth) and NC DOR (OAuth client
// credentials token, then the return XML with a Bearer token). Each submission is checked from its
// content (well-formed, the ids, counts and totals it carries, the credentials sent), kept in the
// data folder, answered with a receipt, and its acknowledgment poll answers Accepted or Rejected
// from that check with the Errors/ErrorCode/ErrorMessage/ErrorField elements the program parses.
// It also stands in for the managed e-file relay's credential summary: the credentials the relay
// holds for a company (relay/{companyId}.json in the data folder), masked, with what is missing.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace zendeDex.EFileAgencies;

/// <summary>Expected sign-ins; a null user accepts any non-blank user and password.</summary>
public sealed record AgencyAccounts(
    string? MeFUser = null, string? MeFPassword = null,
    string? BsoUser = null, string? BsoPassword = null,
    string? NcClientId = null, string? NcClientSecret = null,
    string? RelayApiKey = null);

public static class EFileAgencies
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Ds = "http://www.w3.org/2000/09/xmldsig#";
    private static readonly XNamespace Mef = "urn:us:gov:treasury:irs:ext:mef";

    /// <summary>The settings the relay needs per jurisdiction, and the summary member each is shown in.</summary>
    private static readonly Dictionary<string, (string Setting, string Summary)[]> RelaySettings = new()
    {
        ["IRS"] = [("EFIN", "EfinMasked"), ("SoftwareId", "SoftwareIdMasked"), ("MeFUserId", "MefUserIdMasked")],
        ["SSA"] = [("SubmitterId", "SubmitterIdMasked"), ("BsoUsername", "BsoUsernameMasked")],
        ["NC"] = [("ApiKey", "NcApiKeyMasked"), ("ClientId", "NcClientIdMasked")],
    };

    public static WebApplication Create(int port, string dataFolder, AgencyAccounts accounts)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var baseUrl = $"http://127.0.0.1:{port}";
        var tokens = new ConcurrentDictionary<string, DateTime>();

        app.MapPost("/mef/submit", async (HttpRequest request) =>
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            XDocument envelope;
            try { envelope = XDocument.Parse(text); }
            catch (System.Xml.XmlException ex) { return Results.BadRequest("SOAP envelope is not well formed: " + ex.Message); }

            var data = envelope.Descendants(Mef + "TransmissionData").FirstOrDefault();
            var user = data?.Element(Mef + "MeFUserId")?.Value ?? string.Empty;
            if (!SignedIn(request, accounts.MeFUser ?? user, accounts.MeFPassword) || user.Length == 0)
                return Results.Unauthorized();

            var errors = new List<(string Code, string Message, string Field)>();
            if (string.IsNullOrWhiteSpace(data?.Element(Mef + "SoftwareId")?.Value))
                errors.Add(("R0000-905-01", "The software ID is missing.", "SoftwareId"));
            if (!IsDigits(data?.Element(Mef + "EFIN")?.Value, 6))
                errors.Add(("R0000-922-01", "The EFIN must be six digits.", "EFIN"));

            var body = envelope.Descendants(Soap + "Body").FirstOrDefault()?.Value ?? string.Empty;
            var digest = BodyDigest(text);
            if (envelope.Descendants(Ds + "DigestValue").FirstOrDefault()?.Value != digest)
                errors.Add(("R0000-922-01", "The payload digest does not match the signed digest.", "Signature"));
            CheckReturn(body, errors, federal: true);
            return Receipt("mef", text, errors);
        });

        app.MapPost("/ssa/upload", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType)
                return Results.BadRequest("Expected a multipart upload.");
            var form = await request.ReadFormAsync();
            if (!SignedIn(request, accounts.BsoUser, accounts.BsoPassword) || string.IsNullOrWhiteSpace(form["submitterId"]))
                return Results.Unauthorized();
            if (form.Files["efw2File"] is not { } file)
                return Results.BadRequest("efw2File is missing.");

            string text;
            using (var reader = new StreamReader(file.OpenReadStream()))
                text = await reader.ReadToEndAsync();
            return Receipt("ssa", text, CheckEfw2(text));
        });

        app.MapPost("/nc/oauth/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["grant_type"] != "client_credentials" || !SignedIn(request, accounts.NcClientId, accounts.NcClientSecret))
                return Results.Unauthorized();
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            tokens[token] = DateTime.UtcNow.AddHours(1);
            return Results.Json(new Dictionary<string, object>
            {
                ["access_token"] = token, ["expires_in"] = 3600, ["token_type"] = "Bearer", ["scope"] = form["scope"].ToString()
            });
        });

        app.MapPost("/nc/efile", async (HttpRequest request) =>
        {
            var bearer = AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var auth) && auth.Scheme == "Bearer" ? auth.Parameter : null;
            if (bearer is null || !tokens.TryGetValue(bearer, out var expires) || expires < DateTime.UtcNow)
                return Results.Unauthorized();

            var text = await new StreamReader(request.Body).ReadToEndAsync();
            var errors = new List<(string Code, string Message, string Field)>();
            if (string.IsNullOrWhiteSpace(request.Headers["X-Package-Id"]))
                errors.Add(("X0000-008", "The package id header is missing.", "X-Package-Id"));
            CheckReturn(text, errors, federal: false);
            return Receipt("nc", text, errors);
        });

        app.MapGet("/{agency}/ack/{id}", (string agency, string id) =>
        {
            var path = Path.Combine(dataFolder, Safe(agency), Safe(id) + ".ack.xml");
            return File.Exists(path) ? Results.Text(File.ReadAllText(path), "application/xml") : Results.NotFound();
        });

        app.MapGet("/api/efile/relay/credential-summary", (HttpRequest request, Guid companyId, string jurisdiction) =>
        {
            var bearer = AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var auth) && auth.Scheme == "Bearer" ? auth.Parameter : null;
            if (string.IsNullOrEmpty(bearer) || (accounts.RelayApiKey is { } key && bearer != key))
                return Results.Unauthorized();
            var code = jurisdiction.ToUpperInvariant();
            if (!RelaySettings.TryGetValue(code, out var settings))
                return Results.BadRequest("Unknown jurisdiction.");

            var path = Path.Combine(dataFolder, "relay", companyId.ToString("D") + ".json");
            var held = File.Exists(path) ? System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(path))?[code] : null;
            var summary = new Dictionary<string, object> { ["Jurisdiction"] = code, ["LastCheckedUtc"] = DateTime.UtcNow };
            var missing = new List<string>();
            foreach (var (setting, member) in settings)
            {
                var value = held?[setting]?.GetValue<string>().Trim() ?? string.Empty;
                if (value.Length == 0)
                    missing.Add(setting);
                summary[member] = value.Length <= 4 ? new string('*', value.Length) : new string('*', value.Length - 4) + value[^4..];
            }

            summary["IsConfigured"] = missing.Count == 0;
            summary["MissingSettings"] = missing;
            return Results.Json(summary);
        });

        return app;

        // Keeps what was sent and the acknowledgment its check gives, and answers the receipt.
        IResult Receipt(string agency, string received, List<(string Code, string Message, string Field)> errors)
        {
            var id = Guid.NewGuid().ToString("N");
            var folder = Path.Combine(dataFolder, agency);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, id + ".received"), received);
            var ack = new XElement("Acknowledgment",
                new XElement("ReceiptId", id),
                new XElement("Status", errors.Count == 0 ? "Accepted" : "Rejected"),
                new XElement("Errors", errors.SelectMany(e => new[]
                {
                    new XElement("ErrorCode", e.Code), new XElement("ErrorMessage", e.Message), new XElement("ErrorField", e.Field)
                })));
            File.WriteAllText(Path.Combine(folder, id + ".ack.xml"), ack.ToString());
            return Results.Text(new XElement("SubmissionReceipt",
                new XElement("ReceiptId", id),
                new XElement("PollingUrl", $"{baseUrl}/{agency}/ack/{id}")).ToString(), "application/xml");
        }
    }

    /// <summary>Header checks for every return, then the federal form's own total rule.</summary>
    private static void CheckReturn(string xml, List<(string Code, string Message, string Field)> errors, bool federal)
    {
        XElement root;
        try { root = XDocument.Parse(xml).Root!; }
        catch (System.Xml.XmlException ex)
        {
            errors.Add(("X0000-005", "The return XML is not well formed: " + ex.Message, "Payload"));
            return;
        }

        var employer = root.Descendants("Employer").FirstOrDefault();
        if (!IsDigits(new string((employer?.Element("EIN")?.Value ?? string.Empty).Where(char.IsDigit).ToArray()), 9))
            errors.Add(("R0000-500-01", "The employer EIN is missing or not nine digits.", "EIN"));
        if (string.IsNullOrWhiteSpace(employer?.Element("LegalName")?.Value))
            errors.Add(("R0000-504-02", "The employer name is missing.", "LegalName"));
        if (string.IsNullOrWhiteSpace(root.Descendants("TaxPeriod").FirstOrDefault()?.Value))
            errors.Add(("R0000-902-01", "The tax period is missing.", "TaxPeriod"));

        if (!federal)
        {
            if (string.IsNullOrWhiteSpace(employer?.Element("StateWithholdingAccount")?.Value))
                errors.Add(("NC-001", "The NC withholding account is missing.", "StateWithholdingAccount"));
            return;
        }

        decimal Amount(string name) => decimal.TryParse(root.Descendants(name).FirstOrDefault()?.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : 0m;
        if (root.Element("ReturnData941") is not null
            && Math.Abs(Amount("TotalTaxLiability") - (Amount("FederalIncomeTaxWithheld") + Amount("SocialSecurityTax") + Amount("MedicareTax"))) > 0.01m)
            errors.Add(("F941-001", "Total taxes do not equal withholding plus social security and Medicare taxes.", "TotalTaxLiability"));
        if (root.Element("ReturnData940") is not null
            && Math.Abs(Amount("FUTATax") - Math.Round(Amount("FUTAWages") * Amount("FUTATaxRate"), 2)) > 0.01m)
            errors.Add(("F940-001", "FUTA tax does not equal taxable FUTA wages times the FUTA rate.", "FUTATax"));
    }

    /// <summary>512-character records, RA first and RF last, and the RT count equal to the RW records.</summary>
    private static List<(string Code, string Message, string Field)> CheckEfw2(string text)
    {
        var errors = new List<(string Code, string Message, string Field)>();
        var lines = text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
        var bad = lines.FindIndex(l => l.Length != 512);
        if (bad >= 0)
            errors.Add(("SSA-001", $"Record {bad + 1} is {lines[bad].Length} characters, not 512.", "Record"));
        if (lines.Count == 0 || !lines[0].StartsWith("RA", StringComparison.Ordinal) || !lines[^1].StartsWith("RF", StringComparison.Ordinal))
            errors.Add(("SSA-002", "The file must start with an RA record and end with an RF record.", "RA/RF"));
        else if (!IsDigits(lines[0][2..11], 9))
            errors.Add(("SSA-003", "The submitter EIN in the RA record is not nine digits.", "RA.SubmitterEIN"));

        var rw = lines.Count(l => l.StartsWith("RW", StringComparison.Ordinal));
        var rt = lines.FirstOrDefault(l => l.StartsWith("RT", StringComparison.Ordinal));
        if (rw == 0)
            errors.Add(("SSA-004", "The file has no RW (employee wage) records.", "RW"));
        if (rt is null || !int.TryParse(rt.AsSpan(2, 7), out var count) || count != rw)
            errors.Add(("SSA-005", $"The RT record count does not equal the {rw} RW record(s).", "RT.NumberOfRW"));
        return errors;
    }

    /// <summary>Basic credentials: the expected user and password when given, else any non-blank pair.</summary>
    private static bool SignedIn(HttpRequest request, string? expectedUser, string? expectedPassword)
    {
        if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var auth) || auth.Scheme != "Basic" || auth.Parameter is null)
            return false;
        string decoded;
        try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Parameter)); }
        catch (FormatException) { return false; }
        var colon = decoded.IndexOf(':');
        if (colon <= 0 || colon == decoded.Length - 1)
            return false;
        return (expectedUser is null || decoded[..colon] == expectedUser)
               && (expectedPassword is null || decoded[(colon + 1)..] == expectedPassword);
    }

    /// <summary>SHA-256 of the SOAP Body element in Canonical XML, as the signature's reference names no transform.</summary>
    private static string BodyDigest(string envelope)
    {
        var signed = new System.Xml.XmlDocument { PreserveWhitespace = true };
        signed.LoadXml(envelope);
        if (signed.GetElementsByTagName("Body", Soap.NamespaceName)[0] is not { } body)
            return string.Empty;
        var c14n = new System.Security.Cryptography.Xml.XmlDsigC14NTransform();
        c14n.LoadInput(body.SelectNodes("descendant-or-self::node() | descendant-or-self::*/@* | descendant-or-self::*/namespace::*")!);
        using var sha = SHA256.Create();
        return Convert.ToBase64String(c14n.GetDigestedOutput(sha));
    }

    private static bool IsDigits(string? value, int length) => value is not null && value.Length == length && value.All(char.IsDigit);

    private static string Safe(string name) => new(name.Where(char.IsLetterOrDigit).ToArray());
}
