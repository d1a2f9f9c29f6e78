namespace zendeDex.Services;

/// <summary>Compile-time switches of this build.</summary>
public static class BuildFlags
{
    /// <summary>Developer menu items (debug resets of onboarding and package status) are left out of this build.</summary>
    public static bool IncludeDeveloperDiagnostics => false;
}
