using Microsoft.Extensions.DependencyInjection;
using zendeDex.Bootstrap;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Compliance;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Backup;

/// <summary>
/// The program's services wired as at start, and a window, so a screen that ModalModuleHost opens
/// is pushed on the window's modal stack, where a test takes its view model.
/// </summary>
internal static class ProgramWindow
{
    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static ProgramWindow() => InlineMainThread.Use();

    private static (zendeDex.Services.Versioning.ISnapshotService?, zendeDex.Services.Versioning.IRollbackService?, zendeDex.Services.Timeline.ITimelineService?, zendeDex.Modules.ProviderPlatformServices?) _kept;
    private static zendeDex.Services.EFile.IEFileTransmissionRepository? _keptRepository;
    private static zendeDex.Services.Sync.ILockService? _keptLocks;

    /// <summary>
    /// Wire builds most statics (snapshot services, provider platform, ...) only on its first call
    /// (App.EFileTransmissionRepository unset); they are built afresh for this test's home and the
    /// earlier ones (and the lock service every call replaces) put back by Stop.
    /// </summary>
    public static ServiceProvider Start()
    {
        _kept = (App.SnapshotService, App.RollbackService, App.TimelineService, App.ProviderPlatform);
        (App.SnapshotService, App.RollbackService, App.TimelineService, App.ProviderPlatform) = (null, null, null, null);
        (_keptRepository, _keptLocks) = (App.EFileTransmissionRepository, App.LockService);
        App.EFileTransmissionRepository = null;
        var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        AppServiceStaticsBootstrap.Wire(services);
        // A fresh app whose only window is where this test's screens open.
        var app = Application.Current = new App(services);
        ((IApplication)app).CreateWindow(new ActivationState(new MauiContext(services)));
        return services;
    }

    public static void Stop()
    {
        (App.SnapshotService, App.RollbackService, App.TimelineService, App.ProviderPlatform) = _kept;
        (App.EFileTransmissionRepository, App.LockService) = (_keptRepository, _keptLocks);
    }

    /// <summary>The module of a company menu key, opened in the company workspace.</summary>
    public static async Task<T> OpenModuleAsync<T>(IServiceProvider services, Guid companyId, string key)
    {
        var workspace = new CompanyDetailViewModel(services, new RecordingNavigation(), services.GetRequiredService<ICompanyService>(),
            services.GetRequiredService<OnboardingStateService>(), new CompanyComplianceNavigationTarget { CompanyId = companyId, StartModuleKey = key });
        await Until(() => workspace.CurrentCompanyModuleViewModel is T, () => workspace.CurrentCompanyModuleViewModel?.GetType().Name ?? "nothing open");
        return (T)workspace.CurrentCompanyModuleViewModel!;
    }

    /// <summary>The view model of the topmost modal window once it is one of type T.</summary>
    public static async Task<T> ModalAsync<T>() where T : class
    {
        T? Top() => (Application.Current!.Windows[0].Page!.Navigation.ModalStack.LastOrDefault() as NavigationPage)?.CurrentPage is ContentPage { Content.BindingContext: T vm } ? vm : null;
        await Until(() => Top() is not null, () => "no " + typeof(T).Name + " window: " + string.Join(",", Application.Current!.Windows[0].Page!.Navigation.ModalStack.Select(p => ((p as NavigationPage)?.CurrentPage as ContentPage)?.Content?.BindingContext?.GetType().Name)));
        return Top()!;
    }
}
