namespace zendeDex.Services.Copilot;

/// <summary>One finding of a payroll copilot pass: severity ("Info", "Warning"), what was seen and what to do.</summary>
public sealed record PayrollCopilotInsight(string Severity, string Message, string SuggestedAction);

/// <summary>One what-if row of the copilot: batch gross, taxes and net, and the net change against the baseline.</summary>
public sealed record PayrollCopilotScenarioRow(string Name, decimal Gross, decimal Taxes, decimal Net, decimal NetDeltaVsBaseline, string Notes);

/// <summary>A named copilot prompt for a kind of workforce; applying it fills the prompt box.</summary>
public sealed record PayrollCopilotPlaybookOption(string Name, string PromptTemplate)
{
    public override string ToString() => Name;
}
