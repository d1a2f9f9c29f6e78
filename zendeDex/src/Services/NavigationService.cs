using Microsoft.Extensions.DependencyInjection;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Landing;
using zendeDex.ViewModels.Onboarding;

namespace zendeDex.Services;

/// <summary>
/// Shows view models in the main window. Each target is built from the container, with the
/// navigation parameter handed to its constructor; the main window view model shows it.
/// </summary>
public sealed class NavigationService : INavigationService
{
    private readonly IServiceProvider _services;
    private readonly Dictionary<(Type, object?), object> _shellCache = new();
    private MainWindowViewModel? _main;

    public NavigationService(IServiceProvider services)
    {
        _services = services;
    }

    public object? CurrentViewModel => _main?.CurrentViewModel;

    /// <summary>Binds the main window view model whose CurrentViewModel every navigation sets.</summary>
    public void AttachMain(MainWindowViewModel main)
    {
        _main = main;
    }

    public void NavigateTo<TViewModel>(object? parameter = null) where TViewModel : class
    {
        if (_main is null)
            throw new InvalidOperationException("The main window is not attached yet.");

        var type = typeof(TViewModel);
        // The company list and a company's workspace are kept per company until the cache is
        // cleared, so going back to them keeps their state; the list shown again loads its
        // companies as they are now.
        var memoize = type == typeof(CompanyListViewModel) || type == typeof(CompanyDetailViewModel);
        if (!memoize || !_shellCache.TryGetValue((type, parameter), out var viewModel))
        {
            viewModel = ActivatorUtilities.CreateInstance(_services, type, ConstructorArguments(parameter));
            if (memoize)
                _shellCache[(type, parameter)] = viewModel;
        }
        else if (viewModel is CompanyListViewModel list)
            list.Initialization = list.RefreshAsync();

        _main.CurrentViewModel = viewModel;
    }

    public void GoToCompany(Guid companyId) => NavigateTo<CompanyDetailViewModel>(companyId);

    public void ClearShellViewModelCache() => _shellCache.Clear();

    public void OpenStandaloneRestoreDialog() => _main?.OpenStandaloneRestoreDialog();

    public Task NavigateAddCompanyAsync() => _main?.NavigateAddCompanyAsync() ?? Task.CompletedTask;

    public Task RequestSwitchAccountAsync() => _main?.SwitchAccountAsync() ?? Task.CompletedTask;

    /// <summary>
    /// A legal document target carries two constructor values; any other parameter is one value,
    /// and null means none.
    /// </summary>
    private static object[] ConstructorArguments(object? parameter) => parameter switch
    {
        null => Array.Empty<object>(),
        LegalDocumentNavigation legal => new object[] { legal.Kind, legal.ReturnToSettings },
        _ => new[] { parameter }
    };
}
