using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models.Income;
using zendeDex.Resources.Strings;
using zendeDex.Services.Income;

namespace zendeDex.ViewModels.Income;

/// <summary>
/// Edits the company's income types and their default category and store. Every change is followed
/// by _onSaved so the tracker reloads its filters.
/// </summary>
public sealed class IncomeTypeManagerViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IncomeAggregationService _aggregationService;
    private readonly Action _onSaved;
    private readonly Action _close;

    private IncomeType? _selectedType;
    private string _newTypeName = string.Empty;
    private string _newDefaultCategory = string.Empty;
    private string _newDefaultStore = string.Empty;
    private string _statusMessage = AppResources.IncomeTypeManager_StatusReady;

    public IncomeTypeManagerViewModel(
        Guid companyId,
        IncomeAggregationService aggregationService,
        Action onSaved,
        Action close)
    {
        _companyId = companyId;
        _aggregationService = aggregationService;
        _onSaved = onSaved;
        _close = close;

        IncomeTypes = new ObservableCollection<IncomeType>();

        AddCommand = new AsyncRelayCommand(AddAsync);
        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync);
        CloseCommand = new RelayCommand(() => _close());

        _ = LoadAsync();
    }

    public ObservableCollection<IncomeType> IncomeTypes { get; }

    public ICommand AddCommand { get; }

    public ICommand SaveAllCommand { get; }

    public ICommand DeleteSelectedCommand { get; }

    public ICommand CloseCommand { get; }

    public string NewTypeName
    {
        get => _newTypeName;
        set => SetProperty(ref _newTypeName, value);
    }

    public string NewDefaultCategory
    {
        get => _newDefaultCategory;
        set => SetProperty(ref _newDefaultCategory, value);
    }

    public string NewDefaultStore
    {
        get => _newDefaultStore;
        set => SetProperty(ref _newDefaultStore, value);
    }

    public IncomeType? SelectedType
    {
        get => _selectedType;
        set => SetProperty(ref _selectedType, value);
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
            IncomeTypes.Clear();
            var rows = await _aggregationService.GetIncomeTypesAsync(_companyId).ConfigureAwait(true);
            foreach (var row in rows)
            {
                IncomeTypes.Add(row);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.IncomeTypeManager_StatusLoadFailedFormat, ex.Message);
        }
    }

    private async Task AddAsync()
    {
        // Blank names are ignored; blank defaults take the General category and the Main store.
        if (string.IsNullOrWhiteSpace(NewTypeName))
        {
            return;
        }

        await _aggregationService.UpsertIncomeTypeAsync(
            _companyId,
            new IncomeType
            {
                Name = NewTypeName.Trim(),
                DefaultCategory = string.IsNullOrWhiteSpace(NewDefaultCategory)
                    ? AppResources.IncomeTypeManager_DefaultCategoryGeneral
                    : NewDefaultCategory.Trim(),
                DefaultStore = string.IsNullOrWhiteSpace(NewDefaultStore)
                    ? AppResources.IncomeTypeManager_DefaultStoreMain
                    : NewDefaultStore.Trim()
            }).ConfigureAwait(true);

        NewTypeName = string.Empty;
        NewDefaultCategory = string.Empty;
        NewDefaultStore = string.Empty;
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = AppResources.IncomeTypeManager_StatusAdded;
    }

    private async Task SaveAllAsync()
    {
        foreach (var incomeType in IncomeTypes.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
        {
            await _aggregationService.UpsertIncomeTypeAsync(_companyId, incomeType).ConfigureAwait(true);
        }

        _onSaved();
        StatusMessage = AppResources.IncomeTypeManager_StatusSaved;
    }

    private async Task DeleteSelectedAsync()
    {
        if (SelectedType is null)
        {
            return;
        }

        await _aggregationService.DeleteIncomeTypeAsync(_companyId, SelectedType.Id).ConfigureAwait(true);
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = AppResources.IncomeTypeManager_StatusDeleted;
    }
}
