/*
 * Runs the onboarding step where the user picks a subscription tier and a billing cycle, then
 * activates it and moves on to store setup. Plan definitions from the subscription service are
 * turned into display options. Every change of plan or billing cycle rebuilds a price preview
 * through the service's calculation. Continuing activates the subscription, then writes the
 * returned profile into the saved onboarding state before navigating, so the next step sees it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.ViewModels.Onboarding;

namespace zendeDex.ViewModels.Subscription;

public sealed class SubscriptionSelectionViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly ISubscriptionService _subscriptionService;
    private readonly OnboardingStateService _stateService;

    private SubscriptionPlanOptionViewModel? _selectedPlan;
    private bool _isAnnualBilling;
    private string _statusMessage = string.Empty;
    private string _pricePreview = string.Empty;

    public SubscriptionSelectionViewModel(
        INavigationService navigation,
        ISubscriptionService subscriptionService,
        OnboardingStateService stateService)
    {
        _navigation = navigation;
        _subscriptionService = subscriptionService;
        _stateService = stateService;

        // Plans are read once at construction and are not refreshed afterwards.
        Plans = new ObservableCollection<SubscriptionPlanOptionViewModel>(
            _subscriptionService.GetPlans().Select(SubscriptionPlanOptionViewModel.FromDefinition));

        // Assigning through the property runs UpdatePricePreview, so the preview is filled from
        // the start. This only works because _subscriptionService is already assigned above.
        SelectedPlan = Plans.FirstOrDefault();
        ContinueCommand = new AsyncRelayCommand(ContinueAsync);
        // Going back returns to device registration without saving anything.
        BackCommand = new RelayCommand(() => _navigation.NavigateTo<DeviceRegistrationViewModel>());
        ToggleBillingCommand = new RelayCommand(() =>
        {
            IsAnnualBilling = !IsAnnualBilling;
            UpdatePricePreview();
        });
    }

    public ObservableCollection<SubscriptionPlanOptionViewModel> Plans { get; }

    public SubscriptionPlanOptionViewModel? SelectedPlan
    {
        get => _selectedPlan;
        set
        {
            if (!SetProperty(ref _selectedPlan, value)) return;
            UpdatePricePreview();
        }
    }

    public bool IsAnnualBilling
    {
        get => _isAnnualBilling;
        set
        {
            if (!SetProperty(ref _isAnnualBilling, value)) return;
            UpdatePricePreview();
        }
    }

    public string PricePreview
    {
        get => _pricePreview;
        set => SetProperty(ref _pricePreview, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand ContinueCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand ToggleBillingCommand { get; }

    private async Task ContinueAsync()
    {
        if (SelectedPlan is null)
        {
            StatusMessage = "Select a plan to continue.";
            return;
        }

        try
        {
            // The steps run in order: activate, load onboarding state, attach the profile, save,
            // then navigate. Any exception skips the remaining steps, keeps the user on this page
            // and reports the message both in StatusMessage and in a dialog.
            var billingCycle = IsAnnualBilling ? BillingCycle.Annual : BillingCycle.Monthly;
            // ConfigureAwait(true) keeps each continuation on the captured context, so the state
            // updates, the MessageBox and navigation run on the UI thread when started there.
            var profile = await _subscriptionService.ActivateSubscriptionAsync(
                SelectedPlan.Tier,
                billingCycle).ConfigureAwait(true);

            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            state.Subscription = profile;
            await _stateService.SaveAsync(state).ConfigureAwait(true);

            _navigation.NavigateTo<StoreSetupViewModel>();
        }
        catch (Exception ex)
        {
            StatusMessage = "Subscription setup failed: " + ex.Message;
            MessageBox.Show(StatusMessage, "Subscription", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Called from both property setters, so the text always follows the current plan and billing
    /// flag, and it is cleared when no plan is selected.
    /// </summary>
    private void UpdatePricePreview()
    {
        if (SelectedPlan is null)
        {
            PricePreview = string.Empty;
            return;
        }

        var billingCycle = IsAnnualBilling ? BillingCycle.Annual : BillingCycle.Monthly;
        // This profile is a local preview built from the plan's figures and is never saved or
        // activated. Its activation time is now, matching the now passed to the price calculation
        // below.
        var profile = new SubscriptionProfile
        {
            Tier = SelectedPlan.Tier,
            BillingCycle = billingCycle,
            ActivatedAtUtc = DateTime.UtcNow,
            BaseMonthlyPrice = SelectedPlan.MonthlyPrice,
            IncludedEmployees = SelectedPlan.IncludedEmployees,
            AdditionalEmployeePackPrice = SelectedPlan.AdditionalEmployeePackPrice,
            UnlimitedEmployees = SelectedPlan.UnlimitedEmployees
        };

        // Passes 0 as the second argument, and the result is formatted with :C in the current
        // culture's currency.
        var currentMonthly = _subscriptionService.CalculateCurrentMonthlyPrice(profile, 0, DateTime.UtcNow);
        // The two messages differ only in labelling the figure as annual-effective monthly or
        // plain monthly.
        PricePreview = IsAnnualBilling
            ? $"Trial starts now for 30 days. Package purchase happens on vendor-store.example (Stripe). Estimated annual-effective monthly for this tier: {currentMonthly:C}."
            : $"Trial starts now for 30 days. Package purchase happens on vendor-store.example (Stripe). Estimated monthly for this tier: {currentMonthly:C}.";
    }
}

/// <summary>
/// An init-only display copy of a plan definition. The selection view model reads Tier,
/// MonthlyPrice, IncludedEmployees, AdditionalEmployeePackPrice and UnlimitedEmployees from it when
/// previewing the price.
/// </summary>
public sealed class SubscriptionPlanOptionViewModel
{
    public SubscriptionTier Tier { get; init; }
    public string Name { get; init; } = string.Empty;
    public decimal MonthlyPrice { get; init; }
    public string Summary { get; init; } = string.Empty;
    public int CompanyLimit { get; init; }
    public int IncludedEmployees { get; init; }
    public bool UnlimitedCompanies { get; init; }
    public bool UnlimitedEmployees { get; init; }
    public decimal AdditionalEmployeePackPrice { get; init; }

    public static SubscriptionPlanOptionViewModel FromDefinition(SubscriptionPlanDefinition definition) =>
        new()
        {
            Tier = definition.Tier,
            Name = definition.Name,
            MonthlyPrice = definition.MonthlyPrice,
            Summary = definition.Tier switch
            {
                SubscriptionTier.Starter => "Payroll module only",
                SubscriptionTier.Growth => "Payroll + full accounting suite",
                _ => "All modules unlocked + AI + advanced controls"
            },
            CompanyLimit = definition.CompanyLimit,
            IncludedEmployees = definition.IncludedEmployees,
            UnlimitedCompanies = definition.UnlimitedCompanies,
            UnlimitedEmployees = definition.UnlimitedEmployees,
            AdditionalEmployeePackPrice = definition.AdditionalEmployeePackPrice
        };
}
