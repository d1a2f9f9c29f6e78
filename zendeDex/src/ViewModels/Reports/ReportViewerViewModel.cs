using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.Services.Reports;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Reports;

/// <summary>
/// Shows one generated report table from the report center: fields and privacy with saved presets,
/// search, sort, grouping, a chart, paging, CSV/Excel/PDF export, print preview and, for rows that
/// name a correction target, the way to the screen that fixes it. Exports and the print preview
/// carry what the screen shows (chosen fields, masking, search and sort), not the raw table.
/// </summary>
public sealed class ReportViewerViewModel : ViewModelBase
{
    public const string NoColumn = "(None)";
    private const string CorrectionTargetColumn = "CorrectionTarget";
    private static readonly string[] SystemPresetNames = ["Owner View", "CPA View", "HR Safe"];
    // Identifiers that masking cuts to their last four characters.
    private static readonly string[] SensitiveColumnMarkers = ["SSN", "TIN", "EIN", "Bank", "Routing", "AccountNumber"];
    // Pay and money columns that the HR Safe preset leaves out.
    private static readonly string[] MoneyColumnMarkers = ["Gross", "Net", "Tax", "Amount", "Wage", "Withholding", "Deduction", "Contribution", "Cost", "Liability", "Delta"];

    private readonly ReportDataTable _table;
    private readonly ExportService _exportService;
    private readonly Action<EFileCorrectionTarget> _navigateToCorrectionTarget;
    private readonly ISettingsService _settingsService = new SettingsService();
    private readonly string _presetKey;
    private List<ReportViewerRow> _filteredRows = [];
    /// <summary>
    /// Set while a preset or Select All flips many field checkboxes, so each flip skips its own
    /// Refresh and one Refresh runs at the end.
    /// </summary>
    private bool _applyingPreset;
    private bool _maskSensitiveData;
    private string _searchText = string.Empty;
    private string _sortColumn = NoColumn;
    private bool _sortDescending;
    private string _groupColumn = NoColumn;
    private string _chartColumn;
    private string _chartValueColumn;
    private int _selectedPageSize = 50;
    private int _currentPage = 1;
    private ReportFieldPresetViewModel? _selectedPreset;
    private string _presetNameInput = string.Empty;
    private ReportViewerRow? _selectedRow;
    private string _statusMessage = string.Empty;

    public ReportViewerViewModel(
        ReportDataTable table,
        ExportService exportService,
        Action back,
        Action<EFileCorrectionTarget> navigateToCorrectionTarget,
        string presetName,
        bool maskSensitiveData)
    {
        _table = table;
        _exportService = exportService;
        _navigateToCorrectionTarget = navigateToCorrectionTarget;
        _maskSensitiveData = maskSensitiveData;
        // Built by the report center's helper so the key matches the one the report center reads.
        _presetKey = ReportCenterViewModel.BuildReportPresetKey(table.ReportTitle);

        ColumnOptions = new ObservableCollection<ReportColumnOption>(
            table.Columns.Select(c => new ReportColumnOption(c, true, OnColumnSelectionChanged)));
        // NoColumn comes first so every picker can turn its feature off.
        ColumnChoices = [NoColumn, .. table.Columns];
        _chartValueColumn = ResolveValueColumn(table.Columns);
        // The chart labels default to the first field that is not the value field, or NoColumn
        // when there is none.
        _chartColumn = table.Columns.FirstOrDefault(c => !string.Equals(c, _chartValueColumn, StringComparison.OrdinalIgnoreCase)) ?? NoColumn;

        BackCommand = new RelayCommand(back);
        SelectAllFieldsCommand = new RelayCommand(SelectAllFields);
        SavePresetCommand = new AsyncRelayCommand(SavePresetAsync);
        PreviousPageCommand = new RelayCommand(() => CurrentPage--, () => CurrentPage > 1);
        NextPageCommand = new RelayCommand(() => CurrentPage++, () => CurrentPage < PageCount);
        ExportCsvCommand = new AsyncRelayCommand(() => ExportAsync("CSV", ".csv", _exportService.ExportCsvAsync));
        ExportExcelCommand = new AsyncRelayCommand(() => ExportAsync("Excel", ".xml", _exportService.ExportExcelAsync));
        ExportPdfCommand = new AsyncRelayCommand(() => ExportAsync("PDF", ".pdf", _exportService.ExportPdfAsync));
        PrintPreviewCommand = new AsyncRelayCommand(PrintPreviewAsync);
        OpenSelectedCorrectionCommand = new RelayCommand(OpenSelectedCorrection, () => SelectedRow?.CorrectionTarget is not null);
        OpenAllCorrectionsCommand = new RelayCommand(OpenAllCorrections, () => HasCorrectionTargets);

        // The system presets apply at once; saved presets for this report arrive with the settings.
        foreach (var name in SystemPresetNames)
        {
            Presets.Add(BuildSystemPreset(name));
        }

        _selectedPreset = Presets.FirstOrDefault(p => string.Equals(p.PresetName, presetName, StringComparison.OrdinalIgnoreCase));
        if (_selectedPreset is not null)
        {
            ApplyPreset(_selectedPreset);
        }

        Refresh();
        // Not awaited; errors end up in StatusMessage. A saved preset is picked only when no
        // system preset matched the requested name.
        _ = LoadPresetsAsync(presetName);
    }

