// Stand-in for the Dwolla sandbox and the IRIS A2A intake. Dwolla side: client-credentials tokens
// for the configured key/secret, receive-only customers, bank funding sources (routing number
// checked with the ABA checksum) and transfers between known funding sources, all kept in memory.
// IRIS side: tokens for the configured A2A client, intake of the XML envelope (receipt id derived
// from its content) and an acknowledgment computed from what the envelope holds.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace zendeDex.ProviderSandbox;

public sealed class ProviderSandbox(string dwollaKey, string dwollaSecret, string irisClientId, string irisSecret)
{
    private readonly ConcurrentDictionary<string, byte> _tokens = new();
    private int _sequence;

    public ConcurrentDictionary<string, Customer> Customers { get; } = new();
    public ConcurrentDictionary<string, FundingSource> FundingSources { get; } = new();
    public ConcurrentDictionary<string, Transfer> Transfers { get; } = new();
    public ConcurrentDictionary<string, IrisSubmission> IrisSubmissions { get; } = new();

    public void AddFundingSource(string id, string name) => FundingSources[id] = new FundingSource(id, null, name, "", "", "checking");

    public WebApplication Create(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        // Clients keep their connections open; stopping does not wait for them.
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.Zero);
        var app = builder.Build();
        var baseUrl = $"http://127.0.0.1:{port}";

        app.MapPost("/token", (HttpRequest request) =>
            BasicCredentials(request) == (dwollaKey, dwollaSecret) ? Results.Ok(IssueToken()) : Results.Unauthorized());

