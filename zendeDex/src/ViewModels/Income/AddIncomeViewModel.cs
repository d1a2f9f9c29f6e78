/*
 * Backs a form that enters one manual income transaction for one company. The constructor seeds
 * fallback option lists, then starts LoadOptionsAsync without awaiting it. That method replaces
 * the income types and stores with the company's data from the aggregation service and reselects
 * any value that no longer matches. Choosing an income type can overwrite the store with that
 * type's default store. SaveCommand checks the input and builds an IncomeTransaction, putting
 * defaults in blank fields; on success it calls the saved callback and then the close callback,
 * and any failure goes to StatusMessage.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models.Income;
using zendeDex.Resources.Strings;
using zendeDex.Services.Income;

namespace zendeDex.ViewModels.Income;

public sealed class AddIncomeViewModel : ViewModelBase
{
    /// <summary>
    /// The company whose options are loaded and to which the saved transaction is added.
    /// </summary>
    private readonly Guid _companyId;
    private readonly IncomeAggregationService _aggregationService;
    private readonly Action _close;
    /// <summary>
    /// Runs before _close, and both run only after AddManualIncomeAsync returns without throwing.
    /// </summary>
    private readonly Action _onSaved;

    private decimal _amount;
    /// <summary>
    /// These are the form's starting values; store and payment start at resource defaults that
    /// LoadOptionsAsync or a type default may replace.
    /// </summary>
    private DateTime _date = DateTime.Today;
    private string _incomeType = AppResources.AddIncome_DefaultIncomeType;
    private string _storeLocation = AppResources.AddIncome_DefaultStoreMain;
    private string _paymentMethod = AppResources.AddIncome_DefaultPaymentCard;
    private string _notes = string.Empty;
    private string _statusMessage = AppResources.AddIncome_StatusReady;

    public AddIncomeViewModel(
        Guid companyId,
        IncomeAggregationService aggregationService,
        Action onSaved,
        Action close)
    {
        _companyId = companyId;
        _aggregationService = aggregationService;
        _onSaved = onSaved;
        _close = close;

        // IncomeTypes starts empty and Stores holds only the main-store default until
        // LoadOptionsAsync fills them; the payment list is a fixed set of resource strings.
        IncomeTypes = [];
        Stores = [AppResources.AddIncome_DefaultStoreMain];
        PaymentMethods =
        [
            AppResources.AddIncome_DefaultPaymentCard,
            AppResources.AddIncome_PaymentCash,
            AppResources.AddIncome_PaymentAch,
            AppResources.AddIncome_PaymentBankTransfer,
            AppResources.AddIncome_PaymentCheck,
            AppResources.AddIncome_PaymentGiftCard
        ];
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CancelCommand = new RelayCommand(() => _close());

        // The task is discarded, but LoadOptionsAsync wraps its whole body in a try and reports
        // failures through StatusMessage.
        _ = LoadOptionsAsync();
    }

    public ObservableCollection<IncomeType> IncomeTypes { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> PaymentMethods { get; }

    public DateTime Date
    {
        get => _date;
        set => SetProperty(ref _date, value);
    }

    public string IncomeType
    {
        get => _incomeType;
        set
        {
            // ApplyTypeDefaults runs only when the value actually changes, so setting the same
            // type again leaves a hand-picked store alone.
            if (!SetProperty(ref _incomeType, value))
            {
                return;
            }

            ApplyTypeDefaults();
        }
    }

    public decimal Amount
    {
        get => _amount;
        set => SetProperty(ref _amount, value);
    }

    public string StoreLocation
    {
        get => _storeLocation;
        set => SetProperty(ref _storeLocation, value);
    }

    public string PaymentMethod
    {
        get => _paymentMethod;
        set => SetProperty(ref _paymentMethod, value);
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }

    private async Task LoadOptionsAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the bound collections are
            // changed on that context.
            var types = await _aggregationService.GetIncomeTypesAsync(_companyId).ConfigureAwait(true);
            IncomeTypes.Clear();
            foreach (var type in types)
            {
                IncomeTypes.Add(type);
            }

            // If types loaded but none matches the current name ignoring case, the first type is
            // chosen, and its setter applies that type's defaults; with no types loaded the
            // resource default name stays.
            if (IncomeTypes.Count > 0 && IncomeTypes.All(x => !string.Equals(x.Name, IncomeType, StringComparison.OrdinalIgnoreCase)))
            {
                IncomeType = IncomeTypes[0].Name;
            }

            var filters = await _aggregationService.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            Stores.Clear();
            // Drops any entry equal to "All" ignoring case, so the filter's catch-all option can't
            // become a transaction's store.
            foreach (var store in filters.Stores.Where(x => !string.Equals(x, "All", StringComparison.OrdinalIgnoreCase)))
            {
                Stores.Add(store);
            }

            // This makes sure Stores[0] exists for the fallback below.
            if (Stores.Count == 0)
            {
                Stores.Add(AppResources.AddIncome_DefaultStoreMain);
            }

            if (!Stores.Contains(StoreLocation))
            {
                StoreLocation = Stores[0];
            }

            // Runs last so a type's default store wins over the Stores[0] fallback; it is needed
            // here because the setter above only applies defaults when the type changes, e.g. when
            // the default name already matched a loaded type.
            ApplyTypeDefaults();
        }
        catch (Exception ex)
        {
            // Covers a failure in either service call; the collections keep whatever was filled
            // before the throw.
            StatusMessage = string.Format(AppResources.AddIncome_StatusLoadFailedFormat, BuildDetailedErrorMessage(ex));
        }
    }

    private void ApplyTypeDefaults()
    {
        var selected = IncomeTypes.FirstOrDefault(x => string.Equals(x.Name, IncomeType, StringComparison.OrdinalIgnoreCase));
        if (selected is null)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(selected.DefaultStore))
        {
            StoreLocation = selected.DefaultStore.Trim();
        }
    }

    private async Task SaveAsync()
    {
        // Rejects zero and negative amounts, e.g. 0 or -5 stops the save before any service call.
        if (Amount <= 0)
        {
            StatusMessage = AppResources.AddIncome_StatusAmountRequired;
            return;
        }

        if (string.IsNullOrWhiteSpace(IncomeType))
        {
            StatusMessage = AppResources.AddIncome_StatusIncomeTypeRequired;
            return;
        }

        try
        {
            StatusMessage = AppResources.AddIncome_StatusSaving;
            // This is null when the typed name matches no loaded type, and Category then falls
            // back to the general default.
            var selectedType = IncomeTypes.FirstOrDefault(x => string.Equals(x.Name, IncomeType, StringComparison.OrdinalIgnoreCase));
            // Date.Date drops the time of day; blank store, payment and notes get resource
            // defaults, other text is trimmed, and the reference is MAN- plus the UTC time as 14
            // digits down to the second.
            await _aggregationService.AddManualIncomeAsync(_companyId, new IncomeTransaction
            {
                TransactionDate = Date.Date,
                IncomeType = IncomeType.Trim(),
                Category = selectedType?.DefaultCategory ?? AppResources.AddIncome_DefaultCategoryGeneral,
                Amount = Amount,
                Store = string.IsNullOrWhiteSpace(StoreLocation) ? AppResources.AddIncome_DefaultStoreMain : StoreLocation.Trim(),
                PaymentMethod = string.IsNullOrWhiteSpace(PaymentMethod) ? AppResources.AddIncome_DefaultPaymentCard : PaymentMethod.Trim(),
                Description = string.IsNullOrWhiteSpace(Notes) ? AppResources.AddIncome_DefaultDescriptionManualEntry : Notes.Trim(),
                ReferenceNumber = $"MAN-{DateTime.UtcNow:yyyyMMddHHmmss}",
                CreatedAt = DateTime.UtcNow
            }).ConfigureAwait(true);

            StatusMessage = AppResources.AddIncome_StatusSaved;
            _onSaved();
            _close();
        }
        catch (Exception ex)
        {
            var detail = BuildDetailedErrorMessage(ex);
            StatusMessage = string.Format(AppResources.AddIncome_StatusSaveFailedFormat, detail);
        }
    }

    private static string BuildDetailedErrorMessage(Exception ex)
    {
        // Prefers the innermost exception's message, then the outer one's, then a fixed resource
        // text when both are blank.
        var baseMessage = ex.GetBaseException().Message;
        if (string.IsNullOrWhiteSpace(baseMessage))
        {
            baseMessage = ex.Message;
        }

        return string.IsNullOrWhiteSpace(baseMessage) ? AppResources.AddIncome_UnknownDatabaseError : baseMessage;
    }
}
