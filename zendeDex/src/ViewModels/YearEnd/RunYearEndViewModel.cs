/*
 * Drives a window that runs the year-end automation for one company and tax year and then shows
 * the outcome. Companies load asynchronously from the constructor, and the initial id is
 * preselected. The run command is enabled only while idle with a company chosen. A run clears the
 * previous result and awaits the automation service. It then fills in progress, a summary, a log
 * built from the job, and the path of the first generated zip, which in turn enables opening its
 * folder. Errors go to the bound text properties or an info dialog rather than being thrown.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services;
using zendeDex.Services.Portal;
using zendeDex.Services.Ui;
using zendeDex.Services.YearEnd;

namespace zendeDex.ViewModels.YearEnd;

public sealed class RunYearEndViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly IYearEndAutomationService _automationService;
    private readonly IPortalManagementService _portalManagementService;

    private Company? _selectedCompany;
    private bool _isBusy;
    private int _selectedYear = DateTime.Today.Year;
    private string _progressText = "Ready.";
    private string _resultMessage = string.Empty;
    private string _packagePath = string.Empty;
    private string _logsText = string.Empty;

    public RunYearEndViewModel(
        Guid initialCompanyId,
        ICompanyService companyService,
        IYearEndAutomationService automationService,
        IPortalManagementService portalManagementService,
        Action closeWindow)
    {
        _companyService = companyService;
        _automationService = automationService;
        _portalManagementService = portalManagementService;

        Companies = new ObservableCollection<Company>();
        // The year choices are the current year and the two before it, newest first, and the
        // current year is selected.
        Years = new ObservableCollection<int> { DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year - 2 };
        SelectedYear = Years[0];

        RunYearEndCommand = new AsyncRelayCommand(RunYearEndAsync, _ => !IsBusy && SelectedCompany != null);
        OpenPackageCommand = new RelayCommand(OpenPackage, () => !string.IsNullOrWhiteSpace(PackagePath));
        OpenPortalCommand = new RelayCommand(OpenPortal);
        CloseCommand = new RelayCommand(closeWindow);

        // Loading is not awaited. LoadCompaniesAsync catches its own errors and writes them to
        // ResultMessage, so the constructor does not wait for the company list.
        _ = LoadCompaniesAsync(initialCompanyId);
    }

    public ObservableCollection<Company> Companies { get; }
    public ObservableCollection<int> Years { get; }

    public Company? SelectedCompany
    {
        get => _selectedCompany;
        set
        {
            if (!SetProperty(ref _selectedCompany, value))
                return;
            // Asks WPF to re-query command availability so the run command reflects the newly
            // chosen company.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value);
    }

    public string ProgressText
    {
        get => _progressText;
        private set => SetProperty(ref _progressText, value);
    }

    public string ResultMessage
    {
        get => _resultMessage;
        private set => SetProperty(ref _resultMessage, value);
    }

    public string PackagePath
    {
        get => _packagePath;
        private set
        {
            if (!SetProperty(ref _packagePath, value))
                return;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string LogsText
    {
        get => _logsText;
        private set => SetProperty(ref _logsText, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand RunYearEndCommand { get; }
    public ICommand OpenPackageCommand { get; }
    public ICommand OpenPortalCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task LoadCompaniesAsync(Guid initialCompanyId)
    {
        try
        {
            var all = await _companyService.GetAllAsync();
            Companies.Clear();
            foreach (var item in all)
                Companies.Add(item);

            // Falls back to the first company when the initial id is not found. An empty list
            // leaves the selection null, which keeps the run command disabled.
            SelectedCompany = Companies.FirstOrDefault(c => c.Id == initialCompanyId) ?? Companies.FirstOrDefault();
        }
        catch (Exception ex)
        {
            ResultMessage = $"Unable to load companies: {ex.Message}";
        }
    }

    private async Task RunYearEndAsync()
    {
        if (SelectedCompany == null)
            return;

        // Setting IsBusy first disables the run command for the whole run. The earlier result,
        // package path and logs are cleared so stale output does not sit beside a new run.
        IsBusy = true;
        ProgressText = "Running year-end pipeline...";
        ResultMessage = string.Empty;
        PackagePath = string.Empty;
        LogsText = string.Empty;

        try
        {
            var job = await _automationService.RunYearEndAsync(SelectedCompany.Id, SelectedYear);
            // Any status other than Completed is shown as "Failed.".
            ProgressText = job.Status == YearEndJobStatus.Completed ? "Completed." : "Failed.";

            // Only the first file ending in .zip, compared case-insensitively, becomes the
            // package. With none, the empty path keeps the open-package command disabled.
            PackagePath = job.GeneratedFiles.FirstOrDefault(f => f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
            ResultMessage = $"Status: {job.Status}. Documents: {job.GeneratedDocuments.Count}. Files: {job.GeneratedFiles.Count}.";
            LogsText = BuildLogs(job);

            // Only a Failed status brings up the dialog; other non-completed statuses show only in
            // the text fields.
            if (job.Status == YearEndJobStatus.Failed)
                await UiDialogHelper.ShowInfoAsync("Run Year-End", "Year-end automation completed with errors. Check logs.").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ProgressText = "Failed.";
            ResultMessage = ex.Message;
            // The full exception text, stack trace included, goes to the log pane, while the
            // summary shows just the message.
            LogsText = ex.ToString();
        }
        finally
        {
            // Runs on every exit path, so the run command becomes available again after success or
            // failure.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Builds the log as newline-joined lines. A fixed header comes first, with times in the "u"
    /// universal sortable format. An Errors section follows only when the job has errors, and then
    /// each document and file is listed, indented with "  - ".
    /// </summary>
    private static string BuildLogs(YearEndJob job)
    {
        var lines = new List<string>
        {
            $"Job: {job.JobId}",
            $"Status: {job.Status}",
            $"Start: {job.StartedAt:u}",
            $"End: {job.CompletedAt:u}",
            $"Documents generated: {job.GeneratedDocuments.Count}",
            $"Files generated: {job.GeneratedFiles.Count}"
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

        return string.Join(Environment.NewLine, lines);
    }

    private void OpenPackage()
    {
        if (string.IsNullOrWhiteSpace(PackagePath))
            return;

        try
        {
            // Shell-executing the directory opens the folder holding the zip. UseShellExecute must
            // be true for that on .NET Core and later.
            Process.Start(new ProcessStartInfo
            {
                FileName = Path.GetDirectoryName(PackagePath),
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            ResultMessage = $"Unable to open package folder: {ex.Message}";
        }
    }

    private void OpenPortal()
    {
        try
        {
            // The portal address is handed to the shell, which opens it with the default handler
            // for that URL.
            Process.Start(new ProcessStartInfo
            {
                FileName = _portalManagementService.GetPortalUrl(),
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            ResultMessage = $"Unable to open portal: {ex.Message}";
        }
    }
}
