/*
 * Backs a WPF screen for one company's vendors and their yearly 1099 payments. Vendors are loaded
 * through IVendor1099DataService into Vendors and shown through a filtered ICollectionView. The
 * selected vendor is copied into the Edit* fields, while a separate New* field set feeds vendor
 * creation. Selecting a vendor or changing SelectedYear reloads PaymentsForYear, which holds only
 * that vendor's payments for that year and drives the NEC and misc totals. Typing a street starts
 * a debounced, cancellable address lookup, and each successful write to the service is followed by
 * a reload of vendors or payments.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;

namespace zendeDex.ViewModels.Vendors;

/// <summary>
/// Keeps two independent form states, Edit* for the selected vendor and New* for a vendor being
/// added, plus one payment-entry state that applies to whichever vendor is selected.
/// </summary>
public sealed class CompanyVendorsHomeViewModel : ViewModelBase
{
    /// <summary>
    /// Passed to every service call, so all reads and writes are scoped to this one company.
    /// </summary>
    private readonly Guid _companyId;
    private readonly IVendor1099DataService _vendor1099Data;
    /// <summary>
    /// Invoked by OpenYearEndFormsCommand; this class only calls it and does not know what it
    /// opens.
    /// </summary>
    private readonly Action _openYearEndForms;

    private Vendor? _selectedVendor;
    private int _selectedYear;
    private string _editName;
    private string _editTin;
    private string _editStreet;
    private string _editCity;
    private string _editState;
    private string _editZip;
    private string _editStateId;
    private string _editEmail;
    private string _editPhone;
    private string _editNotes;
    private bool _editIsContractor;
    private string _newName;
    private string _newTin;
    private string _newStreet;
    private string _newCity;
    private string _newState;
    private string _newZip;
    private string _newStateId;
    private string _newEmail;
    private string _newPhone;
    private string _newNotes;
    private bool _newIsContractor;
    private DateTime? _paymentDate;
    private decimal _payNec;
    private decimal _payRent;
    private decimal _payRoyalties;
    private decimal _payOther;
    private decimal _payFed;
    private decimal _payStateWages;
    private decimal _payStateTax;
    private string _statusMessage;
    private string _searchText;
    private string _selectedViewMode;
    /// <summary>
    /// Set while code fills the street fields itself, so the street setters skip starting an
    /// autocomplete lookup that would reopen the suggestion list; it is cleared right after.
    /// </summary>
    private bool _suppressNewAddressLookup;
    private bool _suppressEditAddressLookup;
    /// <summary>
    /// Holds the latest lookup for each form. Starting a new lookup cancels the previous one, so
    /// only the newest query can fill the suggestions.
    /// </summary>
    private CancellationTokenSource? _newAddressSuggestionCts;
    private CancellationTokenSource? _editAddressSuggestionCts;
    /// <summary>
    /// When true, the matching TIN display property shows the raw TIN instead of the masked form.
    /// The edit flag is reset on every selection change, and the new flag after a successful add.
    /// </summary>
    private bool _isNewTinRevealed;
    private bool _isEditTinRevealed;
    /// <summary>
    /// Incremented by each RefreshPaymentsAsync call. A call whose fetch finishes after a newer
    /// call has started drops its result. Example: selecting A takes version 1 and selecting B
    /// takes version 2; if A's fetch returns last, 1 != 2, so it adds nothing.
    /// </summary>
    private int _paymentsRefreshVersion;

    public CompanyVendorsHomeViewModel(
        Guid companyId,
        IVendor1099DataService vendor1099Data,
        Action openYearEndForms)
    {
        // Assigned to the field rather than the property, so the SelectedYear setter's payment
        // reload does not run before the collections exist.
        _selectedYear = DateTime.Today.Year;
        _editName = string.Empty;
        _editTin = string.Empty;
        _editStreet = string.Empty;
        _editCity = string.Empty;
        _editState = string.Empty;
        _editZip = string.Empty;
        _editStateId = string.Empty;
        _editEmail = string.Empty;
        _editPhone = string.Empty;
        _editNotes = string.Empty;
        _newName = string.Empty;
        _newTin = string.Empty;
        _newStreet = string.Empty;
        _newCity = string.Empty;
        _newState = string.Empty;
        _newZip = string.Empty;
        _newStateId = string.Empty;
        _newEmail = string.Empty;
        _newPhone = string.Empty;
        _newNotes = string.Empty;
        _statusMessage = string.Empty;
        _searchText = string.Empty;
        _selectedViewMode = "Cards";
        NewAddressSuggestions = new ObservableCollection<string>();
        EditAddressSuggestions = new ObservableCollection<string>();
        _companyId = companyId;
        _vendor1099Data = vendor1099Data;
        _openYearEndForms = openYearEndForms;
        Vendors = new ObservableCollection<Vendor>();
        PaymentsForYear = new ObservableCollection<Vendor1099Payment>();
        Years = new ObservableCollection<int>();
        // For current year Y this fills Years with Y down to Y−5, six entries, newest first.
        for (var y = DateTime.Today.Year; y >= DateTime.Today.Year - 5; y--)
        {
            Years.Add(y);
        }

        ViewModes = new ObservableCollection<string> { "Cards", "List" };
        // Uses the default view of Vendors, so every Refresh reruns FilterVendor against the
        // current _searchText.
        FilteredVendors = CollectionViewSource.GetDefaultView(Vendors);
        FilteredVendors.Filter = FilterVendor;

        // Picks today's date when the selected year is the current one, otherwise December 15 of
        // the selected year.
        _paymentDate = _selectedYear == DateTime.Today.Year
            ? DateTime.Today.Date
            : new DateTime(_selectedYear, 12, 15);

        RefreshCommand = new AsyncRelayCommand(LoadVendorsAsync);
        // WPF re-evaluates these CanExecute predicates when
        // CommandManager.InvalidateRequerySuggested is called, which the SelectedVendor and
        // NewName setters do after a change.
        SaveVendorCommand = new AsyncRelayCommand(SaveVendorAsync, _ => SelectedVendor != null);
        DeleteVendorCommand = new AsyncRelayCommand(DeleteVendorAsync, _ => SelectedVendor != null);
        AddVendorCommand = new AsyncRelayCommand(AddVendorAsync, _ => !string.IsNullOrWhiteSpace(NewName));
        AddPaymentCommand = new AsyncRelayCommand(AddPaymentAsync, _ => SelectedVendor != null);
        // The command parameter must be the payment's Guid Id; any other parameter does nothing.
        // The returned task is discarded, and DeletePaymentAsync reports its own failures.
        DeletePaymentCommand = new RelayCommand(p =>
        {
            if (p is Guid id)
            {
                _ = DeletePaymentAsync(id);
            }
        });
        OpenYearEndFormsCommand = new RelayCommand(() => _openYearEndForms());
        ToggleNewTinVisibilityCommand = new RelayCommand(ToggleNewTinVisibility);
        ToggleEditTinVisibilityCommand = new RelayCommand(ToggleEditTinVisibility);
        // The initial load starts here without being awaited, so Vendors stays empty until the
        // service returns.
        _ = LoadVendorsAsync();
    }

    public ObservableCollection<Vendor> Vendors { get; }
    public ObservableCollection<Vendor1099Payment> PaymentsForYear { get; }
    public ObservableCollection<int> Years { get; }
    public ObservableCollection<string> ViewModes { get; }
    public ICollectionView FilteredVendors { get; }
    public ObservableCollection<string> NewAddressSuggestions { get; }
    public ObservableCollection<string> EditAddressSuggestions { get; }
    /// <summary>
    /// Both have private setters with no change event of their own, so every assignment is followed
    /// by an explicit OnPropertyChanged.
    /// </summary>
    public bool IsNewAddressSuggestionOpen { get; private set; }
    public bool IsEditAddressSuggestionOpen { get; private set; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (!SetProperty(ref _searchText, value))
            {
                return;
            }

            // Reruns the filter first, then moves the selection if the selected vendor is now
            // hidden, then raises the count-based properties that read from the view.
            FilteredVendors.Refresh();
            ResyncSelectionAfterFilter();
            RaiseVendorBrowseEmpty();
        }
    }

    public string SelectedViewMode
    {
        get => _selectedViewMode;
        set
        {
            if (!SetProperty(ref _selectedViewMode, value))
            {
                return;
            }

            // These four derived flags depend on the mode and have no backing fields, so they are
            // raised by hand.
            OnPropertyChanged(nameof(IsCardView));
            OnPropertyChanged(nameof(IsListView));
            OnPropertyChanged(nameof(ShowVendorCardBrowser));
            OnPropertyChanged(nameof(ShowVendorListGrid));
        }
    }

    /// <summary>
    /// Compared ignoring case. A mode other than these two leaves both flags false, which hides
    /// both the card browser and the list grid.
    /// </summary>
    public bool IsCardView => string.Equals(_selectedViewMode, "Cards", StringComparison.OrdinalIgnoreCase);
    public bool IsListView => string.Equals(_selectedViewMode, "List", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Enumerates the filtered view on every read, so it reflects the current search but costs a
    /// full pass over the vendors each time.
    /// </summary>
    public int FilteredVendorCount => FilteredVendors.Cast<Vendor>().Count();

    public int VendorTotalCount => Vendors.Count;

    public bool ShowVendorBrowseEmpty => FilteredVendorCount == 0;

    public bool HasVisibleVendors => FilteredVendorCount > 0;

    public bool ShowVendorCardBrowser => IsCardView && HasVisibleVendors;

    public bool ShowVendorListGrid => IsListView && HasVisibleVendors;

    public string VendorBrowseEmptyMessage
    {
        // Blank while any vendor is visible. Otherwise one message is shown when vendors exist but
        // the search hides them all, and another when the company has no vendors.
        get
        {
            if (FilteredVendorCount > 0)
            {
                return string.Empty;
            }

            return VendorTotalCount > 0
                ? AppResources.CompanyVendors_EmptyState
                : AppResources.CompanyVendors_EmptyNoVendors;
        }
    }

    public ICommand RefreshCommand { get; }
    public ICommand SaveVendorCommand { get; }
    public ICommand DeleteVendorCommand { get; }
    public ICommand AddVendorCommand { get; }
    public ICommand AddPaymentCommand { get; }
    public ICommand DeletePaymentCommand { get; }
    public ICommand OpenYearEndFormsCommand { get; }
    public ICommand ToggleNewTinVisibilityCommand { get; }
    public ICommand ToggleEditTinVisibilityCommand { get; }

    public bool HasSelectedVendor => _selectedVendor != null;

    public Vendor? SelectedVendor
    {
        get => _selectedVendor;
        // On a change, copies the vendor into the Edit* fields, starts a payment reload without
        // awaiting it, and re-queries command availability. Setting null clears the edit form and
        // the payments.
        set
        {
            if (!SetProperty(ref _selectedVendor, value))
            {
                return;
            }

            OnPropertyChanged(nameof(HasSelectedVendor));
            SyncEditFromSelection();
            _ = RefreshPaymentsAsync();
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public int SelectedYear
    {
        get => _selectedYear;
        set
        {
            if (!SetProperty(ref _selectedYear, value))
            {
                return;
            }

            // Keeps the payment date inside the newly chosen year and clamps the day to that
            // month's length. Example: February 29 moved to a non-leap year gives DaysInMonth 28,
            // so February 28. A null PaymentDate is left null.
            if (_paymentDate is { } pd && pd.Year != value)
            {
                var day = pd;
                var newDate = new DateTime(value, day.Month, Math.Min(day.Day, DateTime.DaysInMonth(value, day.Month)));
                // Passing the property name makes SetProperty raise PaymentDate rather than this
                // setter's own name.
                SetProperty(ref _paymentDate, newDate, nameof(PaymentDate));
            }

            _ = RefreshPaymentsAsync();
        }
    }

    public string EditName
    {
        get => _editName;
        set => SetProperty(ref _editName, value);
    }

    public string EditTin
    {
        get => _editTin;
        set
        {
            if (!SetProperty(ref _editTin, value))
            {
                return;
            }

            // EditTinDisplay is computed from _editTin, so the display is refreshed whenever the
            // raw TIN changes.
            OnPropertyChanged(nameof(EditTinDisplay));
        }
    }

    /// <summary>Masked unless revealed via eye toggle.</summary>
    public string EditTinDisplay
    {
        // Returns the raw TIN when it is revealed or empty. Otherwise it returns the masked form
        // only when VendorTinMasking.ShouldMask accepts the value, and the raw text when it does
        // not.
        get => _isEditTinRevealed || string.IsNullOrEmpty(_editTin) ? _editTin : VendorTinMasking.ShouldMask(_editTin)
            ? VendorTinMasking.MaskForDisplay(_editTin)
            : _editTin;
        // Writes the backing field directly and raises both EditTin and EditTinDisplay, so
        // bindings to either name update.
        set
        {
            if (_editTin == value)
            {
                return;
            }

            _editTin = value;
            OnPropertyChanged(nameof(EditTin));
            OnPropertyChanged(nameof(EditTinDisplay));
        }
    }

    /// <summary>
    /// The glyph and tooltip follow the reveal flag and are raised by ToggleEditTinVisibility and
    /// SyncEditFromSelection.
    /// </summary>
    public string EditTinVisibilityIconGlyph => !_isEditTinRevealed ? "\uE890" : "\uE8F4";

    public string EditTinVisibilityToolTip =>
        !_isEditTinRevealed ? AppResources.CompanyVendors_ShowTin : AppResources.CompanyVendors_HideTin;

    public string EditStreet
    {
        get => _editStreet;
        set
        {
            // The value is sanitized before the comparison, so input that differs only in what
            // SanitizeLine removes counts as unchanged and starts no lookup.
            value = EmployerUsAddressSplit.SanitizeLine(value);
            if (!SetProperty(ref _editStreet, value))
            {
                return;
            }

            // Skipped while code fills the address itself, such as when a suggestion is applied or
            // a vendor is selected.
            if (!_suppressEditAddressLookup)
            {
                _ = RefreshEditAddressSuggestionsAsync(value);
            }
        }
    }

    public string EditCity
    {
        get => _editCity;
        set
        {
            // City is sanitized like the street but never triggers an address lookup.
            value = EmployerUsAddressSplit.SanitizeLine(value);
            SetProperty(ref _editCity, value);
        }
    }

    public string EditState
    {
        get => _editState;
        set => SetProperty(ref _editState, value);
    }

    public string EditZip
    {
        get => _editZip;
        set => SetProperty(ref _editZip, value);
    }

    public string EditStateId
    {
        get => _editStateId;
        set => SetProperty(ref _editStateId, value);
    }

    public string EditEmail
    {
        get => _editEmail;
        set => SetProperty(ref _editEmail, value);
    }

    public string EditPhone
    {
        get => _editPhone;
        set => SetProperty(ref _editPhone, value);
    }

    public string EditNotes
    {
        get => _editNotes;
        set => SetProperty(ref _editNotes, value);
    }

    public bool EditIsContractor
    {
        get => _editIsContractor;
        set => SetProperty(ref _editIsContractor, value);
    }

    public string NewName
    {
        get => _newName;
        set
        {
            if (!SetProperty(ref _newName, value))
            {
                return;
            }

            // AddVendorCommand can run only with a non-blank NewName, so its availability is
            // re-queried on every name change.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string NewTin
    {
        get => _newTin;
        set
        {
            if (!SetProperty(ref _newTin, value))
            {
                return;
            }

            OnPropertyChanged(nameof(NewTinDisplay));
        }
    }

    /// <summary>Masked unless revealed via eye toggle.</summary>
    public string NewTinDisplay
    {
        // Follows the same masking rule as EditTinDisplay but uses the new-vendor reveal flag.
        get => _isNewTinRevealed || string.IsNullOrEmpty(_newTin) ? _newTin : VendorTinMasking.ShouldMask(_newTin)
            ? VendorTinMasking.MaskForDisplay(_newTin)
            : _newTin;
        set
        {
            if (_newTin == value)
            {
                return;
            }

            // NewTinDisplay is not raised: the entry keeps what the user typed rather than taking
            // back the masked text, which it would then send on as the TIN.
            _newTin = value;
            OnPropertyChanged(nameof(NewTin));
        }
    }

    public string NewTinVisibilityIconGlyph => !_isNewTinRevealed ? "\uE890" : "\uE8F4";

    public string NewTinVisibilityToolTip =>
        !_isNewTinRevealed ? AppResources.CompanyVendors_ShowTin : AppResources.CompanyVendors_HideTin;

    public string NewStreet
    {
        get => _newStreet;
        set
        {
            // Sanitized before the comparison, as with EditStreet, and starts a lookup unless
            // _suppressNewAddressLookup is set.
            value = EmployerUsAddressSplit.SanitizeLine(value);
            if (!SetProperty(ref _newStreet, value))
            {
                return;
            }

            if (!_suppressNewAddressLookup)
            {
                _ = RefreshNewAddressSuggestionsAsync(value);
            }
        }
    }

    public string NewCity
    {
        get => _newCity;
        set
        {
            value = EmployerUsAddressSplit.SanitizeLine(value);
            SetProperty(ref _newCity, value);
        }
    }

    public string NewState
    {
        get => _newState;
        set => SetProperty(ref _newState, value);
    }

    public string NewZip
    {
        get => _newZip;
        set => SetProperty(ref _newZip, value);
    }

    public string NewStateId
    {
        get => _newStateId;
        set => SetProperty(ref _newStateId, value);
    }

    public string NewEmail
    {
        get => _newEmail;
        set => SetProperty(ref _newEmail, value);
    }

    public string NewPhone
    {
        get => _newPhone;
        set => SetProperty(ref _newPhone, value);
    }

    public string NewNotes
    {
        get => _newNotes;
        set => SetProperty(ref _newNotes, value);
    }

    public bool NewIsContractor
    {
        get => _newIsContractor;
        set => SetProperty(ref _newIsContractor, value);
    }

    /// <summary>
    /// May be null; AddPaymentAsync then falls back to December 31 of SelectedYear.
    /// </summary>
    public DateTime? PaymentDate
    {
        get => _paymentDate;
        set => SetProperty(ref _paymentDate, value);
    }

    /// <summary>
    /// PayNec, PayRent, PayRoyalties and PayOther are the income amounts whose sum must exceed zero
    /// before a payment is saved. PayFed and the two state fields do not count toward that check.
    /// </summary>
    public decimal PayNec
    {
        get => _payNec;
        set => SetProperty(ref _payNec, value);
    }

    public decimal PayRent
    {
        get => _payRent;
        set => SetProperty(ref _payRent, value);
    }

    public decimal PayRoyalties
    {
        get => _payRoyalties;
        set => SetProperty(ref _payRoyalties, value);
    }

    public decimal PayOther
    {
        get => _payOther;
        set => SetProperty(ref _payOther, value);
    }

    public decimal PayFed
    {
        get => _payFed;
        set => SetProperty(ref _payFed, value);
    }

    public decimal PayStateWages
    {
        get => _payStateWages;
        set => SetProperty(ref _payStateWages, value);
    }

    public decimal PayStateTax
    {
        get => _payStateTax;
        set => SetProperty(ref _payStateTax, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        // Written only by this class: loading, save, delete and add results, or a formatted load
        // error.
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Sums only PaymentsForYear, that is the selected vendor's payments in SelectedYear.
    /// RefreshPaymentsAsync raises it after each reload.
    /// </summary>
    public string TotalNecDisplay => FormatCurrency(PaymentsForYear.Sum(p => p.NonEmployeeCompensation));

    /// <summary>
    /// Misc combines rent, royalties and other income. Example: 100 + 50 + 25 gives 175, which is
    /// then formatted as currency.
    /// </summary>
    public string TotalMiscDisplay => FormatCurrency(PaymentsForYear.Sum(p => p.Rent + p.Royalties + p.OtherIncome));

    /// <summary>
    /// Uses the current culture's currency format with two decimals; for example, 1234.5 under
    /// en-US gives "$1,234.50".
    /// </summary>
    private static string FormatCurrency(decimal d) => string.Format(CultureInfo.CurrentCulture, "{0:C2}", d);

    /// <summary>
    /// Joins the four form fields through VendorAddressFormatting.BuildStoredAddress and trims the
    /// result. When that result is blank, a dash is stored instead of an empty string.
    /// </summary>
    private static string BuildAddressForSave(string? street, string? city, string? state, string? zip)
    {
        // Persist structured lines as a single stored string.
        var formatted = VendorAddressFormatting.BuildStoredAddress(street, city, state, zip);
        if (!string.IsNullOrWhiteSpace(formatted))
        {
            return formatted.Trim();
        }

        return "—";
    }

    /// <summary>
    /// Called by the view when the user picks a new-vendor suggestion. The line is split into
    /// street, city, state and zip; if parsing fails, the whole line goes into the street and city,
    /// state and zip keep their old values. The suppress flag stops the NewStreet assignment from
    /// starting a fresh lookup, and finally resets it even if a setter throws.
    /// </summary>
    public void ApplyNewAddressSuggestion(string selectedAddress)
    {
        if (string.IsNullOrWhiteSpace(selectedAddress))
        {
            return;
        }

        selectedAddress = EmployerUsAddressSplit.SanitizeLine(selectedAddress);
        _suppressNewAddressLookup = true;
        try
        {
            if (VendorAddressFormatting.TryParseUsAddressParts(selectedAddress, out var street,
                    out var city, out var state, out var zip))
            {
                NewStreet = street;
                NewCity = city;
                NewState = state;
                NewZip = zip;
            }
            else
            {
                NewStreet = selectedAddress.Trim();
            }

            // Closes the list after applying the pick, since no lookup will run to close it.
            NewAddressSuggestions.Clear();
            IsNewAddressSuggestionOpen = false;
            OnPropertyChanged(nameof(IsNewAddressSuggestionOpen));
        }
        finally
        {
            _suppressNewAddressLookup = false;
        }
    }

    /// <summary>
    /// Edit-form counterpart of ApplyNewAddressSuggestion, with the same parsing fallback and
    /// lookup suppression.
    /// </summary>
    public void ApplyEditAddressSuggestion(string selectedAddress)
    {
        if (string.IsNullOrWhiteSpace(selectedAddress))
        {
            return;
        }

        selectedAddress = EmployerUsAddressSplit.SanitizeLine(selectedAddress);
        _suppressEditAddressLookup = true;
        try
        {
            if (VendorAddressFormatting.TryParseUsAddressParts(selectedAddress, out var street,
                    out var city, out var state, out var zip))
            {
                EditStreet = street;
                EditCity = city;
                EditState = state;
                EditZip = zip;
            }
            else
            {
                EditStreet = selectedAddress.Trim();
            }

            EditAddressSuggestions.Clear();
            IsEditAddressSuggestionOpen = false;
            OnPropertyChanged(nameof(IsEditAddressSuggestionOpen));
        }
        finally
        {
            _suppressEditAddressLookup = false;
        }
    }

    private async Task RefreshNewAddressSuggestionsAsync(string query)
    {
        // Cancels the previous lookup for this form. That task's pending Task.Delay or service
        // call then ends in OperationCanceledException, which is swallowed below.
        _newAddressSuggestionCts?.Cancel();
        _newAddressSuggestionCts = new CancellationTokenSource();
        var token = _newAddressSuggestionCts.Token;

        try
        {
            // A query shorter than four characters after trimming closes the list without calling
            // the service. Example: "12 " trims to "12", length 2, so the list closes; "12 M" has
            // length 4 and goes on.
            if (string.IsNullOrWhiteSpace(query) || query.Trim().Length < 4)
            {
                NewAddressSuggestions.Clear();
                IsNewAddressSuggestionOpen = false;
                OnPropertyChanged(nameof(IsNewAddressSuggestionOpen));
                return;
            }

            // Debounce: each keystroke cancels the prior delay, so the service is called only
            // after input pauses for 250 ms, and it is asked for at most 8 suggestions.
            await Task.Delay(250, token);
            var suggestions = await App.AddressAutocompleteService.GetSuggestionsAsync(query, 8, token);
            // Checked again after the await in case cancellation arrived but the service returned
            // without throwing, so a stale result cannot overwrite newer suggestions.
            if (token.IsCancellationRequested)
            {
                return;
            }

            NewAddressSuggestions.Clear();
            foreach (var address in suggestions)
            {
                NewAddressSuggestions.Add(address);
            }

            // The popup opens only when at least one suggestion came back.
            IsNewAddressSuggestionOpen = NewAddressSuggestions.Count > 0;
            OnPropertyChanged(nameof(IsNewAddressSuggestionOpen));
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            // Any other failure from the service empties and closes the list without a status
            // message or dialog.
            NewAddressSuggestions.Clear();
            IsNewAddressSuggestionOpen = false;
            OnPropertyChanged(nameof(IsNewAddressSuggestionOpen));
        }
    }

    /// <summary>
    /// Same debounce, cancellation and length rules as RefreshNewAddressSuggestionsAsync, but with
    /// its own token source, so lookups in the two forms never cancel each other.
    /// </summary>
    private async Task RefreshEditAddressSuggestionsAsync(string query)
    {
        _editAddressSuggestionCts?.Cancel();
        _editAddressSuggestionCts = new CancellationTokenSource();
        var token = _editAddressSuggestionCts.Token;

        try
        {
            if (string.IsNullOrWhiteSpace(query) || query.Trim().Length < 4)
            {
                EditAddressSuggestions.Clear();
                IsEditAddressSuggestionOpen = false;
                OnPropertyChanged(nameof(IsEditAddressSuggestionOpen));
                return;
            }

            await Task.Delay(250, token);
            var suggestions = await App.AddressAutocompleteService.GetSuggestionsAsync(query, 8, token);
            if (token.IsCancellationRequested)
            {
                return;
            }

            EditAddressSuggestions.Clear();
            foreach (var address in suggestions)
            {
                EditAddressSuggestions.Add(address);
            }

            IsEditAddressSuggestionOpen = EditAddressSuggestions.Count > 0;
            OnPropertyChanged(nameof(IsEditAddressSuggestionOpen));
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            EditAddressSuggestions.Clear();
            IsEditAddressSuggestionOpen = false;
            OnPropertyChanged(nameof(IsEditAddressSuggestionOpen));
        }
    }

    /// <summary>
    /// Flips the reveal flag and raises the display, glyph and tooltip, which all read that flag.
    /// </summary>
    private void ToggleNewTinVisibility()
    {
        _isNewTinRevealed = !_isNewTinRevealed;
        OnPropertyChanged(nameof(NewTinDisplay));
        OnPropertyChanged(nameof(NewTinVisibilityIconGlyph));
        OnPropertyChanged(nameof(NewTinVisibilityToolTip));
    }

    private void ToggleEditTinVisibility()
    {
        _isEditTinRevealed = !_isEditTinRevealed;
        OnPropertyChanged(nameof(EditTinDisplay));
        OnPropertyChanged(nameof(EditTinVisibilityIconGlyph));
        OnPropertyChanged(nameof(EditTinVisibilityToolTip));
    }

    private void SyncEditFromSelection()
    {
        // Clears suggestions first so a list opened while editing the previous vendor does not
        // stay open.
        EditAddressSuggestions.Clear();
        IsEditAddressSuggestionOpen = false;
        OnPropertyChanged(nameof(IsEditAddressSuggestionOpen));
        if (SelectedVendor == null)
        {
            // A chained assignment that runs each setter from right to left; the EditTin setter
            // also raises EditTinDisplay.
            EditName = EditTin = EditStateId = EditEmail = EditPhone = EditNotes = string.Empty;
            _suppressEditAddressLookup = true;
            EditStreet = EditCity = EditState = EditZip = string.Empty;
            _suppressEditAddressLookup = false;
            EditIsContractor = false;
            _isEditTinRevealed = false;
            OnPropertyChanged(nameof(EditTinDisplay));
            OnPropertyChanged(nameof(EditTinVisibilityIconGlyph));
            OnPropertyChanged(nameof(EditTinVisibilityToolTip));
            return;
        }

        EditName = SelectedVendor.Name;
        // Writes the field directly instead of through EditTin, then raises EditTin and, after
        // resetting the reveal flag, the display, so a newly selected vendor's TIN starts masked.
        _editTin = SelectedVendor.Tin ?? string.Empty;
        OnPropertyChanged(nameof(EditTin));
        _isEditTinRevealed = false;
        OnPropertyChanged(nameof(EditTinDisplay));
        OnPropertyChanged(nameof(EditTinVisibilityIconGlyph));
        OnPropertyChanged(nameof(EditTinVisibilityToolTip));
        // Splits the single stored address string back into four parts for the form;
        // BuildAddressForSave joins them again on save.
        VendorAddressFormatting.ParseStoredAddress(
            SelectedVendor.Address,
            out var street,
            out var city,
            out var state,
            out var zip);
        _suppressEditAddressLookup = true;
        EditStreet = street;
        EditCity = city;
        EditState = state;
        EditZip = zip;
        _suppressEditAddressLookup = false;
        // Null optional fields on the vendor appear as empty text in the form.
        EditStateId = SelectedVendor.StateIdNumber ?? string.Empty;
        EditEmail = SelectedVendor.Email ?? string.Empty;
        EditPhone = SelectedVendor.Phone ?? string.Empty;
        EditNotes = SelectedVendor.Notes ?? string.Empty;
        EditIsContractor = SelectedVendor.IsContractor;
    }

    /// <summary>
    /// ConfigureAwait(true) resumes on the UI thread, which the Vendors and PaymentsForYear updates
    /// need because WPF binds to them.
    /// </summary>
    private async Task LoadVendorsAsync()
    {
        try
        {
            StatusMessage = AppResources.CompanyVendors_StatusLoading;
            // If this fetch throws, Vendors keeps its previous contents and only the status
            // message changes.
            var list = await _vendor1099Data.GetVendorsAsync(_companyId).ConfigureAwait(true);
            Vendors.Clear();
            foreach (var v in list)
            {
                Vendors.Add(v);
            }

            if (SelectedVendor != null)
            {
                // The previous selection is found again by Id rather than by reference. If it is
                // gone, the first vendor is selected, or null when the list is empty. With no
                // prior selection, the first vendor, if any, is selected.
                var match = Vendors.FirstOrDefault(x => x.Id == SelectedVendor.Id);
                SelectedVendor = match ?? (Vendors.Count > 0 ? Vendors[0] : null);
            }
            else if (Vendors.Count > 0)
            {
                SelectedVendor = Vendors[0];
            }

            // The SelectedVendor setter may already have started a reload; the version counter
            // makes the older of the two drop its result.
            await RefreshPaymentsAsync().ConfigureAwait(true);
            FilteredVendors.Refresh();
            // The search may hide the vendor just selected, in which case the selection moves to
            // the first visible vendor.
            ResyncSelectionAfterFilter();
            RaiseVendorBrowseEmpty();
            StatusMessage = AppResources.CompanyVendors_StatusReady;
        }
        catch (Exception ex)
        {
            // Load failures go to the status line rather than a dialog.
            StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.CompanyVendors_StatusFailedFormat, ex.Message);
        }
    }

    private async Task RefreshPaymentsAsync()
    {
        // Stale rows are cleared at once, so the list is empty while the fetch runs.
        var version = ++_paymentsRefreshVersion;
        PaymentsForYear.Clear();
        if (SelectedVendor == null)
        {
            OnPropertyChanged(nameof(TotalNecDisplay));
            OnPropertyChanged(nameof(TotalMiscDisplay));
            return;
        }

        // Fetches the whole year's payments for the company, then keeps only the selected vendor's
        // payments, ordered by PayDate.
        var all = await _vendor1099Data.GetPaymentsForYearAsync(_companyId, SelectedYear).ConfigureAwait(true);
        // A newer refresh started during the await, so this result is dropped to avoid mixing two
        // vendors' or two years' payments.
        if (version != _paymentsRefreshVersion)
        {
            return;
        }
        foreach (var p in all.Where(x => x.VendorId == SelectedVendor.Id).OrderBy(x => x.PayDate))
        {
            PaymentsForYear.Add(p);
        }

        OnPropertyChanged(nameof(TotalNecDisplay));
        OnPropertyChanged(nameof(TotalMiscDisplay));
    }

    /// <summary>
    /// Builds a fresh Vendor from the Edit* fields under the selected vendor's Id. Blank optional
    /// fields are saved as null, and the three portal fields are copied from the selected vendor
    /// because the form does not edit them. The reload that follows selects the vendor again by Id.
    /// </summary>
    private async Task SaveVendorAsync()
    {
        if (SelectedVendor == null)
        {
            return;
        }

        try
        {
            var address = BuildAddressForSave(EditStreet, EditCity, EditState, EditZip);
            var updated = new Vendor
            {
                Id = SelectedVendor.Id,
                Name = EditName.Trim(),
                Tin = EditTin.Trim(),
                Address = address,
                StateIdNumber = string.IsNullOrWhiteSpace(EditStateId) ? null : EditStateId.Trim(),
                Email = string.IsNullOrWhiteSpace(EditEmail) ? null : EditEmail.Trim(),
                Phone = string.IsNullOrWhiteSpace(EditPhone) ? null : EditPhone.Trim(),
                Notes = string.IsNullOrWhiteSpace(EditNotes) ? null : EditNotes.Trim(),
                IsContractor = EditIsContractor,
                PortalUserId = SelectedVendor.PortalUserId,
                PortalInviteStatus = SelectedVendor.PortalInviteStatus,
                LastPortalAccess = SelectedVendor.LastPortalAccess,
            };
            await _vendor1099Data.UpdateVendorAsync(_companyId, updated).ConfigureAwait(true);
            await LoadVendorsAsync().ConfigureAwait(true);
            StatusMessage = AppResources.CompanyVendors_StatusSaved;
        }
        catch (Exception ex)
        {
            // Save errors appear in a dialog, and the status line keeps its previous text.
            MessageBox.Show(ex.Message, AppResources.CompanyVendors_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task DeleteVendorAsync()
    {
        if (SelectedVendor == null)
        {
            return;
        }

        // Any answer other than Yes, including closing the dialog, cancels the delete.
        if (MessageBox.Show(
                string.Format(AppResources.CompanyVendors_DeleteVendorConfirm, SelectedVendor.Name),
                AppResources.CompanyVendors_Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            await _vendor1099Data.DeleteVendorAsync(_companyId, SelectedVendor.Id).ConfigureAwait(true);
            // Clearing the selection empties the edit fields and payments; the reload then selects
            // the first remaining vendor, if there is one.
            SelectedVendor = null;
            await LoadVendorsAsync().ConfigureAwait(true);
            StatusMessage = AppResources.CompanyVendors_StatusDeleted;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, AppResources.CompanyVendors_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task AddVendorAsync()
    {
        if (string.IsNullOrWhiteSpace(NewName))
        {
            return;
        }

        try
        {
            // A blank NewTin is saved as the fixed string shown instead of an empty value, while
            // the other blank optional fields are saved as null.
            var address = BuildAddressForSave(NewStreet, NewCity, NewState, NewZip);
            var vendor = new Vendor
            {
                Id = Guid.NewGuid(),
                Name = NewName.Trim(),
                Tin = string.IsNullOrWhiteSpace(NewTin) ? "00-0000000" : NewTin.Trim(),
                Address = address,
                StateIdNumber = string.IsNullOrWhiteSpace(NewStateId) ? null : NewStateId.Trim(),
                Email = string.IsNullOrWhiteSpace(NewEmail) ? null : NewEmail.Trim(),
                Phone = string.IsNullOrWhiteSpace(NewPhone) ? null : NewPhone.Trim(),
                Notes = string.IsNullOrWhiteSpace(NewNotes) ? null : NewNotes.Trim(),
                IsContractor = NewIsContractor,
            };
            await _vendor1099Data.AddVendorAsync(_companyId, vendor).ConfigureAwait(true);
            // The form resets only after the service call succeeds, so a failed add keeps what the
            // user typed.
            NewName = string.Empty;
            // Writes the field directly, then raises NewTin and the display properties, so the
            // entry clears and the reveal state goes back to masked.
            _newTin = string.Empty;
            OnPropertyChanged(nameof(NewTin));
            _isNewTinRevealed = false;
            OnPropertyChanged(nameof(NewTinDisplay));
            OnPropertyChanged(nameof(NewTinVisibilityIconGlyph));
            OnPropertyChanged(nameof(NewTinVisibilityToolTip));
            // Lookups are suppressed while the address fields are cleared, then the list is
            // emptied and closed.
            _suppressNewAddressLookup = true;
            NewStreet = NewCity = NewState = NewZip = string.Empty;
            _suppressNewAddressLookup = false;
            NewAddressSuggestions.Clear();
            IsNewAddressSuggestionOpen = false;
            OnPropertyChanged(nameof(IsNewAddressSuggestionOpen));
            NewStateId = NewEmail = NewPhone = NewNotes = string.Empty;
            NewIsContractor = false;
            await LoadVendorsAsync().ConfigureAwait(true);
            // After the reload, selects the vendor just added by the Id generated above.
            SelectedVendor = Vendors.FirstOrDefault(x => x.Id == vendor.Id);
            StatusMessage = AppResources.CompanyVendors_StatusAdded;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, AppResources.CompanyVendors_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task AddPaymentAsync()
    {
        if (SelectedVendor == null)
        {
            return;
        }

        // At least one income amount must make the total positive. Example: all four income boxes
        // at 0 with PayFed 50 gives 0, so the payment is refused with an information dialog.
        if (PayNec + PayRent + PayRoyalties + PayOther <= 0)
        {
            MessageBox.Show(
                AppResources.CompanyVendors_PaymentNeedsIncomeBox,
                AppResources.CompanyVendors_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        try
        {
            // A null PaymentDate falls back to December 31 of the selected year.
            var payDate = PaymentDate ?? new DateTime(SelectedYear, 12, 31);
            var payment = new Vendor1099Payment
            {
                Id = Guid.NewGuid(),
                VendorId = SelectedVendor.Id,
                PayDate = payDate,
                NonEmployeeCompensation = PayNec,
                Rent = PayRent,
                Royalties = PayRoyalties,
                OtherIncome = PayOther,
                FederalWithholding = PayFed,
                StateWages = PayStateWages,
                StateTax = PayStateTax,
            };
            await _vendor1099Data.AddPaymentAsync(_companyId, payment).ConfigureAwait(true);
            // Only the amounts are reset after a successful add; PaymentDate is kept for the next
            // entry.
            PayNec = PayRent = PayRoyalties = PayOther = PayFed = PayStateWages = PayStateTax = 0m;
            await RefreshPaymentsAsync().ConfigureAwait(true);
            StatusMessage = AppResources.CompanyVendors_StatusPaymentAdded;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, AppResources.CompanyVendors_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task DeletePaymentAsync(Guid paymentId)
    {
        // The confirmation runs before the try block, and declining returns without calling the
        // service.
        if (MessageBox.Show(
                AppResources.CompanyVendors_DeletePaymentConfirm,
                AppResources.CompanyVendors_Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            await _vendor1099Data.DeletePaymentAsync(_companyId, paymentId).ConfigureAwait(true);
            // Only the payment list is reloaded; the vendor list is left as it is.
            await RefreshPaymentsAsync().ConfigureAwait(true);
            StatusMessage = AppResources.CompanyVendors_StatusPaymentRemoved;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, AppResources.CompanyVendors_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Items that are not Vendor are hidden. A blank search shows every vendor; otherwise the
    /// trimmed text must appear in any of six fields, ignoring case. Example: searching "555" keeps
    /// a vendor whose Phone contains "555" even if its name does not.
    /// </summary>
    private bool FilterVendor(object obj)
    {
        if (obj is not Vendor v)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(_searchText))
        {
            return true;
        }

        var needle = _searchText.Trim();
        return ContainsIgnoreCase(v.Name, needle)
            || ContainsIgnoreCase(v.Tin, needle)
            || ContainsIgnoreCase(v.Email, needle)
            || ContainsIgnoreCase(v.Phone, needle)
            || ContainsIgnoreCase(v.Address, needle)
            || ContainsIgnoreCase(v.StateIdNumber, needle);
    }

    /// <summary>
    /// A null or empty field never matches.
    /// </summary>
    internal static bool ContainsIgnoreCase(string? s, string needle) =>
        !string.IsNullOrEmpty(s) && s.Contains(needle, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// When the search hides the selected vendor, the selection moves to the first visible vendor,
    /// or to null when nothing is visible, which also clears the edit form and payments.
    /// </summary>
    private void ResyncSelectionAfterFilter()
    {
        if (SelectedVendor == null)
        {
            return;
        }

        var stillVisible = FilteredVendors.Cast<Vendor>().Any(v => v.Id == SelectedVendor.Id);
        if (!stillVisible)
        {
            SelectedVendor = FilteredVendors.Cast<Vendor>().FirstOrDefault();
        }
    }

    /// <summary>
    /// These properties are all computed from the filtered view and have no change events of their
    /// own, so they are raised together after every filter refresh or reload.
    /// </summary>
    private void RaiseVendorBrowseEmpty()
    {
        OnPropertyChanged(nameof(FilteredVendorCount));
        OnPropertyChanged(nameof(VendorTotalCount));
        OnPropertyChanged(nameof(ShowVendorBrowseEmpty));
        OnPropertyChanged(nameof(HasVisibleVendors));
        OnPropertyChanged(nameof(ShowVendorCardBrowser));
        OnPropertyChanged(nameof(ShowVendorListGrid));
        OnPropertyChanged(nameof(VendorBrowseEmptyMessage));
    }
}
