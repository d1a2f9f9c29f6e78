using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.ViewModels.Accounting;
using zendeDex.ViewModels.Reports;
using zendeDex.Tests.Company;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Reports;

/// <summary>Account mapping, payroll journal export and labor analytics, opened from the reports hub.</summary>
[Collection("Home")]
public class AccountingExportJobTests : TempHome
{
    [Fact]
    public async Task A_remapped_wage_account_reaches_every_journal_format_and_each_export_is_in_the_history()
    {
        using var world = await HubWorld.OpenAsync();
        // An approved run from yesterday gives the export a batch to select.
        await world.PostApprovedRunAsync(DateTime.Today.AddDays(-1));

        world.Hub.OpenAccountMappingWindowCommand.Execute(null);
        var mapping = await world.DialogAsync<AccountMappingViewModel>();
        // Mappings load after the dialog opens; editing before that would change nothing.
        await Until(() => mapping.Mappings.Count > 0, () => "no mappings");
        mapping.Mappings.Single(m => m.ComponentKey == "GrossWages").AccountName = "Salon Wages";
        mapping.SaveCommand.Execute(null);
        await Until(() => mapping.StatusMessage == "Account mappings saved.", () => mapping.StatusMessage);
        mapping.CloseCommand.Execute(null);

        world.Hub.OpenPayrollExportWindowCommand.Execute(null);
        var export = await world.DialogAsync<PayrollExportViewModel>();
        // Export needs both a selected batch and the five formats loaded.
        await Until(() => export.SelectedBatch is not null && export.Formats.Count == 5, () => export.StatusMessage);
        foreach (var format in export.Formats.ToList())
        {
            export.SelectedFormat = format;
            export.ExportCommand.Execute(null);
            // The wait is on the history entry for this format, because the status text would
            // still match the previous export.
            await Until(() => export.ExportHistory.Any(h => h.ExportFormat == format), () => export.StatusMessage);
            // The status reads "Exported to <path>"; the path is everything after that prefix.
            var path = export.StatusMessage["Exported to ".Length..];
            // For Xero only the account number 6000 is checked. The other formats must show the
            // number and the new name together.
            Assert.Contains(format == "Xero" ? "6000" : "6000 Salon Wages", await File.ReadAllTextAsync(path));
        }

        // Five distinct paths mean each format wrote its own file and none was overwritten.
        Assert.Equal(5, export.ExportHistory.Select(h => h.FilePath).Distinct().Count());
        Assert.All(export.ExportHistory, h => Assert.True(File.Exists(h.FilePath)));
    }

    [Fact]
    public async Task A_run_the_program_finalized_is_listed_for_the_journal_export()
    {
        using var world = await HubWorld.OpenAsync();
        // The tax tables the start loads, which finalizing checks the run against.
        await zendeDex.Bootstrap.TaxTableBootstrap.EnsureBundledTaxTablesAsync(world.Services.GetRequiredService<ITaxSyncService>());
        // Pays for 29 Nov to 12 Dec 2026. Net 923.50 = 1,000.00 gross − 62.00 social security −
        // 14.50 Medicare.
        var payDate = new DateTime(2026, 12, 18);
        var employee = new Employee { Id = Guid.NewGuid(), CompanyId = world.Company.Id, FullName = "Pat Lee", Status = EmployeeStatus.Active, IsActive = true, HireDate = payDate.AddYears(-1) };
        await world.Services.GetRequiredService<IEmployeeService>().AddAsync(world.Company.Id, employee);
        var batches = world.Services.GetRequiredService<IPayrollBatchService>();
        var draft = await batches.SaveDraftAsync(world.Company.Id, new PayrollBatch { BatchId = Guid.NewGuid(), PayDate = payDate, PayPeriodStart = new DateTime(2026, 11, 29), PayPeriodEnd = new DateTime(2026, 12, 12) });
        // requireApproval: false finalizes without an approval step, so the batch is listed
        // without one.
        await batches.FinalizeBatchAsync(world.Company.Id, draft, [new Paycheck
        {
            Id = Guid.NewGuid(), EmployeeId = employee.Id, PayrollBatchId = draft.BatchId, PayDate = payDate, PeriodStart = draft.PayPeriodStart, PeriodEnd = draft.PayPeriodEnd,
            HoursWorked = 80m, GrossPay = 1000m, SocialSecurityTax = 62m, MedicareTax = 14.5m, NetPay = 923.5m
        }], "tester", requireApproval: false);

        world.Hub.OpenPayrollExportWindowCommand.Execute(null);
        var export = await world.DialogAsync<PayrollExportViewModel>();
        await Until(() => export.Formats.Count == 5, () => export.StatusMessage);
        // The finalized run is the batch selected by default.
        Assert.Equal(draft.BatchId, export.SelectedBatch?.BatchId);
    }

