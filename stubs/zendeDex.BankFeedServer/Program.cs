// Stand-in for the bank-feed provider a company connects in Bank Reconciliation (the feed URL and
// API token of a BankFeedConnectionProfile). It listens on 127.0.0.1 only and serves the CSV
// statement file it is given.
// Usage: zendeDex.BankFeedServer --statement FILE.csv [--port 5093] [--token TOKEN]
// In the program, save a feed connection with the URL http://127.0.0.1:5093/transactions and the
// same token, then run a live sync.
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = int.Parse(Arg("--port", "5093"));
var app = zendeDex.BankFeedServer.BankFeedServer.Create(port, Arg("--token", "local-feed-token"), Arg("--statement", "statement.csv"));
Console.WriteLine($"Bank feed stand-in listening on http://127.0.0.1:{port}/transactions");
await app.RunAsync();
