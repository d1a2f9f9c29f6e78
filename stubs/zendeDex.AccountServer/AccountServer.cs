// Stand-in for the account server: sign-in, one-time codes, accounts, stores and stations, devices
// and heartbeats, subscription status, the text/e-mail reminder relay and the AskAI chat (answered
// as the AskAI relay stand-in answers it). It keeps what it is sent in memory while it runs and
// answers from it. Codes and reminders are recorded, never sent.
// Billing is not rebuilt: every store's subscription answers an expired (unpaid) trial; only a
// test, through AccountStore.MarkPaid in its own process, makes a store paid.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace zendeDex.AccountServer;

public static class AccountServer
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static WebApplication Create(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<AccountStore>();
        var app = builder.Build();
        var store = app.Services.GetRequiredService<AccountStore>();

        // One-time code for a new account, then the verification token that registers it.
        app.MapPost("/api/accounts/activation/otp", async (HttpRequest request) =>
        {
            var body = await ReadAsync(request);
            var (username, storeId, phone) = (Text(body, "username"), Text(body, "storeId"), Text(body, "phone"));
            if (username.Length == 0 || storeId.Length == 0 || phone.Length == 0)
                return Results.BadRequest(new { code = "required_fields" });
            if (store.FindAccount(storeId, username) is not null)
                return Results.Conflict(new { code = "account_exists" });
            return Results.Ok(new { challengeId = store.StartChallenge(username, storeId, phone) });
        });
        app.MapPost("/api/accounts/activation/verify", async (HttpRequest request) =>
        {
            var body = await ReadAsync(request);
            return store.VerifyChallenge(Text(body, "challengeId"), Text(body, "code")) is { } token
                ? Results.Ok(new { verificationToken = token })
                : Results.BadRequest(new { code = "invalid_code" });
        });
        app.MapPost("/api/accounts/register", async (HttpRequest request) =>
        {
            var body = await ReadAsync(request);
            var (username, storeId, phone, passcode) = (Text(body, "username"), Text(body, "storeId"), Text(body, "phone"), Text(body, "passcode"));
            if (username.Length == 0 || storeId.Length == 0 || passcode.Length == 0)
                return Results.BadRequest(new { code = "required_fields" });
            return store.Register(username, storeId, phone, passcode)
                ? Results.Ok(new { storeId, username })
                : Results.Conflict(new { code = "account_exists" });
        });
        app.MapPost("/api/accounts/login", async (HttpRequest request) =>
        {
            var body = await ReadAsync(request);
            return store.Login(Text(body, "storeId"), Text(body, "username"), Text(body, "passcode")) is { } token
                ? Results.Ok(new { token })
                : Results.Json(new { code = "invalid_credentials" }, statusCode: 401);
        });
        app.MapPost("/api/accounts/passcode", async (HttpRequest request) =>
        {
            if (store.Session(request) is not { } session) return Unauthorized();
            var passcode = Text(await ReadAsync(request), "passcode");
            if (passcode.Length == 0) return Results.BadRequest(new { code = "passcode_required" });
            store.SetPasscode(session, passcode);
            return Results.Ok(new { success = true });
        });

        // Phone sign-in: which accounts a phone belongs to, a code for one of them, its token.
        app.MapPost("/api/pos-login/accounts", async (HttpRequest request) =>
        {
            var accounts = store.AccountsForPhone(Text(await ReadAsync(request), "phoneNumber"), null, null);
            return accounts.Count == 0 ? Results.NotFound(new { errorCode = "account_not_found" }) : Results.Ok(LoginAnswer(accounts, false));
        });
        app.MapPost("/api/pos-login/otp", async (HttpRequest request) =>
        {
            var body = await ReadAsync(request);
            var phone = Text(body, "phoneNumber");
            var accounts = store.AccountsForPhone(phone, Text(body, "storeId"), Text(body, "username"));
            if (accounts.Count == 0) return Results.NotFound(new { errorCode = "account_not_found" });
            if (accounts.Count > 1) return Results.Ok(LoginAnswer(accounts, false));
            store.SendLoginCode(accounts[0]);
            return Results.Ok(LoginAnswer(accounts, true));
        });
        app.MapPost("/api/pos-login/verify", async (HttpRequest request) =>
        {
            var body = await ReadAsync(request);
            return store.VerifyLoginCode(Text(body, "storeId"), Text(body, "username"), Text(body, "phoneNumber"), Text(body, "otp")) is { } token
                ? Results.Ok(new { token })
                : Results.BadRequest(new { code = "invalid_code" });
        });

        // Stores and stations of the signed-in account.
        app.MapPost("/api/stores", async (HttpRequest request) =>
        {
            if (store.Session(request) is not { } session) return Unauthorized();
            var body = await ReadAsync(request);
            return Results.Ok(new { storeId = store.SetUpStore(session, Text(body, "storeCode"), Text(body, "storeName"), Text(body, "address")) });
        });
        app.MapPost("/api/stores/stations", async (HttpRequest request) =>
        {
            if (store.Session(request) is not { } session) return Unauthorized();
            var body = await ReadAsync(request);
            var station = body.TryGetProperty("store", out var s) ? Text(s, "stationName") : string.Empty;
            var device = body.TryGetProperty("device", out var d) ? Text(d, "deviceId") : string.Empty;
            store.AddStation(session, station, device);
            return Results.Ok(new { success = true });
        });

        // Devices: registration against the store's device limit, the list, changes, heartbeats.
        app.MapPost("/api/devices/register", async (HttpRequest request) =>
        {
            if (store.Session(request) is not { } session) return Unauthorized();
            var body = await ReadAsync(request);
            var (ok, token, code) = store.RegisterDevice(session, Text(body, "deviceId"), Text(body, "machineName"));
            return ok ? Results.Ok(new { deviceToken = token }) : Results.Json(new { code }, statusCode: 403);
        });
        app.MapGet("/api/devices", (HttpRequest request, string? thisDeviceId) =>
            store.Session(request) is { } session ? Results.Json(store.DeviceList(session, thisDeviceId ?? string.Empty), Json) : Unauthorized());
        foreach (var action in new[] { "deactivate", "block", "reactivate", "rename" })
        {
            app.MapPost("/api/devices/{deviceId}/" + action, async (HttpRequest request, string deviceId) =>
            {
                if (store.Session(request) is not { } session) return Unauthorized();
                var name = action == "rename" ? Text(await ReadAsync(request), "name") : string.Empty;
                var (found, answer, code) = store.ChangeDevice(session, deviceId, action, name);
                return !found ? Results.NotFound() : code is null ? Results.Json(answer, Json) : Results.Json(new { code }, statusCode: 403);
            });
        }
        app.MapDelete("/api/devices/{deviceId}", (HttpRequest request, string deviceId) =>
        {
            if (store.Session(request) is not { } session) return Unauthorized();
            var (found, answer, _) = store.ChangeDevice(session, deviceId, "delete", string.Empty);
            return found ? Results.Json(answer, Json) : Results.NotFound();
        });
        app.MapPost("/api/devices/{deviceId}/heartbeat", (HttpRequest request, string deviceId) =>
            store.Session(request) is { } session ? Results.Json(store.Heartbeat(session, deviceId), Json) : Unauthorized());

        app.MapGet("/api/subscriptions/status", (HttpRequest request, string storeId, string? productType) =>
            store.Session(request) is { } session && string.Equals(session.StoreId, storeId, StringComparison.OrdinalIgnoreCase)
                ? Results.Json(store.SubscriptionStatus(storeId, productType ?? "payroll"), Json)
                : Unauthorized());

        // Reminder relay: an e-mail is recorded for delivery; a text needs a purchased SMS credit.
        app.MapPost("/api/reminders/liability", async (HttpRequest request) =>
        {
            if (store.Session(request) is not { } session) return Unauthorized();
            var body = await ReadAsync(request);
            return Results.Json(store.Remind(session, Text(body, "phoneNumber"), Text(body, "emailAddress"), Text(body, "subject"), Text(body, "body"), PurchaseUrl(request)), Json);
        });
        app.MapGet("/api/sms/credits", (HttpRequest request) =>
            store.Session(request) is { } session ? Results.Json(store.Credits(session, PurchaseUrl(request)), Json) : Unauthorized());
        // AskAI chat: the program sends it to this address when it is set in the environment.
        zendeDex.AskAiRelay.AskAiRelay.MapChat(app);

        return app;
    }

    /// <summary>Credits are bought on the billing site, which is not rebuilt; the address is only named.</summary>
    private static string PurchaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}/billing/sms-credits";

    private static IResult Unauthorized() => Results.Json(new { errorCode = "unauthorized" }, statusCode: 401);

    private static object LoginAnswer(IReadOnlyList<Account> accounts, bool sent) => new
    {
        otpSent = sent,
        resolvedStoreId = accounts.Count == 1 ? accounts[0].StoreId : null,
        resolvedUsername = accounts.Count == 1 ? accounts[0].Username : null,
        accounts = accounts.Select(a => new { storeId = a.StoreId, username = a.Username })
    };

    private static async Task<JsonElement> ReadAsync(HttpRequest request)
    {
        using var doc = await JsonDocument.ParseAsync(request.Body);
        return doc.RootElement.Clone();
    }

    private static string Text(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()!.Trim()
            : string.Empty;
}

