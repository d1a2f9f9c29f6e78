namespace zendeDex.Models;

/// <summary>The integrity badge on a company row: text, tooltip, colors, and whether it warns.</summary>
public sealed record CompanyIntegrityStatus(string BadgeText, string Tooltip, string BackgroundHex, string ForegroundHex, bool IsWarning);
