using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// Loads and persists user-defined PDF overlay coordinates so tax form positions
/// can be tuned in the app without rebuilding.
/// </summary>
public interface IFormFieldMapService
{
    /// <summary>
    /// Returns the saved position map for the given form (e.g. "941-2025").
    /// Returns an empty dictionary when no personal overrides have been saved yet.
    /// </summary>
    Task<Dictionary<string, FormFieldPosition>> LoadAsync(string formName);

    /// <summary>
    /// Persists the position map for the given form to local app-data storage.
    /// </summary>
    Task SaveAsync(string formName, Dictionary<string, FormFieldPosition> map);
}