public sealed record Account(string StoreId, string Username, string Phone)
{
    public string PasscodeHash { get; set; } = string.Empty;
}

public sealed record Session(string StoreId, string Username);

public sealed record RecordedMessage(string Channel, string To, string Text);

/// <summary>What the stand-in holds while it runs; the test hooks are the public members below.</summary>
public sealed class AccountStore
{
    private sealed class Store
    {
        public DateTime CreatedUtc { get; } = DateTime.UtcNow;
        public string Name { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public List<string> Stations { get; } = new();
        public string? PaidTier { get; set; }
        public DateTime? PaidUntilUtc { get; set; }
        public int DevicesAllowed { get; set; } = 2;
        public int SmsCredits { get; set; }
    }

    private sealed class Device
    {
        public string StoreId { get; init; } = string.Empty;
        public string DeviceId { get; init; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        public string Status { get; set; } = "active";
        public string Token { get; init; } = string.Empty;
        public DateTime FirstSeenUtc { get; init; } = DateTime.UtcNow;
        public DateTime LastSeenUtc { get; set; } = DateTime.UtcNow;
        public DateTime? RevokedUtc { get; set; }
    }

    private readonly object _gate = new();
    private readonly List<Account> _accounts = new();
    private readonly Dictionary<string, Store> _stores = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, (string Username, string StoreId, string Phone, string Code)> _challenges = new();
    private readonly Dictionary<string, string> _loginCodes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Session> _tokens = new();
    private readonly List<Device> _devices = new();
    private readonly List<RecordedMessage> _messages = new();

