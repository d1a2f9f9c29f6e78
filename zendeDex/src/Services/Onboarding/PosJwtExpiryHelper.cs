using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;

namespace zendeDex.Services.Onboarding;

/// <summary>Reads the claims of the account server's JWT access token (no signature check).</summary>
public static class PosJwtExpiryHelper
{
    /// <summary>True when the token's exp claim is at or before now plus the margin; a token without exp never expires here.</summary>
    public static bool IsAccessTokenExpired(string? token, TimeSpan margin)
    {
        // A missing or unreadable token counts as not expired, the same as a token without exp, so
        // false does not prove the token is usable.
        if (!TryReadClaims(token, out var claims))
            return false;

        using (claims)
        {
            if (!claims.RootElement.TryGetProperty("exp", out var exp) || !exp.TryGetInt64(out var seconds))
                return false;

            // A positive margin reports expiry early. With a 60-second margin, a token whose exp
            // is 30 seconds away already counts as expired.
            return DateTimeOffset.FromUnixTimeSeconds(seconds) <= DateTimeOffset.UtcNow + margin;
        }
    }

    public static bool TryReadUsername(string? token, [NotNullWhen(true)] out string? username)
    {
        username = null;
        if (!TryReadClaims(token, out var claims))
            return false;

        using (claims)
        {
            // Claims are tried in this order and the first non-blank string wins, so a blank
            // username falls through to unique_name, then name, then sub.
            foreach (var name in new[] { "username", "unique_name", "name", "sub" })
            {
                if (claims.RootElement.TryGetProperty(name, out var value)
                    && value.ValueKind == JsonValueKind.String
                    && !string.IsNullOrWhiteSpace(value.GetString()))
                {
                    username = value.GetString()!.Trim();
                    return true;
                }
            }
        }

        return false;
    }

    private static bool TryReadClaims(string? token, [NotNullWhen(true)] out JsonDocument? claims)
    {
        claims = null;
        // Exactly three dot-separated segments are required. A null token becomes empty and fails
        // here.
        var parts = (token ?? string.Empty).Trim().Split('.');
        if (parts.Length != 3)
            return false;

        try
        {
            // The payload is base64url. Mapping '-' and '_' back and restoring the dropped '='
            // padding makes it standard base64. For example, a 22-character segment gets 2 '=' to
            // reach 24; a length that leaves 1 over cannot be valid and throws FormatException.
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            claims = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            // Only a JSON object counts as claims; an array or scalar payload gives false.
            return claims.RootElement.ValueKind == JsonValueKind.Object;
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return false;
        }
    }
}
