/*
 * Maintains a company's workers' compensation class codes and exports its premium history to a CSV
 * file. LoadAsync replaces the list with the codes from the service and selects the first one.
 * Save and delete act on the selected code through the service and then reload, so the selection
 * goes back to the first entry. A new code exists only in the local list until it is saved, and a
 * reload before then discards it. Export fetches rows for the chosen date range, asks for a file
 * path and writes one line per row.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services.Payroll;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Payroll;

public sealed class WorkersCompSetupViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IWorkersCompService _service;
    private readonly Action _close;
    private WorkersCompClassCode? _selected;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// The export range defaults to the first day of the current month through today.
    /// </summary>
    private DateTime _exportStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _exportEnd = DateTime.Today;

    public WorkersCompSetupViewModel(Guid companyId, IWorkersCompService service, Action close)
    {
        _companyId = companyId;
        _service = service;
        _close = close;

        ClassCodes = new ObservableCollection<WorkersCompClassCode>();
        NewClassCodeCommand = new RelayCommand(NewClassCode);
        // Save and delete stay disabled while nothing is selected, for example after an empty list
        // loads.
        SaveClassCodeCommand = new AsyncRelayCommand(SaveClassCodeAsync, _ => Selected is not null);
        DeleteClassCodeCommand = new AsyncRelayCommand(DeleteClassCodeAsync, _ => Selected is not null);
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        CloseCommand = new RelayCommand(_close);

        // Loading starts without awaiting; LoadAsync shows a failure in StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<WorkersCompClassCode> ClassCodes { get; }
    public WorkersCompClassCode? Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }
    public DateTime ExportStart
    {
        get => _exportStart;
        set => SetProperty(ref _exportStart, value);
    }
    public DateTime ExportEnd
    {
        get => _exportEnd;
        set => SetProperty(ref _exportEnd, value);
    }

    public ICommand NewClassCodeCommand { get; }
    public ICommand SaveClassCodeCommand { get; }
    public ICommand DeleteClassCodeCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            var codes = await _service.GetAllClassCodesAsync(_companyId);
            // The list is cleared only after the fetch succeeds, so a failure keeps the current
            // list and shows the exception message.
            ClassCodes.Clear();
            foreach (var code in codes)
            {
                ClassCodes.Add(code);
            }
            Selected = ClassCodes.FirstOrDefault();
            StatusMessage = $"Loaded {ClassCodes.Count} class code(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private void NewClassCode()
    {
        // Each new code gets its own id and starts active with a zero rate per hundred. Its class
        // code and description are blank.
        var code = new WorkersCompClassCode
        {
            Id = Guid.NewGuid(),
            CompanyId = _companyId,
            StateCode = "NC",
            ClassCode = "",
            Description = "",
            RatePerHundred = 0m,
            Active = true
        };
        ClassCodes.Add(code);
        Selected = code;
    }

    private async Task SaveClassCodeAsync()
    {
        if (Selected is null)
        {
            return;
        }

        try
        {
            await _service.SaveClassCodeAsync(_companyId, Selected);
            StatusMessage = AppResources.WorkersCompSetup_StatusSaved;
            // The reload after a save rebuilds the list from stored codes and moves the selection
            // to the first entry, which may not be the code just saved.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteClassCodeAsync()
    {
        if (Selected is null)
        {
            return;
        }

        try
        {
            // Only the selected code's id is sent, and the reload that follows rebuilds the list
            // from the service.
            await _service.DeleteClassCodeAsync(_companyId, Selected.Id);
            StatusMessage = AppResources.WorkersCompSetup_StatusDeleted;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ExportCsvAsync()
    {
        try
        {
            var rows = await _service.GetPremiumHistoryAsync(_companyId, ExportStart, ExportEnd);
            // When there are no rows the user is told so and no file dialog opens. Cancelling the
            // dialog returns without changing the status.
            if (rows.Count == 0)
            {
                StatusMessage = AppResources.WorkersCompSetup_StatusNoExportRows;
                return;
            }

            var dlg = new SaveFileDialog
            {
                Filter = "CSV|*.csv",
                FileName = $"workers-comp-premium-{ExportStart:yyyyMMdd}-{ExportEnd:yyyyMMdd}.csv"
            };
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine("PayDate,PeriodStart,PeriodEnd,EmployeeName,EmployeeId,State,ClassCode,Description,GrossPay,RatePer100,EmployerPremium");
            foreach (var row in rows)
            {
                // Text fields go through Csv and dates use yyyy-MM-dd. The employee id is written
                // as it is, gross pay and premium use two decimals, and the rate uses four, so
                // 0.85 becomes 0.8500.
                sb.AppendLine(string.Join(',',
                    row.PayDate.ToString("yyyy-MM-dd"),
                    row.PeriodStart.ToString("yyyy-MM-dd"),
                    row.PeriodEnd.ToString("yyyy-MM-dd"),
                    Csv(row.EmployeeName),
                    row.EmployeeId,
                    Csv(row.StateCode),
                    Csv(row.ClassCode),
                    Csv(row.Description),
                    row.GrossPay.ToString("F2"),
                    row.RatePerHundred.ToString("F4"),
                    row.EmployerPremium.ToString("F2")));
            }

            // The whole file is built in memory and written in one call as UTF-8.
            await File.WriteAllTextAsync(dlg.FileName, sb.ToString(), Encoding.UTF8);
            StatusMessage = string.Format(AppResources.WorkersCompSetup_StatusExported, rows.Count, dlg.FileName);
        }
        catch (Exception ex)
        {
            // Export failures appear in a warning box rather than in the status message that the
            // other operations use.
            MessageBox.Show(ex.Message, AppResources.WorkersCompSetup_ExportErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private static string Csv(string s)
    {
        // A null or empty value becomes an empty, unquoted field.
        if (string.IsNullOrEmpty(s))
        {
            return "";
        }

        // Embedded quotes are doubled and the value is wrapped in quotes, so Smith, "Jr" becomes
        // "Smith, ""Jr""" and its comma and quotes stay inside one field.
        var escaped = s.Replace("\"", "\"\"");
        return "\"" + escaped + "\"";
    }
}
