using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class SettingsStoreTests : TempHome
{
    [Fact]
    public async Task Starting_a_trial_persists_the_plan_and_keeps_tokens_out_of_settings_json()
    {
        // A fresh HOME, so LoadAsync starts from empty state.
        var stateService = new OnboardingStateService(new SettingsService());
        var state = await stateService.LoadAsync();
        state.AuthToken = "secret-token";
        state.StoreId = "HQ";
        await stateService.SaveAsync(state);

        // 41.95 × 0.6 = 25.17, and × 10/12 = 20.975, rounded to 20.98.
        var profile = await new SubscriptionService(stateService).ActivateSubscriptionAsync(SubscriptionTier.Growth, BillingCycle.Annual);

        var json = await File.ReadAllTextAsync(SettingsService.GetSettingsFilePath());
        // The token must not appear in settings.json, yet a reload still returns it, so it is kept
        // in a separate store.
        Assert.DoesNotContain("secret-token", json);
        var reloaded = await new OnboardingStateService(new SettingsService()).LoadAsync();
        Assert.Equal("secret-token", reloaded.AuthToken);
        Assert.Equal(SubscriptionTier.Growth, reloaded.Subscription.Tier);
        // A Growth plan allows 10 companies.
        Assert.Equal(10, reloaded.Subscription.CompanyLimit);
        // The trial runs for about 30 days from now.
        Assert.True(reloaded.Subscription.TrialEndsAtUtc > DateTime.UtcNow.AddDays(29));
        // First three months at 60%, annual billing at ten months for twelve: 41.95 × 0.6 × 10/12.
        Assert.Equal(20.98m, profile.EffectiveMonthlyPrice);
    }
}
