/*
 * Builds a NACHA ACH payroll file for one company's payroll batch, records it on the batch and
 * reads totals back from a written file. GenerateFileAsync loads the direct-deposit paychecks and
 * splits each net pay across the employee's approved accounts with AllocateAmounts. It also queues
 * zero-amount prenote entries for accounts not yet verified. It then asks the batch builder for a
 * payment batch and a prenote batch, adds a header, a file control record and all-9 filler lines,
 * and writes the file under the user's application data folder. After that it updates the batch
 * row, marks the prenote accounts as sent and writes an audit entry.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.DirectDeposit;

public sealed partial class NachaFileGenerator : INachaFileGenerator
{
    private readonly ICompanyService _companyService;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly INachaBatchBuilder _batchBuilder;
    private readonly IPrenoteService _prenoteService;
    private readonly IEmployeeService _employeeService;

    public NachaFileGenerator(
        ICompanyService companyService,
        ICompanyDbContextFactory companyDbFactory,
        INachaBatchBuilder batchBuilder,
        IPrenoteService prenoteService,
        IEmployeeService employeeService)
    {
        _companyService = companyService;
        _companyDbFactory = companyDbFactory;
        _batchBuilder = batchBuilder;
        _prenoteService = prenoteService;
        _employeeService = employeeService;
    }

    public async Task<NachaGenerationResult> GenerateFileAsync(Guid companyId, Guid payrollBatchId, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");
        if (!company.DirectDepositEnabled)
        {
            throw new InvalidOperationException("Enable Direct Deposit in company settings before generating NACHA files.");
        }

        // The context is bound to this company and disposed when the method returns. The batch
        // entity loaded from it stays tracked, so the field changes made later are saved by
        // SaveChangesAsync.
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);
        var batch = await dbContext.PayrollBatches.FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken)
            ?? throw new InvalidOperationException("Payroll batch not found.");

        // Paychecks are only read, so they are not tracked; voided and non-direct-deposit
        // paychecks are excluded.
        var paychecks = await dbContext.Paychecks.AsNoTracking()
            .Where(x => x.PayrollBatchId == payrollBatchId && x.IsDirectDeposit && !x.IsVoid)
            .ToListAsync(cancellationToken);

        var paymentEntries = new List<NachaPaymentEntry>();
        var prenoteEntries = new List<NachaPaymentEntry>();
        var approvedDepositAccountIds = new List<Guid>();
        var depositedEmployees = 0;
        decimal totalDepositAmount = 0m;

        // A paycheck is skipped without error if its employee cannot be found or has no deposit
        // accounts. An employee with accounts counts toward depositedEmployees even when none of
        // them is approved yet.
        foreach (var paycheck in paychecks)
        {
            var employee = await _employeeService.GetByIdAsync(companyId, paycheck.EmployeeId, cancellationToken);
            if (employee == null)
            {
                continue;
            }

            var accounts = await _prenoteService.GetByEmployeeAsync(companyId, paycheck.EmployeeId, cancellationToken);
            if (accounts.Count == 0)
            {
                continue;
            }

            depositedEmployees++;
            var approved = accounts.Where(x => x.PrenoteStatus == PrenoteStatus.Approved).ToList();
            var needsPrenote = accounts.Where(x => x.PrenoteStatus is PrenoteStatus.NotSent or PrenoteStatus.Pending).ToList();

            // Zero allocations are dropped, for example a fixed-amount account reached after net
            // pay is already used up, so no zero-dollar credit entries are written.
            foreach (var (account, amountCents) in AllocateAmounts(paycheck.NetPay, approved).Where(x => x.Amount > 0))
            {
                paymentEntries.Add(new NachaPaymentEntry
                {
                    EmployeeId = employee.Id,
                    EmployeeName = employee.FullName,
                    RoutingNumber = account.RoutingNumberEncrypted,
                    AccountNumber = account.AccountNumberEncrypted,
                    AccountType = account.AccountType,
                    IsPrenote = false,
                    AmountInCents = amountCents
                });
                // The total is kept in dollars by converting each cent amount, so 12345 cents adds
                // 123.45.
                totalDepositAmount += amountCents / 100m;
            }

            foreach (var account in needsPrenote)
            {
                prenoteEntries.Add(new NachaPaymentEntry
                {
                    EmployeeId = employee.Id,
                    EmployeeName = employee.FullName,
                    RoutingNumber = account.RoutingNumberEncrypted,
                    AccountNumber = account.AccountNumberEncrypted,
                    AccountType = account.AccountType,
                    IsPrenote = true,
                    AmountInCents = 0
                });
                // These ids are the prenote accounts, which are passed to MarkSentAsync only after
                // the file is written and the batch is saved.
                approvedDepositAccountIds.Add(account.Id);
            }
        }

        var lines = new List<string>();
        lines.Add(BuildFileHeader(company, batch.PayDate));

        var batchNumber = 1;
        if (paymentEntries.Count > 0)
        {
            // One service class covers the whole payment batch, so a single business entry turns
            // every payment entry into CCD.
            var serviceClass = paymentEntries.Any(x => x.IsBusinessEntry) ? "CCD" : "PPD";
            lines.AddRange(_batchBuilder.BuildBatch(company, batch.PayDate, paymentEntries, batchNumber++, serviceClass));
        }

        if (prenoteEntries.Count > 0)
        {
            // Prenote entries always go in their own PPD batch, numbered after the payment batch
            // when one exists.
            lines.AddRange(_batchBuilder.BuildBatch(company, batch.PayDate, prenoteEntries, batchNumber++, "PPD"));
        }

        // A count of one means only the header was added, because neither batch had entries.
        if (lines.Count == 1)
        {
            throw new InvalidOperationException("No direct deposit entries are eligible for NACHA generation.");
        }

        // The control record is computed from the header and batch lines before filler lines are
        // appended, so the filler is not counted as entries.
        lines.Add(BuildFileControl(lines));
        ApplyBlockPadding(lines);

        var sanitizedCompanyName = Sanitize(company.LegalName ?? company.Name);
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "zendeDex",
            "DirectDeposit",
            sanitizedCompanyName,
            batch.PayDate.ToString("yyyy-MM-dd"));
        Directory.CreateDirectory(folder);
        // The name depends only on pay date and batch id, so generating the same batch again
        // overwrites the earlier file.
        var filePath = Path.Combine(folder, $"PAYROLL_{batch.PayDate:yyyyMMdd}_{batch.BatchId:N}.ach");
        await File.WriteAllLinesAsync(filePath, lines, cancellationToken);

        batch.NachaFilePath = filePath;
        batch.NachaGeneratedAt = DateTime.UtcNow;
        batch.DirectDepositTotal = totalDepositAmount;
        await dbContext.SaveChangesAsync(cancellationToken);

        if (prenoteEntries.Count > 0)
        {
            await _prenoteService.MarkSentAsync(companyId, approvedDepositAccountIds, cancellationToken);
        }

        await _companyService.AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "NachaFileGenerated",
            ChangedBy = Environment.UserName,
            Details = $"Generated NACHA file for payroll batch {batch.BatchId}. Employees: {depositedEmployees}, Amount: {totalDepositAmount:C}."
        }, cancellationToken);

        // GeneratedAt is a fresh timestamp and can differ slightly from the NachaGeneratedAt value
        // saved on the batch.
        return new NachaGenerationResult
        {
            PayrollBatchId = payrollBatchId,
            FilePath = filePath,
            EmployeeCount = depositedEmployees,
            TotalAmount = totalDepositAmount,
            GeneratedAt = DateTime.UtcNow
        };
    }

    public async Task<NachaFileSummary> ReadSummaryAsync(string filePath, CancellationToken cancellationToken = default)
    {
        // A missing file gives an empty summary instead of an exception.
        if (!File.Exists(filePath))
        {
            return new NachaFileSummary();
        }

        var lines = await File.ReadAllLinesAsync(filePath, cancellationToken);
        // Only full 94-character lines starting with '6' are taken as entries. EmployeeCount is
        // therefore the number of entry lines, so an employee paid into two accounts counts twice.
        var entryLines = lines.Where(x => x.Length == 94 && x.StartsWith('6')).ToList();
        // The amount is the ten-digit field at offset 29, in cents; an unparseable field counts as
        // zero.
        var sum = entryLines.Sum(x => ParseIntSafe(x.Substring(29, 10)));
        return new NachaFileSummary
        {
            EmployeeCount = entryLines.Count,
            TotalAmount = sum / 100m,
            RecordCount = lines.Length
        };
    }

    public async Task MarkBatchSentAsync(Guid companyId, Guid payrollBatchId, string filePath, CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);
        var batch = await dbContext.PayrollBatches.FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);
        // An unknown batch id is ignored silently and no audit entry is written.
        if (batch != null)
        {
            batch.NachaFilePath = filePath;
            batch.NachaSentAt = DateTime.UtcNow;
            await dbContext.SaveChangesAsync(cancellationToken);

            await _companyService.AddAuditLogAsync(new CompanyAuditLog
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                Action = "NachaFileUploaded",
                ChangedBy = Environment.UserName,
                Details = $"Marked NACHA file sent for batch {payrollBatchId}."
            }, cancellationToken);
        }
    }

    private static IEnumerable<(DirectDepositAccount Account, int Amount)> AllocateAmounts(decimal netPay, IReadOnlyList<DirectDepositAccount> accounts)
    {
        var allocated = new List<(DirectDepositAccount Account, int Amount)>();
        // Net pay is converted to whole cents, rounding half away from zero, so 1234.565 becomes
        // 123457.
        var remainingCents = (int)Math.Round(netPay * 100m, MidpointRounding.AwayFromZero);

        // Fixed amounts are taken first and capped at what remains. For example, with net pay
        // 1000.00 and a fixed 200.00 account, 20000 cents are allocated and 80000 remain.
        foreach (var fixedAccount in accounts.Where(x => x.DepositType == DepositAllocationType.FixedAmount))
        {
            var amount = Math.Min(remainingCents, (int)Math.Round(fixedAccount.DepositValue * 100m, MidpointRounding.AwayFromZero));
            allocated.Add((fixedAccount, Math.Max(0, amount)));
            remainingCents -= Math.Max(0, amount);
        }

        // Percentages apply to what is left after the fixed amounts, not to net pay. Continuing
        // the example, 25% of 80000 gives 20000, leaving 60000.
        foreach (var percentageAccount in accounts.Where(x => x.DepositType == DepositAllocationType.Percentage))
        {
            var amount = (int)Math.Round(remainingCents * percentageAccount.DepositValue / 100m, MidpointRounding.AwayFromZero);
            amount = Math.Min(remainingCents, Math.Max(0, amount));
            allocated.Add((percentageAccount, amount));
            remainingCents -= amount;
        }

        // The leftover goes to the last Remainder account, or to the last approved account if none
        // exists. That account can then appear in the result a second time alongside its fixed or
        // percentage share.
        var remainder = accounts.LastOrDefault(x => x.DepositType == DepositAllocationType.Remainder) ?? accounts.LastOrDefault();
        if (remainder != null && remainingCents > 0)
        {
            allocated.Add((remainder, remainingCents));
        }

        return allocated;
    }

    private static string BuildFileHeader(Company company, DateTime payDate)
    {
        var immediateDestination = PadNumbers(company.OriginatingDFI, 9);
        var immediateOrigin = PadNumbers(company.CompanyIdentification ?? company.EIN, 10);
        // The company name is upper-cased and cut or space-padded to the 23-character field.
        var destinationName = Pad((company.LegalName ?? company.Name).ToUpperInvariant(), 23);

        // The fields are positional and concatenated without separators: record type 1, priority
        // 01, routing and origin, creation date and time, file id modifier, record size 094,
        // blocking factor 10 and format code 1.
        var fields = new[]
        {
            "1",
            "01",
            " " + immediateDestination,
            immediateOrigin,
            DateTime.Now.ToString("yyMMdd"),
            DateTime.Now.ToString("HHmm"),
            "A",
            "094",
            "10",
            "1",
            destinationName,
            Pad("zendeDex", 23),
            Pad("IQUICKPAYROLL", 8)
        };

        return Pad(string.Concat(fields), 94);
    }

    private static string BuildFileControl(IReadOnlyList<string> linesBeforeControl)
    {
        var batchCount = linesBeforeControl.Count(x => x.StartsWith('5'));
        // Blocks are ten lines each and the +1 includes this control record. For example, 7 lines
        // before it give 8 lines, which is 1 block.
        var blockCount = (int)Math.Ceiling((linesBeforeControl.Count + 1) / 10m);
        var entryLines = linesBeforeControl.Where(x => x.StartsWith('6')).ToList();
        var entryCount = entryLines.Count;

        long debitTraceTotal = 0, creditTraceTotal = 0, totalAmount = 0;

        foreach (var entryLine in entryLines)
        {
            // The eight characters at offset 3 of each entry are summed, and only the low ten
            // digits are written into the control record.
            debitTraceTotal += ParseLongSafe(entryLine.Substring(3, 8));
            var amount = ParseLongSafe(entryLine.Substring(29, 10));
            totalAmount += amount;
        }

        var fields = new[]
        {
            "9",
            batchCount.ToString("000000"),
            blockCount.ToString("000000"),
            entryCount.ToString("00000000"),
            (debitTraceTotal % 10000000000).ToString("0000000000"),
            creditTraceTotal.ToString("000000000000"),
            totalAmount.ToString("000000000000"),
            Pad(string.Empty, 39)
        };

        return Pad(string.Concat(fields), 94);
    }

    private static void ApplyBlockPadding(List<string> lines)
    {
        // Filler lines of all 9s are added until the line count is a multiple of ten. For example,
        // 13 lines get 7 fillers to make 20.
        while (lines.Count % 10 != 0)
        {
            lines.Add(new string('9', 94));
        }
    }

    private static int ParseIntSafe(string value) => int.TryParse(value, out var parsed) ? parsed : 0;

    private static long ParseLongSafe(string value) => long.TryParse(value, out var parsed) ? parsed : 0L;

    /// <summary>
    /// Null becomes empty, then the value is space-padded on the right and truncated, so the result
    /// is always exactly width characters.
    /// </summary>
    private static string Pad(string value, int width) => (value ?? string.Empty).PadRight(width)[..width];

    /// <summary>
    /// Each character that is invalid in a file name on the current platform is replaced with '_'
    /// so the company name can be used as a folder name.
    /// </summary>
    private static string Sanitize(string value)
    {
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            value = value.Replace(invalid, '_');
        }
        return value;
    }
}
