using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace zendeDex.Services;

/// <summary>
/// Stand-in for the IRS EFTPS site, which has no API for this app to call. It accepts any sign-in
/// that passed <see cref="EftpsAutomationService"/>'s own checks, issues a 15-digit EFT
/// acknowledgement number for each scheduled payment, and reports a payment settled once its
/// payment date has come. Nothing leaves this machine; the ledger lives for the process.
/// </summary>
internal static class EftpsPortalStandIn
{
    private static readonly ConcurrentDictionary<string, DateTime> Settlements = new();

    public static bool SignIn(string ein) => ein.Length == 9;

    public static string Schedule(string ein, decimal amount, DateTime settlementDate, string taxPeriod)
    {
        var seed = $"{ein}|{amount:0.00}|{settlementDate:yyyyMMdd}|{taxPeriod}|{Guid.NewGuid()}";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
        var number = (BitConverter.ToUInt64(hash, 0) % 1_000_000_000_000_000UL).ToString("D15");
        Settlements[number] = settlementDate.Date;
        return number;
    }

    /// <summary>Null when the number was not issued here.</summary>
    public static DateTime? FindSettlementDate(string confirmationNumber)
        => Settlements.TryGetValue(confirmationNumber.Trim(), out var date) ? date : null;
}
