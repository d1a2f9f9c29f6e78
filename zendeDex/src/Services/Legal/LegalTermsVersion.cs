using zendeDex.Models;

namespace zendeDex.Services.Legal;

/// <summary>Current legal document version for prefs/DB acceptance markers (<see cref="LegalAcceptanceRecord"/>).</summary>
public static class LegalTermsVersion
{
    /// <summary>
    /// Changing this value makes stored acceptance markers no longer match the current version.
    /// </summary>
    public const string Current = "2026.2";
}
