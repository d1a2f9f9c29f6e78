// Stand-in for the payroll portal server behind AppSettings.PortalBackupApiBaseUrl (cloud backups,
// snapshot mirror, record locks and the /lockHub SignalR hub). It listens on 127.0.0.1 only.
// Usage: zendeDex.PortalServer [--port 5087] [--api-key KEY] [--data FOLDER]
// Point the program at it with PortalBackupApiBaseUrl = http://127.0.0.1:5087 and the same key.
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var app = zendeDex.PortalServer.PortalServer.Create(
    int.Parse(Arg("--port", "5087")),
    Arg("--api-key", "local-portal-key"),
    Arg("--data", Path.Combine(Path.GetTempPath(), "zendeDex-portal")));
Console.WriteLine("Portal stand-in listening on http://127.0.0.1:" + Arg("--port", "5087"));
await app.RunAsync();
