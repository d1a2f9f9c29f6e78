// Stand-in for a bank-feed provider: serves the transactions of the CSV statement file it was
// started with (Date, Description, Amount, Type), read afresh on each call, to callers that carry
// its API token as a bearer key.

namespace zendeDex.BankFeedServer;

public static class BankFeedServer
{
    public static WebApplication Create(int port, string apiToken, string statementPath)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();

        bool Authorized(HttpRequest request) =>
            request.Headers.Authorization.ToString() == "Bearer " + apiToken;

        async Task<IResult> Statement(HttpRequest request)
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            if (!File.Exists(statementPath))
                return Results.NotFound("No statement file at " + statementPath);
            return Results.Text(await File.ReadAllTextAsync(statementPath), "text/csv");
        }

        // The live sync reads the configured feed URL; the scheduled sync posts to {feed}/feed/sync.
        app.MapGet("/transactions", Statement);
        app.MapPost("/feed/sync", Statement);

        return app;
    }
}
