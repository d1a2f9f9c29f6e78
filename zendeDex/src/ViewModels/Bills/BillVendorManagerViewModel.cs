/*
 * Manages the company's vendor list inside an overlay. It loads vendors on construction, and after
 * adding, saving or deleting it calls the save callback it was given so the host can react. Adding
 * and deleting reload the list from the service afterwards, while save-all writes the edited items
 * back without reloading. Close only calls the supplied close action.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;

namespace zendeDex.ViewModels.Bills;

public sealed class BillVendorManagerViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly BillLedgerService _ledgerService;
    private readonly Action _onSaved;
    private readonly Action _close;

    private BillVendor? _selectedItem;
    private string _newVendor = string.Empty;
    /// <summary>
    /// New vendors default to the category "General" and the terms "Net 30", and AddAsync uses the
    /// same values when either field is left blank.
    /// </summary>
    private string _newDefaultCategory = "General";
    private string _newDefaultTerms = "Net 30";
    private string _statusMessage = "Ready";

    public BillVendorManagerViewModel(Guid companyId, BillLedgerService ledgerService, Action onSaved, Action close)
    {
        _companyId = companyId;
        _ledgerService = ledgerService;
        _onSaved = onSaved;
        _close = close;
        Items = new ObservableCollection<BillVendor>();
        AddCommand = new AsyncRelayCommand(AddAsync);
        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync);
        CloseCommand = new RelayCommand(() => _close());
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        _ = LoadAsync();
    }

    public ObservableCollection<BillVendor> Items { get; }
    public ICommand AddCommand { get; }
    public ICommand SaveAllCommand { get; }
    public ICommand DeleteSelectedCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand RefreshCommand { get; }

    public string NewVendor { get => _newVendor; set => SetProperty(ref _newVendor, value); }
    public string NewDefaultCategory { get => _newDefaultCategory; set => SetProperty(ref _newDefaultCategory, value); }
    public string NewDefaultTerms { get => _newDefaultTerms; set => SetProperty(ref _newDefaultTerms, value); }
    public BillVendor? SelectedItem { get => _selectedItem; set => SetProperty(ref _selectedItem, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    /// <summary>
    /// Clears the list before awaiting the service, so the list stays empty while loading and stays
    /// empty if the load fails, with the error shown in the status message.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            Items.Clear();
            foreach (var item in await _ledgerService.GetVendorsAsync(_companyId).ConfigureAwait(true))
            {
                Items.Add(item);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load vendors: " + ex.Message;
        }
    }

    /// <summary>
    /// Blank names are ignored without a message. The name and both defaults are trimmed, and only
    /// the name field is cleared afterwards, so the defaults carry over to the next vendor.
    /// </summary>
    private async Task AddAsync()
    {
        if (string.IsNullOrWhiteSpace(NewVendor))
        {
            return;
        }

        await _ledgerService.UpsertVendorAsync(_companyId, new BillVendor
        {
            Name = NewVendor.Trim(),
            DefaultCategory = string.IsNullOrWhiteSpace(NewDefaultCategory) ? "General" : NewDefaultCategory.Trim(),
            DefaultPaymentTerms = string.IsNullOrWhiteSpace(NewDefaultTerms) ? "Net 30" : NewDefaultTerms.Trim()
        }).ConfigureAwait(true);

        NewVendor = string.Empty;
        // Reloading before the save callback runs means the list already shows the stored vendor;
        // the status text set last replaces any load error message.
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Vendor added.";
    }

    private async Task SaveAllAsync()
    {
        // Rows with a blank name are skipped silently, and the rest are upserted one awaited call
        // at a time.
        foreach (var item in Items.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
        {
            await _ledgerService.UpsertVendorAsync(_companyId, item).ConfigureAwait(true);
        }

        _onSaved();
        StatusMessage = "Vendors saved.";
    }

    private async Task DeleteSelectedAsync()
    {
        if (SelectedItem is null)
        {
            return;
        }

        // Deletes by the selected vendor's id and then rebuilds the list from the service.
        await _ledgerService.DeleteVendorAsync(_companyId, SelectedItem.Id).ConfigureAwait(true);
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Vendor deleted.";
    }
}
