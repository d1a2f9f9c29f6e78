namespace zendeDex.Models;

/// <summary>System defaults for check and pay stub design. Taxes never come from these defaults.</summary>
public sealed class CheckPrintSystemDefaults
{
    /// <summary>
    /// These are not initialised, so they can be null on a new instance unless set.
    /// </summary>
    public CheckDesignSystemDefault CheckDesign { get; set; }
    public PayStubDesignSystemDefault PayStubDesign { get; set; }
    /// <summary>
    /// Defaults to true, so new defaults reach every company without its own configuration.
    /// </summary>
    public bool AutoApplyToUnconfiguredCompanies { get; set; } = true;
}
