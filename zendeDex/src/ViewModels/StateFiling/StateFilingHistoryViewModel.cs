/*
 * Loads a company's state filing records once per refresh and shows them in a list that can be
 * narrowed by state code. RefreshAsync fetches the records into _allRows, and ApplyFilters
 * rebuilds the bound Rows collection from them. Rows are sorted newest first, and the current
 * selection is kept when it is still present. The busy flag and the selected row are the two
 * conditions that enable the commands, and changing either asks WPF to re-evaluate them. The
 * details and raw-response commands show the selected record in a message box.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models.StateFiling;
using zendeDex.Services.StateFiling;

namespace zendeDex.ViewModels.StateFiling;

public sealed class StateFilingHistoryViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IStateFilingManagerService _stateFilingManager;

    private StateFilingHistory? _selectedRow;
    private bool _isBusy;
    /// <summary>
    /// Holds the full unfiltered result of the last successful load, so switching filters never
    /// calls the service again. It starts empty, so filtering before the first load yields no rows.
    /// </summary>
    private IReadOnlyList<StateFilingHistory> _allRows = Array.Empty<StateFilingHistory>();

    /// <summary>
    /// The value "All" is matched exactly and case-sensitively in ApplyFilters and turns filtering
    /// off, while any other value is compared with StateCode ignoring case.
    /// </summary>
    private string _selectedStateFilter = "All";
    private string _statusMessage = string.Empty;

    public StateFilingHistoryViewModel(
        Guid companyId,
        IStateFilingManagerService stateFilingManager,
        Action? closeAction = null)
    {
        _companyId = companyId;
        _stateFilingManager = stateFilingManager;

        Rows = new ObservableCollection<StateFilingHistory>();
        StateFilters = new ObservableCollection<string> { "All", "NC", "SC", "VA" };

        // Refresh is disabled while a load runs, and the IsBusy setter forces WPF to re-query it,
        // just as the SelectedRow setter does for the two row commands.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, _ => !IsBusy);
        ViewDetailsCommand = new RelayCommand(ViewDetails, () => SelectedRow is not null);
        OpenRawResponseCommand = new RelayCommand(OpenRawResponse, () => SelectedRow is not null);
        CloseCommand = closeAction is null ? null : new RelayCommand(closeAction);

        // The load is started without being awaited. RefreshAsync catches every exception, so a
        // failure ends up in StatusMessage instead of escaping the constructor.
        _ = RefreshAsync();
    }

    public ObservableCollection<StateFilingHistory> Rows { get; }
    public ObservableCollection<string> StateFilters { get; }

    public string SelectedStateFilter
    {
        get => _selectedStateFilter;
        set
        {
            if (!SetProperty(ref _selectedStateFilter, value)) return;
            ApplyFilters();
        }
    }

    public StateFilingHistory? SelectedRow
    {
        get => _selectedRow;
        set
        {
            if (!SetProperty(ref _selectedRow, value)) return;
            CommandManager.InvalidateRequerySuggested();
        }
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
            if (!SetProperty(ref _isBusy, value)) return;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand RefreshCommand { get; }
    public ICommand ViewDetailsCommand { get; }
    public ICommand OpenRawResponseCommand { get; }
    public ICommand? CloseCommand { get; }

    private async Task RefreshAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;

        try
        {
            // Awaiting without ConfigureAwait(false) resumes on the captured context, so when this
            // starts on the UI thread the collection updates below also run there.
            var rows = await _stateFilingManager.GetHistoryAsync(_companyId, CancellationToken.None);
            _allRows = rows;
            ApplyFilters();
            // The count is taken from Rows after filtering: for example, 5 loaded records with the
            // NC filter matching 2 gives "Loaded 2". It is not recomputed when the filter later
            // changes.
            StatusMessage = $"Loaded {Rows.Count} filing record(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed to load filing history: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ApplyFilters()
    {
        IEnumerable<StateFilingHistory> query = _allRows;

        if (SelectedStateFilter != "All")
        {
            query = query.Where(x => string.Equals(x.StateCode, SelectedStateFilter, StringComparison.OrdinalIgnoreCase));
        }

        var ordered = query
            .OrderByDescending(x => x.Timestamp)
            .ToList();

        // The same collection instance is cleared and refilled, so bound controls keep their
        // binding.
        Rows.Clear();
        foreach (var row in ordered)
        {
            Rows.Add(row);
        }

        // Keeps the current selection if it survives the filter, otherwise moves to the newest
        // row, or to null when Rows is empty. For example, rows NC (Jan), SC (Mar) and SC (Feb)
        // with NC selected and the SC filter give Rows SC Mar, SC Feb and select SC Mar.
        if (SelectedRow is null || !Rows.Contains(SelectedRow))
        {
            SelectedRow = Rows.FirstOrDefault();
        }
    }

    private void ViewDetails()
    {
        if (SelectedRow is null) return;

        // Shows the amount with two decimals (N2) and the timestamp as a short date and time (g),
        // both in the current culture.
        MessageBox.Show(
            $"State: {SelectedRow.StateCode}\n" +
            $"Type: {SelectedRow.FilingType}\n" +
            $"Period: {SelectedRow.Period}\n" +
            $"Amount Filed: {SelectedRow.AmountFiled:N2}\n" +
            $"Status: {SelectedRow.Status}\n" +
            $"Confirmation: {SelectedRow.ConfirmationNumber}\n" +
            $"Timestamp: {SelectedRow.Timestamp:g}",
            "State Filing Detail",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void OpenRawResponse()
    {
        if (SelectedRow is null) return;

        // A blank or whitespace-only response shows a placeholder instead of an empty box.
        MessageBox.Show(
            string.IsNullOrWhiteSpace(SelectedRow.RawResponse) ? "No raw response stored." : SelectedRow.RawResponse,
            "Raw Response",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
}
