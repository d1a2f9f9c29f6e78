using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using zendeDex.Services;
using zendeDex.Services.DirectDeposit;

namespace zendeDex.ViewModels.DirectDeposit;

/// <summary>
/// The bank-upload step of a payroll batch's NACHA file: shows the file's entry count, total credit
/// and record count, and records the batch as sent once the user has uploaded the file.
/// </summary>
public sealed class UploadNachaViewModel : ViewModelBase
{
    /// <summary>
    /// The company and batch ids are only passed through to MarkBatchSentAsync. The summary is read
    /// from the file alone.
    /// </summary>
    private readonly Guid _companyId;
    private readonly Guid _payrollBatchId;
    private readonly INachaFileGenerator _nachaFileGenerator;
    private readonly Action _closeAction;

    private string _filePath;
    private int _employeeCount;
    private decimal _totalAmount;
    private int _recordCount;
    private string _statusMessage = string.Empty;

    public UploadNachaViewModel(Guid companyId, Guid payrollBatchId, string? filePath, INachaFileGenerator nachaFileGenerator, Action closeAction)
    {
        _companyId = companyId;
        _payrollBatchId = payrollBatchId;
        // A null path becomes empty, so the refresh reports "No NACHA file selected." rather than
        // a not-found message.
        _filePath = filePath ?? string.Empty;
        _nachaFileGenerator = nachaFileGenerator;
        _closeAction = closeAction;

        BrowseCommand = new AsyncRelayCommand(BrowseAsync);
        RefreshSummaryCommand = new AsyncRelayCommand(RefreshSummaryAsync);
        // Mark Sent is enabled only while the file exists on disk. The FilePath setter forces a
        // requery, so the button follows a newly browsed file.
        MarkSentCommand = new AsyncRelayCommand(MarkSentAsync, _ => File.Exists(FilePath));
        CloseCommand = new RelayCommand(() => _closeAction());

        // The summary load is fire-and-forget so the constructor returns at once. Exceptions from
        // ReadSummaryAsync are not observed here.
        _ = RefreshSummaryAsync();
    }

    public string FilePath
    {
        get => _filePath;
        private set
        {
            if (SetProperty(ref _filePath, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public int EmployeeCount
    {
        get => _employeeCount;
        private set => SetProperty(ref _employeeCount, value);
    }

    public decimal TotalAmount
    {
        get => _totalAmount;
        private set => SetProperty(ref _totalAmount, value);
    }

    public int RecordCount
    {
        get => _recordCount;
        private set => SetProperty(ref _recordCount, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand BrowseCommand { get; }
    public ICommand RefreshSummaryCommand { get; }
    public ICommand MarkSentCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task BrowseAsync()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "ACH files (*.ach)|*.ach|All files (*.*)|*.*",
            Title = "Select NACHA File",
            InitialDirectory = File.Exists(FilePath) ? Path.GetDirectoryName(FilePath) : null
        };
        // ShowDialog returns bool?, and anything but true (cancel or closing the window) keeps the
        // current path and summary.
        if (dialog.ShowDialog() != true)
            return;

        FilePath = dialog.FileName;
        await RefreshSummaryAsync();
    }

    private async Task RefreshSummaryAsync()
    {
        if (!File.Exists(FilePath))
        {
            // A missing file zeroes all three figures, so totals from an earlier file never stay
            // on screen next to the error.
            EmployeeCount = 0;
            TotalAmount = 0m;
            RecordCount = 0;
            StatusMessage = string.IsNullOrWhiteSpace(FilePath) ? "No NACHA file selected." : "NACHA file not found: " + FilePath;
            return;
        }

        var summary = await _nachaFileGenerator.ReadSummaryAsync(FilePath);
        EmployeeCount = summary.EmployeeCount;
        TotalAmount = summary.TotalAmount;
        RecordCount = summary.RecordCount;
        StatusMessage = string.Empty;
    }

    private async Task MarkSentAsync()
    {
        await _nachaFileGenerator.MarkBatchSentAsync(_companyId, _payrollBatchId, FilePath);
        // The time is local in the short "g" format, and only the file name is shown, not the full
        // path.
        StatusMessage = $"Batch marked sent on {DateTime.Now:g}: {Path.GetFileName(FilePath)}.";
    }
}
