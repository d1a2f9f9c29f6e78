/*
 * Loads and saves the app-wide settings object as a single unit.
 */
namespace zendeDex.Services;
using zendeDex.Models;

public interface ISettingsService
{
    Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default);
}
