using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using zendeDex.Models.YearEnd;
using zendeDex.Services.Ui;
using zendeDex.Services.YearEnd;

namespace zendeDex.ViewModels.YearEnd;

/// <summary>
/// Lists the company's year-end runs, newest first, with each run's log and package.
/// </summary>
public sealed class YearEndHistoryViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IYearEndAutomationService _automationService;

    private YearEndJob? _selectedJob;
    private string _statusMessage = string.Empty;

    public YearEndHistoryViewModel(Guid companyId, IYearEndAutomationService automationService, Action closeWindow)
    {
        _companyId = companyId;
        _automationService = automationService;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Both view commands need a selected run; the SelectedJob setter asks commands to re-check
        // CanExecute whenever the selection changes.
        ViewLogsCommand = new AsyncRelayCommand(ViewLogsAsync, _ => SelectedJob is not null);
        ViewPackageCommand = new RelayCommand(ViewPackage, () => SelectedJob is not null);
        CloseCommand = new RelayCommand(closeWindow);

        // The first load is fire-and-forget, so an exception from the service is not observed here
        // and Jobs may still be empty right after construction.
        _ = RefreshAsync();
    }

    public ObservableCollection<YearEndJob> Jobs { get; } = new();

    public YearEndJob? SelectedJob
    {
        get => _selectedJob;
        set
        {
            if (SetProperty(ref _selectedJob, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public ICommand RefreshCommand { get; }
    public ICommand ViewLogsCommand { get; }
    public ICommand ViewPackageCommand { get; }
    public ICommand CloseCommand { get; }

    public async Task RefreshAsync()
    {
        var jobs = await _automationService.GetCompanyJobsAsync(_companyId);
        // Clearing and refilling keeps the bound collection instance; sorting by StartedAt puts
        // the newest run first.
        Jobs.Clear();
        foreach (var job in jobs.OrderByDescending(j => j.StartedAt))
            Jobs.Add(job);

        StatusMessage = Jobs.Count == 0 ? "No year-end runs yet." : $"Loaded {Jobs.Count} year-end run(s).";
    }

    private async Task ViewLogsAsync()
    {
        if (SelectedJob is not { } job)
            return;

        var lines = new List<string>
        {
            $"Job: {job.JobId}",
            $"Year: {job.Year}",
            $"Status: {job.Status}",
            $"Start: {job.StartedAt:u}",
            $"End: {job.CompletedAt:u}"
        };
        if (job.Errors.Count > 0)
        {
            lines.Add("Errors:");
            lines.AddRange(job.Errors.Select(e => $"  - {e}"));
        }

        lines.Add("Generated documents:");
        lines.AddRange(job.GeneratedDocuments.Select(p => $"  - {p}"));
        lines.Add("Generated files:");
        lines.AddRange(job.GeneratedFiles.Select(p => $"  - {p}"));

        await UiDialogHelper.ShowInfoAsync("Year-End History", string.Join(Environment.NewLine, lines)).ConfigureAwait(true);
    }

    /// <summary>Opens the folder of the run's ZIP package, the first generated file ending in ".zip".</summary>
    private void ViewPackage()
    {
        // Only the first ".zip" entry counts, matched case-insensitively; with no selection the
        // result is null and falls into the check below.
        var package = SelectedJob?.GeneratedFiles.FirstOrDefault(f => f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase));
        // A package path that was recorded but no longer exists on disk gets the same message as a
        // run that never had one.
        if (string.IsNullOrWhiteSpace(package) || !File.Exists(package))
        {
            StatusMessage = "This run has no package on disk.";
            return;
        }

        try
        {
            // UseShellExecute is needed for a folder path, which the shell opens in the file
            // browser rather than starting it as a program.
            Process.Start(new ProcessStartInfo { FileName = Path.GetDirectoryName(package), UseShellExecute = true });
            StatusMessage = "Package: " + package;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to open package folder: {ex.Message}";
        }
    }
}
