// Stand-in for the POS relay behind AppSettings.AskAiPosApiBaseUrl (POST /api/ai/chat), which
// forwards AskAI prompts to a language model. It listens on 127.0.0.1 only.
// Usage: zendeDex.AskAiRelay [--port 5089]
// Point the program at it with AskAiPosApiBaseUrl = http://127.0.0.1:5089
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var app = zendeDex.AskAiRelay.AskAiRelay.Create(int.Parse(Arg("--port", "5089")));
Console.WriteLine("AskAI relay stand-in listening on http://127.0.0.1:" + Arg("--port", "5089"));
await app.RunAsync();
