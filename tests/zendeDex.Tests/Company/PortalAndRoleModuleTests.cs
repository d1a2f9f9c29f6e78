using Microsoft.Extensions.DependencyInjection;
using zendeDex.Bootstrap;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Portal;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Portal;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Company;

/// <summary>Portal access and the access role, each opened from the company menu and run through its screen.</summary>
[Collection("Home")]
public class PortalAndRoleModuleTests : TempHome
{
    /// <summary>
    /// A static constructor runs once, before any test in this class.
    /// </summary>
    static PortalAndRoleModuleTests() => InlineMainThread.Use();

    [Fact]
    public async Task The_portal_menu_invites_an_employee_and_resets_the_password_showing_each_temporary_password_and_the_users_menu_saves_the_access_role()
    {
        // Builds the same core and navigation registrations the program uses, so the screens get
        // real services.
        var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        // Some code reaches services through statics; they must be wired before a view model is
        // created.
        AppServiceStaticsBootstrap.Wire(services);
        var companies = services.GetRequiredService<ICompanyService>();
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789" });
        var employee = new Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FullName = "Ana Souza" };
        await services.GetRequiredService<IEmployeeService>().AddAsync(company.Id, employee);

        var workspace = new CompanyDetailViewModel(services, new RecordingNavigation(), companies,
            services.GetRequiredService<OnboardingStateService>(),
            new CompanyComplianceNavigationTarget { CompanyId = company.Id, StartModuleKey = "PortalManagement" });
        await Until(() => workspace.CurrentCompanyModuleViewModel is PortalManagementViewModel, () => workspace.SelectedModuleKey ?? "");
        var portal = (PortalManagementViewModel)workspace.CurrentCompanyModuleViewModel!;
        // Waits until the employee list has loaded and the new employee is selected before typing
        // the email.
        await Until(() => portal.SelectedEmployee?.Id == employee.Id && !portal.IsBusy, () => portal.StatusMessage);
        portal.EmployeeInviteEmail = "ana@example.com";
        portal.InviteEmployeeCommand.Execute(null);
        // The command can execute again only once the invite has finished.
        await Until(() => portal.InviteEmployeeCommand.CanExecute(null), () => portal.StatusMessage);
        // The temporary password is random, so only the text before "{0}" in the format is
        // compared.
        Assert.StartsWith(AppResources.PortalManagement_EmployeeInvitedPasswordFormat.Split("{0}")[0], portal.StatusMessage);
        Assert.Equal("ana@example.com", Assert.Single(await services.GetRequiredService<IPortalManagementService>().GetPortalUsersAsync(company.Id)).Email);
        portal.ResetPasswordCommand.Execute(null);
        await Until(() => portal.ResetPasswordCommand.CanExecute(null), () => portal.StatusMessage);
        Assert.StartsWith(AppResources.PortalManagement_ResetPasswordFormat.Split("{0}")[0], portal.StatusMessage);

        workspace.ShowUserManagementCommand.Execute(null);
        var users = Assert.IsType<UserManagementViewModel>(workspace.CurrentCompanyModuleViewModel);
        // "Accountant" is the role loaded before anything is saved.
        await Until(() => users.SelectedAccessRole == "Accountant", () => users.RoleStatusMessage);
        users.SelectedAccessRole = "Staff";
        users.SaveAccessRoleCommand.Execute(null);
        await Until(() => !users.IsSavingRole && users.RoleStatusMessage.Contains("Staff"), () => users.RoleStatusMessage);
        // The role is persisted in settings as ClientConsoleRole.
        Assert.Equal("Staff", (await services.GetRequiredService<ISettingsService>().LoadAsync()).ClientConsoleRole);
    }
}