    [Fact]
    public async Task A_saved_journal_column_preset_is_applied_and_deleted_but_a_system_preset_stays()
    {
        using var world = await HubWorld.OpenAsync();
        world.Hub.OpenPayrollExportWindowCommand.Execute(null);
        var export = await world.DialogAsync<PayrollExportViewModel>();
        // The three presets present at start are system presets; "HR Safe" is one of them.
        await Until(() => export.Presets.Count == 3, () => export.StatusMessage);

        export.ColumnOptions.Single(c => c.Name == "StoreId").IsSelected = false;
        export.PresetNameInput = "Books";
        export.SavePresetCommand.Execute(null);
        await Until(() => export.StatusMessage == "Preset saved: Books", () => export.StatusMessage);
        // Selecting all columns first means StoreId being off afterwards can only come from
        // applying the saved preset.
        export.SelectAllColumnsCommand.Execute(null);
        export.ApplyPresetCommand.Execute(null);
        Assert.False(export.ColumnOptions.Single(c => c.Name == "StoreId").IsSelected);

        export.DeletePresetCommand.Execute(null);
        await Until(() => export.StatusMessage == "Preset deleted: Books", () => export.StatusMessage);
        export.SelectedPreset = export.Presets.Single(p => p.PresetName == "HR Safe");
        // A system preset cannot be deleted, and deleting Books brought the count back to three.
        Assert.False(export.DeletePresetCommand.CanExecute(null));
        Assert.Equal(3, export.Presets.Count);
    }

    [Fact]
    public async Task Labor_analytics_from_the_hub_switches_between_months_and_days_and_exports_its_snapshot_as_json()
    {
        using var world = await HubWorld.OpenAsync();
        // Runs three months ago and three days ago. The default range holds only the recent
        // 1,000.00, and the 12-month range holds both, making 2,000.00.
        var (older, recent) = (DateTime.Today.AddMonths(-3), DateTime.Today.AddDays(-3));
        await world.PostApprovedRunAsync(older);
        await world.PostApprovedRunAsync(recent);
        world.Hub.ShowLaborCostAnalyticsCommand.Execute(null);
        var labor = Assert.IsType<LaborCostAnalyticsDashboardViewModel>(world.Hub.CurrentReport);
        await Until(() => labor.WagesCost == 1000m, () => labor.StatusMessage);

        labor.Last12MonthsCommand.Execute(null);
        await Until(() => labor.WagesCost == 2000m, () => labor.StatusMessage);
        // One bucket per month labelled yyyy-MM, older first, each with one run's 1,000.00.
        Assert.Equal([older.ToString("yyyy-MM"), recent.ToString("yyyy-MM")], labor.Trend.Select(t => t.BucketLabel));
        Assert.All(labor.Trend, t => Assert.Equal(1000m, t.Wages));
        labor.Last30DaysCommand.Execute(null);
        await Until(() => labor.WagesCost == 1000m, () => labor.StatusMessage);

        labor.ExportJsonCommand.Execute(null);
        await Until(() => labor.StatusMessage.StartsWith("Exported to"), () => labor.StatusMessage);
        // The path follows the "Exported to " prefix of the status text.
        using var json = System.Text.Json.JsonDocument.Parse(await File.ReadAllTextAsync(labor.StatusMessage["Exported to ".Length..]));
        Assert.Equal(System.Text.Json.JsonValueKind.Object, json.RootElement.ValueKind);
        Assert.Contains("1000", json.RootElement.GetRawText());
    }
}
