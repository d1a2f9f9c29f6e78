/*
 * Lists a company's past submissions and lets the user open the acknowledgement XML of the
 * selected entry in a modal preview, or open the folder that holds its ZIP. The constructor starts
 * loading at once without awaiting, and RefreshCommand reruns the same load. Both per-item
 * commands depend on SelectedItem, so its setter asks WPF to requery their CanExecute.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Reports;

public class SubmissionHistoryViewModel : ViewModelBase
{
    private readonly Company _company;
    private readonly ISubmissionSimulatorService _simulator;
    private readonly IEFileService _eFileService;
    private SubmissionHistory? _selectedItem;

    public SubmissionHistoryViewModel(Guid companyId, Company company, ISubmissionSimulatorService simulator, IEFileService eFileService)
    {
        CompanyId = companyId;
        _company = company;
        _simulator = simulator;
        _eFileService = eFileService;
        Items = new ObservableCollection<SubmissionHistory>();

        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        ViewAckCommand = new RelayCommand(() => ViewAck(), () => SelectedItem is not null);
        OpenZipFolderCommand = new RelayCommand(() => OpenZipFolder(), () => SelectedItem is not null);

        // Not awaited, so Items stays empty until the simulator's history arrives.
        _ = LoadAsync();
    }

    public Guid CompanyId { get; }
    public ObservableCollection<SubmissionHistory> Items { get; }

    public SubmissionHistory? SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (SetProperty(ref _selectedItem, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand RefreshCommand { get; }
    public ICommand ViewAckCommand { get; }
    public ICommand OpenZipFolderCommand { get; }

    private async Task LoadAsync()
    {
        var history = await _simulator.GetSubmissionHistoryAsync(CompanyId);
        // Clearing first makes a refresh replace the list rather than append the same entries
        // again.
        Items.Clear();
        foreach (var item in history)
        {
            Items.Add(item);
        }
    }

    private void ViewAck()
    {
        if (SelectedItem is null)
        {
            return;
        }

        // The preview's save dialog starts in the company's transmission folder for the
        // submission's year, and the file name defaults to ACK_ plus the tracking ID.
        var dir = TransmissionOutputPaths.GetDefaultTransmissionDirectory(_company.Name, SelectedItem.Year);
        var title = $"ACK XML — {SelectedItem.TrackingId}";
        ModalModuleHost.ShowAsync(title, close =>
            new XmlPreviewViewModel(SelectedItem.AckXml, title, _eFileService, dir, $"ACK_{SelectedItem.TrackingId}.xml", close));
    }

    private void OpenZipFolder()
    {
        if (SelectedItem is null)
        {
            return;
        }

        // GetDirectoryName gives null or empty for a path with no folder part, and the check below
        // treats that the same as a missing folder.
        var folder = Path.GetDirectoryName(SelectedItem.ZipPath);
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            System.Windows.MessageBox.Show("ZIP folder not found.", "Submission History", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        // UseShellExecute hands the folder path to the shell to open, rather than trying to run it
        // as a program.
        Process.Start(new ProcessStartInfo
        {
            FileName = folder,
            UseShellExecute = true
        });
    }
}