    public string Title => _table.ReportTitle;
    public string CompanyName => _table.CompanyName;
    public string ReportPeriodLabel => _table.ReportPeriodLabel;
    public string GeneratedLabel => $"Generated {_table.GeneratedAtLocal:yyyy-MM-dd HH:mm}";
    public string ConfidentialityLabel => _table.ConfidentialityLabel;

    public ObservableCollection<ReportColumnOption> ColumnOptions { get; }
    /// <summary>Choices for the sort, group and chart pickers; <see cref="NoColumn"/> turns the feature off.</summary>
    public IReadOnlyList<string> ColumnChoices { get; }
    public ObservableCollection<string> VisibleColumns { get; } = [];
    public ObservableCollection<ReportViewerRow> PageRows { get; } = [];
    public ObservableCollection<ReportGroupSummaryItem> GroupSummaries { get; } = [];
    public ObservableCollection<ChartSegmentItem> ChartItems { get; } = [];
    public ObservableCollection<ReportFieldPresetViewModel> Presets { get; } = [];
    public IReadOnlyList<int> PageSizeOptions { get; } = [25, 50, 100, 250];

    public int TotalRowCount => _filteredRows.Count;
    public string RowCountLabel => $"{_filteredRows.Count} of {_table.Rows.Count} row(s)";
    /// <summary>
    /// At least one page even with no rows, so CurrentPage can always clamp to 1; e.g. 101 rows at
    /// 50 per page gives 3 pages.
    /// </summary>
    public int PageCount => Math.Max(1, (int)Math.Ceiling(_filteredRows.Count / (double)SelectedPageSize));
    public string PageLabel => $"Page {CurrentPage} of {PageCount}";
    public bool HasGroupSummary => GroupSummaries.Count > 0;
    public bool HasChart => ChartItems.Count > 0;
    /// <summary>
    /// False whenever the table has no CorrectionTarget field, whatever the rows hold.
    /// </summary>
    public bool HasCorrectionTargets => _table.Columns.Contains(CorrectionTargetColumn, StringComparer.OrdinalIgnoreCase)
                                        && _filteredRows.Any(r => r.CorrectionTarget is not null);
    public bool IsFinalizationRiskTrend => string.Equals(_table.ReportKey, "payroll-finalization-risk-trend", StringComparison.OrdinalIgnoreCase);
    public string FinalizationRiskTrendInsight => IsFinalizationRiskTrend ? BuildRiskTrendInsight() : string.Empty;

