using Microsoft.Extensions.DependencyInjection;
using zendeDex.Bootstrap;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Ui;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Compliance;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Company;

/// <summary>
/// Every key of the company menu opens its module in the workspace, built from the program's own
/// service registration, and the module host has a real view for it (not the placeholder).
/// </summary>
[Collection("Home")]
public class CompanyWorkspaceModuleTests : TempHome
{
    public static readonly TheoryData<string> MenuKeys = new()
    {
        "Home", "Employee", "Vendors", "Report",
        "Income", "Expense", "Bills", "Finance", "AR",
        "EFileSetup", "PayrollCalendar", "PayrollLiabilities", "Alerts", "Compliance", "YearEnd",
        "PortalManagement", "Users",
        "AskAI",
    };

    // Screens that hand work to the main thread run it inline here.
    static CompanyWorkspaceModuleTests() => InlineMainThread.Use();

    [Theory]
    [MemberData(nameof(MenuKeys))]
    public async Task Each_menu_key_opens_its_module_and_the_host_has_its_view(string key)
    {
        var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        AppServiceStaticsBootstrap.Wire(services);
        // The module views read the app's styles and colors (App.xaml's resources).
        Microsoft.Maui.Controls.Application.Current ??= new App(services);
        var companies = services.GetRequiredService<ICompanyService>();
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789" });

        var workspace = new CompanyDetailViewModel(services, new RecordingNavigation(), companies,
            services.GetRequiredService<OnboardingStateService>(),
            new CompanyComplianceNavigationTarget { CompanyId = company.Id, StartModuleKey = key });
        await Until(() => workspace.SelectedModuleKey == key, () => workspace.CurrentCompanyModuleViewModel?.GetType().Name ?? "nothing open");

        var module = workspace.CurrentCompanyModuleViewModel!;
        var view = CompanyModuleViewFactory.CreateView(module);
        Assert.IsNotType<zendeDex.Views.Maui.Modules.PlaceholderModuleView>(view);
    }
}
