using Microsoft.Extensions.DependencyInjection;
using zendeDex.Bootstrap;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.ViewModels;
using zendeDex.ViewModels.CompanyProfiles;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Company;

/// <summary>The company card opened for an existing company, as the list's edit opens it: record lock, archive, delete.</summary>
[Collection("Home")]
public class CompanyCardEditTests : TempHome
{
    private sealed class Yes : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    static CompanyCardEditTests() =>
        typeof(Microsoft.Maui.ApplicationModel.MainThread)
            .GetMethod("SetCustomImplementation", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(null, [new Func<bool>(() => true), new Action<Action>(action => action())]);

    [Fact]
    public async Task The_card_holds_the_record_lock_archives_then_deletes_the_company_and_lets_the_lock_go()
    {
        var previous = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = new Yes();
        using var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        AppServiceStaticsBootstrap.Wire(services);
        App.FeatureGate = services.GetRequiredService<FeatureGateService>();
        try
        {
            var navigation = services.GetRequiredService<NavigationService>();
            var main = services.GetRequiredService<MainWindowViewModel>();
            navigation.AttachMain(main);
            var companies = services.GetRequiredService<ICompanyService>();
            var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789", IsActive = true });

            navigation.NavigateTo<CompanyCardViewModel>(company.Id);
            var card = Assert.IsType<CompanyCardViewModel>(main.CurrentViewModel);
            await Until(() => !App.LockService.CanEdit(company.Id, "CompanyCard", Guid.NewGuid().ToString("N"))
                && App.LockService.CanEdit(company.Id, "CompanyCard", company.Id.ToString("N")), () => card.StatusMessage);
            Assert.False(card.IsReadOnlyLockMode);

            card.ArchiveCommand.Execute(null);
            await Until(() => card.StatusMessage == AppResources.CompanyCard_StatusArchived, () => card.StatusMessage);
            Assert.False((await companies.GetByIdAsync(company.Id))!.IsActive);
            Assert.Contains(AppResources.CompanyCard_AuditActionCompanyArchived, (await companies.GetAuditLogsAsync(company.Id)).Select(l => l.Action));

            card.DeleteCompanyCommand.Execute(null);
            await Until(() => main.CurrentViewModel is CompanyListViewModel, () => card.StatusMessage);
            Assert.Null(await companies.GetByIdAsync(company.Id));
            Assert.False(App.LockService.CanEdit(company.Id, "CompanyCard", company.Id.ToString("N")));
        }
        finally
        {
            UiServiceLocator.Dialog = previous;
            App.FeatureGate = null!;
        }
    }
}
