namespace zendeDex.ViewModels.Reports;

/// <summary>One entry of a report card's employee picker; a null Id stands for all employees.</summary>
public sealed record EmployeeOption(Guid? Id, string Label);

/// <summary>A status line shown on a report card, with its colours as hex strings.</summary>
public sealed record ReportHealthBadge(string Text, string BackgroundHex, string ForegroundHex);
