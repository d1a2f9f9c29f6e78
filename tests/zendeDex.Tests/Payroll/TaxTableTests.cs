using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Tax;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Payroll;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

[Collection("Home")]
public class TaxTableTests : TempHome
{
    /// <summary>
    /// A fresh app database under the test home. Its schema is created before the sync service uses
    /// it.
    /// </summary>
    private static TaxSyncService NewTaxSync()
    {
        var options = new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(DatabasePathHelper.GetSqliteConnectionString())
            .Options;
        // The context is only used to create the schema and is disposed immediately.
        using (var db = new AppDbContext(options))
            db.Database.EnsureCreated();
        return new TaxSyncService(new AppDbContextFactory(options));
    }

    [Fact]
    public async Task Bundled_tables_sync_and_give_pub_15t_withholding()
    {
        var sync = NewTaxSync();
        // The federal 2026 table ships with the app, so syncing needs no download.
        Assert.True(sync.HasBundledTaxDataFile("FEDERAL", 2026));
        await sync.SyncFederalAsync(2026);
        await sync.SyncStateAsync("NC", 2026);
        var reader = new TaxTableReader(sync);

        var fed = await reader.GetFederalConfigAsync(2026);
        Assert.Equal(184_500m, fed.SocialSecurityWageBase);
        // Single, biweekly 2,000: (52,000 - 16,100) taxed 10% to 12,400 then 12% = 4,060 a year.
        var setup = new EmployeeTaxSetup { FilingStatus = "Single", FederalW4Version = "2020OrLater" };
        Assert.Equal(156.15m, FederalWithholdingEngine.CalculatePerPayPeriodWithholding(2000m, fed, setup, 26, 0m, 0));

        var nc = await reader.GetStateIncomeTaxConfigAsync("NC", 2026);
        // (52,000 - 12,750) x 3.99% / 26.
        Assert.Equal(60.23m, StateWithholdingEngine.CalculatePerPayPeriodWithholding(nc!, 2000m, "Single", 26, 0m, 0));
        // SC has no bundled table: reading finds nothing, and syncing throws.
        Assert.Null(await reader.GetStateIncomeTaxConfigAsync("SC", 2026));
        await Assert.ThrowsAsync<FileNotFoundException>(() => sync.SyncStateAsync("SC", 2026));
    }

    public static TheoryData<string, string, bool, decimal, decimal, decimal> W4Cases => new()
    {
        // status, W-4 version, Step 2 box, allowances, dependents, expected per biweekly check on 2,000 (4,000 married)
        { "Married filing jointly", "2020OrLater", false, 0m, 0m, 312.31m },
        { "Single", "2020OrLater", true, 0m, 0m, 270.19m },
        { "Single", "2020OrLater", false, 0m, 2000m, 79.23m },
        // Two 2019-or-earlier allowances equal the Worksheet 1A line 1g amount, so the tax matches.
        { "Single", "2019OrEarlier", false, 2m, 0m, 156.15m },
        { "Head of household", "2020OrLater", false, 0m, 0m, 114.92m },
    };

    [Theory]
    [MemberData(nameof(W4Cases))]
    public async Task Federal_withholding_follows_the_w4(string status, string version, bool step2, decimal allowances, decimal dependents, decimal expected)
    {
        var sync = NewTaxSync();
        await sync.SyncFederalAsync(2026);
        var fed = await new TaxTableReader(sync).GetFederalConfigAsync(2026);
        var setup = new EmployeeTaxSetup
        {
            FilingStatus = status,
            FederalW4Version = version,
            MultipleJobsCheckbox = step2,
            FederalWithholdingAllowances = allowances,
            DependentsAmount = dependents
        };
        // Married rows get 4,000 wages, matching the expected column.
        var wages = status.StartsWith("Married") ? 4000m : 2000m;

        Assert.Equal(expected, FederalWithholdingEngine.CalculatePerPayPeriodWithholding(wages, fed, setup, 26, 0m, 0));
        // An exempt setup withholds nothing, whatever the wages.
        Assert.Equal(0m, FederalWithholdingEngine.CalculatePerPayPeriodWithholding(wages, fed, new EmployeeTaxSetup { Exempt = true }, 26, 0m, 0));
    }

    [Fact]
    public async Task Bundle_with_a_wrong_hash_is_refused()
    {
        var service = new TaxBundleService(NewTaxSync());
        var json = await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "Resources", "TaxData", "NC_2026.json"));
        var bundle = new TaxBundle
        {
            Version = "2026.1",
            Files = { ["NC_2026.json"] = System.Text.Json.JsonDocument.Parse(json).RootElement.Clone() }
        };
        // The hash covers the files as added, so a correct hash validates.
        bundle.Sha256 = TaxBundleService.ComputeSha256(bundle.Files);
        Assert.True(await service.ValidateBundleAsync(bundle));

        // 64 hex characters is a SHA-256 digest's length, so the only failure is the mismatch.
        bundle.Sha256 = new string('0', 64);
        Assert.False(await service.ValidateBundleAsync(bundle));
        // Applying checks the hash again; it does not depend on ValidateBundleAsync being called
        // first.
        await Assert.ThrowsAsync<InvalidDataException>(() => service.ApplyBundleAsync(bundle));
    }
}
