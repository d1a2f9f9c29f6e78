using System.Text.Json.Nodes;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Services;
using zendeDex.Services.Recovery;
using zendeDex.Services.Versioning;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Settings;
using Cdn = zendeDex.TaxBundleCdn.TaxBundleCdn;

namespace zendeDex.Tests.Payroll;

/// <summary>The tax-table screens (main menu Tax updates, Settings → Tax update) driven as the window drives them.</summary>
[Collection("Home")]
public class TaxUpdateScreensTests : TempHome
{
    // Config/TaxBundleCdn.json: http://127.0.0.1:5190/tax-bundles/stable/tax-bundle.json
    private const int CdnPort = 5190;

    /// <summary>
    /// xUnit creates a class instance per test, so each test gets its own database factory.
    /// </summary>
    private readonly TaxSyncService _taxSync = new(TestDatabases.CreateAppFactory());

    public TaxUpdateScreensTests()
    {
        // No platform here: as the console host does, MAUI is given a main thread (every thread, run inline).
        InlineMainThread.Use();
    }

    /// <summary>
    /// Polls up to 500 × 20 ms, about 10 seconds.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 500 && !done(); i++)
            await Task.Delay(20);
        Assert.True(done());
    }

    /// <summary>
    /// CanExecute is asserted first so a disabled button fails the test rather than being run
    /// anyway.
    /// </summary>
    private static async Task RunAsync(ICommand command, Func<bool> done)
    {
        Assert.True(command.CanExecute(null));
        command.Execute(null);
        await Until(done);
    }

    private async Task<TaxSyncViewModel> OpenTaxSyncAsync()
    {
        var vm = new TaxSyncViewModel(_taxSync, new SettingsService(), new TaxBundleService(_taxSync));
        await SettleAsync(vm);
        return vm;
    }

    /// <summary>Waits until the screen's fire-and-forget refreshes are done: nothing has changed for a quarter second.</summary>
    private static async Task SettleAsync(TaxSyncViewModel vm)
    {
        var last = DateTime.UtcNow;
        void Touch(object? sender, EventArgs e) => last = DateTime.UtcNow;
        vm.AvailableYears.CollectionChanged += Touch;
        vm.VersionRows.CollectionChanged += Touch;
        vm.StateSourceRows.CollectionChanged += Touch;
        vm.PropertyChanged += Touch;
        try
        {
            // Requiring more than one state row keeps an initial quiet moment before the first
            // load from counting as settled.
            await Until(() => DateTime.UtcNow - last > TimeSpan.FromMilliseconds(250) && vm.StateSourceRows.Count > 1);
        }
        finally
        {
            // Handlers are removed so the view model keeps no reference to this closure.
            vm.AvailableYears.CollectionChanged -= Touch;
            vm.VersionRows.CollectionChanged -= Touch;
            vm.StateSourceRows.CollectionChanged -= Touch;
            vm.PropertyChanged -= Touch;
        }
    }

    /// <summary>A folder of published tables: the bundled ones with NC's rate set to the given value.</summary>
    private string PublishTables(decimal ncRate)
    {
        // Every call writes to the same folder, overwriting, so a second call replaces the tables
        // a CDN started on it serves.
        var folder = Directory.CreateDirectory(Path.Combine(Home, "cdn-tables")).FullName;
        var source = Path.Combine(AppContext.BaseDirectory, "Resources", "TaxData");
        File.Copy(Path.Combine(source, "Federal_2026.json"), Path.Combine(folder, "Federal_2026.json"), overwrite: true);
        var nc = JsonNode.Parse(File.ReadAllText(Path.Combine(source, "NC_2026.json")))!;
        // Only flat_rate differs from the bundled table, so an import diff shows exactly that one
        // key.
        nc["flat_rate"] = ncRate;
        File.WriteAllText(Path.Combine(folder, "NC_2026.json"), nc.ToJsonString());
        return folder;
    }

    private async Task<decimal> InstalledNcRateAsync() =>
        JsonNode.Parse((await _taxSync.GetAsync("NC", 2026))!.JsonData)!["flat_rate"]!.GetValue<decimal>();

    [Theory]
    [InlineData("FEDERAL", 2026, "Synced FEDERAL for 2026.")]
    [InlineData("NC", 2025, "Synced NC for 2025.")]
    [InlineData("SC", 2026, "No tax table file SC_2026.json")]
    public async Task Sync_selected_copies_the_bundled_table_into_the_database(string state, int year, string status)
    {
        var vm = await OpenTaxSyncAsync();
        Assert.Equal("NC", vm.SelectedState);
        vm.SelectedState = state;
        // The refresh the state change starts is allowed to finish before the year is chosen.
        await SettleAsync(vm);
        vm.SelectedYear = year;

        await RunAsync(vm.SyncSelectedCommand, () => vm.HasStatusMessage && !vm.IsBusy);

        Assert.StartsWith(status, vm.StatusMessage);
        var row = await _taxSync.GetAsync(state, year);
        // The status is a success exactly when a row was stored; SC fails and stores nothing.
        Assert.Equal(vm.IsStatusSuccess, row is not null);
        if (row is not null)
        {
            Assert.Contains($"\"year\": {year}", vm.TaxTableJsonPreview);
            Assert.Equal("Installed", vm.VersionRows.Single(r => r.Year == year).InstallStatus);
        }
    }

    [Fact]
    public async Task A_bundle_from_the_cdn_is_downloaded_applied_and_rolled_back()
    {
        var tables = PublishTables(0.0349m);
        var version = "2026.2";
        // The port is the one the app's CDN config points to.
        var cdn = Cdn.Create(CdnPort, tables, version);
        await cdn.StartAsync();
        try
        {
            var closed = false;
            var vm = new TaxUpdateViewModel(new TaxBundleService(_taxSync), () => closed = true);
            await Until(() => vm.CdnVersion == "2026.2" && !vm.IsBusy);
            // A fresh home has no bundle applied.
            Assert.Equal("none", vm.CurrentVersion);

            // An error also ends the wait; the apply step's CanExecute check then fails if nothing
            // is ready.
            await RunAsync(vm.DownloadUpdateCommand, () => vm.IsUpdateReady || vm.IsStatusError);
            await RunAsync(vm.ApplyUpdateCommand, () => !vm.IsBusy && vm.IsStatusSuccess);
            Assert.Equal(("2026.2", "Applied bundle v2026.2."), (vm.CurrentVersion, vm.StatusMessage));
            Assert.Equal(0.0349m, await InstalledNcRateAsync());
            Assert.NotNull(await _taxSync.GetAsync("FEDERAL", 2026));

            // A later bundle replaces it; rollback brings back the tables and version it replaced.
            await cdn.StopAsync();
            await cdn.DisposeAsync();
            PublishTables(0.0299m);
            cdn = Cdn.Create(CdnPort, tables, "2026.3");
            await cdn.StartAsync();
            await RunAsync(vm.DownloadUpdateCommand, () => vm.IsUpdateReady || vm.IsStatusError);
            await RunAsync(vm.ApplyUpdateCommand, () => !vm.IsBusy && vm.CurrentVersion == "2026.3");
            Assert.Equal(0.0299m, await InstalledNcRateAsync());

            await RunAsync(vm.RollbackCommand, () => !vm.IsBusy && vm.HasStatusMessage);
            Assert.Equal(("2026.2", "Rollback complete. Current version: 2026.2."), (vm.CurrentVersion, vm.StatusMessage));
            Assert.Equal(0.0349m, await InstalledNcRateAsync());

            vm.CloseCommand.Execute(null);
            Assert.True(closed);
        }
        finally
        {
            await cdn.StopAsync();
            await cdn.DisposeAsync();
        }
    }

    [Fact]
    public async Task Managed_download_stages_the_feed_tables_and_sync_installs_them()
    {
        await using var cdn = Cdn.Create(CdnPort, PublishTables(0.0349m), "2026.2");
        await cdn.StartAsync();
        var vm = await OpenTaxSyncAsync();
        vm.SelectedYear = 2026;

        await RunAsync(vm.DownloadAndStageUpdatesCommand, () => vm.HasStatusMessage && !vm.IsBusy);
        Assert.True(vm.IsStatusSuccess, vm.StatusMessage);
        Assert.Equal("2026.2", vm.LastManagedBundleVersion);
        Assert.True(File.Exists(Path.Combine(TaxSyncService.GetManagedTaxDataDirectory(), "NC_2026.json")));

        // Sync takes the staged managed file ahead of the bundled one, hence the rate of 0.0349.
        await RunAsync(vm.SyncSelectedCommand, () => vm.HasStatusMessage && !vm.IsBusy);
        Assert.Equal("Synced NC for 2026.", vm.StatusMessage);
        Assert.Equal(0.0349m, await InstalledNcRateAsync());
    }

    [Theory]
    // preparer, reviewer, reviewer approved, apply allowed
    [InlineData("Pat", "Lee", true, true)]
    [InlineData("Pat", " pat", true, false)]
    [InlineData("Pat", "Lee", false, false)]
    [InlineData("Pat", "", true, false)]
    public async Task A_validated_json_import_needs_two_different_approvers_and_is_audited(string preparer, string reviewer, bool approved, bool allowed)
    {
        var settings = new SettingsService();
        var appSettings = await settings.LoadAsync();
        // Saved before the screen opens, which reads it on load.
        appSettings.RequireDualApprovalForTaxTableImport = true;
        await settings.SaveAsync(appSettings);
        var factory = TestDatabases.CreateAppFactory();
        // App.SnapshotService is static; it is set so the import can snapshot first, and cleared
        // in finally for later tests.
        App.SnapshotService = new SnapshotService(factory, new CompanyDbContextFactory(), settings, new RecoveryLogService(factory), new CompanyService(factory));
        try
        {
            // An installed NC 2026 table gives the import something to diff against.
            await _taxSync.SyncStateAsync("NC", 2026);
            var vm = await OpenTaxSyncAsync();
            Assert.True(vm.RequireDualApprovalForImport);
            vm.SelectedYear = 2026;
            var file = Path.Combine(PublishTables(0.0425m), "NC_2026.json");
            vm.ImportFilePath = file;
            await RunAsync(vm.ValidateImportCommand, () => vm.HasStatusMessage && !vm.IsBusy);
            Assert.True(vm.IsImportValidated, vm.ImportValidationSummary);
            // Carriage returns are removed so the check holds with either line ending.
            Assert.Contains("Changed keys (1): flat_rate", vm.ImportDiffPreview.Replace("\r", ""));

            vm.PreparedBy = preparer;
            vm.ReviewedBy = reviewer;
            vm.ReviewerApproved = approved;
            Assert.Equal(allowed, vm.ApplyValidatedImportCommand.CanExecute(null));
            if (!allowed)
                return;

            await RunAsync(vm.ApplyValidatedImportCommand, () => vm.HasStatusMessage && !vm.IsBusy);
            Assert.Equal("Validated import applied for NC 2026.", vm.StatusMessage);
            Assert.Equal(0.0425m, await InstalledNcRateAsync());
            var audit = Assert.Single(vm.AuditRows);
            Assert.Equal(("NC 2026", "Pat / Lee", "Required", "Verified"), (audit.StateYear, audit.PreparedReviewedBy, audit.DualApproval, audit.SignatureStatus));
            Assert.Contains(await App.SnapshotService.ListSnapshotsAsync(Guid.Empty), s => s.VersionTag == "Pre-TaxTableImport");
        }
        finally
        {
            App.SnapshotService = null;
        }
    }

    [Fact]
    public async Task A_json_validated_for_one_year_is_not_applied_to_the_year_selected_after()
    {
        var settings = new SettingsService();
        var factory = TestDatabases.CreateAppFactory();
        App.SnapshotService = new SnapshotService(factory, new CompanyDbContextFactory(), settings, new RecoveryLogService(factory), new CompanyService(factory));
        try
        {
            await _taxSync.SyncStateAsync("NC", 2025);
            await _taxSync.SyncStateAsync("NC", 2026);
            var table2025 = (await _taxSync.GetAsync("NC", 2025))!.JsonData;
            var vm = await OpenTaxSyncAsync();
            vm.SelectedYear = 2026;
            vm.ImportFilePath = Path.Combine(PublishTables(0.0425m), "NC_2026.json");
            await RunAsync(vm.ValidateImportCommand, () => vm.HasStatusMessage && !vm.IsBusy);
            Assert.True(vm.IsImportValidated, vm.ImportValidationSummary);

            // Validation belongs to the year it was run for: changing the year disables apply.
            vm.SelectedYear = 2025;
            await SettleAsync(vm);
            Assert.False(vm.ApplyValidatedImportCommand.CanExecute(null));
            // Executing anyway must leave the 2025 table untouched.
            vm.ApplyValidatedImportCommand.Execute(null);
            await SettleAsync(vm);

            Assert.Equal(table2025, (await _taxSync.GetAsync("NC", 2025))!.JsonData);
        }
        finally
        {
            App.SnapshotService = null;
        }
    }
}
