/*
 * Holds the filter choices for one report card and hands itself to a caller-supplied callback when
 * its generate command runs. The constructor builds each selection list with an "All" entry first.
 * It then sets defaults: the last month up to today, masking on, and "Owner View" or else the
 * first preset. The settable properties store values through the base SetProperty helper, and the
 * callback reads the current selections from the instance it receives.
 */
using System.Windows.Input;
using zendeDex.Services.Reports;

namespace zendeDex.ViewModels.Reports;

public sealed class ReportCardItemViewModel : ViewModelBase
{
    /// <summary>
    /// Supplied by the owner and called with this instance, so the callback works from whatever
    /// filters are selected at that moment.
    /// </summary>
    private readonly Func<ReportCardItemViewModel, Task> _generateAsync;
    private DateTime _startDate;
    private DateTime _endDate;
    private string _selectedStore;
    private string _selectedDepartment;
    private EmployeeOption _selectedEmployee;
    private bool _maskSensitiveData;
    private string _selectedPresetName;

    public ReportCardItemViewModel(
        ReportDefinition definition,
        IReadOnlyList<string> stores,
        IReadOnlyList<Models.Employee> employees,
        IReadOnlyList<string> departments,
        Func<ReportCardItemViewModel, Task> generateAsync,
        ReportHealthBadge? healthBadge = null,
        IReadOnlyList<string>? presetOptions = null)
    {
        Definition = definition;
        _generateAsync = generateAsync;

        // "All" is placed first in each list, so the "All" defaults set below always name an entry
        // that exists.
        Stores = ["All", .. stores];
        Departments = ["All", .. departments];
        // The "All" employee entry has a null first argument, unlike every real employee entry.
        Employees =
        [
            new(null, "All"),
            .. employees.Select(e => new EmployeeOption(e.Id, e.FullName))
        ];

        // A null or empty preset list falls back to three built-in names, so PresetOptions never
        // ends up empty.
        PresetOptions = presetOptions is { Count: > 0 }
            ? [.. presetOptions]
            : ["Owner View", "CPA View", "HR Safe"];

        _startDate = DateTime.Today.AddMonths(-1);
        _endDate = DateTime.Today;
        _selectedStore = "All";
        _selectedDepartment = "All";
        // Employees always starts with the "All" entry, so FirstOrDefault never yields null here.
        _selectedEmployee = Employees.FirstOrDefault()!;
        _maskSensitiveData = true;
        _selectedPresetName = "Owner View";

        // If the supplied presets lack "Owner View" (compared case-insensitively), the first
        // preset is chosen instead; index 0 is always present.
        if (!PresetOptions.Contains(_selectedPresetName, StringComparer.OrdinalIgnoreCase))
        {
            _selectedPresetName = PresetOptions[0];
        }

        GenerateReportCommand = new AsyncRelayCommand(async () => await _generateAsync(this));
        HealthBadge = healthBadge;
    }

    public ReportDefinition Definition { get; }
    public IReadOnlyList<string> Stores { get; }
    public IReadOnlyList<string> Departments { get; }
    public IReadOnlyList<EmployeeOption> Employees { get; }
    public ReportHealthBadge? HealthBadge { get; }
    public bool HasHealthBadge => HealthBadge is not null;
    public IReadOnlyList<string> PresetOptions { get; }

    public DateTime StartDate
    {
        get => _startDate;
        set => SetProperty(ref _startDate, value);
    }

    public DateTime EndDate
    {
        get => _endDate;
        set => SetProperty(ref _endDate, value);
    }

    public string SelectedStore
    {
        get => _selectedStore;
        set => SetProperty(ref _selectedStore, value);
    }

    public string SelectedDepartment
    {
        get => _selectedDepartment;
        set => SetProperty(ref _selectedDepartment, value);
    }

    public EmployeeOption SelectedEmployee
    {
        get => _selectedEmployee;
        set => SetProperty(ref _selectedEmployee, value);
    }

    public bool MaskSensitiveData
    {
        get => _maskSensitiveData;
        set => SetProperty(ref _maskSensitiveData, value);
    }

    public string SelectedPresetName
    {
        get => _selectedPresetName;
        set => SetProperty(ref _selectedPresetName, value);
    }

    public ICommand GenerateReportCommand { get; }
}
