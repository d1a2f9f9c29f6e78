namespace zendeDex.Models;

/// <summary>System-wide check design defaults, kept beside <see cref="PayStubDesignSystemDefault"/>.</summary>
public sealed class CheckDesignSystemDefault
{
}