    public event Action<RecordedMessage>? MessageRecorded;

    /// <summary>Texts and e-mails the server would have sent, oldest first.</summary>
    public IReadOnlyList<RecordedMessage> Messages
    {
        get { lock (_gate) return _messages.ToList(); }
    }

    /// <summary>Test hook: the store has paid for the tier until the given time.</summary>
    public void MarkPaid(string storeId, string tier, DateTime paidUntilUtc)
    {
        lock (_gate)
        {
            var store = StoreFor(storeId);
            store.PaidTier = tier;
            store.PaidUntilUtc = paidUntilUtc;
        }
    }

    /// <summary>Test hook: how many active devices the store may register.</summary>
    public void SetDeviceLimit(string storeId, int devicesAllowed)
    {
        lock (_gate) StoreFor(storeId).DevicesAllowed = devicesAllowed;
    }

    internal Account? FindAccount(string storeId, string username)
    {
        lock (_gate)
            return _accounts.FirstOrDefault(a => Same(a.StoreId, storeId) && Same(a.Username, username));
    }

    internal string StartChallenge(string username, string storeId, string phone)
    {
        var id = Guid.NewGuid().ToString("N");
        var code = NewCode();
        lock (_gate) _challenges[id] = (username, storeId, phone, code);
        Record("sms", phone, $"Your verification code is {code}");
        return id;
    }

    /// <summary>A verified code gives the token that registers the account and its first device.</summary>
    internal string? VerifyChallenge(string challengeId, string code)
    {
        lock (_gate)
        {
            if (!_challenges.TryGetValue(challengeId, out var challenge) || challenge.Code != code)
                return null;
            _challenges.Remove(challengeId);
            return IssueToken(challenge.StoreId, challenge.Username);
        }
    }

    internal bool Register(string username, string storeId, string phone, string passcode)
    {
        lock (_gate)
        {
            if (_accounts.Any(a => Same(a.StoreId, storeId) && Same(a.Username, username)))
                return false;
            StoreFor(storeId);
            _accounts.Add(new Account(storeId, username, phone) { PasscodeHash = Hash(passcode) });
            return true;
        }
    }

    internal string? Login(string storeId, string username, string passcode)
    {
        lock (_gate)
        {
            var account = _accounts.FirstOrDefault(a => Same(a.StoreId, storeId) && Same(a.Username, username));
            return account is not null && account.PasscodeHash == Hash(passcode) ? IssueToken(account.StoreId, account.Username) : null;
        }
    }

    internal void SetPasscode(Session session, string passcode)
    {
        lock (_gate)
        {
            var account = _accounts.FirstOrDefault(a => Same(a.StoreId, session.StoreId) && Same(a.Username, session.Username));
            if (account is not null)
                account.PasscodeHash = Hash(passcode);
        }
    }

