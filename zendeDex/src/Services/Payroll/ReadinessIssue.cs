/*
 * Holds one readiness check result, with a display icon derived from State.
 */
using zendeDex.Models;

namespace zendeDex.Services.Payroll;

/// <summary>One readiness line item.</summary>
public sealed class ReadinessIssue
{
	public string Label { get; init; } = "";
	public string Message { get; init; } = "";
	public string Icon
	{
		get
		{
			// Completed shows a check mark, Missing a cross, and every other state a warning sign.
			return State switch
			{
				ReadinessState.Completed => "✔",
				ReadinessState.Missing => "❌",
				_ => "⚠"
			};
		}
	}
	public PayrollReadinessIssueType Type { get; init; }
	public ReadinessState State { get; init; }
}
