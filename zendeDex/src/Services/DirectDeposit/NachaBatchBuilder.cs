/*
 * Builds one ACH batch as fixed-width text: a batch header, one entry detail record per payment
 * and a batch control record, each forced to 94 characters. Header and control share the derived
 * company ID, originating DFI and batch number. The entry loop builds up the hash, total and trace
 * sequence that the later records use.
 */
using System;
using System.Collections.Generic;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;

namespace zendeDex.Services.DirectDeposit;

public sealed partial class NachaBatchBuilder : INachaBatchBuilder
{
    public IReadOnlyList<string> BuildBatch(
        Company company,
        DateTime effectiveEntryDate,
        IReadOnlyList<NachaPaymentEntry> entries,
        int batchNumber,
        string secCode)
    {
        // An empty entry list yields no records at all, rather than a header and control with zero
        // counts.
        if (entries.Count == 0)
        {
            return Array.Empty<string>();
        }

        var lines = new List<string>(entries.Count + 2);

        var immediateDestination = "220";
        var immediateOrigin = (company.CompanyEntryDescription ?? "PAYROLL").ToUpperInvariant();
        var companyName = (company.LegalName ?? company.Name ?? "COMPANY").ToUpperInvariant();
        // The first non-null identifier wins and hyphens are stripped, so "12-3456789" becomes
        // "123456789" before it is padded to 10.
        var companyId = (company.CompanyIdentification ?? company.FederalEIN ?? company.EIN ?? "000000000").Replace("-", string.Empty);
        var originatingDfi = NormalizeRouting(company.OriginatingDFI);

        var batchHeader = "5" +
                          immediateDestination +
                          Pad(companyName, 16) +
                          Pad(company.CompanyDiscretionaryData ?? string.Empty, 20) +
                          Pad(companyId, 10) +
                          secCode.PadRight(3) +
                          Pad(immediateOrigin, 10) +
                          Pad(string.Empty, 6) +
                          effectiveEntryDate.ToString("yyMMdd") +
                          "   " +
                          "1" +
                          Pad(originatingDfi, 8) +
                          batchNumber.ToString("0000000");
        // The header fields total exactly 94 characters; a batch number above 9999999 formats
        // wider, and this Pad cuts its trailing digits.
        lines.Add(Pad(batchHeader, 94));

        long entryHashBase = 0;
        long totalDebit = 0;
        var traceSequence = 1;

        foreach (var entry in entries)
        {
            var receivingDfi = NormalizeRouting(entry.RoutingNumber);
            // Routing values that do not parse add 0 to the hash instead of throwing.
            entryHashBase += ParseLongSafe(receivingDfi);
            totalDebit += entry.AmountInCents;

            var txCode = GetTransactionCode(entry.AccountType, entry.IsPrenote);
            // Each trace number is the padded originating DFI followed by a seven-digit counter
            // starting at 1, so the third entry ends in 0000003.
            var traceNumber = $"{Pad(originatingDfi, 8)}{traceSequence:0000000}";

            var entryDetail = "6" +
                              txCode +
                              Pad(receivingDfi, 8) +
                              RoutingCheckDigit(entry.RoutingNumber) +
                              PadNumbers(entry.AccountNumber, 17) +
                              entry.AmountInCents.ToString("0000000000") +
                              PadNumbers(entry.EmployeeId.ToString("N").Substring(0, 15), 15) +
                              Pad(entry.EmployeeName.ToUpperInvariant(), 22) +
                              "  " +
                              "0" +
                              traceNumber;
            lines.Add(Pad(entryDetail, 94));
            traceSequence++;
        }

        // The hash keeps only the low ten digits of the routing sum, so a sum of 12345678901 is
        // written as 2345678901.
        var batchControl = "8" +
                           immediateDestination +
                           entries.Count.ToString("000000") +
                           (entryHashBase % 10000000000).ToString("0000000000") +
                           "000000000000" +
                           totalDebit.ToString("000000000000") +
                           Pad(companyId, 10) +
                           Pad(string.Empty, 19) +
                           Pad(string.Empty, 6) +
                           Pad(originatingDfi, 8) +
                           batchNumber.ToString("0000000");
        lines.Add(Pad(batchControl, 94));

        return lines;
    }

    /// <summary>
    /// Savings accounts get 32, or 33 for a prenote; every other account type gets 22, or 23 for a
    /// prenote.
    /// </summary>
    private static string GetTransactionCode(DirectDepositAccountType accountType, bool isPrenote)
    {
        return accountType == DirectDepositAccountType.Savings
            ? (isPrenote ? "33" : "32")
            : (isPrenote ? "23" : "22");
    }

    private static long ParseLongSafe(string value)
    {
        return long.TryParse(value, out var parsed) ? parsed : 0;
    }

    /// <summary>
    /// Null becomes empty, then the value is space-padded or truncated to the width: Pad("ACME", 6)
    /// is "ACME  " and Pad("ABCDEFGH", 4) is "ABCD".
    /// </summary>
    private static string Pad(string value, int width)
    {
        var normalized = value ?? string.Empty;
        return normalized.PadRight(width).Substring(0, width);
    }
}
