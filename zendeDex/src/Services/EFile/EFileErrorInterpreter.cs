namespace zendeDex.Services.EFile;

/// <summary>
/// Explains an acknowledgement error: the receiver's message (or the mapper's text for its code),
/// a suggested fix and the correction target, chosen from the field name and then the code.
/// </summary>
public sealed class EFileErrorInterpreter
{
    private readonly EFileErrorMapper _mapper;

    public EFileErrorInterpreter(EFileErrorMapper mapper)
    {
        _mapper = mapper;
    }

    /// <summary>
    /// A null code, message or field becomes empty. A blank message is replaced by the mapper's
    /// text for the code, and any other message is only trimmed.
    /// </summary>
    public EFileInterpretedError Interpret(string code, string message, string field)
    {
        var target = ResolveTarget(code ?? string.Empty, field ?? string.Empty);
        return new EFileInterpretedError
        {
            Code = code ?? string.Empty,
            Field = field ?? string.Empty,
            Message = string.IsNullOrWhiteSpace(message) ? _mapper.MapCode(code ?? string.Empty) : message.Trim(),
            SuggestedFix = target switch
            {
                EFileCorrectionTarget.EmployerInfo => "Check the employer EIN, legal name and address, then regenerate the return.",
                EFileCorrectionTarget.CompanyInfo => "Review the company profile (state account, principal officer), then regenerate the return.",
                EFileCorrectionTarget.PayrollTotals => "Review the payroll totals for the period, correct the paychecks if needed, then regenerate the return.",
                EFileCorrectionTarget.FilingPeriod => "Check the tax year and period selected for the return, then regenerate it.",
                _ => "Check the e-file credentials (EFIN, software ID, ERO and PIN, certificate) in e-file setup, then resubmit.",
            },
            CorrectionTarget = target,
        };
    }

    /// <summary>
    /// The first matching list wins, and matching is a case-insensitive substring search, so list
    /// order decides the target. For example, code "R0000-902-01" gives FilingPeriod, and field
    /// "TaxYear" with no code gives FilingPeriod before "Tax" could pick PayrollTotals. Text that
    /// matches nothing falls to CompanyInfo.
    /// </summary>
    private static EFileCorrectionTarget ResolveTarget(string code, string field)
    {
        // Field and code are searched together, so a keyword in either one selects the target.
        var text = field + " " + code;
        if (ContainsAny(text, "Signature", "PIN", "ERO", "EFIN", "Software", "Certificate", "R0000-905", "R0000-922"))
            return EFileCorrectionTarget.SignatureSettings;
        if (ContainsAny(text, "Period", "Quarter", "TaxYear", "Year", "R0000-902"))
            return EFileCorrectionTarget.FilingPeriod;
        if (ContainsAny(text, "EIN", "Employer", "Name", "Address", "R0000-500", "R0000-504"))
            return EFileCorrectionTarget.EmployerInfo;
        if (ContainsAny(text, "Wages", "Tax", "Withholding", "Total", "Amount", "F941", "F940", "X0000"))
            return EFileCorrectionTarget.PayrollTotals;
        return EFileCorrectionTarget.CompanyInfo;
    }

    private static bool ContainsAny(string text, params string[] words) =>
        words.Any(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
}
