/*
 * Lets the user maintain 1099 vendors for one company and record payments against the selected
 * vendor. Vendors are loaded from the data service on construction and reloaded after each add,
 * keeping the current selection by id where possible. Adding a vendor reads the New* text fields.
 * Adding a payment reads the Pay* amounts and PaymentDate. Each clears its inputs only after the
 * service call succeeds, and any exception shows in an info dialog. Command availability depends
 * on NewName and SelectedVendor, whose setters ask WPF to re-query it.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.YearEnd;

public sealed class Vendor1099ManageViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IVendor1099DataService _data;

    private int _selectedYear;
    private Vendor? _selectedVendor;
    private DateTime? _paymentDate;
    private decimal _payNec;
    private decimal _payRent;
    private decimal _payRoyalties;
    private decimal _payOther;
    private decimal _payFed;
    private decimal _payStateWages;
    private decimal _payStateTax;
    private string _newName = string.Empty;
    private string _newTin = string.Empty;
    private string _newAddress = string.Empty;
    private string _newStateId = string.Empty;

    public Vendor1099ManageViewModel(
        Guid companyId,
        IVendor1099DataService data,
        int initialYear,
        Action closeWindow)
    {
        _companyId = companyId;
        _data = data;
        _selectedYear = initialYear;
        // The payment date starts on a mid-year day of the initial year rather than empty.
        _paymentDate = new DateTime(initialYear, 6, 15);
        Vendors = new ObservableCollection<Vendor>();
        Years = new ObservableCollection<int>
            { DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year - 2 };

        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        // A vendor needs a non-blank name to be added; the tin, address and state id may be blank.
        AddVendorCommand = new AsyncRelayCommand(AddVendorAsync, _ => !string.IsNullOrWhiteSpace(NewName));
        AddPaymentCommand = new AsyncRelayCommand(AddPaymentAsync, _ => SelectedVendor != null);
        CloseCommand = new RelayCommand(closeWindow);

        // The initial load is not awaited, so the vendor list fills in on its own schedule.
        _ = LoadAsync();
    }

    public ObservableCollection<Vendor> Vendors { get; }
    public ObservableCollection<int> Years { get; }

    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value);
    }

    public Vendor? SelectedVendor
    {
        get => _selectedVendor;
        set
        {
            if (SetProperty(ref _selectedVendor, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string NewName
    {
        get => _newName;
        set
        {
            if (SetProperty(ref _newName, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string NewTin
    {
        get => _newTin;
        set => SetProperty(ref _newTin, value);
    }

    public string NewAddress
    {
        get => _newAddress;
        set => SetProperty(ref _newAddress, value);
    }

    public string NewStateId
    {
        get => _newStateId;
        set => SetProperty(ref _newStateId, value);
    }

    public DateTime? PaymentDate
    {
        get => _paymentDate;
        set => SetProperty(ref _paymentDate, value);
    }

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

    public ICommand RefreshCommand { get; }
    public ICommand AddVendorCommand { get; }
    public ICommand AddPaymentCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task LoadAsync()
    {
        var list = await _data.GetVendorsAsync(_companyId).ConfigureAwait(true);
        Vendors.Clear();
        foreach (var v in list)
            Vendors.Add(v);

        // Reloaded vendors are fresh objects, so the old selection is matched again by Id. If it
        // is gone, the first vendor is selected, or null when the list is empty.
        if (SelectedVendor != null)
        {
            var keep = Vendors.FirstOrDefault(x => x.Id == SelectedVendor.Id);
            SelectedVendor = keep ?? (Vendors.Count > 0 ? Vendors[0] : null);
        }
        else if (Vendors.Count > 0)
        {
            SelectedVendor = Vendors[0];
        }
    }

    private async Task AddVendorAsync()
    {
        try
        {
            // Text fields are trimmed, and a blank state id is stored as null rather than as an
            // empty string.
            var v = new Vendor
            {
                Id = Guid.NewGuid(),
                Name = NewName.Trim(),
                Tin = NewTin.Trim(),
                Address = NewAddress.Trim(),
                StateIdNumber = string.IsNullOrWhiteSpace(NewStateId) ? null : NewStateId.Trim()
            };

            await _data.AddVendorAsync(_companyId, v).ConfigureAwait(true);
            // Inputs are cleared only after the service accepts the vendor, so a failed add leaves
            // them in place for correction.
            NewName = string.Empty;
            NewTin = string.Empty;
            NewAddress = string.Empty;
            NewStateId = string.Empty;
            OnPropertyChanged(nameof(NewName));
            OnPropertyChanged(nameof(NewTin));
            OnPropertyChanged(nameof(NewAddress));
            OnPropertyChanged(nameof(NewStateId));
            await LoadAsync().ConfigureAwait(true);
            // Selects the new vendor by id after the reload. If the reloaded list lacks it, the
            // selection becomes null.
            SelectedVendor = Vendors.FirstOrDefault(x => x.Id == v.Id);
            await UiDialogHelper.ShowInfoAsync("1099 vendors", "Vendor added.").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1099 vendors", ex.Message).ConfigureAwait(true);
        }
    }

    private async Task AddPaymentAsync()
    {
        if (SelectedVendor == null)
            return;
        // The four income boxes must add up to more than zero. Withholding and state amounts do
        // not count, so PayFed of 100 with every income box at 0 is rejected.
        if (PayNec + PayRent + PayRoyalties + PayOther <= 0m)
        {
            await UiDialogHelper.ShowInfoAsync(
                    AppResources.CompanyVendors_Title,
                    AppResources.CompanyVendors_PaymentNeedsIncomeBox)
                .ConfigureAwait(true);
            return;
        }

        try
        {
            // With no date set, the payment is dated the last day of the selected year. This is
            // the only place the class reads SelectedYear.
            var payDate = PaymentDate ?? new DateTime(SelectedYear, 12, 31);
            var p = new Vendor1099Payment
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
                StateTax = PayStateTax
            };

            await _data.AddPaymentAsync(_companyId, p).ConfigureAwait(true);
            // The chained assignment zeroes all seven amounts after a successful save. PaymentDate
            // and the selected vendor stay as they were, ready for another payment.
            PayNec = PayRent = PayRoyalties = PayOther = PayFed = PayStateWages = PayStateTax = 0m;
            OnPropertyChanged(nameof(PayNec));
            OnPropertyChanged(nameof(PayRent));
            OnPropertyChanged(nameof(PayRoyalties));
            OnPropertyChanged(nameof(PayOther));
            OnPropertyChanged(nameof(PayFed));
            OnPropertyChanged(nameof(PayStateWages));
            OnPropertyChanged(nameof(PayStateTax));
            await UiDialogHelper.ShowInfoAsync("1099 vendors", "Payment recorded.").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1099 vendors", ex.Message).ConfigureAwait(true);
        }
    }
}
