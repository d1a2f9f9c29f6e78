/*
 * Lists companies found on the device that the current store account could take over, and attaches
 * the one the user picks. The constructor starts a scan straight away. ScanAsync clears
 * Candidates, asks the discovery service about _currentStoreId, wraps each result in a row view
 * model and reports the count in StatusMessage. AttachAsync asks for confirmation, then either
 * registers an orphan database file or attaches the company to the current account, and removes
 * the row on success. Both paths turn exceptions into StatusMessage text, and each has its own
 * flag so that a second scan or attach started while one is running does nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Resources.Strings;
using zendeDex.Services;

namespace zendeDex.ViewModels.AccountSetup;

public sealed class DiscoverLocalCompaniesViewModel : ViewModelBase
{
    private readonly ILocalCompanyDiscoveryService _discoveryService;
    private readonly ICompanyService _companyService;
    private readonly string _currentStoreId;
    /// <summary>
    /// Only ScanAsync sets and clears this flag; it is checked before being set, so a call that
    /// overlaps a running scan returns at once instead of filling Candidates twice.
    /// </summary>
    private bool _isScanning;
    /// <summary>
    /// A plain field rather than a bound property: it only blocks a second attach while one is
    /// waiting on the service, and it is set after the confirmation so a refused dialog leaves it
    /// false.
    /// </summary>
    private bool _isAttaching;
    private string _statusMessage = string.Empty;

    public DiscoverLocalCompaniesViewModel(
        ILocalCompanyDiscoveryService discoveryService,
        ICompanyService companyService,
        string currentStoreId,
        Action close)
    {
        _discoveryService = discoveryService;
        _companyService = companyService;
        _currentStoreId = currentStoreId;
        CloseCommand = new RelayCommand(close);
        ScanCommand = new AsyncRelayCommand(ScanAsync);
        // The command parameter is the clicked row; anything that is not a row becomes null, which
        // AttachAsync ignores. The task is discarded, so AttachAsync reports service failures
        // through StatusMessage itself.
        AttachCommand = new RelayCommand(p => _ = AttachAsync(p as DiscoverLocalCompanyRowViewModel));
        Candidates = new ObservableCollection<DiscoverLocalCompanyRowViewModel>();
        _ = ScanAsync();
    }

    public ObservableCollection<DiscoverLocalCompanyRowViewModel> Candidates { get; }

    public string Title => AppResources.DiscoverCompanies_Title;

    public string Subtitle => AppResources.DiscoverCompanies_Subtitle;

    public string ScanText => AppResources.DiscoverCompanies_Scan;

    public string CloseText => AppResources.Common_Close;

    public string AttachText => AppResources.DiscoverCompanies_Attach;

    public string ColumnName => AppResources.DiscoverCompanies_ColumnName;

    public string ColumnSource => AppResources.DiscoverCompanies_ColumnSource;

    public string ColumnEmployees => AppResources.DiscoverCompanies_ColumnEmployees;

    public string ColumnSize => AppResources.DiscoverCompanies_ColumnSize;

    public string ColumnActions => AppResources.DiscoverCompanies_ColumnActions;

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool IsScanning
    {
        get => _isScanning;
        private set => SetProperty(ref _isScanning, value);
    }

    public ICommand CloseCommand { get; }

    public ICommand ScanCommand { get; }

    public ICommand AttachCommand { get; }

    private async Task ScanAsync()
    {
        if (_isScanning)
        {
            return;
        }

        IsScanning = true;
        try
        {
            // Old rows are cleared before the await, so the list is empty while the scan runs and
            // stays empty if the scan throws.
            Candidates.Clear();
            // ConfigureAwait(true) resumes on the captured context, so the rows and StatusMessage
            // below are changed on the thread that started the scan, which the bound collection
            // requires.
            var items = await _discoveryService
                .ScanAsync(_currentStoreId)
                .ConfigureAwait(true);

            foreach (var item in items)
            {
                Candidates.Add(new DiscoverLocalCompanyRowViewModel(item));
            }

            // For example, three items fill the found format with 3, and zero items show the
            // none-found text instead.
            StatusMessage = items.Count == 0
                ? AppResources.DiscoverCompanies_NoneFound
                : string.Format(AppResources.DiscoverCompanies_FoundFormat, items.Count);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.DiscoverCompanies_ScanFailedFormat, ex.Message);
        }
        finally
        {
            IsScanning = false;
        }
    }

    /// <summary>
    /// Returns without effect for a null row or while another attach is running; refusing the
    /// confirmation also changes nothing.
    /// </summary>
    private async Task AttachAsync(DiscoverLocalCompanyRowViewModel? row)
    {
        if (row is null || _isAttaching)
        {
            return;
        }

        var confirm = MessageBox.Show(
            row.AttachConfirmMessage,
            AppResources.DiscoverCompanies_AttachConfirmTitle,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);
        if (confirm != MessageBoxResult.Yes)
        {
            return;
        }

        _isAttaching = true;
        try
        {
            var candidate = row.Candidate;
            // Orphan database files are registered under their id and display name, and count as a
            // success when the service returns a non-null result; every other kind goes through
            // the attach call, and its boolean is the result.
            var success = candidate.Kind == Models.LocalCompanyCandidateKind.OrphanDatabaseFile
                ? await _companyService
                    .RegisterOrphanDatabaseAsync(candidate.CompanyId, candidate.DisplayName)
                    .ConfigureAwait(true) is not null
                : await _companyService
                    .AttachToCurrentAccountAsync(candidate.CompanyId)
                    .ConfigureAwait(true);

            if (!success)
            {
                StatusMessage = AppResources.DiscoverCompanies_AttachFailed;
                return;
            }

            // The row is removed only on success, so a failed or throwing attach leaves it in the
            // list for another try.
            Candidates.Remove(row);
            StatusMessage = string.Format(AppResources.DiscoverCompanies_AttachedFormat, candidate.DisplayName)
                + " "
                + AppResources.DiscoverCompanies_AuditRecorded;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.DiscoverCompanies_AttachFailedFormat, ex.Message);
        }
        finally
        {
            _isAttaching = false;
        }
    }
}
