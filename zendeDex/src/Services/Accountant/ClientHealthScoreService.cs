/*
 * Turns a client's compliance counts and flags into a health score from 0 to 100. Each of seven
 * categories adds one deduction row to a breakdown, and the score is 100 minus the sum of those
 * rows, clamped.
 */
using zendeDex.Models.Accountant;

namespace zendeDex.Services.Accountant;

public sealed class ClientHealthScoreService : IClientHealthScoreService
{
    public ClientHealthScoreResult Calculate(ClientHealthScoreInput input)
    {
        // Every category always gets a row, even when its deduction is zero, so the breakdown
        // holds seven entries in a fixed order.
        var breakdown = new List<ClientHealthScoreBreakdownItem>();
        var score = 100;

        // Counts are scaled and then capped: 3 missing filings give min(35, 24) = 24, and 5 give
        // min(35, 40) = 35.
        AddDeduction(breakdown, "Missing filings", Math.Min(35, input.MissingFilingsCount * 8), input.MissingFilingsCount > 0 ? $"{input.MissingFilingsCount} filing item(s) pending or missing." : "None");
        AddDeduction(breakdown, "Overdue payments", Math.Min(25, input.OverduePaymentsCount * 7), input.OverduePaymentsCount > 0 ? $"{input.OverduePaymentsCount} payment obligation(s) overdue." : "None");
        AddDeduction(breakdown, "E-file rejections", Math.Min(20, input.EFileRejectionsCount * 10), input.EFileRejectionsCount > 0 ? $"{input.EFileRejectionsCount} rejection/failure event(s)." : "None");
        AddDeduction(breakdown, "Missing employee data", Math.Min(15, input.MissingEmployeeDataCount * 2), input.MissingEmployeeDataCount > 0 ? $"{input.MissingEmployeeDataCount} employee data gap(s)." : "None");
        // Boolean flags take off a fixed amount with no scaling.
        AddDeduction(breakdown, "Missing signatures", input.MissingSignatures ? 8 : 0, input.MissingSignatures ? "Company signature is missing." : "Company signature is present.");
        AddDeduction(breakdown, "Year-end readiness", Math.Min(15, input.YearEndReadinessIssuesCount * 3), input.YearEndReadinessIssuesCount > 0 ? $"{input.YearEndReadinessIssuesCount} year-end readiness issue(s)." : "Ready");
        AddDeduction(breakdown, "Payroll lateness", input.PayrollLate ? 12 : 0, input.PayrollLate ? "Payroll run appears overdue." : "Payroll timing is current.");

        // The caps add up to 35+25+20+15+8+15+12 = 130, so the raw score can reach −30.
        score -= breakdown.Sum(d => d.Deduction);
        // Clamping keeps the score at 0 or above, while the breakdown still shows the full,
        // unclamped deductions.
        score = Math.Clamp(score, 0, 100);

        return new ClientHealthScoreResult
        {
            Score = score,
            Breakdown = breakdown
        };
    }

    private static void AddDeduction(List<ClientHealthScoreBreakdownItem> list, string category, int deduction, string details)
    {
        list.Add(new ClientHealthScoreBreakdownItem
        {
            Category = category,
            Deduction = Math.Max(0, deduction),
            Details = details
        });
    }
}
