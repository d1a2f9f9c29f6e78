/*
 * Drives the submit-transmission dialog: the user picks a ZIP or gets one preloaded, chooses the
 * IRS or NC target and submits it to the simulator service. A submission keeps the returned
 * acknowledgement XML, writes it to the company's transmission folder, shows an accepted or
 * rejected status and records a history entry. The ACK and the ZIP can then be saved elsewhere
 * through save dialogs. Their commands are enabled only once AckXml is non-blank or ZipPath names
 * an existing file, which is why both setters force WPF to requery commands. Each user action
 * catches its own exceptions and reports them in a message box.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services;

namespace zendeDex.ViewModels.Reports;

public class SubmissionViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly ISubmissionSimulatorService _simulator;
    private readonly IEFileService _eFileService;
    /// <summary>
    /// Kept after each submission so that a later ACK save can name its file after the tracking ID.
    /// </summary>
    private zendeDex.Models.EFile.SubmissionResult? _lastResult;

    private string _zipPath = string.Empty;
    private string _selectedTarget = "IRS";
    private string _ackXml = string.Empty;
    private string _statusMessage = string.Empty;

    public SubmissionViewModel(
        Guid companyId,
        Company company,
        ISubmissionSimulatorService simulator,
        IEFileService eFileService,
        string? preloadedZipPath,
        string returnType,
        int year,
        string period,
        Action closeWindow)
    {
        _companyId = companyId;
        _company = company;
        _simulator = simulator;
        _eFileService = eFileService;

        // A null preload becomes an empty path, which leaves SaveZipCommand disabled and makes
        // SubmitAsync ask for a file.
        ZipPath = preloadedZipPath ?? string.Empty;
        ReturnType = returnType;
        Year = year;
        Period = period;
        // Return types beginning with "Form" in any letter case, for example "form 941", default
        // to IRS, and anything else defaults to NC. The user can still change the target.
        SelectedTarget = returnType.StartsWith("Form", StringComparison.OrdinalIgnoreCase) ? "IRS" : "NC";
        Targets = new ObservableCollection<string> { "IRS", "NC" };

        BrowseZipCommand = new RelayCommand(() => BrowseZip());
        SubmitCommand = new AsyncRelayCommand(SubmitAsync);
        // Enabled only after a submission has produced non-blank ACK XML.
        SaveAckCommand = new AsyncRelayCommand(SaveAckAsync, _ => !string.IsNullOrWhiteSpace(AckXml));
        SaveZipCommand = new RelayCommand(() => SaveZipCopy(), () => File.Exists(ZipPath));
        CloseCommand = new RelayCommand(closeWindow);
    }

    public ObservableCollection<string> Targets { get; }
    public string ReturnType { get; }
    public int Year { get; }
    public string Period { get; }

    public string ZipPath
    {
        get => _zipPath;
        set
        {
            if (SetProperty(ref _zipPath, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string SelectedTarget
    {
        get => _selectedTarget;
        set => SetProperty(ref _selectedTarget, value);
    }

    public string AckXml
    {
        get => _ackXml;
        private set
        {
            if (SetProperty(ref _ackXml, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand BrowseZipCommand { get; }
    public ICommand SubmitCommand { get; }
    public ICommand SaveAckCommand { get; }
    public ICommand SaveZipCommand { get; }
    public ICommand CloseCommand { get; }

    private void BrowseZip()
    {
        var zipDir = TransmissionOutputPaths.GetDefaultTransmissionDirectory(_company.Name, Year);
        // Created first so that the dialog can open in the transmission folder before any file has
        // been written there.
        Directory.CreateDirectory(zipDir);
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            InitialDirectory = zipDir,
            Filter = "ZIP (*.zip)|*.zip|All files (*.*)|*.*",
            CheckFileExists = true
        };

        if (dialog.ShowDialog() == true)
        {
            ZipPath = dialog.FileName;
        }
    }

    private async Task SubmitAsync()
    {
        try
        {
            // Checked again here because ZipPath can be set directly and the file can vanish after
            // it was picked.
            if (string.IsNullOrWhiteSpace(ZipPath) || !File.Exists(ZipPath))
            {
                System.Windows.MessageBox.Show("Please select a valid transmission ZIP file.", "Submit Transmission", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Any target other than exactly "IRS" is sent to the NC endpoint.
            var result = SelectedTarget == "IRS"
                ? await _simulator.SubmitIrsAsync(ZipPath)
                : await _simulator.SubmitNcAsync(ZipPath);

            _lastResult = result;
            // Set before the disk write, so the ACK can still be saved by hand if writing the
            // default copy below throws.
            AckXml = result.AckXml;

            // A tracking ID of "T123" gives ACK_T123.xml in the company's transmission folder for
            // this dialog's year.
            var ackPath = Path.Combine(TransmissionOutputPaths.GetDefaultTransmissionDirectory(_company.Name, Year), $"ACK_{result.TrackingId}.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(ackPath)!);
            await _eFileService.SaveXmlToDiskAsync(result.AckXml, ackPath);

            // Set only after the save succeeds, so a failed write shows the error box instead of a
            // status claiming the ACK was saved.
            StatusMessage = result.Success
                ? $"Accepted • Tracking ID: {result.TrackingId} • ACK saved."
                : $"Rejected • {result.ErrorMessage} • ACK saved.";

            var history = new SubmissionHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = _companyId,
                ReturnType = ReturnType,
                Year = Year,
                Period = Period,
                TrackingId = result.TrackingId,
                Timestamp = result.Timestamp,
                Success = result.Success,
                AckXml = result.AckXml,
                ZipPath = ZipPath
            };

            // The history entry is recorded last, so a failure anywhere earlier in this sequence
            // leaves no record of the submission.
            await _simulator.RecordSubmissionAsync(history);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Submission failed: {ex.Message}", "Submit Transmission", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task SaveAckAsync()
    {
        if (string.IsNullOrWhiteSpace(AckXml))
        {
            return;
        }

        try
        {
            // Falls back to "ACK", giving the suggested name ACK_ACK.xml, when no result is held.
            var trackingId = _lastResult?.TrackingId ?? "ACK";
            var ackDir = TransmissionOutputPaths.GetDefaultTransmissionDirectory(_company.Name, Year);
            Directory.CreateDirectory(ackDir);
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = ackDir,
                FileName = $"ACK_{trackingId}.xml",
                DefaultExt = ".xml",
                Filter = "XML (*.xml)|*.xml|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            await _eFileService.SaveXmlToDiskAsync(AckXml, dialog.FileName);
            System.Windows.MessageBox.Show("ACK XML saved.", "Submit Transmission", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Failed to save ACK XML: {ex.Message}", "Submit Transmission", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void SaveZipCopy()
    {
        try
        {
            // Guards against the file disappearing between the command's requery and the click.
            if (!File.Exists(ZipPath))
            {
                return;
            }

            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = TransmissionOutputPaths.GetDefaultTransmissionDirectory(_company.Name, Year),
                FileName = System.IO.Path.GetFileName(ZipPath),
                DefaultExt = ".zip",
                Filter = "ZIP (*.zip)|*.zip|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Overwrites any file already at the chosen destination.
            File.Copy(ZipPath, dialog.FileName, overwrite: true);
            System.Windows.MessageBox.Show("Transmission ZIP saved.", "Submit Transmission", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Failed to save ZIP: {ex.Message}", "Submit Transmission", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