    internal IReadOnlyList<Account> AccountsForPhone(string phone, string? storeId, string? username)
    {
        lock (_gate)
        {
            return _accounts
                .Where(a => Digits(a.Phone) == Digits(phone) && Digits(phone).Length > 0)
                .Where(a => string.IsNullOrEmpty(storeId) || Same(a.StoreId, storeId))
                .Where(a => string.IsNullOrEmpty(username) || Same(a.Username, username))
                .ToList();
        }
    }

    internal void SendLoginCode(Account account)
    {
        var code = NewCode();
        lock (_gate) _loginCodes[account.StoreId + "|" + account.Username] = code;
        Record("sms", account.Phone, $"Your sign-in code is {code}");
    }

    internal string? VerifyLoginCode(string storeId, string username, string phone, string code)
    {
        lock (_gate)
        {
            var account = _accounts.FirstOrDefault(a => Same(a.StoreId, storeId)
                && (string.IsNullOrEmpty(username) ? Digits(a.Phone) == Digits(phone) : Same(a.Username, username)));
            var key = account is null ? string.Empty : account.StoreId + "|" + account.Username;
            if (account is null || !_loginCodes.TryGetValue(key, out var expected) || expected != code)
                return null;
            _loginCodes.Remove(key);
            return IssueToken(account.StoreId, account.Username);
        }
    }

    internal string SetUpStore(Session session, string storeCode, string name, string address)
    {
        lock (_gate)
        {
            var id = string.IsNullOrWhiteSpace(storeCode) ? session.StoreId : storeCode;
            var store = StoreFor(id);
            store.Name = name;
            store.Address = address;
            return id;
        }
    }

    internal void AddStation(Session session, string stationName, string deviceId)
    {
        lock (_gate) StoreFor(session.StoreId).Stations.Add(string.IsNullOrWhiteSpace(stationName) ? deviceId : stationName);
    }

    internal (bool Ok, string Token, string? Code) RegisterDevice(Session session, string deviceId, string machineName)
    {
        lock (_gate)
        {
            var device = _devices.FirstOrDefault(d => Same(d.StoreId, session.StoreId) && Same(d.DeviceId, deviceId));
            if (device is not null)
            {
                if (device.Status == "blocked")
                    return (false, string.Empty, "device_blocked");
                if (device.Status != "active" && ActiveCount(session.StoreId) >= StoreFor(session.StoreId).DevicesAllowed)
                    return (false, string.Empty, "device_limit_reached");
                device.Status = "active";
                device.MachineName = machineName;
                return (true, device.Token, null);
            }

            if (ActiveCount(session.StoreId) >= StoreFor(session.StoreId).DevicesAllowed)
                return (false, string.Empty, "device_limit_reached");
            device = new Device { StoreId = session.StoreId, DeviceId = deviceId, MachineName = machineName, Token = Guid.NewGuid().ToString("N") };
            _devices.Add(device);
            return (true, device.Token, null);
        }
    }

    internal object DeviceList(Session session, string thisDeviceId)
    {
        lock (_gate)
        {
            var devices = _devices.Where(d => Same(d.StoreId, session.StoreId)).ToList();
            return new
            {
                devices = devices.Select(d => new
                {
                    deviceId = d.DeviceId,
                    machineName = d.MachineName,
                    status = d.Status,
                    lastSeenUtc = d.LastSeenUtc,
                    firstSeenUtc = d.FirstSeenUtc,
                    isThisDevice = Same(d.DeviceId, thisDeviceId)
                }),
                devicesUsed = devices.Count(d => d.Status == "active"),
                devicesAllowed = StoreFor(session.StoreId).DevicesAllowed
            };
        }
    }

    internal (bool Found, object? Answer, string? Code) ChangeDevice(Session session, string deviceId, string action, string name)
    {
        lock (_gate)
        {
            var device = _devices.FirstOrDefault(d => Same(d.StoreId, session.StoreId) && Same(d.DeviceId, deviceId));
            if (device is null)
                return (false, null, null);

            switch (action)
            {
                case "deactivate":
                    device.Status = "revoked";
                    device.RevokedUtc = DateTime.UtcNow;
                    break;
                case "block":
                    device.Status = "blocked";
                    device.RevokedUtc = DateTime.UtcNow;
                    break;
                case "reactivate":
                    if (device.Status != "active" && ActiveCount(session.StoreId) >= StoreFor(session.StoreId).DevicesAllowed)
                        return (true, null, "device_limit_reached");
                    device.Status = "active";
                    device.RevokedUtc = null;
                    break;
                case "rename":
                    device.MachineName = name;
                    break;
                case "delete":
                    _devices.Remove(device);
                    break;
            }

            return (true, new
            {
                success = true,
                deviceId = device.DeviceId,
                machineName = device.MachineName,
                status = device.Status,
                revokedUtc = device.RevokedUtc,
                deleted = action == "delete"
            }, null);
        }
    }

