namespace zendeDex.Models.Reports;

/// <summary>
/// An NC-5 filing period: a month (Index 1–12) or a quarter (Index 1–4) of the report year.
/// </summary>
public readonly record struct Nc5Period(Nc5PeriodKind Kind, int Index);
