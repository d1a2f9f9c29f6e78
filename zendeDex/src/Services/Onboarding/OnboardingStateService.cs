using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Reads and writes the onboarding state, which is kept inside the application settings.
/// </summary>
public sealed class OnboardingStateService
{
    private readonly ISettingsService _settingsService;

    public OnboardingStateService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public async Task<OnboardingState> LoadAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken).ConfigureAwait(false);
        // Missing nested objects are filled in, so callers never see null there. They are saved
        // only when SaveAsync runs.
        settings.Onboarding ??= new OnboardingState();
        settings.Onboarding.Subscription ??= new SubscriptionProfile();
        settings.Onboarding.Subscription.Features ??= new SubscriptionFeatureFlags();
        settings.Onboarding.LiabilityReminders ??= new LiabilityReminderPreferences();
        return settings.Onboarding;
    }

    public async Task SaveAsync(OnboardingState state, CancellationToken cancellationToken = default)
    {
        // Settings are reloaded, so only Onboarding is replaced, and the other settings are
        // written back as they are currently stored.
        var settings = await _settingsService.LoadAsync(cancellationToken).ConfigureAwait(false);
        settings.Onboarding = state;
        await _settingsService.SaveAsync(settings, cancellationToken).ConfigureAwait(false);
    }
}
