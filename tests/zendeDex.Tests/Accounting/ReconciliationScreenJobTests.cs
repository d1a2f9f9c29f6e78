using zendeDex.Database;
using zendeDex.Models.Banking;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services.Banking;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;
using zendeDex.Tests.Reports;
using zendeDex.ViewModels.Banking;
using zendeDex.Views.Maui.Modules.Reports;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Accounting;

/// <summary>The bank reconciliation card of the report center, opened from the reports hub and driven through its buttons.</summary>
[Collection("Home")]
public class ReconciliationScreenJobTests : TempHome
{
    [Fact]
    public async Task A_statement_is_matched_by_hand_its_fee_exception_exported_and_reclassified_then_finalized_and_exported_from_history()
    {
        using var world = await HubWorld.OpenAsync();
        var companyId = world.Company.Id;
        var factory = new CompanyDbContextFactory();
        await new IncomeAggregationService(factory).AddManualIncomeAsync(companyId, new IncomeTransaction { TransactionDate = DateTime.Today.AddDays(-2), Amount = 500m, Description = "Card batch deposit" });
        await new ExpenseLedgerService(factory).AddEntryAsync(companyId,
            new ExpenseEntry { ExpenseDate = DateTime.Today.AddDays(-6), Vendor = "Office Depot", Category = "Supplies", Amount = 75m, PaymentMethod = "Card", StoreLocation = "Main" });
        var screen = await world.GenerateCardAsync<BankReconciliationViewModel>("bank-reconciliation");
        var view = new BankReconciliationModuleView { BindingContext = screen };
        var service = new BankReconciliationService(factory);
        // Upload CSV's file picker has no window here and cancels; the rows it would preview come from the same parser.
        Press(view, screen.LoadCsvCommand);
        string Day(int back) => DateTime.Today.AddDays(-back).ToString("yyyy-MM-dd");
        foreach (var row in await service.ParseCsvPreviewAsync(
            $"Date,Description,Amount\n{Day(2)},Card batch deposit,500.00\n{Day(0)},POS 4471 ODP,-75.00\n{Day(0)},Monthly service fee,-12.00\n", new BankImportColumnMapping()))
            screen.ImportPreview.Add(row);
        (screen.BeginningBalance, screen.EndingBalance) = (0m, 413m);

        Press(view, screen.ImportStatementCommand);
        await Until(() => screen.BankTransactions.Count == 3, () => screen.StatusMessage);
        Press(view, screen.AutoMatchCommand);
        await Until(() => screen.StatusMessage == "Auto-match completed.", () => screen.StatusMessage);
        screen.SelectedBulkAction = BankBulkActionType.ApplyHighConfidenceMatches;
        Press(view, screen.ApplyBulkActionCommand);
        await Until(() => screen.StatusMessage.StartsWith("Bulk action 'ApplyHighConfidenceMatches' applied to "), () => screen.StatusMessage);

        screen.SelectedBankTransaction = screen.BankTransactions.Single(t => t.Amount == -75m);
        screen.SelectedLedgerTransaction = screen.LedgerTransactions.Single(t => Math.Abs(t.Amount) == 75m);
        Press(view, screen.MatchSelectedCommand);
        await Until(() => screen.StatusMessage == "Manual match applied and marked as cleared.", () => screen.StatusMessage);
        Assert.Equal(BankTransactionReviewStatus.Cleared, screen.BankTransactions.Single(t => t.Amount == -75m).ReviewStatus);
        screen.SelectedBankTransaction = screen.BankTransactions.Single(t => t.Amount == 500m);
        screen.SelectedStatusUpdate = BankTransactionReviewStatus.Cleared;
        Press(view, screen.UpdateStatusCommand);
        await Until(() => screen.StatusMessage == "Transaction marked as Cleared.", () => screen.StatusMessage);
        Assert.Equal(BankTransactionReviewStatus.Cleared, screen.BankTransactions.Single(t => t.Amount == 500m).ReviewStatus);

        var fee = screen.BankTransactions.Single(t => t.Amount == -12m);
        Press(view, screen.ExportExceptionsCsvCommand);
        await Until(() => screen.StatusMessage.StartsWith("Exception CSV exported: "), () => screen.StatusMessage);
        Assert.Contains(fee.Id.ToString(), await File.ReadAllTextAsync(screen.StatusMessage["Exception CSV exported: ".Length..]));
        Press(view, screen.ExportExceptionsPdfCommand);
        await Until(() => screen.StatusMessage.StartsWith("Exception PDF exported: "), () => screen.StatusMessage);
        screen.SelectedException = screen.Exceptions.First(e => e.BankTransactionId == fee.Id);
        screen.SelectedExceptionAction = BankExceptionActionType.ReclassifyFee;
        Press(view, screen.ApplyExceptionActionCommand);
        await Until(() => screen.StatusMessage == "Applied exception action 'ReclassifyFee'.", () => screen.StatusMessage);
        Assert.Equal(BankTransactionReviewStatus.ReconciledFee, screen.BankTransactions.Single(t => t.Id == fee.Id).ReviewStatus);
        Assert.Equal("Ready to Reconcile", screen.ReconciliationStatus);

        Press(view, screen.FinalizeCommand);
        await Until(() => screen.StatusMessage.StartsWith("Reconciliation saved"), () => screen.StatusMessage);
        Press(view, screen.OpenHistoryCommand);
        var history = Assert.IsType<ReconciliationHistoryViewModel>(screen.DetailOverlayViewModel);
        await Until(() => history.Records.Count == 1, () => history.StatusMessage);
        history.SelectedRecord = history.Records[0];
        history.ExportSelectedCommand.Execute(null);
        await Until(() => history.StatusMessage.StartsWith("PDF exported: "), () => history.StatusMessage);
        Assert.True(File.Exists(history.StatusMessage["PDF exported: ".Length..]));
        history.OpenSelectedCommand.Execute(null);
        await Until(() => screen.DetailOverlayViewModel is BankReconciliationDetailViewModel, () => screen.StatusMessage);
        var files = await HubWorld.ExportAllAsync(screen.DetailOverlayViewModel!);
        Assert.Contains("Card batch deposit", await File.ReadAllTextAsync(files[0]));
    }

