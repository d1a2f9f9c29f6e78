/*
 * The five areas a correction to an e-file can target.
 */
namespace zendeDex.Services.EFile;

public enum EFileCorrectionTarget
{
    EmployerInfo,
    CompanyInfo,
    PayrollTotals,
    FilingPeriod,
    SignatureSettings
}
