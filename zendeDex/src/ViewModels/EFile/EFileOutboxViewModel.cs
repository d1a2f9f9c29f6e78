/*
 * Shows packaged e-file transmission records from the repository and acts on the selected one.
 * RefreshAsync fills Records, SelectedRecord gates the per-record commands, and the handlers open
 * the package folder, show the package's envelope details, or submit the record and poll for its
 * acknowledgment. After a successful submission, and on its own command, the optional dashboard
 * callback is invoked.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services.EFile;

namespace zendeDex.ViewModels.EFile;

public sealed class EFileOutboxViewModel : ViewModelBase
{
    private readonly IEFileTransmissionRepository _repository;
    private readonly EFilePackagingService _packagingService;
    private readonly EFileSubmissionService _submissionService;
    private readonly EFileAcknowledgmentService _ackService;
    private readonly Action _openDashboardAction;
    private EFileTransmissionRecord _selectedRecord;
    private string _statusMessage = string.Empty;

    public EFileOutboxViewModel(IEFileTransmissionRepository repository, EFilePackagingService packagingService, EFileSubmissionService submissionService, EFileAcknowledgmentService acknowledgmentService, Action openDashboardAction = null)
    {
        _repository = repository;
        _packagingService = packagingService;
        _submissionService = submissionService;
        _ackService = acknowledgmentService;
        _openDashboardAction = openDashboardAction;

        Records = new ObservableCollection<EFileTransmissionRecord>();
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Submit, open-location and envelope commands need a selection; the dashboard command is
        // always enabled and does nothing when no callback was given.
        SubmitSelectedCommand = new AsyncRelayCommand(SubmitSelectedAsync, _ => SelectedRecord != null);
        OpenPackageLocationCommand = new RelayCommand(OpenPackageLocation, () => SelectedRecord != null);
        ViewEnvelopeDetailsCommand = new RelayCommand(ViewEnvelopeDetails, () => SelectedRecord != null);
        OpenDashboardCommand = new RelayCommand(() => _openDashboardAction?.Invoke());
        // The load starts without being awaited, so the constructor returns before records arrive;
        // StatusMessage is set when loading finishes.
        RefreshAsync();
    }

    public ObservableCollection<EFileTransmissionRecord> Records { get; }

    public EFileTransmissionRecord SelectedRecord
    {
        get => _selectedRecord;
        set
        {
            if (SetProperty(ref _selectedRecord, value))
            {
                // The per-record commands check SelectedRecord, so changing the selection makes
                // WPF re-query their CanExecute.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public ICommand RefreshCommand { get; }
    public ICommand SubmitSelectedCommand { get; }
    public ICommand OpenPackageLocationCommand { get; }
    public ICommand ViewEnvelopeDetailsCommand { get; }
    public ICommand OpenDashboardCommand { get; }

    public async Task RefreshAsync()
    {
        // The collection is cleared and refilled in place, so the same Records instance is kept;
        // three records give "Loaded 3 packaged transmissions."
        var records = await _repository.GetAllAsync();
        Records.Clear();
        foreach (var record in records)
        {
            Records.Add(record);
        }

        StatusMessage = Records.Count == 0
            ? "No transmission packages in outbox."
            : $"Loaded {Records.Count} packaged transmissions.";
    }

    private void OpenPackageLocation()
    {
        if (SelectedRecord == null)
        {
            return;
        }

        var directory = Path.GetDirectoryName(SelectedRecord.PackagePath);
        // A missing, blank or nonexistent folder shows a warning instead of starting a process.
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            System.Windows.MessageBox.Show("Package folder not found.", "E-File Outbox", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        // Through the shell, a folder path opens in the system file browser.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = directory,
            UseShellExecute = true,
        });
    }

    private void ViewEnvelopeDetails()
    {
        if (SelectedRecord == null)
        {
            return;
        }

        try
        {
            var envelope = _packagingService.ReadEnvelopeFromPackage(SelectedRecord.PackagePath);
            // CreatedUtc uses the "O" round-trip format; only the count of returns is shown, not
            // their contents.
            System.Windows.MessageBox.Show(
                $"Envelope ID: {envelope.EnvelopeId}{Environment.NewLine}Created UTC: {envelope.CreatedUtc:O}{Environment.NewLine}Software ID: {envelope.SoftwareId}{Environment.NewLine}Originator: {envelope.OriginatorName}{Environment.NewLine}Filing Type: {envelope.FilingType}{Environment.NewLine}Jurisdiction: {envelope.Jurisdiction}{Environment.NewLine}Returns: {envelope.Returns.Count}",
                "Envelope Details",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            // Any failure while reading the envelope, including a missing or unreadable package
            // file, ends here.
            System.Windows.MessageBox.Show("Unable to read envelope details: " + ex.Message, "E-File Outbox", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    private async Task SubmitSelectedAsync()
    {
        if (SelectedRecord == null)
        {
            return;
        }

        try
        {
            // Polling uses the Id returned by submission, so the two calls must run in this order.
            var submissionRecord = await _submissionService.SubmitTransmissionRecordAsync(SelectedRecord);
            await _ackService.PollAcknowledgmentAsync(submissionRecord.Id);
            StatusMessage = $"Submission sent and acknowledgment polled.";
            // The dashboard opens only when both submission and polling succeed; a failure shows
            // the error box instead.
            _openDashboardAction?.Invoke();
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Submission failed: " + ex.Message, "E-File Outbox", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
