// Stand-in for the tax-bundle CDN: builds the bundle from the tax-table files of its folder, read
// afresh on each request, so a table changed or added there is published at once.

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace zendeDex.TaxBundleCdn;

public static class TaxBundleCdn
{
    public static WebApplication Create(int port, string tablesFolder, string version, string channel = "stable", string bundleFileName = "tax-bundle.json")
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();

        // GET {BaseUrl}/{channel}/{bundle}: { "version", "sha256", "files": { "NC_2026.json": {table} } }.
        app.MapGet("/tax-bundles/{requestedChannel}/{file}", (string requestedChannel, string file) =>
        {
            if (requestedChannel != channel || file != bundleFileName)
                return Results.NotFound();
            if (!Directory.Exists(tablesFolder))
                return Results.NotFound("No tax tables at " + tablesFolder);
            var files = Directory.GetFiles(tablesFolder, "*.json")
                .ToDictionary(Path.GetFileName, path => JsonDocument.Parse(File.ReadAllText(path)).RootElement.Clone(), StringComparer.Ordinal)!;
            return Results.Json(new Dictionary<string, object>
            {
                ["version"] = version,
                ["sha256"] = ComputeSha256(files),
                ["files"] = files
            });
        });

        return app;
    }

    /// <summary>SHA-256 (hex) over each file's name and compact JSON, in ordinal order of name.</summary>
    public static string ComputeSha256(IReadOnlyDictionary<string, JsonElement> files)
    {
        var sb = new StringBuilder();
        foreach (var name in files.Keys.OrderBy(x => x, StringComparer.Ordinal))
            sb.Append(name).Append('\n').Append(JsonSerializer.Serialize(files[name])).Append('\n');
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString())));
    }
}