    /// <summary>
    /// An active device reports in and hears of the devices first seen since its last report; a
    /// deactivated or blocked one is told so and its session ends.
    /// </summary>
    internal object Heartbeat(Session session, string deviceId)
    {
        lock (_gate)
        {
            var device = _devices.FirstOrDefault(d => Same(d.StoreId, session.StoreId) && Same(d.DeviceId, deviceId));
            if (device is null || device.Status != "active")
                return new { success = false, status = device is null ? "revoked" : device.Status == "blocked" ? "blocked" : "revoked" };

            var since = device.LastSeenUtc;
            device.LastSeenUtc = DateTime.UtcNow;
            return new
            {
                success = true,
                status = device.Status,
                newDevicesSinceLastSeen = _devices
                    .Where(d => Same(d.StoreId, session.StoreId) && d != device && d.FirstSeenUtc > since)
                    .Select(d => new { deviceId = d.DeviceId, machineName = d.MachineName, firstSeenUtc = d.FirstSeenUtc })
            };
        }
    }

    /// <summary>Unpaid stores answer an expired trial that ended when the store was created.</summary>
    internal object SubscriptionStatus(string storeId, string productType)
    {
        lock (_gate)
        {
            var store = StoreFor(storeId);
            if (store.PaidTier is { } tier && store.PaidUntilUtc > DateTime.UtcNow)
                return new { storeId, productType, status = "active", plan = tier, isTrial = false, currentPeriodEndUtc = store.PaidUntilUtc };
            return new { storeId, productType, status = "expired", plan = "starter", isTrial = false, trialEndUtc = store.CreatedUtc };
        }
    }

    internal object Remind(Session session, string phone, string email, string subject, string body, string purchaseUrl)
    {
        bool smsSent = false, emailSent = false;
        string? smsError = null;
        lock (_gate)
        {
            var store = StoreFor(session.StoreId);
            if (phone.Length > 0)
            {
                if (store.SmsCredits > 0)
                {
                    store.SmsCredits--;
                    smsSent = true;
                }
                else
                {
                    smsError = "out_of_credit";
                }
            }
        }

        if (smsSent)
            Record("sms-reminder", phone, subject + ": " + body);
        if (email.Length > 0)
        {
            Record("email", email, subject + ": " + body);
            emailSent = true;
        }

        return new { smsSent, emailSent, smsError, smsErrorCode = smsError, purchaseUrl = smsError is null ? null : purchaseUrl };
    }

    internal object Credits(Session session, string purchaseUrl)
    {
        lock (_gate)
        {
            var store = StoreFor(session.StoreId);
            var sent = _messages.Count(m => m.Channel == "sms-reminder");
            return new { creditsRemaining = store.SmsCredits, totalPurchased = 0, totalSent = sent, purchaseUrl };
        }
    }

    internal Session? Session(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return null;
        lock (_gate)
            return _tokens.TryGetValue(header["Bearer ".Length..].Trim(), out var session) ? session : null;
    }

    private Store StoreFor(string storeId)
    {
        if (!_stores.TryGetValue(storeId, out var store))
            _stores[storeId] = store = new Store { Name = storeId };
        return store;
    }

    private int ActiveCount(string storeId) => _devices.Count(d => Same(d.StoreId, storeId) && d.Status == "active");

    /// <summary>A token shaped like a JWT (its claims readable, its signature random) for a day.</summary>
    private string IssueToken(string storeId, string username)
    {
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var claims = JsonSerializer.Serialize(new
        {
            sub = username,
            username,
            storeId,
            exp = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds()
        });
        var token = $"{B64("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{B64(claims)}.{Convert.ToHexString(RandomNumberGenerator.GetBytes(16))}";
        _tokens[token] = new Session(storeId, username);
        return token;
    }

    private void Record(string channel, string to, string text)
    {
        var message = new RecordedMessage(channel, to, text);
        lock (_gate) _messages.Add(message);
        MessageRecorded?.Invoke(message);
    }

    private static string NewCode() => RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");

    private static string Hash(string passcode) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(passcode.Trim())));

    private static string Digits(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());

    private static bool Same(string? a, string? b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
}