    private static void Press(BankReconciliationModuleView view, System.Windows.Input.ICommand command) =>
        ViewButtons.For(view, command).Command.Execute(null);

    [Fact]
    public async Task A_threshold_profile_is_created_from_the_screen_and_cloned_with_its_values()
    {
        using var world = await HubWorld.OpenAsync();
        var screen = await world.GenerateCardAsync<BankReconciliationViewModel>("bank-reconciliation");
        var view = new BankReconciliationModuleView { BindingContext = screen };
        await Until(() => screen.ThresholdProfiles.Contains("Default"), () => screen.StatusMessage);

        screen.HighConfidenceThreshold = 97m;
        screen.NewThresholdProfileKey = "Strict";
        Press(view, screen.CreateThresholdProfileCommand);
        await Until(() => screen.StatusMessage == "Threshold profile 'Strict' created.", () => screen.StatusMessage);
        screen.NewThresholdProfileKey = "Strict copy";
        Press(view, screen.DuplicateThresholdProfileCommand);
        await Until(() => screen.StatusMessage == "Threshold profile cloned to 'Strict copy'.", () => screen.StatusMessage);

        Assert.Equal(["Default", "Strict", "Strict copy"], screen.ThresholdProfiles);
        screen.SelectedThresholdProfileKey = "Default";
        await Until(() => screen.HighConfidenceThreshold != 97m, () => screen.StatusMessage);
        screen.SelectedThresholdProfileKey = "Strict copy";
        await Until(() => screen.HighConfidenceThreshold == 97m, () => screen.StatusMessage);

        screen.HighConfidenceThreshold = 96m;
        Press(view, screen.SaveThresholdProfileCommand);
        await Until(() => screen.StatusMessage == "Threshold profile 'Strict copy' saved.", () => screen.StatusMessage);
        screen.SelectedThresholdProfileKey = "Strict";
        await Until(() => screen.HighConfidenceThreshold == 97m, () => screen.StatusMessage);
        var previousDialog = zendeDex.Services.Ui.UiServiceLocator.Dialog;
        zendeDex.Services.Ui.UiServiceLocator.Dialog = new zendeDex.Tests.Payroll.YesDialog();
        try
        {
            Press(view, screen.DeleteThresholdProfileCommand);
            await Until(() => screen.StatusMessage == "Threshold profile deleted.", () => screen.StatusMessage);
        }
        finally
        {
            zendeDex.Services.Ui.UiServiceLocator.Dialog = previousDialog;
        }
        Assert.Equal(["Default", "Strict copy"], screen.ThresholdProfiles);
        screen.SelectedThresholdProfileKey = "Strict copy";
        await Until(() => screen.HighConfidenceThreshold == 96m, () => screen.StatusMessage);
    }

