/*
 * Provides Safe Mode actions for one company. It writes employees, paycheck history and settings
 * to a timestamped folder under Documents, opens the backup/restore hub, and asks the repair
 * service to create a salvaged company. Each export method can run on its own and make its own
 * folder, or run inside ExportDataAsync. There, _currentExportDir is set so all three files land
 * in one folder, and it is cleared afterwards. Each export logs its file path through the recovery
 * log service and updates StatusMessage.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Recovery;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Recovery;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Recovery;

public sealed class SafeModeViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IEmployeeService _employeeService;
    private readonly IPaycheckService _paycheckService;
    private readonly ISettingsService _settingsService;
    private readonly IRestoreService _restoreService;
    private readonly IAutoRepairService _autoRepairService;
    private readonly IRecoveryLogService _recoveryLogService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly Action _close;
    private string _statusMessage = "Safe Mode active (read-only).";
    /// <summary>
    /// Set only while ExportDataAsync runs. While set, each export method uses it instead of making
    /// a new timestamped folder.
    /// </summary>
    private string? _currentExportDir;

    public SafeModeViewModel(
        Guid companyId,
        Company company,
        IEmployeeService employeeService,
        IPaycheckService paycheckService,
        ISettingsService settingsService,
        IRestoreService restoreService,
        IAutoRepairService autoRepairService,
        IRecoveryLogService recoveryLogService,
        ICloudBackupService cloudBackupService,
        Action close)
    {
        _companyId = companyId;
        _company = company;
        _employeeService = employeeService;
        _paycheckService = paycheckService;
        _settingsService = settingsService;
        _restoreService = restoreService;
        _autoRepairService = autoRepairService;
        _recoveryLogService = recoveryLogService;
        _cloudBackupService = cloudBackupService;
        _close = close;

        ExportDataCommand = new AsyncRelayCommand(ExportDataAsync);
        ExportPayrollHistoryCommand = new AsyncRelayCommand(ExportPayrollHistoryAsync);
        ExportEmployeesCommand = new AsyncRelayCommand(ExportEmployeesAsync);
        ExportSettingsCommand = new AsyncRelayCommand(ExportSettingsAsync);
        RestoreFromBackupCommand = new RelayCommand(OpenRestoreWindow);
        CreateSalvagedCompanyCommand = new AsyncRelayCommand(CreateSalvagedCompanyAsync);
        CloseCommand = new RelayCommand(close);
    }

    public string CompanyName => _company.Name;

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand ExportDataCommand { get; }
    public ICommand ExportPayrollHistoryCommand { get; }
    public ICommand ExportEmployeesCommand { get; }
    public ICommand ExportSettingsCommand { get; }
    public ICommand RestoreFromBackupCommand { get; }
    public ICommand CreateSalvagedCompanyCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task ExportDataAsync()
    {
        // Each export method writes into the directory chosen here while the full export runs.
        var exportDir = GetSafeModeExportDir();
        // The individual export methods also call CreateDirectory, which does nothing when the
        // folder already exists.
        Directory.CreateDirectory(exportDir);
        _currentExportDir = exportDir;
        try
        {
            await ExportEmployeesAsync();
            await ExportPayrollHistoryAsync();
            await ExportSettingsAsync();
        }
        finally
        {
            // Cleared even if an export throws, so later single exports get a fresh folder. If an
            // export throws, the exception propagates and the summary message below is not set.
            _currentExportDir = null;
        }

        // Reached only after all three exports complete, and it replaces their individual status
        // messages.
        StatusMessage = "Data exported to " + exportDir;
    }

    private async Task ExportPayrollHistoryAsync()
    {
        // Run alone, this uses a folder named to the second. Two runs in the same second share a
        // folder, and the fixed file name is overwritten.
        var exportDir = _currentExportDir ?? GetSafeModeExportDir();
        Directory.CreateDirectory(exportDir);

        var employees = await _employeeService.GetAllAsync(_companyId);
        var rows = new StringBuilder();
        rows.AppendLine("Employee,PayDate,Gross,Net,Federal,State,Local,SocialSecurity,Medicare");
        foreach (var employee in employees)
        {
            // Queries paychecks once per employee. Rows follow the employee order as returned,
            // with pay dates ascending within each employee.
            var history = await _paycheckService.GetByEmployeeAsync(_companyId, employee.Id);
            foreach (var paycheck in history.OrderBy(x => x.PayDate))
            {
                // Only the name is escaped. Dates are written as yyyy-MM-dd and amounts with two
                // decimals.
                rows.AppendLine($"{Escape(employee.FullName)},{paycheck.PayDate:yyyy-MM-dd},{paycheck.GrossPay:F2},{paycheck.NetPay:F2},{paycheck.FederalWithholding:F2},{paycheck.StateWithholding:F2},{paycheck.LocalWithholding:F2},{paycheck.SocialSecurityTax:F2},{paycheck.MedicareTax:F2}");
            }
        }

        // The company id in N format is part of the file name, so exports for different companies
        // do not collide in one folder.
        var file = Path.Combine(exportDir, $"payroll_history_{_companyId:N}.csv");
        await File.WriteAllTextAsync(file, rows.ToString());
        await _recoveryLogService.WriteAsync("SafeModeExportPayroll", RecoverySeverity.Info, file);
        StatusMessage = "Payroll history exported.";
    }

    private async Task ExportEmployeesAsync()
    {
        var exportDir = _currentExportDir ?? GetSafeModeExportDir();
        Directory.CreateDirectory(exportDir);
        var employees = await _employeeService.GetAllAsync(_companyId);
        var rows = new StringBuilder();
        rows.AppendLine("EmployeeId,FullName,Email,Phone,IsActive,PayType,HourlyRate,SalaryAmount");
        foreach (var employee in employees)
        {
            // The id is written in hyphenated D format, and rates and salary with four decimals.
            rows.AppendLine($"{employee.Id:D},{Escape(employee.FullName)},{Escape(employee.Email)},{Escape(employee.Phone)},{employee.IsActive},{employee.PayType},{employee.HourlyRate:F4},{employee.SalaryAmount:F4}");
        }

        var file = Path.Combine(exportDir, $"employees_{_companyId:N}.csv");
        await File.WriteAllTextAsync(file, rows.ToString());
        await _recoveryLogService.WriteAsync("SafeModeExportEmployees", RecoverySeverity.Info, file);
        StatusMessage = "Employees exported.";
    }

    private async Task ExportSettingsAsync()
    {
        var exportDir = _currentExportDir ?? GetSafeModeExportDir();
        Directory.CreateDirectory(exportDir);
        var settings = await _settingsService.LoadAsync();
        // Serializes whatever LoadAsync returns, indented.
        var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
        {
            WriteIndented = true
        });
        // Settings are loaded without a company id, so this file name carries none.
        var file = Path.Combine(exportDir, "settings_snapshot.json");
        await File.WriteAllTextAsync(file, json);
        await _recoveryLogService.WriteAsync("SafeModeExportSettings", RecoverySeverity.Info, file);
        StatusMessage = "Settings exported.";
    }

    private void OpenRestoreWindow()
    {
        // The hub opens on tab 0, without local backup or company services, and with no seeded
        // path or passcode.
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.BackupRestore_WindowTitle,
            close => new zendeDex.ViewModels.Backup.BackupRestoreHubViewModel(
                null,
                _cloudBackupService,
                companyService: null,
                _settingsService,
                _restoreService,
                close,
                openedInModalDialog: false,
                companyId: _companyId,
                company: _company,
                initialTabIndex: 0,
                initialRestoreBackupFilePath: null,
                initialPasscode: null));
    }

    private async Task CreateSalvagedCompanyAsync()
    {
        var salvaged = await _autoRepairService.CreateSalvagedCompanyAsync(_companyId);
        // The returned identifier is shown in D format.
        StatusMessage = $"Salvaged company created: {salvaged:D}";
    }

    private static string Escape(string? value)
    {
        // Null, empty and whitespace-only values all become an empty field.
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Quotes only fields that contain a comma, a double quote or a line feed, doubling any
        // inner quotes. For example, He said "hi", ok becomes "He said ""hi"", ok".
        if (value.Contains(',') || value.Contains('"') || value.Contains("\n", StringComparison.Ordinal))
        {
            return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        }

        return value;
    }

    private static string GetSafeModeExportDir()
    {
        // The last folder uses the local time in yyyyMMdd_HHmmss format, so folder names have
        // one-second resolution.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "Recovery",
            "SafeModeExports",
            DateTime.Now.ToString("yyyyMMdd_HHmmss"));
    }
}
