/*
 * Edits one company's expense categories: it loads them from ExpenseLedgerService into a bound
 * collection, then adds, saves and deletes through the same service. It reloads the list after
 * adds and deletes. Each change that reaches the service is followed by the onSaved callback and a
 * status message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models.Expenses;
using zendeDex.Services.Expenses;

namespace zendeDex.ViewModels.Expenses;

public sealed class CategoryManagerViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ExpenseLedgerService _ledgerService;
    private readonly Action _close;
    private readonly Action _onSaved;

    private ExpenseCategory? _selectedCategory;
    private string _newCategoryName = string.Empty;
    private string _statusMessage = "Ready";

    public CategoryManagerViewModel(
        Guid companyId,
        ExpenseLedgerService ledgerService,
        Action onSaved,
        Action close)
    {
        _companyId = companyId;
        _ledgerService = ledgerService;
        _onSaved = onSaved;
        _close = close;

        // Holds the category objects themselves rather than their names, so edits made in the
        // bound grid change these instances, which SaveAllAsync then sends back.
        Categories = new ObservableCollection<ExpenseCategory>();

        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync);
        CloseCommand = new RelayCommand(() => _close());

        // Fire-and-forget initial load; LoadAsync catches its own failure and shows it in
        // StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<ExpenseCategory> Categories { get; }

    public ICommand RefreshCommand { get; }

    public ICommand AddCommand { get; }

    public ICommand SaveAllCommand { get; }

    public ICommand DeleteSelectedCommand { get; }

    public ICommand CloseCommand { get; }

    public string NewCategoryName
    {
        get => _newCategoryName;
        set => SetProperty(ref _newCategoryName, value);
    }

    public ExpenseCategory? SelectedCategory
    {
        get => _selectedCategory;
        set => SetProperty(ref _selectedCategory, value);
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
            // Clearing before the await means a failed fetch leaves the list empty rather than
            // showing earlier rows.
            Categories.Clear();
            var rows = await _ledgerService.GetCategoriesAsync(_companyId).ConfigureAwait(true);
            foreach (var row in rows)
            {
                Categories.Add(row);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load categories: " + ex.Message;
        }
    }

    private async Task AddAsync()
    {
        // A blank or whitespace-only name is ignored without any message or service call.
        if (string.IsNullOrWhiteSpace(NewCategoryName))
        {
            return;
        }

        await _ledgerService.UpsertCategoryAsync(
            _companyId,
            new ExpenseCategory
            {
                Name = NewCategoryName.Trim()
            }).ConfigureAwait(true);

        NewCategoryName = string.Empty;
        // The list is rebuilt from the service rather than by adding the new object locally, and
        // _onSaved fires only after that reload has finished.
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Category added.";
    }

    private async Task SaveAllAsync()
    {
        // Each row with a non-blank name is upserted one at a time in list order; rows whose name
        // was blanked are skipped rather than deleted, and the list is not reloaded afterwards.
        foreach (var category in Categories.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
        {
            await _ledgerService.UpsertCategoryAsync(_companyId, category).ConfigureAwait(true);
        }

        _onSaved();
        StatusMessage = "Categories saved.";
    }

    private async Task DeleteSelectedAsync()
    {
        // With nothing selected the command does nothing and the status stays as it was.
        if (SelectedCategory is null)
        {
            return;
        }

        // Deletes by Id; the reload that follows clears Categories, so the deleted row also
        // disappears from the list and selection.
        await _ledgerService.DeleteCategoryAsync(_companyId, SelectedCategory.Id).ConfigureAwait(true);
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Category deleted.";
    }
}
