/*
 * Drives a payroll journal export screen for one company. It loads the exportable payroll batches,
 * export formats, export history, tax deferral totals and column presets, then lets the user
 * preview journal lines, export a batch to a dated folder, and choose which preview columns are
 * shown. Batch, format and preset selections gate the commands through WPF command requery, and
 * picking a batch reloads that batch's deferred tax totals. Column visibility flows from the
 * ColumnOptions items to the Show*Column properties, and _suppressColumnChanged folds bulk changes
 * into one round of notifications. Presets are stored in the settings under one fixed report key,
 * with three system names that are seeded when absent and refused for save and delete.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Accounting;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Accounting;
using zendeDex.Services.Payroll;

namespace zendeDex.ViewModels.Accounting;

public sealed class PayrollExportViewModel : ViewModelBase
{
    /// <summary>
    /// Matched case-insensitively after IsSystemPresetName trims the input, so " cpa view " also
    /// counts as a system name. These are the same three names that BuildDefaults seeds.
    /// </summary>
    private static readonly HashSet<string> SystemPresetNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Owner View",
        "CPA View",
        "HR Safe"
    };

    private readonly Guid _companyId;
    private readonly IPayrollBatchService _batchService;
    private readonly IPaycheckService _paycheckService;
    private readonly IPayrollJournalBuilder _journalBuilder;
    private readonly IPayrollJournalExportService _exportService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Callback run by CloseCommand. The view model never closes the window itself but asks its
    /// owner to.
    /// </summary>
    private readonly Action _close;

    private PayrollBatch? _selectedBatch;
    private string? _selectedFormat;
    private AccountingBasis _basis = AccountingBasis.Accrual;
    private string _statusMessage = string.Empty;
    private PayrollExportHistory? _selectedHistory;
    private decimal _deferredFederalOutstanding;
    private decimal _deferredStateOutstanding;
    private decimal _selectedBatchDeferredFederal;
    private decimal _selectedBatchDeferredState;
    private string _presetNameInput = string.Empty;
    private PayrollPresetItemViewModel? _selectedPreset;
    /// <summary>
    /// Set while ApplySelectedPreset or SelectAllColumns flip many options at once.
    /// OnColumnSelectionChanged then skips its per-option notifications, and a single
    /// RaiseColumnVisibilityChanged call follows the loop instead.
    /// </summary>
    private bool _suppressColumnChanged;

    public PayrollExportViewModel(
        Guid companyId,
        IPayrollBatchService batchService,
        IPaycheckService paycheckService,
        IPayrollJournalBuilder journalBuilder,
        IPayrollJournalExportService exportService,
        Action close)
    {
        _companyId = companyId;
        _batchService = batchService;
        _paycheckService = paycheckService;
        _journalBuilder = journalBuilder;
        _exportService = exportService;
        // Unlike the other services, the settings service is constructed here rather than passed
        // in. Preset reads and writes therefore go to the application settings store directly.
        _settingsService = new SettingsService();
        _close = close;
        Batches = [];
        Formats = [];
        // Offers every AccountingBasis value, while _basis starts at Accrual.
        BasisOptions = new ObservableCollection<AccountingBasis>(Enum.GetValues<AccountingBasis>());
        PreviewEntries = [];
        ExportHistory = [];
        // Every column starts selected, which matches the Owner View preset. Each option is handed
        // OnColumnSelectionChanged as its change callback, which keeps the Show*Column bindings
        // current.
        ColumnOptions =
        [
            new PayrollExportColumnOption("Date", true, OnColumnSelectionChanged),
            new PayrollExportColumnOption("DebitAccount", true, OnColumnSelectionChanged),
            new PayrollExportColumnOption("CreditAccount", true, OnColumnSelectionChanged),
            new PayrollExportColumnOption("Amount", true, OnColumnSelectionChanged),
            new PayrollExportColumnOption("StoreId", true, OnColumnSelectionChanged),
            new PayrollExportColumnOption("IsCorrection", true, OnColumnSelectionChanged),
            new PayrollExportColumnOption("Description", true, OnColumnSelectionChanged)
        ];
        Presets = [];

        // These CanExecute predicates read the selection properties. WPF re-evaluates them only on
        // a requery, which is why the SelectedBatch, SelectedFormat and SelectedPreset setters
        // call CommandManager.InvalidateRequerySuggested.
        PreviewCommand = new AsyncRelayCommand(PreviewAsync, _ => SelectedBatch is not null);
        ExportCommand = new AsyncRelayCommand(ExportAsync, _ => SelectedBatch is not null && !string.IsNullOrWhiteSpace(SelectedFormat));
        RefreshHistoryCommand = new AsyncRelayCommand(LoadHistoryAsync);
        SavePresetCommand = new AsyncRelayCommand(SavePresetAsync);
        ApplyPresetCommand = new RelayCommand(ApplySelectedPreset, _ => SelectedPreset is not null);
        // Deleting is disabled for system presets. DeleteSelectedPresetAsync repeats the same
        // check, because the command can also be run without this predicate being consulted.
        DeletePresetCommand = new AsyncRelayCommand(DeleteSelectedPresetAsync, _ => SelectedPreset is not null && !IsSystemPresetName(SelectedPreset.PresetName));
        SelectAllColumnsCommand = new RelayCommand(SelectAllColumns);
        CloseCommand = new RelayCommand(_close);

        // Fire-and-forget: the constructor cannot await, so a failure in loading batches, formats
        // or history is caught in LoadAsync and shown in the status; the lists stay empty.
        _ = LoadAsync();
    }

    public ObservableCollection<PayrollBatch> Batches { get; }
    public ObservableCollection<string> Formats { get; }
    public ObservableCollection<AccountingBasis> BasisOptions { get; }
    public ObservableCollection<PayrollJournalEntry> PreviewEntries { get; }
    public ObservableCollection<PayrollExportHistory> ExportHistory { get; }
    public ObservableCollection<PayrollExportColumnOption> ColumnOptions { get; }
    public ObservableCollection<PayrollPresetItemViewModel> Presets { get; }

    public PayrollBatch? SelectedBatch
    {
        get => _selectedBatch;
        set
        {
            if (SetProperty(ref _selectedBatch, value))
            {
                CommandManager.InvalidateRequerySuggested();
                // The per-batch deferral totals are reloaded without awaiting.
                // RefreshSelectedBatchDeferredAsync catches its own exceptions and reports them in
                // StatusMessage.
                _ = RefreshSelectedBatchDeferredAsync();
            }
        }
    }

    public string? SelectedFormat
    {
        get => _selectedFormat;
        set
        {
            if (SetProperty(ref _selectedFormat, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public AccountingBasis Basis
    {
        get => _basis;
        set => SetProperty(ref _basis, value);
    }

    public PayrollExportHistory? SelectedHistory
    {
        get => _selectedHistory;
        set => SetProperty(ref _selectedHistory, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// These are company-wide outstanding deferral totals, set by RefreshDeferredWidgetAsync. The
    /// SelectedBatchDeferred* pair below covers only the employees in the selected batch.
    /// </summary>
    public decimal DeferredFederalOutstanding
    {
        get => _deferredFederalOutstanding;
        set => SetProperty(ref _deferredFederalOutstanding, value);
    }

    public decimal DeferredStateOutstanding
    {
        get => _deferredStateOutstanding;
        set => SetProperty(ref _deferredStateOutstanding, value);
    }

    public decimal SelectedBatchDeferredFederal
    {
        get => _selectedBatchDeferredFederal;
        set => SetProperty(ref _selectedBatchDeferredFederal, value);
    }

    public decimal SelectedBatchDeferredState
    {
        get => _selectedBatchDeferredState;
        set => SetProperty(ref _selectedBatchDeferredState, value);
    }

    public string PresetNameInput
    {
        get => _presetNameInput;
        set => SetProperty(ref _presetNameInput, value);
    }

    public PayrollPresetItemViewModel? SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            if (!SetProperty(ref _selectedPreset, value))
            {
                return;
            }

            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// These are computed properties, so bindings see a change only when
    /// RaiseColumnVisibilityChanged raises their names. A name missing from ColumnOptions reads as
    /// shown.
    /// </summary>
    public bool ShowDateColumn => IsColumnSelected("Date");
    public bool ShowDebitColumn => IsColumnSelected("DebitAccount");
    public bool ShowCreditColumn => IsColumnSelected("CreditAccount");
    public bool ShowAmountColumn => IsColumnSelected("Amount");
    public bool ShowStoreColumn => IsColumnSelected("StoreId");
    public bool ShowCorrectionColumn => IsColumnSelected("IsCorrection");
    public bool ShowDescriptionColumn => IsColumnSelected("Description");

    public ICommand PreviewCommand { get; }
    public ICommand ExportCommand { get; }
    public ICommand RefreshHistoryCommand { get; }
    public ICommand SavePresetCommand { get; }
    public ICommand ApplyPresetCommand { get; }
    public ICommand DeletePresetCommand { get; }
    public ICommand SelectAllColumnsCommand { get; }
    public ICommand CloseCommand { get; }

    /// <summary>
    /// The steps run in sequence: batches, formats, history, company totals, batch totals, then
    /// presets. An exception in any step skips every later one. For example, if loading history
    /// fails, the presets never load and only the first error's message is shown.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            var batches = await _batchService.GetBatchesAsync(_companyId);
            Batches.Clear();
            // Only runs that are Finalized (or since printed), Calculated, Approved or Paid have figures
            // that can be exported. Draft or other states are left out.
            foreach (var item in batches.Where(x => x.Status is PayrollBatchStatus.Finalized or PayrollBatchStatus.Printed or PayrollBatchStatus.Calculated or PayrollBatchStatus.Approved or PayrollBatchStatus.Paid))
            {
                Batches.Add(item);
            }

            // The first batch becomes selected, or null when none qualify. Null leaves Preview and
            // Export disabled and the batch deferral totals at zero.
            SelectedBatch = Batches.FirstOrDefault();
            Formats.Clear();
            foreach (var format in _exportService.Formats)
            {
                Formats.Add(format);
            }

            // The first format becomes selected, or null when the export service offers none.
            // Export stays disabled until a format is set.
            SelectedFormat = Formats.FirstOrDefault();
            await LoadHistoryAsync();
            await RefreshDeferredWidgetAsync();
            await RefreshSelectedBatchDeferredAsync();
            await LoadPresetsAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load payroll export: {ex.Message}";
        }
    }

    /// <summary>
    /// Replaces the preview rows with the builder's output for the selected batch and the current
    /// Basis. Changing Basis afterwards leaves the old rows in place until the preview is run
    /// again.
    /// </summary>
    private async Task PreviewAsync()
    {
        if (SelectedBatch is null)
        {
            return;
        }

        var entries = await _journalBuilder.BuildAsync(_companyId, SelectedBatch.BatchId, Basis);
        PreviewEntries.Clear();
        foreach (var entry in entries)
        {
            PreviewEntries.Add(entry);
        }

        // The message counts the returned entries; for example, 12 entries gives "Preview loaded
        // with 12 journal lines."
        StatusMessage = $"Preview loaded with {entries.Count} journal lines.";
    }

    /// <summary>
    /// The guard repeats the ExportCommand predicate, so a direct call with nothing selected does
    /// nothing.
    /// </summary>
    private async Task ExportAsync()
    {
        if (SelectedBatch is null || string.IsNullOrWhiteSpace(SelectedFormat))
        {
            return;
        }

        // Exports are filed in a folder per day under Documents, for example
        // ...\zendeDex\Exports\PayrollJournals\2024-03-05. The date comes from the local clock.
        var exportFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "Exports",
            "PayrollJournals",
            DateTime.Today.ToString("yyyy-MM-dd"));

        // The file path returned by the export service is shown as given in the status message.
        var filePath = await _exportService.ExportAsync(
            _companyId,
            SelectedBatch.BatchId,
            Basis,
            SelectedFormat,
            exportFolder);

        StatusMessage = $"Exported to {filePath}";
        // History is reloaded so the new export appears in the list, which also moves
        // SelectedHistory back to the first entry.
        await LoadHistoryAsync();
    }

    /// <summary>
    /// Replaces the whole list and selects its first entry, or null when the company has no exports
    /// yet.
    /// </summary>
    private async Task LoadHistoryAsync()
    {
        var history = await _exportService.GetExportHistoryAsync(_companyId);
        ExportHistory.Clear();
        foreach (var item in history)
        {
            ExportHistory.Add(item);
        }

        SelectedHistory = ExportHistory.FirstOrDefault();
    }

    /// <summary>
    /// Copies the Federal and State parts of the company-wide outstanding deferral totals into the
    /// two widget properties.
    /// </summary>
    private async Task RefreshDeferredWidgetAsync()
    {
        var totals = await _paycheckService.GetOutstandingTaxDeferralTotalsAsync(_companyId);
        DeferredFederalOutstanding = totals.Federal;
        DeferredStateOutstanding = totals.State;
    }

    /// <summary>
    /// Both totals are zero when no batch is selected or the batch has no employees. Otherwise each
    /// distinct employee id is queried once and the map values are summed. For example, two
    /// employees owing 100 and 50 federal give 150. Errors here reuse the general load message.
    /// </summary>
    private async Task RefreshSelectedBatchDeferredAsync()
    {
        try
        {
            if (SelectedBatch is null || SelectedBatch.Employees.Count == 0)
            {
                SelectedBatchDeferredFederal = 0m;
                SelectedBatchDeferredState = 0m;
                return;
            }

            var employeeIds = SelectedBatch.Employees.Select(x => x.EmployeeId).Distinct().ToList();
            var map = await _paycheckService.GetOutstandingTaxDeferralsByEmployeesAsync(_companyId, employeeIds);
            SelectedBatchDeferredFederal = map.Values.Sum(x => x.Federal);
            SelectedBatchDeferredState = map.Values.Sum(x => x.State);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load payroll export: {ex.Message}";
        }
    }

    /// <summary>
    /// Seeds any missing default presets and saves only when something was added, so repeated loads
    /// do not rewrite the settings. The list then shows this report key's presets sorted by name,
    /// ignoring case.
    /// </summary>
    private async Task LoadPresetsAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the Presets collection is
            // changed on the thread that started the load.
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            settings.ReportFieldPresets ??= [];

            var reportKey = BuildPresetKey();
            var changed = EnsureDefaultPresets(settings, reportKey);
            if (changed)
            {
                await _settingsService.SaveAsync(settings).ConfigureAwait(true);
            }

            var presets = settings.ReportFieldPresets
                .Where(x => string.Equals(x.ReportKey, reportKey, StringComparison.Ordinal))
                .OrderBy(x => x.PresetName, StringComparer.OrdinalIgnoreCase)
                .Select(x => new PayrollPresetItemViewModel(x.PresetName, x.SelectedColumns, IsSystemPresetName(x.PresetName)))
                .ToList();
            Presets.Clear();
            foreach (var preset in presets)
            {
                Presets.Add(preset);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load payroll presets: {ex.Message}";
        }
    }

    /// <summary>
    /// The name is trimmed, and both blank and system names are rejected before the settings are
    /// touched. A preset with the same key and the same name (ignoring case) gets its columns
    /// replaced and keeps its stored spelling. For example, saving "cpa notes" over an existing
    /// "CPA Notes" updates "CPA Notes".
    /// </summary>
    private async Task SavePresetAsync()
    {
        var presetName = (PresetNameInput ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(presetName))
        {
            StatusMessage = "Enter a preset name first.";
            return;
        }

        if (IsSystemPresetName(presetName))
        {
            StatusMessage = $"'{presetName}' is a system preset and cannot be overwritten.";
            return;
        }

        try
        {
            // Columns are taken in ColumnOptions order. If no column is ticked, an empty list is
            // saved, and applying that preset later hides every column.
            var selectedColumns = ColumnOptions
                .Where(x => x.IsSelected)
                .Select(x => x.Name)
                .ToList();

            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            settings.ReportFieldPresets ??= [];

            var reportKey = BuildPresetKey();
            var existing = settings.ReportFieldPresets.FirstOrDefault(x =>
                string.Equals(x.ReportKey, reportKey, StringComparison.Ordinal) &&
                string.Equals(x.PresetName, presetName, StringComparison.OrdinalIgnoreCase));

            if (existing is null)
            {
                settings.ReportFieldPresets.Add(new ReportFieldPreset
                {
                    ReportKey = reportKey,
                    PresetName = presetName,
                    SelectedColumns = selectedColumns,
                    MaskSensitiveData = true
                });
            }
            else
            {
                existing.SelectedColumns = selectedColumns;
            }

            await _settingsService.SaveAsync(settings).ConfigureAwait(true);
            PresetNameInput = string.Empty;
            // The list is rebuilt from the saved settings before the new preset is reselected,
            // because LoadPresetsAsync creates fresh item view models.
            await LoadPresetsAsync().ConfigureAwait(true);
            SelectedPreset = Presets.FirstOrDefault(x => string.Equals(x.PresetName, presetName, StringComparison.OrdinalIgnoreCase));
            StatusMessage = $"Preset saved: {presetName}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to save preset: {ex.Message}";
        }
    }

    /// <summary>
    /// Columns not named in the preset are switched off, and names in the preset that match no
    /// option are ignored. For example, CPA View hides only StoreId, while HR Safe also hides
    /// DebitAccount, CreditAccount and Amount.
    /// </summary>
    private void ApplySelectedPreset(object? obj = null)
    {
        if (SelectedPreset is null)
        {
            return;
        }

        var set = SelectedPreset.SelectedColumns.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The finally block resets the flag even if a setter throws. Otherwise column changes
        // would stop notifying the view.
        _suppressColumnChanged = true;
        try
        {
            foreach (var option in ColumnOptions)
            {
                option.IsSelected = set.Contains(option.Name);
            }
        }
        finally
        {
            _suppressColumnChanged = false;
        }

        RaiseColumnVisibilityChanged();
        StatusMessage = $"Preset applied: {SelectedPreset.PresetName}";
    }

    /// <summary>
    /// Removes every entry under this report key whose name matches the selected preset, ignoring
    /// case, then saves and reloads the list.
    /// </summary>
    private async Task DeleteSelectedPresetAsync()
    {
        if (SelectedPreset is null)
        {
            StatusMessage = "Select a preset to delete.";
            return;
        }

        if (IsSystemPresetName(SelectedPreset.PresetName))
        {
            StatusMessage = $"'{SelectedPreset.PresetName}' is a system preset and cannot be deleted.";
            return;
        }

        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            var reportKey = BuildPresetKey();
            settings.ReportFieldPresets.RemoveAll(x =>
                string.Equals(x.ReportKey, reportKey, StringComparison.Ordinal) &&
                string.Equals(x.PresetName, SelectedPreset.PresetName, StringComparison.OrdinalIgnoreCase));
            await _settingsService.SaveAsync(settings).ConfigureAwait(true);

            // The name is kept before SelectedPreset is set to null, because the status message
            // needs it after the selection is gone.
            var deleted = SelectedPreset.PresetName;
            SelectedPreset = null;
            await LoadPresetsAsync().ConfigureAwait(true);
            StatusMessage = $"Preset deleted: {deleted}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to delete preset: {ex.Message}";
        }
    }

    /// <summary>
    /// Ticks every option under the suppression flag, then raises all visibility changes once.
    /// </summary>
    private void SelectAllColumns(object? obj = null)
    {
        _suppressColumnChanged = true;
        try
        {
            foreach (var option in ColumnOptions)
            {
                option.IsSelected = true;
            }
        }
        finally
        {
            _suppressColumnChanged = false;
        }
        RaiseColumnVisibilityChanged();
    }

    /// <summary>
    /// Runs once for each toggled option. During bulk updates it does nothing, and the bulk method
    /// raises the changes itself when it finishes.
    /// </summary>
    private void OnColumnSelectionChanged()
    {
        if (_suppressColumnChanged)
        {
            return;
        }
        RaiseColumnVisibilityChanged();
    }

    /// <summary>
    /// All seven names are raised whichever column changed, since the properties are cheap lookups
    /// over ColumnOptions.
    /// </summary>
    private void RaiseColumnVisibilityChanged()
    {
        OnPropertyChanged(nameof(ShowDateColumn));
        OnPropertyChanged(nameof(ShowDebitColumn));
        OnPropertyChanged(nameof(ShowCreditColumn));
        OnPropertyChanged(nameof(ShowAmountColumn));
        OnPropertyChanged(nameof(ShowStoreColumn));
        OnPropertyChanged(nameof(ShowCorrectionColumn));
        OnPropertyChanged(nameof(ShowDescriptionColumn));
    }

    /// <summary>
    /// The name lookup ignores case. An unknown name returns true, so a column without an option is
    /// always shown.
    /// </summary>
    private bool IsColumnSelected(string columnName)
    {
        return ColumnOptions.FirstOrDefault(x => string.Equals(x.Name, columnName, StringComparison.OrdinalIgnoreCase))?.IsSelected ?? true;
    }

    /// <summary>
    /// A fixed key that scopes this screen's presets within the shared preset list. Every
    /// comparison against it is ordinal, so case matters for the key.
    /// </summary>
    private static string BuildPresetKey()
    {
        return "payroll-center-journal-export";
    }

    private static bool IsSystemPresetName(string presetName)
    {
        return SystemPresetNames.Contains((presetName ?? string.Empty).Trim());
    }

    /// <summary>
    /// Adds only the defaults whose names are missing under this key and returns true if any were
    /// added. An existing entry with a system name keeps its stored columns untouched.
    /// </summary>
    private bool EnsureDefaultPresets(AppSettings settings, string reportKey)
    {
        var changed = false;
        var existingNames = settings.ReportFieldPresets
            .Where(x => string.Equals(x.ReportKey, reportKey, StringComparison.Ordinal))
            .Select(x => x.PresetName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var defaults = BuildDefaults(reportKey);
        foreach (var preset in defaults)
        {
            if (existingNames.Contains(preset.PresetName))
            {
                continue;
            }

            settings.ReportFieldPresets.Add(preset);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Builds new preset objects on each call, so the entries added to the settings do not share
    /// lists with one another. Owner View has all seven columns, CPA View omits StoreId, and HR
    /// Safe keeps only Date, StoreId, IsCorrection and Description.
    /// </summary>
    private static IReadOnlyList<ReportFieldPreset> BuildDefaults(string reportKey)
    {
        return
        [
            new ReportFieldPreset
            {
                ReportKey = reportKey,
                PresetName = "Owner View",
                SelectedColumns = ["Date", "DebitAccount", "CreditAccount", "Amount", "StoreId", "IsCorrection", "Description"],
                MaskSensitiveData = true
            },
            new ReportFieldPreset
            {
                ReportKey = reportKey,
                PresetName = "CPA View",
                SelectedColumns = ["Date", "DebitAccount", "CreditAccount", "Amount", "IsCorrection", "Description"],
                MaskSensitiveData = true
            },
            new ReportFieldPreset
            {
                ReportKey = reportKey,
                PresetName = "HR Safe",
                SelectedColumns = ["Date", "StoreId", "IsCorrection", "Description"],
                MaskSensitiveData = true
            }
        ];
    }
}
