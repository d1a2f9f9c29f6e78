using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Income;
using zendeDex.Services.AI;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.AI;

namespace zendeDex.Tests.AI;

[Collection("Home")]
public class PricingOptimizationTests : TempHome
{
    static PricingOptimizationTests() => InlineMainThread.Use();

    private static async Task WaitAsync(Func<bool> done)
    {
        for (var i = 0; i < 1500 && !done(); i++)
            await Task.Delay(20);
        Assert.True(done());
    }

    [Fact]
    public async Task What_if_on_a_recommendation_prices_the_scenario_and_applying_it_stores_the_override()
    {
        var companyId = Guid.NewGuid();
        var factory = new CompanyDbContextFactory();
        var income = new IncomeAggregationService(factory);
        foreach (var (day, amount) in new[] { (2, 40m), (9, 42m), (16, 45m), (23, 45m), (27, 48m) })
            await income.AddManualIncomeAsync(companyId, new IncomeTransaction
            {
                TransactionDate = new DateTime(2026, 3, day), Amount = amount, IncomeType = "Gel Manicure", Category = "Nails", Store = "Main"
            });

        var vm = new PricingOptimizationViewModel(companyId, "Acme Salon", new PricingOptimizationService(factory), new PricingOptimizationExportService(), () => { },
            new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));
        await WaitAsync(() => vm.StatusMessage.StartsWith("Updated"));

        var row = Assert.Single(vm.Recommendations);
        Assert.Equal("Gel Manicure", row.ItemName);
        Assert.Equal(44m, row.CurrentPrice);
        Assert.Same(row, vm.SelectedRecommendation);
        // 5 sales leave 65 in stock, so the stock rule caps the price at +3%; the impacts follow it.
        Assert.Equal(45.32m, row.RecommendedPrice);
        Assert.Equal(Math.Round((45.32m - row.EffectiveUnitCost) / 45.32m * 100m - (44m - row.EffectiveUnitCost) / 44m * 100m, 2), row.ExpectedMarginImpactPercent);
        Assert.Equal(Math.Round((1.03m * (1m - row.ElasticityScore / 100m * 0.03m * 1.5m) * (0.9m + row.DemandScore / 250m) - 1m) * 100m, 2), row.ExpectedRevenueImpactPercent, 1);

        // A price 10% above the current one: demand loss from elasticity, lift from demand above 50.
        vm.WhatIfPrice = 48.40m;
        vm.WhatIfHorizonMonths = 3;
        vm.RunWhatIfCommand.Execute(null);
        await WaitAsync(() => vm.WhatIfScenarioNote.Contains("Expected revenue (3m)"));
        var expectedDelta = 10m - row.ElasticityScore / 100m * 10m * 0.55m + (row.DemandScore - 50m) * 0.15m;
        Assert.Equal($"{Math.Round(expectedDelta, 2):N2}%", vm.WhatIfRevenueDeltaDisplay);
        Assert.Equal($"{Math.Round((48.40m - row.EffectiveUnitCost) / 48.40m * 100m, 2):N2}%", vm.WhatIfMarginDisplay);

        vm.OpenApplyPriceCommand.Execute(row);
        var apply = Assert.IsType<ApplyPriceViewModel>(vm.OverlayViewModel);
        apply.AppliedBy = "owner";
        apply.ApplyCommand.Execute(null);
        await WaitAsync(() => apply.StatusMessage.StartsWith("Applied"));

        Assert.Equal("Applied price to 1 scope target(s).", apply.StatusMessage);
        await using var db = factory.CreateDbContext(companyId);
        var priceOverride = await db.AIPriceOverrides.SingleAsync();
        Assert.Equal((44m, row.RecommendedPrice, "Main", "owner"), (priceOverride.OldPrice, priceOverride.NewPrice, priceOverride.StoreLocation, priceOverride.AppliedBy));
        Assert.Equal("PricingOptimization", (await db.AuditTrailEntries.SingleAsync()).Module);
    }

    [Theory]
    [InlineData("SelectedStores", "North, north,, South", "North|South")]
    [InlineData("SelectedStores", " ", "North")]
    [InlineData("AllStores", "", "Main|Store A|Store B")]
    public async Task Applying_a_price_writes_one_override_per_store_of_the_scope(string scope, string storesText, string expected)
    {
        var companyId = Guid.NewGuid();
        var factory = new CompanyDbContextFactory();
        var applied = 0;
        var apply = new ApplyPriceViewModel(companyId, "Acme Salon",
            new PricingRecommendation { ItemName = "Pedicure", Store = "Main", CurrentPrice = 30m, RecommendedPrice = 32.5m },
            ["North", "South"], new PricingOptimizationService(factory), () => { applied++; return Task.CompletedTask; }, () => { })
        {
            SelectedScope = scope,
            SelectedStoresText = storesText,
            AppliedBy = " "
        };

        apply.ApplyCommand.Execute(null);
        await WaitAsync(() => applied == 1);

        await using var db = factory.CreateDbContext(companyId);
        var rows = await db.AIPriceOverrides.OrderBy(x => x.StoreLocation).ToListAsync();
        Assert.Equal(expected.Split('|'), rows.Select(x => x.StoreLocation));
        Assert.All(rows, x => Assert.Equal((scope, "System", 32.5m), (x.Scope, x.AppliedBy, x.NewPrice)));
        Assert.Equal(rows.Count, await db.AuditTrailEntries.CountAsync());
        Assert.Equal($"Applied price to {rows.Count:N0} scope target(s).", apply.StatusMessage);
    }
}
