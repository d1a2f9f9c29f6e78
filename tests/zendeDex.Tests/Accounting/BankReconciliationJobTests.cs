using zendeDex.Database;
using zendeDex.Models.Banking;
using zendeDex.Models.Income;
using zendeDex.Services.Banking;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Accounting;

[Collection("Home")]
public class BankReconciliationJobTests : TempHome
{
    private readonly Guid _companyId = Guid.NewGuid();
    private readonly CompanyDbContextFactory _factory = new();

    private async Task<Guid> ImportAsync(BankReconciliationService service, string csv)
    {
        var rows = await service.ParseCsvPreviewAsync(csv, new BankImportColumnMapping());
        return await service.ImportStatementAsync(_companyId, new BankStatementImportRequest
        {
            StatementName = "March",
            PeriodStart = DateTime.Today.AddDays(-10),
            PeriodEnd = DateTime.Today,
            BeginningBalance = 1000m,
            EndingBalance = 1450m,
            Transactions = rows
        });
    }

    [Fact]
    public async Task A_csv_statement_auto_matches_the_ledger_and_finalizes_into_history()
    {
        var service = new BankReconciliationService(_factory);
        await new IncomeAggregationService(_factory).AddManualIncomeAsync(_companyId, new IncomeTransaction { TransactionDate = DateTime.Today.AddDays(-1), Amount = 500m, Description = "Card batch deposit" });
        var day = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
        var statementId = await ImportAsync(service, $"Date,Description,Amount,Type\n{day},Card batch deposit,500.00,Credit\n{day},Monthly fee,50.00,Debit\n");

        await service.AutoMatchAsync(_companyId, statementId, "Tester", new BankMatchingThresholds());
        var workspace = await service.GetWorkspaceAsync(_companyId, statementId, new BankMatchingThresholds());

        Assert.Equal(BankTransactionReviewStatus.Matched, workspace.BankTransactions.Single(x => x.Amount == 500m).ReviewStatus);
        Assert.Equal(-50m, workspace.BankTransactions.Single(x => x.Description == "Monthly fee").Amount);
        var recordId = await service.FinalizeReconciliationAsync(_companyId, statementId);
        Assert.Equal(recordId, (await service.GetHistoryAsync(_companyId)).Single().ReconciliationId);
        Assert.NotNull(await service.GetDetailForRecordAsync(_companyId, recordId));
    }

    [Fact]
    public async Task Ignored_checks_and_duplicates_leave_the_unmatched_list()
    {
        var service = new BankReconciliationService(_factory);
        var day = DateTime.Today.ToString("yyyy-MM-dd");
        var statementId = await ImportAsync(service, $"Date,Description,Amount,Type\n{day},Check 1001,200.00,Check\n{day},Transfer,40.00,Credit\n{day},Transfer,40.00,Credit\n");
        var duplicate = (await service.GetWorkspaceAsync(_companyId, statementId)).BankTransactions.First(x => x.Description == "Transfer");

        await service.ApplyExceptionActionAsync(_companyId, duplicate.Id, BankExceptionActionType.IgnoreDuplicate);
        Assert.Equal(1, await service.ApplyBulkActionAsync(_companyId, statementId, BankBulkActionType.IgnoreChecks));

        var left = Assert.Single((await service.GetWorkspaceAsync(_companyId, statementId)).UnmatchedBankTransactions);
        Assert.Equal("Transfer", left.Description);
        Assert.NotEqual(duplicate.Id, left.Id);
    }

    [Fact]
    public async Task Marking_a_line_reviewed_and_ignoring_the_unmatched_lines_in_bulk_change_the_lines()
    {
        var service = new BankReconciliationService(_factory);
        var day = DateTime.Today.ToString("yyyy-MM-dd");
        var statementId = await ImportAsync(service, $"Date,Description,Amount,Type\n{day},Deposit,500.00,Credit\n{day},Fee,12.00,Debit\n");
        var deposit = (await service.GetWorkspaceAsync(_companyId, statementId)).BankTransactions.Single(x => x.Amount == 500m);

        Assert.True(await service.ApplyExceptionActionAsync(_companyId, deposit.Id, BankExceptionActionType.MarkAsReviewed, "Accountant"));
        Assert.Equal(1, await service.ApplyBulkActionAsync(_companyId, statementId, BankBulkActionType.IgnoreUnmatchedBank, actorRole: "Accountant"));

        var workspace = await service.GetWorkspaceAsync(_companyId, statementId);
        Assert.Equal(BankTransactionReviewStatus.Cleared, workspace.BankTransactions.Single(x => x.Id == deposit.Id).ReviewStatus);
        Assert.Empty(workspace.UnmatchedBankTransactions);
    }

    [Theory]
    [InlineData("Client", false)]
    [InlineData("Accountant", true)]
    public async Task High_confidence_bulk_matching_needs_a_management_role(string role, bool allowed)
    {
        var service = new BankReconciliationService(_factory);
        var statementId = await ImportAsync(service, "Date,Description,Amount\n" + DateTime.Today.ToString("yyyy-MM-dd") + ",Deposit,10.00\n");

        var run = () => service.ApplyBulkActionAsync(_companyId, statementId, BankBulkActionType.ApplyHighConfidenceMatches, new BankMatchingThresholds(), role);

        if (allowed) Assert.Equal(0, await run());
        else await Assert.ThrowsAsync<UnauthorizedAccessException>(run);
    }

    [Theory]
    [InlineData("Client", false)]
    [InlineData("Accountant", true)]
    public async Task Saving_syncing_and_deleting_a_feed_connection_need_a_management_role(string role, bool allowed)
    {
        var service = new BankReconciliationService(_factory);
        var connection = await service.SaveConnectionSettingsAsync(_companyId, "Local Bank", "Operating", "ACC-1", "", "", isActive: true);
        var request = new BankStatementImportRequest { StatementName = "Feed", PeriodStart = DateTime.Today, PeriodEnd = DateTime.Today, Transactions = [] };

        Func<Task>[] jobs =
        [
            () => service.SaveFeedConnectionAsync(_companyId, "Local Bank", "Payroll", "ACC-2", actorRole: role),
            () => service.RunFeedSyncFromTransactionsAsync(_companyId, connection.Id, request, role),
            () => service.DeleteFeedConnectionAsync(_companyId, connection.Id, role)
        ];

        foreach (var job in jobs)
            if (allowed) await job();
            else await Assert.ThrowsAsync<UnauthorizedAccessException>(job);
    }

    [Fact]
    public async Task Saved_threshold_profiles_are_listed_read_back_and_cloned()
    {
        var service = new BankReconciliationService(_factory);
        await service.SaveThresholdsAsync(_companyId, new BankMatchingThresholds { HighConfidencePercent = 95m, MediumConfidencePercent = 99m }, " Strict ");

        Assert.True(await service.DuplicateThresholdProfileAsync(_companyId, "Strict", "Strict copy"));
        Assert.Equal(new[] { "Default", "Strict", "Strict copy" }, await service.GetThresholdProfileKeysAsync(_companyId));
        var copy = await service.GetThresholdsAsync(_companyId, "Strict copy");
        Assert.Equal((95m, 95m), (copy.HighConfidencePercent, copy.MediumConfidencePercent));
        Assert.False(await service.DeleteThresholdProfileAsync(_companyId, "default"));
    }
}
