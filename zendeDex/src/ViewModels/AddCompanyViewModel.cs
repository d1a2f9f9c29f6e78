/*
 * Collects the fields for a new company and saves it once every required check passes. Street,
 * city, state and ZIP are kept in step with a two-line composite Address in both directions:
 * editing a part rebuilds the composite, and setting the composite parses it back into parts. Each
 * change to a required field reruns the readiness check, which rebuilds the issue list and sets
 * IsReadinessPassed. SaveCommand is enabled only while IsReadinessPassed is true. Save asks the
 * subscription gate before it adds the company and navigates back to the company list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.ViewModels.Settings;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.Subscription;
using zendeDex.ViewModels.Shared;
using System.Text.RegularExpressions;

namespace zendeDex.ViewModels;

    /// <summary>
    /// ViewModel for AddCompanyPage — create a new Company.
    /// </summary>
public partial class AddCompanyViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly INavigationService _navigation;
    private readonly ISettingsService _settingsService;
    private string _ein;
    private string _address;
    private string _phone;
    private string _email;
    private DateTime? _startDate;
    private string _notes;
    private string? _validationMessage;
    private bool _isReadinessPassed;
    private int _selectedTabIndex;
    /// <summary>
    /// Set while UpdateCompositeAddress writes the composite, so the Address setter does not parse
    /// that same value back into the parts.
    /// </summary>
    private bool _syncingAddressParts;
    /// <summary>
    /// Blocks a second Save from starting while the first is still awaiting the service or the
    /// gate.
    /// </summary>
    private bool _isSaving;

    /// <summary>
    /// Uses a new SettingsService for loading the default state.
    /// </summary>
    public AddCompanyViewModel(
        ICompanyService companyService,
        INavigationService navigation)
        : this(companyService, navigation, new SettingsService())
    {
    }
    
    private string _name = string.Empty;
    private string _addressStreetInput = string.Empty;
    private string _addressCityInput = string.Empty;
    private string _addressZipInput = string.Empty;

    public AddCompanyViewModel(ICompanyService companyService, INavigationService navigation, ISettingsService settingsService)
    {
        _companyService = companyService;
        _navigation = navigation;
        _settingsService = settingsService;
        UsState = new UsStatePickerBindings();
        // Any state picked in the picker rebuilds the composite address and reruns the readiness
        // check.
        UsState.CodeChanged += OnUsStateCodeChanged;
        ReadinessIssues = new ObservableCollection<SimpleReadinessIssue>();
        // The enabled state depends on IsReadinessPassed, whose setter raises a command requery
        // when it flips.
        SaveCommand = new RelayCommand(Save, () => IsReadinessPassed);
        RunReadinessCheckCommand = new RelayCommand(RunReadinessCheck);
        CancelCommand = new RelayCommand(Cancel);
        OpenSetupGuideCommand = new RelayCommand(() =>
            _navigation.NavigateTo<EFilePayrollGuideViewModel>(EFilePayrollGuideContext.ForMainMenu()));
        SelectTabCommand = new RelayCommand(p =>
        {
            // Accepts an int or anything whose text parses as an int, such as the string "2".
            // Other parameters leave the tab unchanged.
            if (p is int i) SelectedTabIndex = i;
            else if (p != null && int.TryParse(p.ToString(), out var parsed)) SelectedTabIndex = parsed;
        });
        // Not awaited, so the constructor returns before settings are loaded. The default state
        // arrives later.
        InitializeDefaultStateAsync();
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetProperty(ref _selectedTabIndex, value);
    }

    public ICommand SelectTabCommand { get; }
    public string TabCompanyDetails => Resources.Strings.AppResources.CompanyCard_TabCompanyDetails;
    public string TabTaxRegistration => Resources.Strings.AppResources.CompanyCard_TabTaxRegistration;
    public string TabPayrollSettings => Resources.Strings.AppResources.CompanyCard_TabPayrollSettings;
    public string TabBanking => Resources.Strings.AppResources.CompanyCard_TabBanking;
    public string TabMultiStore => Resources.Strings.AppResources.CompanyCard_TabMultiStore;
    public string TabDocuments => Resources.Strings.AppResources.CompanyCard_TabDocuments;
    public string TabAuditLog => Resources.Strings.AppResources.CompanyCard_TabAuditLog;

    public UsStatePickerBindings UsState { get; }

    private void OnUsStateCodeChanged(string _)
    {
        UpdateCompositeAddress();
        RunReadinessCheck();
    }

    private async Task InitializeDefaultStateAsync()
    {
        var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
        // Applies the saved default state without notifying, so the readiness check is rerun
        // explicitly on the next line.
        UsState.SetCode(settings.DefaultState, notify: false);
        RunReadinessCheck();
    }

    public string Name
    {
        get => _name;
        set
        {
            if (SetProperty(ref _name, value))
            {
                // Any edit to the name clears a message left by an earlier failed save.
                ValidationMessage = null;
                RunReadinessCheck();
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string EIN
    {
        get => _ein;
        set
        {
            if (SetProperty(ref _ein, value))
            {
                RunReadinessCheck();
            }
        }
    }

    public string Address
    {
        get => _address;
        set
        {
            // An unchanged value returns early, so neither the parsing nor the readiness check
            // runs.
            if (!SetProperty(ref _address, value)) return;
            if (!_syncingAddressParts)
                SyncAddressPartsFromComposite();
            RunReadinessCheck();
        }
    }

    public string AddressStreetInput
    {
        get => _addressStreetInput;
        set
        {
            if (!SetProperty(ref _addressStreetInput, value)) return;
            UpdateCompositeAddress();
            RunReadinessCheck();
        }
    }

    public string AddressCityInput
    {
        get => _addressCityInput;
        set
        {
            if (!SetProperty(ref _addressCityInput, value)) return;
            UpdateCompositeAddress();
            RunReadinessCheck();
        }
    }

    /// <summary>
    /// Has no backing field. It reads and writes the picker's selected code, the same as State
    /// below.
    /// </summary>
    public string AddressStateInput
    {
        get => UsState.SelectedCode;
        set => UsState.SetCode(value);
    }

    public string AddressZipInput
    {
        get => _addressZipInput;
        set
        {
            // A null ZIP is stored as an empty string.
            if (!SetProperty(ref _addressZipInput, value ?? string.Empty)) return;
            UpdateCompositeAddress();
            RunReadinessCheck();
        }
    }

    public string Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public string State
    {
        get => UsState.SelectedCode;
        set => UsState.SetCode(value);
    }

    public DateTime? StartDate
    {
        get => _startDate;
        set => SetProperty(ref _startDate, value);
    }

    public DateTime StartDatePickerValue
    {
        // Shows today's date while no start date is set. Any value the picker writes back becomes
        // StartDate.
        get => _startDate ?? DateTime.Today;
        set => StartDate = value;
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public string? ValidationMessage
    {
        get => _validationMessage;
        set => SetProperty(ref _validationMessage, value);
    }

    public ICommand SaveCommand { get; }
    public ICommand RunReadinessCheckCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand OpenSetupGuideCommand { get; }
    public ObservableCollection<SimpleReadinessIssue> ReadinessIssues { get; }

    public bool IsReadinessPassed
    {
        get => _isReadinessPassed;
        private set
        {
            if (SetProperty(ref _isReadinessPassed, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string ReadinessStatusText =>
        IsReadinessPassed
            ? Resources.Strings.AppResources.AddCompany_StatusReadyToSave
            : Resources.Strings.AppResources.AddCompany_StatusMissingRequired;

    private async void Save()
    {
        // Guards direct calls even though the command's CanExecute already checks the same flag.
        if (!IsReadinessPassed)
        {
            ValidationMessage = Resources.Strings.AppResources.AddCompany_StatusReadinessFailed;
            return;
        }

        if (_isSaving)
            return;
        _isSaving = true;
        try
        {
            var existingCompanies = await _companyService.GetAllAsync().ConfigureAwait(true);
            // The number of companies already stored decides whether one more may be added. If the
            // gate returns false, the method exits, and finally still clears _isSaving.
            if (!await SubscriptionUiGate.EnsureCanAddCompanyAsync(existingCompanies.Count, Resources.Strings.AppResources.AddCompany_Title).ConfigureAwait(true))
                return;

            var now = DateTime.UtcNow;
            // Text fields are trimmed, and blank optional fields are stored as null. Name cannot
            // be blank here because the readiness check requires it.
            var company = new Company
            {
                Id = Guid.NewGuid(),
                Name = Name.Trim(),
                EIN = string.IsNullOrWhiteSpace(EIN) ? null : EIN.Trim(),
                Address = string.IsNullOrWhiteSpace(Address) ? null : Address.Trim(),
                Phone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim(),
                Email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
                State = UsState.SelectedCode,
                StartDate = StartDate,
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim(),
                CreatedAt = now,
                UpdatedAt = now
            };

            await _companyService.AddAsync(company).ConfigureAwait(true);
            // Runs only after AddAsync completes. A failure skips it and leaves the user on this
            // page.
            _navigation.NavigateTo<CompanyListViewModel>();
        }
        catch (Exception ex)
        {
            // Save is async void, so its exceptions are caught here and shown as the validation
            // message.
            ValidationMessage = ex.Message;
        }
        finally
        {
            _isSaving = false;
        }
    }

    private void Cancel()
    {
        _navigation.NavigateTo<CompanyListViewModel>();
    }

    private void RunReadinessCheck()
    {
        // There are six required checks. Phone, email, start date and notes are not checked.
        var checks = new List<SimpleReadinessIssue>
        {
            BuildIssue(Resources.Strings.AppResources.AddCompany_IssueCompanyName, !string.IsNullOrWhiteSpace(Name), Resources.Strings.AppResources.AddCompany_IssueRequired),
            BuildIssue(Resources.Strings.AppResources.AddCompany_IssueEin, HasValidEin(EIN), Resources.Strings.AppResources.AddCompany_IssueEinMessage),
            BuildIssue(Resources.Strings.AppResources.AddCompany_IssueAddressStreet, !string.IsNullOrWhiteSpace(AddressStreetInput), Resources.Strings.AppResources.AddCompany_IssueRequired),
            BuildIssue(Resources.Strings.AppResources.AddCompany_IssueCity, !string.IsNullOrWhiteSpace(AddressCityInput), Resources.Strings.AppResources.AddCompany_IssueRequired),
            BuildIssue(Resources.Strings.AppResources.AddCompany_IssueState, HasValidState(AddressStateInput), Resources.Strings.AppResources.AddCompany_IssueStateMessage),
            BuildIssue(Resources.Strings.AppResources.AddCompany_IssueZip, HasValidZip(AddressZipInput), Resources.Strings.AppResources.AddCompany_IssueZipMessage)
        };

        // The collection is rebuilt on every run, so bound lists always show the current six
        // results.
        ReadinessIssues.Clear();
        foreach (var issue in checks)
            ReadinessIssues.Add(issue);

        IsReadinessPassed = checks.All(x => x.IsComplete);
        // ReadinessStatusText is computed from IsReadinessPassed and has no setter, so its change
        // is raised by hand.
        OnPropertyChanged(nameof(ReadinessStatusText));
    }

    private static SimpleReadinessIssue BuildIssue(string label, bool complete, string message)
    {
        // A passing check shows the common OK text in place of its failure message.
        return new SimpleReadinessIssue
        {
            Label = label,
            IsComplete = complete,
            Message = complete ? Resources.Strings.AppResources.Common_Ok : message
        };
    }

    private static bool HasValidState(string value)
    {
        return StateComplianceCatalog.IsSupported(value);
    }

    /// <summary>
    /// Nine digits, with or without the dash after the first two (12-3456789).
    /// </summary>
    private static bool HasValidEin(string? value)
    {
        return !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value.Trim(), @"^\d{2}-?\d{7}$");
    }

    /// <summary>
    /// A five-digit ZIP, with an optional -1234 extension.
    /// </summary>
    private static bool HasValidZip(string? value)
    {
        return !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value.Trim(), @"^\d{5}(?:-\d{4})?$");
    }

    /// <summary>
    /// Builds the two-line composite. For example, street "1 Main St", city "Springfield", state "
    /// il" and ZIP "62701" give "1 Main St\nSpringfield, IL 62701". The comma follows the city only
    /// when a state is present, so with no state the result is "Springfield 62701".
    /// </summary>
    private void UpdateCompositeAddress()
    {
        var street = string.IsNullOrWhiteSpace(AddressStreetInput) ? string.Empty : AddressStreetInput.Trim();
        var city = string.IsNullOrWhiteSpace(AddressCityInput) ? string.Empty : AddressCityInput.Trim();
        var state = string.IsNullOrWhiteSpace(AddressStateInput) ? string.Empty : AddressStateInput.Trim().ToUpperInvariant();
        var zip = string.IsNullOrWhiteSpace(AddressZipInput) ? string.Empty : AddressZipInput.Trim();

        // Blank pieces are dropped before joining, so a missing city leaves no stray comma or
        // double space.
        var cityStateZip = string.Join(" ",
            new[]
            {
                city + (string.IsNullOrWhiteSpace(state) ? string.Empty : ","),
                state,
                zip
            }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();

        _syncingAddressParts = true;
        try
        {
            // Writes the field directly, so no Address change notification is raised. When city,
            // state and ZIP are all blank, the composite is just the street.
            _address = string.IsNullOrWhiteSpace(cityStateZip)
                ? street
                : $"{street}\n{cityStateZip}".Trim();
        }
        finally
        {
            _syncingAddressParts = false;
        }
    }

    private void SyncAddressFromParts()
    {
        UpdateCompositeAddress();
    }

    private void SyncAddressPartsFromComposite()
    {
        var current = Address?.Trim() ?? string.Empty;
        // A blank composite leaves all parts as they were.
        if (string.IsNullOrWhiteSpace(current))
            return;

        // The first non-empty line is the street and the second is city, state and ZIP. Any
        // further lines are ignored.
        var lines = current.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        _addressStreetInput = lines.Length > 0 ? lines[0] : string.Empty;

        var cityStateZipLine = lines.Length > 1 ? lines[1] : string.Empty;

        // With a single line, the street is set but city, ZIP and state keep their previous
        // values.
        if (!string.IsNullOrWhiteSpace(cityStateZipLine))
        {
            var zipMatch = Regex.Match(cityStateZipLine, @"\b\d{5}(?:-\d{4})?\b");
            // A line with no ZIP pattern clears the ZIP.
            _addressZipInput = zipMatch.Success ? zipMatch.Value : string.Empty;

            // The last standalone two-letter word is taken as the state. For "Springfield, IL
            // 62701" that is "IL", and the city is "Springfield".
            var stateMatch = Regex.Match(cityStateZipLine, @"\b[A-Za-z]{2}\b", RegexOptions.RightToLeft);

            // The city is the text before the state match, with commas removed. With no two-letter
            // word, the whole line becomes the city, ZIP included.
            var cityPart = cityStateZipLine;
            if (stateMatch.Success)
                cityPart = cityPart.Substring(0, stateMatch.Index);
            _addressCityInput = cityPart.Replace(",", string.Empty).Trim();

            if (stateMatch.Success)
                UsState.SetCode(stateMatch.Value);
        }

        // The part fields were written directly, so their notifications are raised here. Their
        // setters, and the composite rebuild they trigger, are bypassed.
        OnPropertyChanged(nameof(AddressStreetInput));
        OnPropertyChanged(nameof(AddressCityInput));
        OnPropertyChanged(nameof(AddressZipInput));
    }
}

/// <summary>
/// One row of the readiness list. Icon follows IsComplete.
/// </summary>
public sealed class SimpleReadinessIssue
{
    public string Label { get; set; } = string.Empty;
    public bool IsComplete { get; set; }
    public string Message { get; set; } = string.Empty;
    public string Icon => IsComplete ? "✔" : "❌";
}
