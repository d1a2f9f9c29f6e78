/*
 * Maps a view model to a newly constructed MAUI view by its runtime type, so each call creates a
 * new view. Any type without an entry gets a placeholder page labelled with the view model's type
 * name.
 */
using zendeDex.ViewModels;
using zendeDex.ViewModels.Onboarding;
using zendeDex.ViewModels.CompanyProfiles;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Settings;
using zendeDex.ViewModels.Billing;
using zendeDex.ViewModels.Landing;
using zendeDex.ViewModels.Subscription;
using zendeDex.Views.Maui;

namespace zendeDex.Ui;

public static class ViewModelViewFactory
{
    /// <summary>
    /// A null argument reaches the discard arm, which also matches null, and GetType then throws
    /// NullReferenceException.
    /// </summary>
    public static View CreateView(object viewModel)
    {
        // Arms are tested top to bottom and the first match wins, so a derived view model must
        // appear above its base type to get its own view.
        return viewModel switch
        {
            StartupUpdateGateViewModel => new StartupUpdateGatePage(),
            LandingPageViewModel => new LandingPageView(),
            LegalDocumentViewModel => new LegalDocumentPageView(),
            LoginViewModel => new LoginPageView(),
            ForgotPasscodeViewModel => new ForgotPasscodePageView(),
            AccountRegistrationViewModel => new AccountRegistrationPageView(),
            DeviceRegistrationViewModel => new DeviceRegistrationPageView(),
            CompanyListViewModel => new CompanyListPageView(),
            CompanyDetailViewModel => new CompanyDetailPageView(),
            AddCompanyViewModel => new AddCompanyPageView(),
            CompanyCardViewModel => new CompanyCardPageView(),
            ViewModels.Compliance.MultiCompanyComplianceDashboardViewModel => new MultiCompanyComplianceDashboardPageView(),
            ViewModels.Accountant.ClientConsoleViewModel => new ClientConsolePageView(),
            SettingsViewModel => new SettingsPageView(),
            ManageDevicesViewModel => new ManageDevicesPageView(),
            TaxSyncViewModel => new TaxSyncPageView(),
            EFilePayrollGuideViewModel => new EFilePayrollGuidePageView(),
            BillingPortalViewModel => new BillingPortalPageView(),
            SubscriptionSelectionViewModel => new SubscriptionSelectionPageView(),
            StoreSetupViewModel => new StoreSetupPageView(),
            _ => new PlaceholderPageView(viewModel.GetType().Name)
        };
    }
}
