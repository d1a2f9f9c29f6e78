/*
 * Contract for tax bundles: download from a URL, run two validation checks, apply, load and save a
 * local copy, compare versions, and roll back. The CDN config is loaded synchronously and yields
 * both the bundle URL and the local path.
 */
using zendeDex.Models.Tax;

namespace zendeDex.Services;

public interface ITaxBundleService
{
    Task<TaxBundle> DownloadBundleAsync(string url);
    Task<bool> ValidateBundleAsync(TaxBundle bundle);
    Task<bool> ValidateBundleIntegrityAsync(TaxBundle bundle);
    Task ApplyBundleAsync(TaxBundle bundle);
    Task<TaxBundle> LoadLocalBundleAsync();
    Task SaveLocalBundleAsync(TaxBundle bundle);
    Task<bool> IsNewerVersionAsync(TaxBundle bundle);
    TaxBundleCdnConfig LoadCdnConfig();
    string BuildBundleUrl(TaxBundleCdnConfig config);
    string GetLocalBundlePath(TaxBundleCdnConfig config);
    Task<bool> RollbackToPreviousVersionAsync();
}
