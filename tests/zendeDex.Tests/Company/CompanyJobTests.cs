using zendeDex.Models.Onboarding;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Services.Accounting;
using zendeDex.Services.Payroll;
using zendeDex.Services.Backup;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.ViewModels;
using zendeDex.ViewModels.CompanyProfiles;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Company;

/// <summary>Add a company on its card and open it from the list, through the view models.</summary>
[Collection("Home")]
public class CompanyJobTests : TempHome, IDisposable
{
    /// <summary>
    /// Records each alert's message so a timed-out wait can print what the screen said. Every
    /// confirm answers yes, so any confirm step goes ahead.
    /// </summary>
    private sealed class RecordingDialog : IDialogService
    {
        public List<string> Alerts { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Alerts.Add(message); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    /// <summary>
    /// Read when the field is initialised, before the constructor swaps in the recorder, so Dispose
    /// can restore whatever the previous test left.
    /// </summary>
    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly RecordingDialog _dialog = new();
    private readonly OnboardingStateService _states = new(new SettingsService());

    /// <summary>
    /// Runs once for the type, before any test's constructor, so work the view models hand to the
    /// main thread runs inline from the start.
    /// </summary>
    static CompanyJobTests() => InlineMainThread.Use();

    public CompanyJobTests()
    {
        UiServiceLocator.Dialog = _dialog;
        // The gate reads the same onboarding state that StartConfirmedTrialAsync writes, so the
        // company limit follows that trial.
        App.FeatureGate = new FeatureGateService(_states);
    }

    void IDisposable.Dispose()
    {
        UiServiceLocator.Dialog = _previousDialog;
        // Cleared so a later test in the collection never sees this test's gate.
        App.FeatureGate = null!;
    }

    /// <summary>A Starter trial the account server confirmed: up to three companies.</summary>
    private async Task StartConfirmedTrialAsync()
    {
        // Activating alone doesn't make the trial confirmed. The server-style "trialing" payload
        // below does that, and its far-off end date keeps the trial from running out during a run.
        await new SubscriptionService(_states).ActivateSubscriptionAsync(SubscriptionTier.Starter, BillingCycle.Monthly);
        var state = await _states.LoadAsync();
        SubscriptionPayloadMapper.Apply(state, """{"status":"trialing","plan":"starter","trialEndUtc":"2999-01-01T00:00:00Z"}""");
        // Saved so that services loading the state afterwards see the confirmed trial.
        await _states.SaveAsync(state);
    }

    private static CompanyCardViewModel NewCard(RecordingNavigation navigation, CompanyService companies, Guid? id = null) =>
        new(navigation, companies, new LocalBackupService(TestDatabases.CreateAppFactory(), companies), UiServiceLocator.FilePicker, id);

    [Fact]
    public async Task A_company_added_on_a_new_card_is_saved_with_its_stores_passcode_and_audit_trail()
    {
        await StartConfirmedTrialAsync();
        var companies = new CompanyService(TestDatabases.CreateAppFactory());
        var card = NewCard(new RecordingNavigation(), companies);
        Assert.True(card.IsNewCompany);

        // With no legal name the save must be refused. The wait checks that message before the
        // fields are filled in.
        card.SaveCommand.Execute(null);
        await Until(() => card.StatusMessage == AppResources.CompanyCard_StatusLegalNameRequired, () => card.StatusMessage);

        card.Company.LegalName = "Pho Nail Spa";
        card.EinInput = "56-1234567";
        // Split on commas and trimmed: "Main St, Mall" becomes ["Main St", "Mall"], and the first
        // entry becomes the default store.
        card.StoresInput = "Main St, Mall";
        card.NewPasscode = "2580";
        card.SaveCommand.Execute(null);
        await Until(() => card.StatusMessage == AppResources.CompanyCard_StatusSaved, () => card.StatusMessage + string.Join("|", _dialog.Alerts));

        var saved = Assert.Single(await companies.GetAllAsync());
        Assert.Equal("Pho Nail Spa", saved.Name);
        Assert.Equal(new[] { "Main St", "Mall" }, saved.StoreList);
        Assert.Equal("Main St", saved.DefaultStore);
        Assert.True(saved.RequirePasscodeOnOpen);
        Assert.True(await companies.ValidatePasscodeAsync(saved.Id, "2580"));
        var actions = (await companies.GetAuditLogsAsync(saved.Id)).Select(l => l.Action).ToList();
        Assert.Contains("CompanyCreated", actions);
        // A passcode set while creating a company logs the passcode-reset action next to
        // CompanyCreated.
        Assert.Contains(AppResources.CompanyCard_AuditActionPasscodeReset, actions);
        Assert.False(card.IsNewCompany);
    }

    [Fact]
    public async Task A_passcode_company_opens_only_with_its_passcode_and_locks_after_five_misses()
    {
        await StartConfirmedTrialAsync();
        var companies = new CompanyService(TestDatabases.CreateAppFactory());
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789" });
        await companies.SetPasscodeAsync(company.Id, "1357", requireOnOpen: true);
        var locked = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Zen Spa", EIN = "98-7654321" });
        await companies.SetPasscodeAsync(locked.Id, "2468", requireOnOpen: true);

        var navigation = new RecordingNavigation();
        var list = new CompanyListViewModel(companies, navigation, _states);
        await Until(() => list.Companies.Count == 2, () => list.Companies.Count.ToString());

        var lotus = list.Companies.Single(r => r.Company.Id == company.Id);
        lotus.EnteredPasscode = "1357";
        list.OpenCompanyCommand.Execute(lotus);
        // The second argument of Until is only the diagnostic text shown if the wait runs out.
        await Until(navigation.Visited<CompanyDetailViewModel>, () => lotus.InlineStatusMessage);
        Assert.Equal(company.Id, navigation.Visits.Single().Parameter);

        // The workspace that opens: home first, then a module from its menu.
        var app = TestDatabases.CreateAppFactory();
        // The workspace takes its modules from a service provider, so a minimal one is built by
        // hand here. The same liabilities and deposits instances are shared by the scoring service
        // and the container.
        var companyDbs = new zendeDex.Database.CompanyDbContextFactory();
        var deposits = new DepositFrequencyEngine(companyDbs, companies);
        var liabilities = new PayrollLiabilityService(new ReportService(companyDbs, new TaxTableReader(new TaxSyncService(app))), app, companyDbs, companies, deposits, new AccountMappingService(app, companies));
        var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection()
            .AddSingleton<zendeDex.Services.Compliance.IComplianceScoringService>(new zendeDex.Services.Compliance.ComplianceScoringService(
                liabilities, deposits, new ReminderEngineService(liabilities, deposits, app, companyDbs), app))
            .AddSingleton<IEmployeeService>(new EmployeeService(companyDbs))
            .AddSingleton<IPaycheckService>(new PaycheckService(companyDbs))
            .AddSingleton<ISettingsService>(new SettingsService())
            .AddSingleton<IYtdCalculator>(new YtdCalculator(companyDbs))
            .AddSingleton<IWorkersCompService>(new WorkersCompService(companyDbs))
            .AddSingleton<IPayrollLiabilityService>(liabilities)
            .AddSingleton<IPayrollBatchService>(sp => new PayrollBatchService(companyDbs, sp.GetRequiredService<IEmployeeService>()))
            .AddSingleton<zendeDex.Services.DirectDeposit.IPrenoteService>(sp => new zendeDex.Services.DirectDeposit.PrenoteService(companyDbs, sp.GetRequiredService<IEmployeeService>()))
            .AddSingleton<zendeDex.Services.Portal.IPortalManagementService>(new zendeDex.Services.Portal.PortalManagementService(companyDbs))
            .BuildServiceProvider();
        var workspace = new CompanyDetailViewModel(services, navigation, companies, _states, company.Id);
        await Until(() => workspace.CurrentCompanyModuleViewModel is CompanyHomeViewModel, () => workspace.SubscriptionStatusDetail);
        Assert.Equal("Lotus Salon", workspace.SelectedCompany!.Name);
        workspace.ShowComplianceReportCommand.Execute(null);
        Assert.IsType<zendeDex.ViewModels.Compliance.ComplianceReportViewModel>(workspace.CurrentCompanyModuleViewModel);
        Assert.Equal("Compliance", workspace.SelectedModuleKey);

        // The roster and the employee card open in the workspace, and the card comes back to the roster.
        workspace.ShowEmployeeCommand.Execute(null);
        var roster = Assert.IsType<zendeDex.ViewModels.EmployeeScreens.EmployeeListViewModel>(workspace.CurrentCompanyModuleViewModel);
        roster.AddEmployeeCommand.Execute(null);
        var card = Assert.IsType<zendeDex.ViewModels.Employees.EmployeeCardViewModel>(workspace.CurrentCompanyModuleViewModel);
        (card.Employee.FirstName, card.Employee.LastName) = ("Ana", "Souza");
        card.SaveCommand.Execute(null);
        await Until(() => !card.IsNewEmployee, () => card.StatusMessage);
        card.BackCommand.Execute(null);
        // ReferenceEquals: Back returns to the same roster instance rather than a new one, and
        // that roster must have reloaded to show the saved employee.
        await Until(() => ReferenceEquals(workspace.CurrentCompanyModuleViewModel, roster) && roster.Employees.Count == 1, () => roster.Employees.Count.ToString());
        Assert.Equal("Employee", workspace.SelectedModuleKey);
        workspace.ShowPayrollCalendarCommand.Execute(null);
        Assert.IsType<zendeDex.ViewModels.Payroll.PayrollCalendarViewModel>(workspace.CurrentCompanyModuleViewModel);
        // Cleared so the final assertion only counts visits caused by the locked company.
        navigation.Visits.Clear();

        var zen = list.Companies.Single(r => r.Company.Id == locked.Id);
        // Each miss waits for the counter to reach its attempt number, so five separate attempts
        // are counted rather than overlapping ones.
        for (var attempt = 1; attempt <= 5; attempt++)
        {
            zen.EnteredPasscode = "0000";
            list.OpenCompanyCommand.Execute(zen);
            await Until(() => zen.FailedAttempts == attempt, () => zen.InlineStatusMessage);
        }

        Assert.True(zen.IsTemporarilyLockedOut);
        // Even the right passcode waits out the lock.
        zen.InlineStatusMessage = string.Empty;
        zen.EnteredPasscode = "2468";
        list.OpenCompanyCommand.Execute(zen);
        await Until(() => zen.InlineStatusMessage.Length > 0, () => "no answer");
        // Only the text before "{0}" is compared, because the remaining lock time filled into it
        // varies.
        Assert.StartsWith(AppResources.CompanyList_StatusTooManyAttemptsFormat.Split("{0}")[0], zen.InlineStatusMessage);
        Assert.Empty(navigation.Visits);
    }
}
