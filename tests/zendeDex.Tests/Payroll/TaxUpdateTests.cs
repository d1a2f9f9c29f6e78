using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Database;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Settings;

namespace zendeDex.Tests.Payroll;

[Collection("Home")]
public class TaxUpdateTests : TempHome
{
    [Fact]
    public async Task A_newer_cdn_bundle_is_downloaded_applied_and_rolled_back_from_the_update_window()
    {
        typeof(MainThread).GetMethod("SetCustomImplementation", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)!
            .Invoke(null, [new Func<bool>(() => true), new Action<Action>(action => action())]);
        var options = new DbContextOptionsBuilder<AppDbContext>().UseSqlite(DatabasePathHelper.GetSqliteConnectionString()).Options;
        using (var db = new AppDbContext(options))
            db.Database.EnsureCreated();
        var sync = new TaxSyncService(new AppDbContextFactory(options));
        var reader = new TaxTableReader(sync);
        // The CDN publishes the bundled 2026 federal and NC tables, first as 2026.1, then 2026.2 with a new NC rate.
        var published = Directory.CreateDirectory(Path.Combine(Home, "cdn")).FullName;
        foreach (var name in new[] { "Federal_2026.json", "NC_2026.json" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "TaxData", name), Path.Combine(published, name));

        await using (var cdn = zendeDex.TaxBundleCdn.TaxBundleCdn.Create(5190, published, "2026.1"))
        {
            await cdn.StartAsync();
            var vm = new TaxUpdateViewModel(new TaxBundleService(sync), () => { });
            await Until(() => vm.StatusMessage.StartsWith("A newer tax bundle"), () => vm.StatusMessage);
            vm.DownloadUpdateCommand.Execute(null);
            await Until(() => vm.IsUpdateReady, () => vm.StatusMessage);
            vm.ApplyUpdateCommand.Execute(null);
            await Until(() => vm.CurrentVersion == "2026.1", () => vm.StatusMessage);
            Assert.Equal(0.0399m, (await reader.GetStateIncomeTaxConfigAsync("NC", 2026))!.FlatRate);
        }

        var nc = Path.Combine(published, "NC_2026.json");
        File.WriteAllText(nc, File.ReadAllText(nc).Replace("\"flat_rate\": 0.0399", "\"flat_rate\": 0.0425"));
        await using (var cdn = zendeDex.TaxBundleCdn.TaxBundleCdn.Create(5190, published, "2026.2"))
        {
            await cdn.StartAsync();
            var vm = new TaxUpdateViewModel(new TaxBundleService(sync), () => { });
            await Until(() => vm.CdnVersion == "2026.2" && !vm.IsBusy, () => vm.StatusMessage);
            vm.DownloadUpdateCommand.Execute(null);
            await Until(() => vm.IsUpdateReady, () => vm.StatusMessage);
            vm.ApplyUpdateCommand.Execute(null);
            await Until(() => vm.CurrentVersion == "2026.2", () => vm.StatusMessage);
            Assert.Equal(0.0425m, (await reader.GetStateIncomeTaxConfigAsync("NC", 2026))!.FlatRate);

            vm.RollbackCommand.Execute(null);
            await Until(() => vm.CurrentVersion == "2026.1", () => vm.StatusMessage);
            Assert.Equal(0.0399m, (await reader.GetStateIncomeTaxConfigAsync("NC", 2026))!.FlatRate);
        }
    }

    private static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(25);
        Assert.True(condition(), status());
    }
}
