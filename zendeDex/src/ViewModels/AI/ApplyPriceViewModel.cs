/*
 * Backs a dialog that shows one pricing recommendation and applies it. The constructor fixes the
 * display strings for old and new price and impacts, and wires both commands. ApplyCommand reads
 * the current scope, store and applied-by values and sends them through the pricing service as a
 * request. It then awaits the onApplied callback. Any failure along that path is shown in
 * StatusMessage instead of being thrown.
 */
using System.Collections.ObjectModel;
using zendeDex.Services.AI;
using System.Globalization;
using System.Windows.Input;

namespace zendeDex.ViewModels.AI;

public sealed class ApplyPriceViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly PricingRecommendation _recommendation;
    private readonly PricingOptimizationService _service;
    private readonly Func<Task> _onApplied;
    private readonly Action _close;
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    private string _selectedScope = "OneStore";
    private string _selectedStore = string.Empty;
    private string _selectedStoresText = string.Empty;
    /// <summary>
    /// Defaults the applied-by name to the operating system user, which the user can overwrite in
    /// the dialog.
    /// </summary>
    private string _appliedBy = Environment.UserName;
    private string _statusMessage = "Review and apply pricing change.";

    public ApplyPriceViewModel(
        Guid companyId,
        string companyName,
        PricingRecommendation recommendation,
        IReadOnlyList<string> stores,
        PricingOptimizationService service,
        Func<Task> onApplied,
        Action close)
    {
        _companyId = companyId;
        _recommendation = recommendation;
        _service = service;
        _onApplied = onApplied;
        _close = close;

        CompanyName = companyName;
        AvailableScopes = new ObservableCollection<string>
        {
            "OneStore",
            "AllStores",
            "SelectedStores"
        };

        // An empty store list is replaced by a single "Main" entry, so the store picker and the
        // fallback in ParseStores always have a value.
        AvailableStores = new ObservableCollection<string>(stores.Count > 0 ? stores : ["Main"]);
        _selectedStore = AvailableStores.FirstOrDefault() ?? "Main";

        // N2 with the current culture gives two decimals and group separators, e.g. 1234.5 shows
        // as "1,234.50" under en-US.
        OldPriceDisplay = recommendation.CurrentPrice.ToString("N2", _culture);
        NewPriceDisplay = recommendation.RecommendedPrice.ToString("N2", _culture);
        RevenueImpactDisplay = $"{recommendation.ExpectedRevenueImpactPercent:N2}%";
        MarginImpactDisplay = $"{recommendation.ExpectedMarginImpactPercent:N2}%";

        ApplyCommand = new AsyncRelayCommand(ApplyAsync);
        CloseCommand = new RelayCommand(() => _close());
    }

    public string CompanyName { get; }
    public PricingRecommendation Recommendation => _recommendation;
    public ObservableCollection<string> AvailableScopes { get; }
    public ObservableCollection<string> AvailableStores { get; }

    public string SelectedScope
    {
        get => _selectedScope;
        set => SetProperty(ref _selectedScope, value);
    }

    public string SelectedStore
    {
        get => _selectedStore;
        set => SetProperty(ref _selectedStore, value);
    }

    public string SelectedStoresText
    {
        get => _selectedStoresText;
        set => SetProperty(ref _selectedStoresText, value);
    }

    public string AppliedBy
    {
        get => _appliedBy;
        set => SetProperty(ref _appliedBy, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string OldPriceDisplay { get; }
    public string NewPriceDisplay { get; }
    public string RevenueImpactDisplay { get; }
    public string MarginImpactDisplay { get; }

    public ICommand ApplyCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task ApplyAsync()
    {
        try
        {
            // Set before parsing and the service call so the dialog shows progress while the await
            // is pending.
            StatusMessage = "Applying pricing update...";
            var selectedStores = ParseStores();
            // A blank or whitespace AppliedBy is sent as "System"; otherwise it is trimmed.
            var affected = await _service.ApplyPriceAsync(
                _companyId,
                new PriceApplicationRequest
                {
                    Recommendation = _recommendation,
                    Scope = SelectedScope,
                    SelectedStores = selectedStores,
                    AppliedBy = string.IsNullOrWhiteSpace(AppliedBy) ? "System" : AppliedBy.Trim()
                });

            StatusMessage = $"Applied price to {affected:N0} scope target(s).";
            // Runs only after the service call returns a count, so an exception from the service
            // skips it.
            await _onApplied();
        }
        catch (Exception ex)
        {
            StatusMessage = "Apply failed: " + ex.Message;
        }
    }

    private IReadOnlyList<string> ParseStores()
    {
        // Any scope other than SelectedStores, compared case-insensitively, targets just the store
        // picked in the dropdown.
        if (!SelectedScope.Equals("SelectedStores", StringComparison.OrdinalIgnoreCase))
            return [SelectedStore];

        // Example: " A, b ,,a" gives ["A", "b"]: entries are trimmed, empties dropped, and
        // duplicates removed case-insensitively, keeping the first spelling.
        var parsed = SelectedStoresText
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Text with no usable names falls back to the picked store, so the request never carries
        // an empty store list.
        if (parsed.Count == 0)
            parsed.Add(SelectedStore);

        return parsed;
    }
}
