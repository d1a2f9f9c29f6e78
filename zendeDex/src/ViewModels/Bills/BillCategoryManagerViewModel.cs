/*
 * Manages a company's bill categories for listing, adding, saving and deleting. Each change goes
 * through the ledger service, and the saved callback then lets the caller refresh. Add and delete
 * reload the list from the service afterwards, while save-all writes the edited items as they
 * stand. The constructor starts the first load without waiting for it, and the refresh command
 * runs the same load again.
 */
using System.Collections.ObjectModel;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using System.Windows.Input;

namespace zendeDex.ViewModels.Bills;

public sealed class BillCategoryManagerViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly BillLedgerService _ledgerService;
    private readonly Action _onSaved;
    private readonly Action _close;

    private BillCategory? _selectedItem;
    private string _newCategory = string.Empty;
    private string _statusMessage = "Ready";

    public BillCategoryManagerViewModel(Guid companyId, BillLedgerService ledgerService, Action onSaved, Action close)
    {
        _companyId = companyId;
        _ledgerService = ledgerService;
        _onSaved = onSaved;
        _close = close;

        Items = new ObservableCollection<BillCategory>();
        AddCommand = new AsyncRelayCommand(AddAsync);
        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync);
        CloseCommand = new RelayCommand(() => _close());
        RefreshCommand = new AsyncRelayCommand(LoadAsync);

        // Not awaited; a load failure shows up only in StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<BillCategory> Items { get; }
    public ICommand AddCommand { get; }
    public ICommand SaveAllCommand { get; }
    public ICommand DeleteSelectedCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand RefreshCommand { get; }

    public string NewCategory
    {
        get => _newCategory;
        set => SetProperty(ref _newCategory, value);
    }

    public BillCategory? SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    private async Task LoadAsync()
    {
        try
        {
            // Cleared before fetching, so the list stays empty if the fetch throws.
            Items.Clear();
            var categories = await _ledgerService.GetCategoriesAsync(_companyId).ConfigureAwait(true);
            foreach (var category in categories)
            {
                Items.Add(category);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load categories: " + ex.Message;
        }
    }

    private async Task AddAsync()
    {
        // A blank name does nothing and shows no message.
        if (string.IsNullOrWhiteSpace(NewCategory))
        {
            return;
        }

        // Only the trimmed name is set, so the service receives an entry with a default Id.
        await _ledgerService.UpsertCategoryAsync(_companyId, new BillCategory { Name = NewCategory.Trim() }).ConfigureAwait(true);
        // Cleared before the reload, so the next entry starts empty.
        NewCategory = string.Empty;
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Category added.";
    }

    private async Task SaveAllAsync()
    {
        // Upserts each row whose name is not blank, one at a time, with the edits made through
        // binding. Blank rows are skipped but stay in the list, and nothing is reloaded
        // afterwards.
        foreach (var item in Items.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
        {
            await _ledgerService.UpsertCategoryAsync(_companyId, item).ConfigureAwait(true);
        }

        _onSaved();
        StatusMessage = "Categories saved.";
    }

    private async Task DeleteSelectedAsync()
    {
        if (SelectedItem is null)
        {
            return;
        }

        // Deletes by the selected item's Id, then reloads so the list matches the service.
        await _ledgerService.DeleteCategoryAsync(_companyId, SelectedItem.Id).ConfigureAwait(true);
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Category deleted.";
    }
}
