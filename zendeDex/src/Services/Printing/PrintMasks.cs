namespace zendeDex.Services.Printing;

public static partial class PayStubDocumentBuilder
{
    /// <summary>"123456789" gives "***-**-6789".</summary>
    private static string MaskSsn(string? ssn) => TinDisplayHelper.MaskTin(ssn);
}

public static partial class CheckPrintPreviewBuilder
{
    /// <summary>The digits with all but the last four starred, e.g. "021000021" gives "*****0021".</summary>
    private static string MaskDigits(string? value)
    {
        var digits = TinDisplayHelper.DigitsOnly(value);
        return digits.Length <= 4 ? digits : new string('*', digits.Length - 4) + digits[^4..];
    }
}