    public bool MaskSensitiveData
    {
        get => _maskSensitiveData;
        set
        {
            // Shown values are masked when rows are built, so a masking change needs a full
            // rebuild.
            if (SetProperty(ref _maskSensitiveData, value))
            {
                Refresh();
            }
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value ?? string.Empty))
            {
                Refresh();
            }
        }
    }

    public string SortColumn
    {
        get => _sortColumn;
        set
        {
            if (SetProperty(ref _sortColumn, value ?? NoColumn))
            {
                Refresh();
            }
        }
    }

    public bool SortDescending
    {
        get => _sortDescending;
        set
        {
            if (SetProperty(ref _sortDescending, value))
            {
                Refresh();
            }
        }
    }

    public string GroupColumn
    {
        get => _groupColumn;
        set
        {
            if (SetProperty(ref _groupColumn, value ?? NoColumn))
            {
                Refresh();
            }
        }
    }

    public string ChartColumn
    {
        get => _chartColumn;
        set
        {
            if (SetProperty(ref _chartColumn, value ?? NoColumn))
            {
                Refresh();
            }
        }
    }

    public string ChartValueColumn
    {
        get => _chartValueColumn;
        set
        {
            if (SetProperty(ref _chartValueColumn, value ?? NoColumn))
            {
                Refresh();
            }
        }
    }

    public int SelectedPageSize
    {
        get => _selectedPageSize;
        set
        {
            // Values of zero or less are ignored; PageCount divides by this size.
            if (value > 0 && SetProperty(ref _selectedPageSize, value))
            {
                _currentPage = 1;
                FillPage();
            }
        }
    }

    public int CurrentPage
    {
        get => _currentPage;
        set
        {
            // Clamped to 1..PageCount, so the Previous and Next commands can never step past
            // either end.
            if (SetProperty(ref _currentPage, Math.Clamp(value, 1, PageCount)))
            {
                FillPage();
            }
        }
    }

    public ReportFieldPresetViewModel? SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            if (SetProperty(ref _selectedPreset, value) && value is not null)
            {
                ApplyPreset(value);
                Refresh();
            }
        }
    }

    public string PresetNameInput
    {
        get => _presetNameInput;
        set => SetProperty(ref _presetNameInput, value);
    }

    public ReportViewerRow? SelectedRow
    {
        get => _selectedRow;
        set
        {
            if (SetProperty(ref _selectedRow, value))
            {
                // OpenSelectedCorrectionCommand can run only when the selected row names a target.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand BackCommand { get; }
    public ICommand SelectAllFieldsCommand { get; }
    public ICommand SavePresetCommand { get; }
    public ICommand PreviousPageCommand { get; }
    public ICommand NextPageCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportExcelCommand { get; }
    public ICommand ExportPdfCommand { get; }
    public ICommand PrintPreviewCommand { get; }
    public ICommand OpenSelectedCorrectionCommand { get; }
    public ICommand OpenAllCorrectionsCommand { get; }

    /// <summary>
    /// The table as the screen shows it: chosen fields in table order, masked when asked, with the
    /// search and sort applied and every page included.
    /// </summary>
    public ReportDataTable BuildVisibleTable() => new()
    {
        ReportKey = _table.ReportKey,
        ReportTitle = _table.ReportTitle,
        CompanyName = _table.CompanyName,
        ReportPeriodLabel = _table.ReportPeriodLabel,
        GeneratedAtLocal = _table.GeneratedAtLocal,
        ConfidentialityLabel = _table.ConfidentialityLabel,
        Columns = VisibleColumns.ToList(),
        Rows = _filteredRows.Select(r => VisibleColumns.ToDictionary(c => c, c => r.Display[c], StringComparer.OrdinalIgnoreCase)).ToList()
    };

    private void OnColumnSelectionChanged()
    {
        if (!_applyingPreset)
        {
            Refresh();
        }
    }

    private void SelectAllFields()
    {
        _applyingPreset = true;
        foreach (var option in ColumnOptions)
        {
            option.IsSelected = true;
        }

        _applyingPreset = false;
        Refresh();
    }

    private void ApplyPreset(ReportFieldPresetViewModel preset)
    {
        _applyingPreset = true;
        foreach (var option in ColumnOptions)
        {
            // Names match ignoring case; preset fields that this table lacks are ignored, and
            // fields missing from the preset are unticked.
            option.IsSelected = preset.SelectedColumns.Contains(option.Name, StringComparer.OrdinalIgnoreCase);
        }

        _applyingPreset = false;
        // Owner View keeps the masking the card asked for; every other preset brings its own.
        if (!string.Equals(preset.PresetName, "Owner View", StringComparison.OrdinalIgnoreCase))
        {
            // Sets the field, not the property, so no Refresh runs here; the constructor and the
            // SelectedPreset setter refresh after this returns.
            _maskSensitiveData = preset.MaskSensitiveData;
            OnPropertyChanged(nameof(MaskSensitiveData));
        }
    }

    /// <summary>
    /// Owner View and CPA View show every field, CPA View masked; HR Safe leaves out the pay and
    /// money fields and masks the rest.
    /// </summary>
    private ReportFieldPresetViewModel BuildSystemPreset(string name)
    {
        var columns = name == "HR Safe"
            ? _table.Columns.Where(c => !MoneyColumnMarkers.Any(m => c.Contains(m, StringComparison.OrdinalIgnoreCase))).ToList()
            : _table.Columns.ToList();
        // Masking is on for every system preset except Owner View.
        return new ReportFieldPresetViewModel(name, columns, name != "Owner View", isSystemPreset: true);
    }

    private async Task LoadPresetsAsync(string requestedPresetName)
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            var saved = (settings.ReportFieldPresets ?? [])
                .Where(x => string.Equals(x.ReportKey, _presetKey, StringComparison.OrdinalIgnoreCase)
                            && !SystemPresetNames.Contains(x.PresetName.Trim(), StringComparer.OrdinalIgnoreCase))
                .OrderBy(x => x.PresetName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            foreach (var preset in saved)
            {
                var item = new ReportFieldPresetViewModel(preset.PresetName, preset.SelectedColumns, preset.MaskSensitiveData, isSystemPreset: false);
                Presets.Add(item);
                if (_selectedPreset is null && string.Equals(preset.PresetName.Trim(), requestedPresetName?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    // Goes through the property so the preset is applied and the screen refreshed.
                    SelectedPreset = item;
                }
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to load saved presets: " + ex.Message;
        }
    }

    /// <summary>
    /// Saves the chosen fields and masking under this report's preset key, the key the report
    /// center reads to offer the preset on the card. A system preset name is refused.
    /// </summary>
    private async Task SavePresetAsync()
    {
        var name = (PresetNameInput ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            StatusMessage = "Enter a preset name first.";
            return;
        }

        if (SystemPresetNames.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            StatusMessage = $"'{name}' is a system preset and cannot be overwritten.";
            return;
        }

        try
        {
            var columns = ColumnOptions.Where(x => x.IsSelected).Select(x => x.Name).ToList();
            var settings = await _settingsService.LoadAsync();
            // Settings saved without this list load it as null.
            settings.ReportFieldPresets ??= [];
            // A name matching ignoring case overwrites that preset and keeps its first-saved
            // spelling.
            var stored = settings.ReportFieldPresets.FirstOrDefault(x =>
                string.Equals(x.ReportKey, _presetKey, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.PresetName, name, StringComparison.OrdinalIgnoreCase));
            if (stored is null)
            {
                stored = new ReportFieldPreset { ReportKey = _presetKey, PresetName = name };
                settings.ReportFieldPresets.Add(stored);
            }

            stored.SelectedColumns = columns;
            stored.MaskSensitiveData = MaskSensitiveData;
            await _settingsService.SaveAsync(settings);

            var item = new ReportFieldPresetViewModel(stored.PresetName, columns, MaskSensitiveData, isSystemPreset: false);
            var existing = Presets.FirstOrDefault(p => string.Equals(p.PresetName, stored.PresetName, StringComparison.OrdinalIgnoreCase));
            if (existing is not null)
            {
                // Replaced in place so the preset keeps its position in the list.
                Presets[Presets.IndexOf(existing)] = item;
            }
            else
            {
                Presets.Add(item);
            }

            // Sets the field, not the property, so the preset is not applied again; the screen
            // already shows these choices.
            _selectedPreset = item;
            OnPropertyChanged(nameof(SelectedPreset));
            StatusMessage = $"Preset saved: {stored.PresetName}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to save preset: " + ex.Message;
        }
    }

    /// <summary>
    /// Recomputes the shown rows from the table: search over the shown fields, sort, group counts,
    /// the chart and the first page.
    /// </summary>
    private void Refresh()
    {
        var columns = ColumnOptions.Where(x => x.IsSelected).Select(x => x.Name).ToList();
        VisibleColumns.Clear();
        foreach (var column in columns)
        {
            VisibleColumns.Add(column);
        }

        IEnumerable<ReportViewerRow> rows = _table.Rows.Select(BuildRow);
        var search = SearchText.Trim();
        if (search.Length > 0)
        {
            // Matches the shown text of the chosen fields only, so masked values match only as
            // masked and hidden fields are never searched.
            rows = rows.Where(r => columns.Any(c => r.Display[c].Contains(search, StringComparison.OrdinalIgnoreCase)));
        }

        if (_table.Columns.Contains(SortColumn))
        {
            var comparer = Comparer<string>.Create(CompareCells);
            // Sorts on the generated values, so a masked column still sorts by its real value.
            // OrderBy is stable, so ties keep table order.
            rows = SortDescending
                ? rows.OrderByDescending(r => r.Source.GetValueOrDefault(SortColumn, string.Empty), comparer)
                : rows.OrderBy(r => r.Source.GetValueOrDefault(SortColumn, string.Empty), comparer);
        }

        _filteredRows = rows.ToList();

        GroupSummaries.Clear();
        if (_table.Columns.Contains(GroupColumn))
        {
            foreach (var group in _filteredRows
                         .GroupBy(r => r.Display[GroupColumn], StringComparer.OrdinalIgnoreCase)
                         .OrderByDescending(g => g.Count())
                         .ThenBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
            {
                GroupSummaries.Add(new ReportGroupSummaryItem(string.IsNullOrEmpty(group.Key) ? "(Blank)" : group.Key, group.Count()));
            }
        }

        ChartItems.Clear();
        if (_table.Columns.Contains(ChartColumn) && _table.Columns.Contains(ChartValueColumn))
        {
            // Like the PDF's data snapshot: positive totals per label, the eight largest.
            foreach (var point in _filteredRows
                         .GroupBy(r => r.Display[ChartColumn])
                         .Select(g => new ChartSegmentItem
                         {
                             Label = string.IsNullOrEmpty(g.Key) ? "(Blank)" : g.Key,
                             Value = g.Sum(r => ParseDecimal(r.Source.GetValueOrDefault(ChartValueColumn, string.Empty)) ?? 0m)
                         })
                         .Where(x => x.Value > 0)
                         .OrderByDescending(x => x.Value)
                         .Take(8))
            {
                ChartItems.Add(point);
            }
        }

        // Any change to fields, search, sort or masking returns to the first page.
        _currentPage = 1;
        FillPage();
        OnPropertyChanged(nameof(TotalRowCount));
        OnPropertyChanged(nameof(RowCountLabel));
        OnPropertyChanged(nameof(HasGroupSummary));
        OnPropertyChanged(nameof(HasChart));
        OnPropertyChanged(nameof(HasCorrectionTargets));
        OnPropertyChanged(nameof(FinalizationRiskTrendInsight));
    }

    private void FillPage()
    {
        _currentPage = Math.Clamp(_currentPage, 1, PageCount);
        PageRows.Clear();
        foreach (var row in _filteredRows.Skip((_currentPage - 1) * SelectedPageSize).Take(SelectedPageSize))
        {
            // Cells is written on the shared row object each time a page is filled, so it follows
            // the current field choice.
            row.Cells = VisibleColumns.Select(c => row.Display[c]).ToList();
            PageRows.Add(row);
        }

        OnPropertyChanged(nameof(CurrentPage));
        OnPropertyChanged(nameof(PageCount));
        OnPropertyChanged(nameof(PageLabel));
        // The paging and correction commands' CanExecute depend on the page and row state just
        // changed.
        CommandManager.InvalidateRequerySuggested();
    }

    private ReportViewerRow BuildRow(Dictionary<string, string> source)
    {
        var display = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var column in _table.Columns)
        {
            // A field missing from the row, or holding null, shows as empty text.
            var value = source.GetValueOrDefault(column, string.Empty) ?? string.Empty;
            display[column] = MaskSensitiveData && IsSensitiveColumn(column) ? MaskValue(value) : value;
        }

        // Read from the generated values; a missing or unrecognised name leaves the row without a
        // target.
        EFileCorrectionTarget? target = source.TryGetValue(CorrectionTargetColumn, out var text)
                                        && Enum.TryParse<EFileCorrectionTarget>(text, ignoreCase: true, out var parsed)
            ? parsed
            : null;
        return new ReportViewerRow(source, display, target);
    }

    private static bool IsSensitiveColumn(string column) =>
        SensitiveColumnMarkers.Any(m => column.Contains(m, StringComparison.OrdinalIgnoreCase));

    /// <summary>Keeps the last four characters; a value that is already masked stays as it is.</summary>
    private static string MaskValue(string value)
    {
        if (string.IsNullOrEmpty(value) || value.Contains('*'))
        {
            return value;
        }

        // "123456789" becomes "*****6789"; a value of four characters or fewer is fully starred,
        // e.g. "1234" becomes "****".
        return value.Length <= 4 ? new string('*', value.Length) : new string('*', value.Length - 4) + value[^4..];
    }

    /// <summary>Numbers compare as numbers, dates as dates, anything else as text ignoring case.</summary>
    private static int CompareCells(string? left, string? right)
    {
        // Both cells must parse as numbers to compare as numbers; otherwise dates are tried, then
        // text.
        if (ParseDecimal(left) is { } a && ParseDecimal(right) is { } b)
        {
            return a.CompareTo(b);
        }

        // Invariant culture reads a slash date as month first.
        if (DateTime.TryParse(left, CultureInfo.InvariantCulture, DateTimeStyles.None, out var da)
            && DateTime.TryParse(right, CultureInfo.InvariantCulture, DateTimeStyles.None, out var db))
        {
            return da.CompareTo(db);
        }

        return StringComparer.OrdinalIgnoreCase.Compare(left, right);
    }

    private static decimal? ParseDecimal(string? value)
    {
        // Strips "$", "," and "%" first, so "$1,200.50" reads as 1200.50 and "12%" as 12; a
        // leading or trailing sign is allowed.
        var cleaned = (value ?? string.Empty).Replace("$", string.Empty).Replace(",", string.Empty).Replace("%", string.Empty).Trim();
        return decimal.TryParse(cleaned, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed) ? parsed : null;
    }

    /// <summary>The same money column the PDF's data snapshot picks: Gross, then Net, Tax, Amount, Total, Wages, Liability.</summary>
    private static string ResolveValueColumn(IReadOnlyList<string> columns)
    {
        // Key order decides: with both "NetPay" and "GrossPay" present, "GrossPay" is chosen;
        // NoColumn turns the chart off.
        foreach (var key in new[] { "Gross", "Net", "Tax", "Amount", "Total", "Wages", "Liability" })
        {
            var column = columns.FirstOrDefault(c => c.Contains(key, StringComparison.OrdinalIgnoreCase));
            if (column is not null)
            {
                return column;
            }
        }

        return NoColumn;
    }

    private string BuildRiskTrendInsight()
    {
        // Each shown row counts as one day.
        var days = _filteredRows.Count;
        if (days == 0)
        {
            return "No finalizations in this period.";
        }

        var finalizations = _filteredRows.Sum(r => ParseDecimal(r.Source.GetValueOrDefault("Finalizations")) ?? 0m);
        var needsReview = _filteredRows.Sum(r => ParseDecimal(r.Source.GetValueOrDefault("NeedsReviewCount")) ?? 0m);
        // A row without a parsable score counts as zero in the average.
        var averageScore = _filteredRows.Average(r => ParseDecimal(r.Source.GetValueOrDefault("AverageGateScore")) ?? 0m);
        var bands = _filteredRows
            .GroupBy(r => r.Source.GetValueOrDefault("RiskBand", string.Empty), StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(g => g.Count())
            .Select(g => $"{g.Key} {g.Count()}");
        return $"{days} day(s), {finalizations:0} finalization(s), {needsReview:0} needing review; average gate score {averageScore:0.0}. Risk bands: {string.Join(", ", bands)}.";
    }

    private async Task ExportAsync(string label, string extension, Func<ReportDataTable, string, CancellationToken, Task<string>> export)
    {
        try
        {
            // The folder follows the company and the year the report was generated; the file name
            // carries the current time to the second, so repeat exports get new names.
            var folder = ReportOutputPaths.GetDefaultReportsDirectory(_table.CompanyName, _table.GeneratedAtLocal.Year);
            // Sanitized after the whole name is built, so characters in the report title are
            // covered.
            var fileName = ReportOutputPaths.SanitizeFileName($"{_table.ReportTitle}_{DateTime.Now:yyyyMMdd_HHmmss}{extension}");
            var path = await export(BuildVisibleTable(), Path.Combine(folder, fileName), CancellationToken.None);
            StatusMessage = $"{label} exported: {path}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"{label} export failed: {ex.Message}";
        }
    }

    /// <summary>Writes the shown table as a PDF to the cache folder and opens it in the system viewer.</summary>
    private async Task PrintPreviewAsync()
    {
        try
        {
            var fileName = ReportOutputPaths.SanitizeFileName($"{_table.ReportTitle}_preview_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
            // Goes to the cache folder, not the reports folder, so a preview is never filed with
            // the exports.
            var path = await _exportService.ExportPdfAsync(BuildVisibleTable(), Path.Combine(FileSystem.CacheDirectory, fileName));
            await Launcher.OpenAsync(new OpenFileRequest(Title, new ReadOnlyFile(path)));
            StatusMessage = "Print preview opened: " + path;
        }
        catch (Exception ex)
        {
            StatusMessage = "Print preview failed: " + ex.Message;
        }
    }

    private void OpenSelectedCorrection()
    {
        if (SelectedRow?.CorrectionTarget is { } target)
        {
            _navigateToCorrectionTarget(target);
        }
    }

    /// <summary>Opens each distinct correction target among the shown rows, in the order they appear.</summary>
    private void OpenAllCorrections()
    {
        // Distinct keeps first appearance, so targets open in row order, each once.
        var targets = _filteredRows.Select(r => r.CorrectionTarget).OfType<EFileCorrectionTarget>().Distinct().ToList();
        if (targets.Count == 0)
        {
            StatusMessage = "No corrections to open.";
            return;
        }

        foreach (var target in targets)
        {
            _navigateToCorrectionTarget(target);
        }
    }
}

/// <summary>
/// One table row: the generated values, the values as shown (masked when asked) and, when the row
/// names one, the screen that corrects it. Cells holds the shown values in field order.
/// </summary>
public sealed class ReportViewerRow
{
    public ReportViewerRow(Dictionary<string, string> source, Dictionary<string, string> display, EFileCorrectionTarget? correctionTarget)
    {
        Source = source;
        Display = display;
        CorrectionTarget = correctionTarget;
    }

    public Dictionary<string, string> Source { get; }
    public Dictionary<string, string> Display { get; }
    public EFileCorrectionTarget? CorrectionTarget { get; }
    public IReadOnlyList<string> Cells { get; set; } = [];
}

public sealed record ReportGroupSummaryItem(string Group, int Count);
