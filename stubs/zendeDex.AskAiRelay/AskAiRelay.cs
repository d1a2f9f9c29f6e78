// Stand-in for the AskAI chat relay: it has no language model. Its reply is built from the request
// alone: the company it is asked for, the app areas the prompt names, and the conversation so far.
namespace zendeDex.AskAiRelay;

public static class AskAiRelay
{
    /// <summary>Keyword of a prompt and the place in the app that handles it.</summary>
    private static readonly (string Keyword, string Area)[] Areas =
    [
        ("payroll", "Run Payroll in the company menu"),
        ("paycheck", "Paycheck history under Employee"),
        ("employee", "Employee in the company menu"),
        ("941", "Reports › Form 941"),
        ("940", "Reports › Form 940"),
        ("w2", "Year End › W-2/W-3"),
        ("1099", "Year End › 1099"),
        ("tax", "Payroll Liabilities › Pay Now"),
        ("liabilit", "Payroll Liabilities"),
        ("efile", "E-File Setup"),
        ("bank", "Reports › Bank Reconciliation"),
        ("expense", "Expense in the company menu"),
        ("income", "Income in the company menu"),
        ("bill", "Bills in the company menu"),
        ("compliance", "Compliance in the company menu")
    ];

    public static WebApplication Create(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        MapChat(app);
        return app;
    }

    /// <summary>The chat route, also answered by the account server stand-in, the program's one backend.</summary>
    public static void MapChat(IEndpointRouteBuilder app) =>
        app.MapPost("/api/ai/chat", (ChatRequest request) =>
            string.IsNullOrWhiteSpace(request.Message) ? Results.BadRequest() : Results.Ok(new { reply = Reply(request) }));

    public static string Reply(ChatRequest request)
    {
        var message = request.Message!.Trim();
        var lowered = message.ToLowerInvariant();
        var company = string.IsNullOrWhiteSpace(request.Tenant?.TenantDisplayName) ? "your company" : request.Tenant.TenantDisplayName;
        var areas = Areas.Where(x => lowered.Contains(x.Keyword)).Select(x => x.Area).Distinct().ToList();
        var lines = new List<string>
        {
            areas.Count == 0
                ? $"For {company}: \"{message}\" names no payroll area I know; ask about payroll, taxes, filings or the books."
                : $"For {company}, \"{message}\" is handled in: {string.Join("; ", areas)}."
        };
        var earlier = request.PriorMessages?.Where(x => x.Role == "user" && !string.IsNullOrWhiteSpace(x.Content)).ToList() ?? [];
        if (earlier.Count > 0)
            lines.Add($"Earlier you asked {earlier.Count} question(s), last: \"{earlier[^1].Content!.Trim()}\".");
        return string.Join(" ", lines);
    }

    public sealed record ChatRequest(string? Message, string? Language, string? SystemPrompt, Tenant? Tenant, List<Turn>? PriorMessages);

    public sealed record Tenant(string? TenantKey, string? TenantDisplayName);

    public sealed record Turn(string? Role, string? Content);
}
