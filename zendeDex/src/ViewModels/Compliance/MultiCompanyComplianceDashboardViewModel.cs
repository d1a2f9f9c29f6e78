/*
 * Loads per-company compliance summaries into a private list and rebuilds a bound collection from
 * it, filtered and sorted, whenever a filter or sort property changes. Filter and sort choices are
 * held as English keys, while the option lists pair each key with a translated label, so the
 * filter logic does not depend on the display language. Loading runs once from the constructor and
 * again on refresh, and IsBusy gates the refresh command. The open and view commands fall back to
 * the selected summary, look up the company, ask for its passcode when the company requires one,
 * and then navigate to the company detail view with an optional start module key.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Compliance;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Compliance;

public sealed class MultiCompanyComplianceDashboardViewModel : ViewModelBase
{
    private readonly IMultiCompanyComplianceService _service;
    private readonly ICompanyService _companyService;
    private readonly INavigationService _navigation;

    /// <summary>
    /// Unfiltered result of the last successful load; ApplyFiltersAndSort always starts from this
    /// list, so changing a filter never triggers a reload.
    /// </summary>
    private List<MultiCompanyComplianceSummary> _all = new();
    private MultiCompanyComplianceSummary? _selectedCompany;
    private string _selectedRisk = "All"; // stays as English key for filter logic
    /// <summary>
    /// Inclusive score bounds; if MinScore is set above MaxScore, no summary can pass and the list
    /// comes out empty.
    /// </summary>
    private int _minScore = 0;
    private int _maxScore = 100;
    /// <summary>
    /// Only "Yes" and "No" filter anything; "All" or any other value leaves this filter off, and
    /// the same holds for the alerts filter.
    /// </summary>
    private string _hasOverdueFilter = "All";
    private string _hasAlertsFilter = "All";
    /// <summary>
    /// Any value not matched by the sort switch falls back to the score ordering.
    /// </summary>
    private string _sortBy = "Score";
    private bool _isBusy;
    private string _statusMessage = string.Empty;

    public MultiCompanyComplianceDashboardViewModel(
        IMultiCompanyComplianceService service,
        ICompanyService companyService,
        INavigationService navigation)
    {
        _service = service;
        _companyService = companyService;
        _navigation = navigation;

        Summaries = new ObservableCollection<MultiCompanyComplianceSummary>();

        // Filter option lists — Label uses the translated AppResources text;
        // Value uses the English logic key.
        RiskFilterOptions = new ObservableCollection<ComplianceFilterListItem>();
        BoolFilterOptions = new ObservableCollection<ComplianceFilterListItem>();
        SortFilterOptions = new ObservableCollection<ComplianceFilterListItem>();
        // The option lists are filled before the first load starts, so the filter controls have
        // entries from the outset.
        RebuildFilterOptionLabels();

        // Refresh is enabled only while not busy; the predicate is re-evaluated because the IsBusy
        // setter calls InvalidateRequerySuggested.
        RefreshCommand = new AsyncRelayCommand(() => LoadAsync(forceRefresh: true), _ => !IsBusy);
        // The returned task is discarded; a null parameter, or one that is not a summary, makes
        // OpenCompanyModuleAsync fall back to SelectedCompany.
        OpenCompanyCommand = new RelayCommand(p => _ = OpenCompanyModuleAsync(p as MultiCompanyComplianceSummary, moduleKey: null));
        ViewComplianceReportCommand = new RelayCommand(p => _ = OpenCompanyModuleAsync(p as MultiCompanyComplianceSummary, moduleKey: "Compliance"));
        ViewLiabilitiesCommand = new RelayCommand(p => _ = OpenCompanyModuleAsync(p as MultiCompanyComplianceSummary, moduleKey: "PayrollLiabilities"));
        ViewAlertsCommand = new RelayCommand(p => _ = OpenCompanyModuleAsync(p as MultiCompanyComplianceSummary, moduleKey: "Alerts"));

        // Initial
        _ = LoadAsync(forceRefresh: false);
    }

    /// <summary>Translated filter and sort option lists.</summary>
    private void RebuildFilterOptionLabels()
    {
        RiskFilterOptions.Clear();
        // These keys are the values SelectedRisk receives; "All" is not a risk level name, so it
        // fails to parse and leaves the list unfiltered.
        foreach (var key in new[] { "All", "Low", "Medium", "High", "Critical" })
        {
            var label = key switch
            {
                "All"      => AppResources.ComplianceOverview_Value_All,
                "Low"      => AppResources.ComplianceOverview_RiskLow,
                "Medium"   => AppResources.ComplianceOverview_RiskMedium,
                "High"     => AppResources.ComplianceOverview_RiskHigh,
                "Critical" => AppResources.ComplianceOverview_RiskCritical,
                _          => key,
            };
            RiskFilterOptions.Add(new ComplianceFilterListItem(key, label));
        }

        BoolFilterOptions.Clear();
        foreach (var key in new[] { "All", "Yes", "No" })
        {
            var label = key switch
            {
                "All" => AppResources.ComplianceOverview_Value_All,
                "Yes" => AppResources.ComplianceOverview_Value_Yes,
                "No"  => AppResources.ComplianceOverview_Value_No,
                _     => key,
            };
            BoolFilterOptions.Add(new ComplianceFilterListItem(key, label));
        }

        SortFilterOptions.Clear();
        // Each value must match a case string in ApplyFiltersAndSort exactly, spaces included, or
        // the score ordering is used instead.
        SortFilterOptions.Add(new ComplianceFilterListItem("Score",          AppResources.ComplianceOverview_SortScore));
        SortFilterOptions.Add(new ComplianceFilterListItem("Risk Level",     AppResources.ComplianceOverview_SortRiskLevel));
        SortFilterOptions.Add(new ComplianceFilterListItem("Overdue Items",  AppResources.ComplianceOverview_SortOverdueItems));
        SortFilterOptions.Add(new ComplianceFilterListItem("Next Due Date",  AppResources.ComplianceOverview_SortNextDueDate));
    }

    public ObservableCollection<MultiCompanyComplianceSummary> Summaries { get; }

    // Filter option lists
    public ObservableCollection<ComplianceFilterListItem> RiskFilterOptions { get; }
    public ObservableCollection<ComplianceFilterListItem> BoolFilterOptions { get; }
    public ObservableCollection<ComplianceFilterListItem> SortFilterOptions { get; }

    public MultiCompanyComplianceSummary? SelectedCompany
    {
        get => _selectedCompany;
        set => SetProperty(ref _selectedCompany, value);
    }

    public string SelectedRisk
    {
        get => _selectedRisk;
        set
        {
            // Refiltering runs only when the value actually changes, because SetProperty returns
            // false for an equal value.
            if (SetProperty(ref _selectedRisk, value))
                ApplyFiltersAndSort();
        }
    }

    public int MinScore
    {
        get => _minScore;
        set { if (SetProperty(ref _minScore, value)) ApplyFiltersAndSort(); }
    }

    public int MaxScore
    {
        get => _maxScore;
        set { if (SetProperty(ref _maxScore, value)) ApplyFiltersAndSort(); }
    }

    public string HasOverdueFilter
    {
        get => _hasOverdueFilter;
        set { if (SetProperty(ref _hasOverdueFilter, value)) ApplyFiltersAndSort(); }
    }

    public string HasAlertsFilter
    {
        get => _hasAlertsFilter;
        set { if (SetProperty(ref _hasAlertsFilter, value)) ApplyFiltersAndSort(); }
    }

    public string SortBy
    {
        get => _sortBy;
        set { if (SetProperty(ref _sortBy, value)) ApplyFiltersAndSort(); }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand RefreshCommand { get; }
    public ICommand OpenCompanyCommand { get; }
    public ICommand ViewComplianceReportCommand { get; }
    public ICommand ViewLiabilitiesCommand { get; }
    public ICommand ViewAlertsCommand { get; }

    private async Task LoadAsync(bool forceRefresh)
    {
        IsBusy = true;
        StatusMessage = string.Empty;

        try
        {
            // When a call throws, _all keeps its previous contents and Summaries is left as it
            // was.
            _all = forceRefresh
                ? await _service.RefreshAllCompanySummariesAsync()
                : await _service.GetAllCompanySummariesAsync();

            ApplyFiltersAndSort();
            // The count is the number of loaded summaries, before any filter is applied.
            StatusMessage = string.Format(AppResources.ComplianceOverview_StatusLoadedFormat, _all.Count);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.ComplianceOverview_StatusErrorFormat, ex.Message);
        }
        finally
        {
            // Resetting IsBusy in finally re-enables refresh even after a failed load.
            IsBusy = false;
        }
    }

    private void ApplyFiltersAndSort()
    {
        IEnumerable<MultiCompanyComplianceSummary> q = _all;

        // Risk level filter ("All" does not parse, so it applies no filter).
        if (Enum.TryParse<ComplianceRiskLevel>(SelectedRisk, out var risk))
        {
            // The filter keeps only summaries whose level equals the parsed value.
            q = q.Where(r => r.RiskLevel == risk);
        }

        q = q.Where(r => r.ComplianceScore >= MinScore && r.ComplianceScore <= MaxScore);

        if (HasOverdueFilter == "Yes") q = q.Where(r => r.HasOverdueItems);
        else if (HasOverdueFilter == "No") q = q.Where(r => !r.HasOverdueItems);

        if (HasAlertsFilter == "Yes") q = q.Where(r => r.HasActiveAlerts);
        else if (HasAlertsFilter == "No") q = q.Where(r => !r.HasActiveAlerts);

        // Sort by stable English key so switch logic works correctly regardless of culture.
        q = SortBy switch
        {
            "Risk Level"    => q.OrderByDescending(r => RiskRank(r.RiskLevel)).ThenBy(r => r.ComplianceScore),
            "Overdue Items" => q.OrderByDescending(r => r.OverdueItemsCount).ThenBy(r => r.ComplianceScore),
            "Next Due Date" => q.OrderBy(r => r.NextDueDate ?? DateTime.MaxValue).ThenBy(r => r.ComplianceScore),
            _               => q.OrderBy(r => r.ComplianceScore).ThenByDescending(r => RiskRank(r.RiskLevel))
        };

        // Risk Level puts Critical first (rank 4), with lower scores first inside a rank. Score
        // puts the lowest score first; for two summaries scored 40, a High one (rank 3) comes
        // before a Low one (rank 1). Next Due Date treats a missing date as DateTime.MaxValue, so
        // those summaries sort last. ToList runs the query once before Summaries is rebuilt.
        var list = q.ToList();

        Summaries.Clear();
        foreach (var item in list) Summaries.Add(item);

        // The selection is kept while it is still visible; otherwise it moves to the first item,
        // or to null when the filtered list is empty.
        if (SelectedCompany is null || !Summaries.Contains(SelectedCompany))
            SelectedCompany = Summaries.FirstOrDefault();

        // IsEmpty and HasCards are computed from Summaries and have no setters, so their change
        // notifications are raised here by hand.
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(HasCards));
    }

    public bool IsEmpty => Summaries.Count == 0;
    public bool HasCards => Summaries.Count > 0;

    private async Task OpenCompanyModuleAsync(MultiCompanyComplianceSummary? summary, string? moduleKey)
    {
        summary ??= SelectedCompany;
        // With no parameter and no selection, the command does nothing.
        if (summary is null) return;

        var company = await _companyService.GetByIdAsync(summary.CompanyId);
        // A company that can no longer be found ends the action silently.
        if (company is null) return;

        // Navigation proceeds only after a successful unlock, or at once when the company needs no
        // passcode.
        if (!await EnsureUnlockedAsync(company))
            return;

        _navigation.NavigateTo<CompanyDetailViewModel>(new CompanyComplianceNavigationTarget
        {
            CompanyId = summary.CompanyId,
            StartModuleKey = moduleKey
        });
    }

    private async Task<bool> EnsureUnlockedAsync(Company company)
    {
        if (!company.RequirePasscodeOnOpen)
            return true;

        // The dialog callback sets this flag and closes the dialog; if the dialog closes without
        // calling back, the flag stays false and navigation is refused.
        bool unlocked = false;
        await ModalModuleHost.ShowDialogAsync(
            AppResources.CompanyUnlock_Title,
            close => new CompanyProfiles.CompanyUnlockViewModel(_companyService, company.Id,
                ok => { unlocked = ok; close(); }));

        return unlocked;
    }

    /// <summary>
    /// Higher numbers mean higher risk; Low and any level not listed rank 1.
    /// </summary>
    private static int RiskRank(ComplianceRiskLevel level) => level switch
    {
        ComplianceRiskLevel.Critical => 4,
        ComplianceRiskLevel.High => 3,
        ComplianceRiskLevel.Medium => 2,
        _ => 1
    };
}
