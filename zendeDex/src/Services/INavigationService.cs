namespace zendeDex.Services;

using Microsoft.Extensions.DependencyInjection;

public interface INavigationService
{
    /// <summary>
    /// parameter is optional and is passed to the target view model.
    /// </summary>
    void NavigateTo<TViewModel>(object? parameter = null) where TViewModel : class;

    /// <summary>
    /// Opens the company shell for the given id.
    /// </summary>
    void GoToCompany(Guid companyId);

    /// <summary>
    /// Null when nothing has been navigated to yet.
    /// </summary>
    object? CurrentViewModel { get; }

    /// <summary>Drops memoized company/home shells and rebuilds View from DI (window stays open).</summary>
    void ClearShellViewModelCache();

    /// <summary>Opens restore UI in the current window without nested <see cref="Application.OpenWindow"/>.</summary>
    void OpenStandaloneRestoreDialog();

    /// <summary>Ensures account-scoped host is loaded, then shows From Scratch / Import with prefilled registry form.</summary>
    Task NavigateAddCompanyAsync();

    /// <summary>Signs the user out and navigates to the start screen immediately.</summary>
    Task RequestSwitchAccountAsync();
}
