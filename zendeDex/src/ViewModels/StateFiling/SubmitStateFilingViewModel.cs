/*
 * Drives a window for submitting a state withholding filing: the filing type and state code decide
 * which state the request targets and whether the catalog marks that pathway as optimized.
 * Changing either one, and opening the window, starts an asynchronous pre-fill that loads the
 * calendar year's payroll liabilities and copies matching amounts into the form. Overlapping
 * pre-fills are ordered by a version counter, so only the newest writes results or clears IsBusy.
 * Submitting clamps and rounds the amounts, sends the request to the filing manager and shows the
 * returned confirmation and status.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.StateFiling;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Models.StateFiling;

namespace zendeDex.ViewModels.StateFiling;

public sealed class SubmitStateFilingViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IPayrollLiabilityService _payrollLiabilityService;
    private readonly IStateFilingManagerService _stateFilingManager;

    /// <summary>
    /// These defaults match an NC company, so for such a company the constructor's setters may
    /// change nothing and start no pre-fill.
    /// </summary>
    private StateFilingType _selectedFilingType = StateFilingType.NC5;
    private string _selectedStateCode = "NC";
    /// <summary>
    /// Current quarter as year-Q&lt;n&gt;: month 5 gives (5 - 1) / 3 + 1 = 2, so Q2, and months 10
    /// to 12 give Q4.
    /// </summary>
    private string _period = $"{DateTime.Today.Year}-Q{((DateTime.Today.Month - 1) / 3) + 1}";
    private decimal _liabilityAmount;
    private decimal _withholdingAmount;
    private decimal _wagesPaid;
    private int _employeeCount;
    private string _paymentConfirmationNumber = string.Empty;
    private string _confirmationNumber = string.Empty;
    private string _status = string.Empty;
    private string _statusMessage = string.Empty;
    private bool _isBusy;
    /// <summary>
    /// Each pre-fill start increments this; a run compares its captured value with it to learn
    /// whether a newer run has begun.
    /// </summary>
    private int _prefillVersion;

    public SubmitStateFilingViewModel(
        Guid companyId,
        Company company,
        IPayrollLiabilityService payrollLiabilityService,
        IStateFilingManagerService stateFilingManager,
        Action closeWindow)
    {
        _companyId = companyId;
        _payrollLiabilityService = payrollLiabilityService;
        _stateFilingManager = stateFilingManager;

        FilingTypes = new ObservableCollection<StateFilingType>
        {
            StateFilingType.GenericWithholding,
            StateFilingType.NC5,
            StateFilingType.NC3,
            StateFilingType.SCWH,
            StateFilingType.VAWH
        };

        States = new ObservableCollection<string>(StateComplianceCatalog.SupportedStateCodes);
        // The state is set before the type so ResolveDefaultFilingType sees the normalized code;
        // setting the type may then set the state again, for example an SC company gets SCWH,
        // whose setter sets "SC".
        SelectedStateCode = StateComplianceCatalog.NormalizeOrDefault(company.State);
        SelectedFilingType = ResolveDefaultFilingType(SelectedStateCode);

        // Both async commands are disabled while any pre-fill or submit is in progress.
        SubmitFilingCommand = new AsyncRelayCommand(SubmitFilingAsync, _ => !IsBusy);
        PrefillFromLiabilityCommand = new AsyncRelayCommand(PrefillFromLiabilityAsync, _ => !IsBusy);
        CloseCommand = new RelayCommand(closeWindow);

        // The setters above start a pre-fill only when a value changes, so this call makes sure
        // one runs even when both already held their defaults; the version check makes any earlier
        // overlapping run harmless.
        _ = PrefillFromLiabilityAsync();
    }

    public ObservableCollection<StateFilingType> FilingTypes { get; }
    public ObservableCollection<string> States { get; }

    public string OptimizedStatesDisplay =>
        string.Join(", ", StateComplianceCatalog.StateFilingOptimizedCodes);

    /// <summary>
    /// Supported codes minus the optimized ones, compared case-insensitively and kept in the
    /// supported list's order.
    /// </summary>
    public string GenericStatesDisplay =>
        string.Join(", ",
            StateComplianceCatalog.SupportedStateCodes.Except(
                StateComplianceCatalog.StateFilingOptimizedCodes,
                StringComparer.OrdinalIgnoreCase));

    public StateFilingType SelectedFilingType
    {
        get => _selectedFilingType;
        set
        {
            if (SetProperty(ref _selectedFilingType, value))
            {
                // Only the generic type lets the user pick a state; each other type pins its state
                // in the branches below.
                OnPropertyChanged(nameof(IsStateSelectionEditable));

                if (value == StateFilingType.NC5 || value == StateFilingType.NC3)
                {
                    SelectedStateCode = "NC";
                }
                else if (value == StateFilingType.SCWH)
                {
                    SelectedStateCode = "SC";
                }
                else if (value == StateFilingType.VAWH)
                {
                    SelectedStateCode = "VA";
                }

                OnPropertyChanged(nameof(SelectedPathwayDisplay));
                OnPropertyChanged(nameof(IsSelectedPathwayOptimized));
                OnPropertyChanged(nameof(SelectedPathwayBadgeText));
                OnPropertyChanged(nameof(SelectedPathwayBadgeBackground));
                OnPropertyChanged(nameof(SelectedPathwayBadgeForeground));

                // Changing the type to NC5 also sets the state to "NC", so both setters may start
                // a pre-fill. The two calls can overlap, and only the most recently started one
                // sets the amounts.
                _ = PrefillFromLiabilityAsync();
            }
        }
    }

    public string SelectedStateCode
    {
        get => _selectedStateCode;
        set
        {
            // Because the value is normalized before SetProperty, a value that normalizes to the
            // current code raises no notifications and starts no pre-fill.
            var normalized = StateComplianceCatalog.NormalizeOrDefault(value);
            if (SetProperty(ref _selectedStateCode, normalized))
            {
                OnPropertyChanged(nameof(SelectedPathwayDisplay));
                OnPropertyChanged(nameof(IsSelectedPathwayOptimized));
                OnPropertyChanged(nameof(SelectedPathwayBadgeText));
                OnPropertyChanged(nameof(SelectedPathwayBadgeBackground));
                OnPropertyChanged(nameof(SelectedPathwayBadgeForeground));

                _ = PrefillFromLiabilityAsync();
            }
        }
    }

    public bool IsStateSelectionEditable => SelectedFilingType == StateFilingType.GenericWithholding;

    public bool IsSelectedPathwayOptimized
    {
        get
        {
            // Resolved through the filing type, so SelectedStateCode matters only for the generic
            // type.
            var resolved = ResolveStateCode(SelectedFilingType, SelectedStateCode);
            return StateComplianceCatalog.StateFilingOptimizedCodes.Contains(resolved, StringComparer.OrdinalIgnoreCase);
        }
    }

    public string SelectedPathwayBadgeText => IsSelectedPathwayOptimized ? "Optimized" : "Generic";

    public string SelectedPathwayBadgeBackground => IsSelectedPathwayOptimized ? "#DCFCE7" : "#DBEAFE";

    public string SelectedPathwayBadgeForeground => IsSelectedPathwayOptimized ? "#166534" : "#1D4ED8";

    public string SelectedPathwayDisplay
    {
        get
        {
            var resolved = ResolveStateCode(SelectedFilingType, SelectedStateCode);
            if (!StateComplianceCatalog.StateFilingOptimizedCodes.Contains(resolved, StringComparer.OrdinalIgnoreCase))
            {
                return $"Selected pathway: Generic multi-state filing workflow ({resolved}).";
            }

            return $"Selected pathway: Optimized {resolved} filing workflow.";
        }
    }

    public string Period
    {
        get => _period;
        set => SetProperty(ref _period, value);
    }

    public decimal LiabilityAmount
    {
        get => _liabilityAmount;
        set => SetProperty(ref _liabilityAmount, value);
    }

    public decimal WithholdingAmount
    {
        get => _withholdingAmount;
        set => SetProperty(ref _withholdingAmount, value);
    }

    public decimal WagesPaid
    {
        get => _wagesPaid;
        set => SetProperty(ref _wagesPaid, value);
    }

    public int EmployeeCount
    {
        get => _employeeCount;
        set => SetProperty(ref _employeeCount, value);
    }

    public string PaymentConfirmationNumber
    {
        get => _paymentConfirmationNumber;
        set => SetProperty(ref _paymentConfirmationNumber, value);
    }

    public string ConfirmationNumber
    {
        get => _confirmationNumber;
        private set => SetProperty(ref _confirmationNumber, value);
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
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
            if (SetProperty(ref _isBusy, value))
            {
                // Asks WPF to re-query CanExecute, so the !IsBusy predicates of both async
                // commands are checked again when the flag flips.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand SubmitFilingCommand { get; }
    public ICommand PrefillFromLiabilityCommand { get; }
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Loads the liabilities for the whole calendar year parsed from Period, then fills amounts
    /// from them. NC3 totals every quarterly NC withholding row of that year, while other types
    /// take the single row whose period equals Period. A run whose version is no longer current
    /// after the await writes nothing and leaves IsBusy to the newer run.
    /// </summary>
    private async Task PrefillFromLiabilityAsync()
    {
        var version = ++_prefillVersion;
        IsBusy = true;
        StatusMessage = string.Empty;

        try
        {
            var stateCode = ResolveStateCode(SelectedFilingType, SelectedStateCode);
            if (string.IsNullOrWhiteSpace(Period))
            {
                // A blank period is replaced with the current quarter, so the exact-period match
                // below has a value to compare.
                Period = $"{DateTime.Today.Year}-Q{((DateTime.Today.Month - 1) / 3) + 1}";
            }

            var year = ExtractYear(Period);
            // The range runs from 1 January to 31 December, so "2023-Q3" fetches all of 2023, and
            // the rows are filtered by period below.
            var liabilities = await _payrollLiabilityService.GetLiabilitiesAsync(
                _companyId,
                new DateRange(new DateTime(year, 1, 1), new DateTime(year, 12, 31)));

            // A newer pre-fill started while this one awaited, so these results are stale;
            // returning skips the updates, and the finally block then leaves IsBusy alone.
            if (version != _prefillVersion)
            {
                return;
            }

            if (SelectedFilingType == StateFilingType.NC3)
            {
                // Codes are compared exactly and case-sensitively, and a row's period counts when
                // it starts with "<year>-Q", so "2023-Q1" through "2023-Q4" all add in.
                var ncRows = liabilities
                    .Where(l =>
                        l.JurisdictionType == LiabilityJurisdictionType.State &&
                        l.JurisdictionCode == "NC" &&
                        l.LiabilityType == PayrollLiabilityType.StateWithholding &&
                        l.Period.StartsWith($"{year}-Q", StringComparison.OrdinalIgnoreCase))
                    .ToList();

                LiabilityAmount = ncRows.Sum(l => l.AmountDue);
                WithholdingAmount = LiabilityAmount;
                // NC3 has no wage or headcount source here, so both are reset to zero instead of
                // keeping earlier entries.
                WagesPaid = 0m;
                EmployeeCount = 0;
                // Period becomes the bare year, such as "2023"; ExtractYear still reads its first
                // four digits on a later pre-fill.
                Period = year.ToString();
                StatusMessage = "Pre-filled from NC withholding liabilities for the selected year.";
                return;
            }

            // The row's period must equal Period apart from case, so "2023-q2" matches a "2023-Q2"
            // row but "2023-Q2 " does not; the first such row wins.
            var match = liabilities.FirstOrDefault(l =>
                l.JurisdictionType == LiabilityJurisdictionType.State &&
                l.JurisdictionCode == stateCode &&
                l.LiabilityType == PayrollLiabilityType.StateWithholding &&
                string.Equals(l.Period, Period, StringComparison.OrdinalIgnoreCase));

            if (match is not null)
            {
                LiabilityAmount = match.AmountDue;
                WithholdingAmount = match.AmountDue;
                StatusMessage = $"Pre-filled from {stateCode} withholding liability.";
            }
            else
            {
                // Amounts from an earlier fill or manual entry stay as they were.
                StatusMessage = "No matching liability row found for this period. Enter amounts manually.";
            }
        }
        catch (Exception ex)
        {
            // Only the current run reports a failure, so a stale run's error cannot overwrite a
            // newer run's message.
            if (version == _prefillVersion)
            {
                StatusMessage = $"Could not pre-fill liability: {ex.Message}";
            }
        }
        finally
        {
            // Stale runs skip this, so IsBusy stays true until the newest run finishes.
            if (version == _prefillVersion)
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Builds the request from the form, awaits the filing manager with autoAccept set, and shows
    /// its confirmation number and status; an exception only sets the message.
    /// </summary>
    private async Task SubmitFilingAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;

        try
        {
            // Amounts are clamped at zero and rounded to cents with halves going away from zero,
            // so 12.345 becomes 12.35 and -4 becomes 0; a negative employee count becomes 0, and a
            // blank payment confirmation is sent as null.
            var request = new StateFilingRequest
            {
                CompanyId = _companyId,
                StateCode = ResolveStateCode(SelectedFilingType, SelectedStateCode),
                FilingType = SelectedFilingType,
                Period = Period.Trim(),
                LiabilityAmount = Math.Round(Math.Max(0m, LiabilityAmount), 2, MidpointRounding.AwayFromZero),
                WithholdingAmount = Math.Round(Math.Max(0m, WithholdingAmount), 2, MidpointRounding.AwayFromZero),
                WagesPaid = Math.Round(Math.Max(0m, WagesPaid), 2, MidpointRounding.AwayFromZero),
                EmployeeCount = Math.Max(0, EmployeeCount),
                PaymentConfirmationNumber = string.IsNullOrWhiteSpace(PaymentConfirmationNumber)
                    ? null
                    : PaymentConfirmationNumber.Trim(),
                AdditionalData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["EntrySource"] = "SubmitStateFilingWindow"
                }
            };

            var (result, history) = await _stateFilingManager.SubmitFilingAsync(request, autoAccept: true);

            ConfirmationNumber = result.ConfirmationNumber;
            // Status prefers the history record's status; without a history it falls back to
            // "Submitted" or "Rejected" from result.Success.
            Status = history?.Status.ToString() ?? (result.Success ? "Submitted" : "Rejected");
            StatusMessage = result.Success
                ? $"Filing submitted successfully. Confirmation: {result.ConfirmationNumber}"
                : $"Filing failed: {result.ErrorMessage}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Submit failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static StateFilingType ResolveDefaultFilingType(string stateCode)
    {
        // A null code stays null through ?. and falls to GenericWithholding; other codes are
        // trimmed and upper-cased, so " sc " maps to SCWH.
        return stateCode?.Trim().ToUpperInvariant() switch
        {
            "NC" => StateFilingType.NC5,
            "SC" => StateFilingType.SCWH,
            "VA" => StateFilingType.VAWH,
            _ => StateFilingType.GenericWithholding
        };
    }

    private static string ResolveStateCode(StateFilingType filingType, string selectedStateCode)
    {
        // Only the generic type uses the picked state, normalized by the catalog; every typed
        // filing pins its state, and an unlisted type falls back to "NC".
        return filingType switch
        {
            StateFilingType.GenericWithholding => StateComplianceCatalog.NormalizeOrDefault(selectedStateCode),
            StateFilingType.NC5 => "NC",
            StateFilingType.NC3 => "NC",
            StateFilingType.SCWH => "SC",
            StateFilingType.VAWH => "VA",
            _ => "NC"
        };
    }

    private static int ExtractYear(string period)
    {
        // Parses the first four characters, so "2023-Q4" and "2023" both give 2023; a shorter or
        // non-numeric period such as "Q4" gives the current year.
        if (!string.IsNullOrWhiteSpace(period) && period.Length >= 4 && int.TryParse(period[..4], out var yearFromPeriod))
        {
            return yearFromPeriod;
        }

        return DateTime.Today.Year;
    }
}