        app.MapPost("/customers", async (HttpRequest request) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            var body = await JsonDocument.ParseAsync(request.Body);
            var firstName = Text(body, "firstName");
            var lastName = Text(body, "lastName");
            // Only the two names are checked here. Dwolla also requires an email for every
            // customer and refuses the request without one.
            if (firstName.Length == 0 || lastName.Length == 0)
                return Results.BadRequest(new { code = "ValidationError", message = "firstName and lastName are required." });
            var customer = new Customer(NewId(), firstName, lastName, Text(body, "email"), Text(body, "type"));
            Customers[customer.Id] = customer;
            return Results.Created($"{baseUrl}/customers/{customer.Id}", null);
        });

        app.MapPost("/customers/{customerId}/funding-sources", async (string customerId, HttpRequest request) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            if (!Customers.ContainsKey(customerId)) return Results.NotFound();
            var body = await JsonDocument.ParseAsync(request.Body);
            var routing = Text(body, "routingNumber");
            var account = Text(body, "accountNumber");
            if (!IsAbaRoutingNumber(routing))
                return Results.BadRequest(new { code = "ValidationError", message = "Invalid routing number." });
            if (account.Length is < 4 or > 17 || !account.All(char.IsDigit))
                return Results.BadRequest(new { code = "ValidationError", message = "Invalid account number." });
            var source = new FundingSource(NewId(), customerId, Text(body, "name"), routing, account, Text(body, "bankAccountType"));
            FundingSources[source.Id] = source;
            return Results.Created($"{baseUrl}/funding-sources/{source.Id}", null);
        });

        app.MapPost("/transfers", async (HttpRequest request) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            var body = await JsonDocument.ParseAsync(request.Body);
            var links = body.RootElement.GetProperty("_links");
            var source = LastSegment(links.GetProperty("source").GetProperty("href").GetString());
            var destination = LastSegment(links.GetProperty("destination").GetProperty("href").GetString());
            var amount = decimal.Parse(body.RootElement.GetProperty("amount").GetProperty("value").GetString()!, System.Globalization.CultureInfo.InvariantCulture);
            if (!FundingSources.ContainsKey(source) || !FundingSources.ContainsKey(destination))
                return Results.BadRequest(new { code = "ValidationError", message = "Funding source not found." });
            if (amount <= 0 || source == destination)
                return Results.BadRequest(new { code = "ValidationError", message = "Invalid amount or funding sources." });
            // The transfer is stored as pending and nothing here ever moves it on. Dwolla later
            // marks a transfer processed, failed or cancelled.
            var transfer = new Transfer(NewId(), source, destination, amount, "pending", Text(body, "correlationId"));
            Transfers[transfer.Id] = transfer;
            return Results.Created($"{baseUrl}/transfers/{transfer.Id}", null);
        });

        app.MapGet("/transfers/{id}", (string id, HttpRequest request) =>
            !Authorized(request) ? Results.Unauthorized() : Transfers.TryGetValue(id, out var t) ? Results.Ok(t) : Results.NotFound());

        app.MapPost("/iris/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return form["grant_type"] == "client_credentials" && form["client_id"] == irisClientId && form["client_secret"] == irisSecret
                ? Results.Ok(IssueToken())
                : Results.Unauthorized();
        });

        app.MapPost("/iris/intake", async (HttpRequest request) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            var xml = await new StreamReader(request.Body).ReadToEndAsync();
            XDocument envelope;
            try { envelope = XDocument.Parse(xml); }
            catch (Exception ex) { return Results.BadRequest(new { code = "X0000", message = ex.Message }); }
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(xml)))[..12];
            var receiptId = $"IRIS-{hash}-{Interlocked.Increment(ref _sequence):D4}";
            IrisSubmissions[receiptId] = Acknowledge(receiptId, envelope);
            return Results.Text(new XElement("IntakeReceipt", new XElement("ReceiptId", receiptId)).ToString(), "application/xml");
        });

        app.MapGet("/iris/status", (string receiptId, HttpRequest request) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            if (!IrisSubmissions.TryGetValue(receiptId, out var submission)) return Results.NotFound();
            var ack = new XElement("Acknowledgment",
                new XElement("ReceiptId", receiptId),
                new XElement("Status", submission.Status),
                new XElement("Errors", submission.Errors.SelectMany(e => new[] { new XElement("ErrorCode", e.Code), new XElement("ErrorMessage", e.Message) })));
            return Results.Text(ack.ToString(), "application/xml");
        });

        return app;
    }

    /// <summary>
    /// The manifest must name the tax year and the transmitter EFIN or payer EIN, and the return data must parse;
    /// otherwise the whole transmission is rejected. Each recipient TIN must have nine digits; when
    /// only some do, the transmission is partially accepted.
    /// </summary>
    private static IrisSubmission Acknowledge(string receiptId, XDocument envelope)
    {
        var errors = new List<IrisError>();
        string Value(string name) => envelope.Descendants().FirstOrDefault(x => x.Name.LocalName == name)?.Value.Trim() ?? "";
        if (!int.TryParse(Value("TaxYear"), out _))
            errors.Add(new IrisError("X0001", "Tax year is missing from the manifest."));
        var efin = new string(Value("TransmitterEfin").Where(char.IsDigit).ToArray());
        var payerEin = new string(Value("PayerEIN").Where(char.IsDigit).ToArray());
        if (efin.Length != 6 && payerEin.Length != 9)
            errors.Add(new IrisError("X0002", "The manifest needs a six-digit transmitter EFIN or a nine-digit payer EIN."));
        XDocument? payload = null;
        try { payload = XDocument.Parse(Value("ReturnData")); }
        catch { errors.Add(new IrisError("X0003", "Return data is not well-formed XML.")); }
        if (errors.Count > 0)
            return new IrisSubmission(receiptId, "Rejected", errors);

        var tins = payload!.Descendants().Where(x => x.Name.LocalName == "RecipientTIN").Select(x => new string(x.Value.Where(char.IsDigit).ToArray())).ToList();
        var bad = tins.Count(x => x.Length != 9);
        for (var i = 0; i < bad; i++)
            errors.Add(new IrisError("X0100", "Recipient TIN must have nine digits."));
        var status = bad == 0 ? "Accepted" : bad == tins.Count ? "Rejected" : "PartiallyAccepted";
        return new IrisSubmission(receiptId, status, errors);
    }

    private object IssueToken()
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        _tokens[token] = 0;
        return new { access_token = token, token_type = "bearer", expires_in = 3600 };
    }

    /// <summary>
    /// A token issued here is accepted for as long as the process runs, despite its expires_in. A
    /// Dwolla access token stops working once that hour has passed.
    /// </summary>
    private bool Authorized(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) && _tokens.ContainsKey(header["Bearer ".Length..]);
    }

    private static (string, string)? BasicCredentials(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.Ordinal)) return null;
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..])).Split(':', 2);
        return pair.Length == 2 ? (pair[0], pair[1]) : null;
    }

    /// <summary>ABA checksum: 3·(d1+d4+d7) + 7·(d2+d5+d8) + (d3+d6+d9) is a multiple of 10.</summary>
    private static bool IsAbaRoutingNumber(string routing)
    {
        if (routing.Length != 9 || !routing.All(char.IsDigit)) return false;
        var d = routing.Select(c => c - '0').ToArray();
        return (3 * (d[0] + d[3] + d[6]) + 7 * (d[1] + d[4] + d[7]) + d[2] + d[5] + d[8]) % 10 == 0;
    }

    private static string Text(JsonDocument body, string name) =>
        body.RootElement.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()!.Trim() : "";

    private static string LastSegment(string? href) => href?.TrimEnd('/').Split('/')[^1] ?? "";

    private string NewId() => Guid.NewGuid().ToString();

    public sealed record Customer(string Id, string FirstName, string LastName, string Email, string Type);

    public sealed record FundingSource(string Id, string? CustomerId, string Name, string RoutingNumber, string AccountNumber, string BankAccountType);

    public sealed record Transfer(string Id, string SourceId, string DestinationId, decimal Amount, string Status, string CorrelationId);

    public sealed record IrisError(string Code, string Message);

    public sealed record IrisSubmission(string ReceiptId, string Status, IReadOnlyList<IrisError> Errors);
}
