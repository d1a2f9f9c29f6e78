// Stand-in for the filing agencies' production endpoints (IRS MeF, SSA BSO, NC DOR). It listens on
// 127.0.0.1 only.
// Usage: zendeDex.EFileAgencies [--port 5088] [--data FOLDER] [--mef-user U --mef-password P]
//        [--bso-user U --bso-password P] [--nc-client-id ID --nc-client-secret S] [--relay-key KEY]
// Point Settings at it: IrsProductionEndpoint http://127.0.0.1:5088/mef/submit, SsaProductionEndpoint
// http://127.0.0.1:5088/ssa/upload, NcProductionEndpoint http://127.0.0.1:5088/nc/efile and
// NcProductionTokenEndpoint http://127.0.0.1:5088/nc/oauth/token; for the managed relay,
// ManagedEFileApiBaseUrl http://127.0.0.1:5088 and ManagedEFileApiKey KEY.
string? Arg(string name, string? fallback = null)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = int.Parse(Arg("--port", "5088")!);
var app = zendeDex.EFileAgencies.EFileAgencies.Create(
    port,
    Arg("--data", Path.Combine(Path.GetTempPath(), "zendeDex-agencies"))!,
    new zendeDex.EFileAgencies.AgencyAccounts(
        Arg("--mef-user"), Arg("--mef-password"), Arg("--bso-user"), Arg("--bso-password"), Arg("--nc-client-id"), Arg("--nc-client-secret"),
        Arg("--relay-key")));
Console.WriteLine("E-file agencies stand-in listening on http://127.0.0.1:" + port);
await app.RunAsync();
