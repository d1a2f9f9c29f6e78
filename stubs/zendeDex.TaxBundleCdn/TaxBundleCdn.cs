// Stand-in for the tax bundle CDN: GET /tax-bundles/{channel}/{file} answers a bundle made from the
// tax table files (Federal_{year}.json, {STATE}_{year}.json) in its data folder as they are at the time
// of the request: { version, sha256, files }. The hash is SHA-256 (hex) over each file's name and compact
// JSON, in ordinal order of file name, as the program checks it.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace zendeDex.TaxBundleCdn;

public static class TaxBundleCdn
{
    public static WebApplication Create(int port, string dataFolder, string version)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();

        app.MapGet("/tax-bundles/{channel}/{file}", (string channel, string file) =>
        {
            var files = new SortedDictionary<string, JsonElement>(StringComparer.Ordinal);
            foreach (var path in Directory.GetFiles(dataFolder, "*_*.json"))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                files[Path.GetFileName(path)] = doc.RootElement.Clone();
            }

            var text = new StringBuilder();
            foreach (var (name, table) in files)
                text.Append(name).Append('\n').Append(JsonSerializer.Serialize(table)).Append('\n');
            var sha = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString())));
            return Results.Json(new { version, sha256 = sha, files });
        });
        return app;
    }
}
