using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using zendeDex.Bootstrap;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Compliance;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Tax;

/// <summary>
/// The program as it starts: its own service registration and statics, the app with its window
/// (where the modal screens open), and a company's workspace opened on a menu key.
/// </summary>
internal sealed class ProgramWindow : IDisposable
{
    private readonly Application? _previous = Application.Current;

    public ProgramWindow()
    {
        InlineMainThread.Use();
        Services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        App.FeatureGate = Services.GetRequiredService<FeatureGateService>();
        // A fresh start for this test's home: the statics the start wires only once are wired again.
        App.EFileTransmissionRepository = null;
        App.SnapshotService = null;
        AppServiceStaticsBootstrap.Wire(Services);
        var app = new App(Services);
        Application.Current = app;
        Window = (Window)((IApplication)app).CreateWindow(null);
    }

    public ServiceProvider Services { get; }
    public Window Window { get; }

    /// <summary>The company workspace the last OpenModuleAsync opened.</summary>
    public CompanyDetailViewModel? Workspace { get; private set; }

    /// <summary>Registers the company with the program, as adding it on the company list does.</summary>
    public Task AddCompanyAsync(zendeDex.Models.Company company) => Services.GetRequiredService<ICompanyService>().AddAsync(company);

    /// <summary>Opens the company's workspace on the menu key.</summary>
    public async Task<T> OpenModuleAsync<T>(Guid companyId, string key)
    {
        var companies = Services.GetRequiredService<ICompanyService>();
        var workspace = new CompanyDetailViewModel(Services, new RecordingNavigation(), companies,
            Services.GetRequiredService<OnboardingStateService>(),
            new CompanyComplianceNavigationTarget { CompanyId = companyId, StartModuleKey = key });
        Workspace = workspace;
        await Until(() => workspace.CurrentCompanyModuleViewModel is T, () => workspace.CurrentCompanyModuleViewModel?.GetType().Name ?? "nothing open");
        return (T)workspace.CurrentCompanyModuleViewModel!;
    }

    /// <summary>The view model of the topmost modal screen, once it is of the type.</summary>
    public async Task<T> ModalAsync<T>()
    {
        object? Top() => (Window.Navigation.ModalStack.LastOrDefault() as NavigationPage)?.CurrentPage is ContentPage { Content: { } content }
            ? content.BindingContext : null;
        await Until(() => Top() is T, () => Top()?.GetType().Name ?? "no modal screen");
        return (T)Top()!;
    }

    public void Dispose() => Application.Current = _previous;
}
