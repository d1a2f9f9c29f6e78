/*
 * High is declared first, so default(FinancialAdvisorSeverity) is High.
 */
namespace zendeDex.Services.AI;

public enum FinancialAdvisorSeverity
{
    High,
    Medium,
    Low
}
