#nullable enable
using System;
using System.IO;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Diagnostic logging hook for onboarding API calls; <see cref="LogFilePath"/> names the log location under %LocalAppData%.
/// Silent no-op in all builds.
/// </summary>
internal static class OnboardingApiLog
{
    private static readonly object Gate = new();

    /// <summary>
    /// Computed once, when the class is first used:
    /// LocalApplicationData/zendeDex/logs/onboarding-api.log.
    /// </summary>
    public static string LogFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "zendeDex",
        "logs",
        "onboarding-api.log");

    /// <summary>
    /// Discards the message; nothing is written to LogFilePath.
    /// </summary>
    public static void Write(string message)
    {
        // Intentional no-op: onboarding diagnostics are silenced in all builds.
    }
}
