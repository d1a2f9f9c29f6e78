// Stand-in for the payment provider's sandbox API (Dwolla: ProviderPlatformOptions.DwollaApiBaseUrl)
// and the IRS IRIS A2A intake (ProviderPlatformOptions.IrisApiEndpoint, IrisStatusOrAckEndpoint,
// IrisOAuthTokenEndpoint). It listens on 127.0.0.1 only.
// Usage: zendeDex.ProviderSandbox [--port 5091] [--dwolla-key K --dwolla-secret S]
//        [--iris-client C --iris-secret S] [--funding-source ID ...]
// Point the program at it with the bundled appsettings.json section
//   "ProviderPlatform": { "DwollaApiBaseUrl": "http://127.0.0.1:5091",
//     "IrisApiEndpoint": "http://127.0.0.1:5091/iris/intake",
//     "IrisStatusOrAckEndpoint": "http://127.0.0.1:5091/iris/status",
//     "IrisOAuthTokenEndpoint": "http://127.0.0.1:5091/iris/token" }
// --funding-source registers a verified bank account (the employer's, the settlement account) that
// a real provider account would already hold.
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = int.Parse(Arg("--port", "5091"));
var sandbox = new zendeDex.ProviderSandbox.ProviderSandbox(
    Arg("--dwolla-key", "sandbox-key"), Arg("--dwolla-secret", "sandbox-secret"),
    Arg("--iris-client", "iris-client"), Arg("--iris-secret", "iris-secret"));
for (var i = 0; i < args.Length - 1; i++)
    if (args[i] == "--funding-source")
        sandbox.AddFundingSource(args[i + 1], "Provider account");
var app = sandbox.Create(port);
Console.WriteLine("Provider sandbox stand-in listening on http://127.0.0.1:" + port);
await app.RunAsync();
