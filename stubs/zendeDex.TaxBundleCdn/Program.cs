// Stand-in for the tax-bundle CDN of Config/TaxBundleCdn.json (BaseUrl http://127.0.0.1:5190/tax-bundles,
// channel "stable", bundle "tax-bundle.json"). It listens on 127.0.0.1 only and publishes the tax
// tables of the folder it is given (STATE_YEAR.json files) as one bundle with their SHA-256.
// Usage: zendeDex.TaxBundleCdn --tables FOLDER --version 2026.1 [--port 5190] [--channel stable] [--bundle tax-bundle.json]
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = int.Parse(Arg("--port", "5190"));
var channel = Arg("--channel", "stable");
var bundle = Arg("--bundle", "tax-bundle.json");
var app = zendeDex.TaxBundleCdn.TaxBundleCdn.Create(port, Arg("--tables", "TaxData"), Arg("--version", "1.0"), channel, bundle);
Console.WriteLine($"Tax bundle CDN stand-in listening on http://127.0.0.1:{port}/tax-bundles/{channel}/{bundle}");
await app.RunAsync();
