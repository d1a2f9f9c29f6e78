// Stand-in for the tax bundle CDN of Config/TaxBundleCdn.json (http://127.0.0.1:5190/tax-bundles).
// It listens on 127.0.0.1 only and serves a bundle built from the tax table files in its data folder.
// Usage: zendeDex.TaxBundleCdn [--port 5190] [--data FOLDER] [--version 2026.1]
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var data = Arg("--data", Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "002_zendeDex", "src", "Resources", "TaxData"));
var app = zendeDex.TaxBundleCdn.TaxBundleCdn.Create(int.Parse(Arg("--port", "5190")), Path.GetFullPath(data), Arg("--version", "2026.1"));
Console.WriteLine("Tax bundle CDN stand-in listening on http://127.0.0.1:" + Arg("--port", "5190") + "/tax-bundles, serving " + Path.GetFullPath(data));
await app.RunAsync();
