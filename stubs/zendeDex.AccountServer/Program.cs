// Stand-in for the account, sign-in, device and subscription server the program reaches through
// ZENDEDEX_POS_API_BASE_URL (or the saved AskAiPosApiBaseUrl setting). It listens on 127.0.0.1 only.
// Usage: zendeDex.AccountServer [--port 5088]
// Text messages (codes, reminders) are printed here and kept, never sent.
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = int.Parse(Arg("--port", "5088"));
var app = zendeDex.AccountServer.AccountServer.Create(port);
app.Services.GetRequiredService<zendeDex.AccountServer.AccountStore>().MessageRecorded +=
    message => Console.WriteLine($"[{message.Channel} to {message.To}] {message.Text}");
Console.WriteLine("Account stand-in listening on http://127.0.0.1:" + port);
await app.RunAsync();