    [Fact]
    public async Task A_feed_connection_saved_on_the_screen_syncs_the_providers_statement_into_the_workspace()
    {
        var statement = Path.Combine(Home, "feed.csv");
        var day = DateTime.Today.ToString("yyyy-MM-dd");
        await File.WriteAllTextAsync(statement, $"Date,Description,Amount,Type\n{day},Card batch deposit,500.00,Credit\n{day},Monthly fee,12.00,Debit\n");
        var port = Loopback.FreePort();
        await using var provider = zendeDex.BankFeedServer.BankFeedServer.Create(port, "feed-secret", statement);
        await provider.StartAsync();
        using var world = await HubWorld.OpenAsync();
        var screen = await world.GenerateCardAsync<BankReconciliationViewModel>("bank-reconciliation");
        var view = new BankReconciliationModuleView { BindingContext = screen };

        (screen.SyncProviderName, screen.SyncAccountName, screen.SyncExternalAccountId) = ("Local Bank", "Operating", "ACC-1");
        (screen.SyncFeedEndpointUrl, screen.SyncApiToken) = ($"http://127.0.0.1:{port}/transactions", "feed-secret");
        Press(view, screen.SaveFeedConnectionCommand);
        await Until(() => screen.SyncStatusMessage.StartsWith("Bank feed connection saved"), () => screen.SyncStatusMessage);
        Press(view, screen.RunLiveFeedSyncCommand);
        await Until(() => screen.SyncStatusMessage.StartsWith("Live sync"), () => screen.SyncStatusMessage);

        Assert.Equal("Live sync completed with 2 transaction(s).", screen.SyncStatusMessage);
        await Until(() => screen.BankTransactions.Count == 2, () => screen.StatusMessage);
        Assert.Equal("Success", Assert.Single(screen.FeedSyncRuns).Status);

        // A previewed statement goes through the same connection.
        foreach (var row in await new BankReconciliationService(new CompanyDbContextFactory()).ParseCsvPreviewAsync($"Date,Description,Amount\n{day},Transfer in,40.00\n", new BankImportColumnMapping()))
            screen.ImportPreview.Add(row);
        Press(view, screen.RunFeedSyncFromPreviewCommand);
        await Until(() => screen.SyncStatusMessage.StartsWith("Feed sync"), () => screen.SyncStatusMessage);
        Assert.Equal("Feed sync completed with 1 transaction(s).", screen.SyncStatusMessage);
        Press(view, screen.DeleteFeedConnectionCommand);
        await Until(() => screen.SyncStatusMessage == "Bank feed connection deleted.", () => screen.SyncStatusMessage);
        Assert.Empty(screen.FeedConnections);
    }
}
