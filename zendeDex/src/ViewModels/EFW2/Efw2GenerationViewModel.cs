using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.EFW2;

namespace zendeDex.ViewModels.EFW2;

/// <summary>
/// Builds the SSA EFW2 file (W-2 records, optionally as W-2c corrections and in SSA test mode) and
/// the W-3 totals for one company and tax year. The upload itself happens in the production e-file
/// center.
/// </summary>
public sealed class Efw2GenerationViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly Efw2GeneratorService _generator;
    private readonly W3SummaryService _w3SummaryService;
    private readonly Guid? _initialCompanyId;

    private Company? _selectedCompany;
    private int _selectedYear = DateTime.Today.Year - 1;
    private bool _isSsaTestMode = true;
    private bool _isCorrectedW2C;
    private string _outputFilePath = string.Empty;
    private string _w3SummaryText = string.Empty;
    private string _statusMessage = string.Empty;

    public Efw2GenerationViewModel(
        ICompanyService companyService,
        Efw2GeneratorService generator,
        W3SummaryService w3SummaryService,
        Action? close = null,
        Guid? initialCompanyId = null)
    {
        _companyService = companyService;
        _generator = generator;
        _w3SummaryService = w3SummaryService;
        _initialCompanyId = initialCompanyId;

        Years = [DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year - 2];
        GenerateEfw2FileCommand = new AsyncRelayCommand(GenerateEfw2FileAsync, _ => SelectedCompany is not null);
        GenerateW3SummaryCommand = new AsyncRelayCommand(GenerateW3SummaryAsync, _ => SelectedCompany is not null);
        OpenFileLocationCommand = new RelayCommand(OpenFileLocation, () => !string.IsNullOrWhiteSpace(OutputFilePath));
        TriggerTestSubmissionPlaceholderCommand = new RelayCommand(
            () => StatusMessage = _generator.BuildTestSubmissionPlaceholder(OutputFilePath),
            () => !string.IsNullOrWhiteSpace(OutputFilePath));
        if (close is not null)
            CloseCommand = new RelayCommand(close);

        _ = LoadCompaniesAsync();
    }

    public IReadOnlyList<int> Years { get; }
    public ObservableCollection<Company> Companies { get; } = [];
    public ObservableCollection<string> ValidationErrors { get; } = [];

    public Company? SelectedCompany
    {
        get => _selectedCompany;
        set
        {
            if (SetProperty(ref _selectedCompany, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public int SelectedYear { get => _selectedYear; set => SetProperty(ref _selectedYear, value); }
    public bool IsSsaTestMode { get => _isSsaTestMode; set => SetProperty(ref _isSsaTestMode, value); }
    public bool IsCorrectedW2C { get => _isCorrectedW2C; set => SetProperty(ref _isCorrectedW2C, value); }

    public string OutputFilePath
    {
        get => _outputFilePath;
        private set
        {
            if (SetProperty(ref _outputFilePath, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string W3SummaryText { get => _w3SummaryText; private set => SetProperty(ref _w3SummaryText, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public ICommand GenerateEfw2FileCommand { get; }
    public ICommand GenerateW3SummaryCommand { get; }
    public ICommand OpenFileLocationCommand { get; }
    public ICommand TriggerTestSubmissionPlaceholderCommand { get; }
    public ICommand? CloseCommand { get; }
    public bool ShowCloseButton => CloseCommand is not null;

    public async Task LoadCompaniesAsync()
    {
        try
        {
            var companies = await _companyService.GetAllAsync();
            Companies.Clear();
            foreach (var company in companies)
                Companies.Add(company);

            SelectedCompany = _initialCompanyId is null
                ? Companies.FirstOrDefault()
                : Companies.FirstOrDefault(c => c.Id == _initialCompanyId.Value) ?? Companies.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not load companies: {ex.Message}";
        }
    }

    private async Task GenerateEfw2FileAsync()
    {
        if (SelectedCompany is null)
            return;

        var result = await _generator.GenerateAsync(SelectedCompany.Id, SelectedYear, IsSsaTestMode, IsCorrectedW2C);
        ValidationErrors.Clear();
        foreach (var error in result.ValidationErrors)
            ValidationErrors.Add(error);

        OutputFilePath = result.FilePath;
        StatusMessage = result.ValidationErrors.Count == 0
            ? $"EFW2 file generated ({result.RecordCount} records)."
            : $"EFW2 generation failed with {result.ValidationErrors.Count} error(s).";
    }

    private async Task GenerateW3SummaryAsync()
    {
        if (SelectedCompany is null)
            return;

        var summary = await _w3SummaryService.GenerateSummaryAsync(SelectedCompany.Id, SelectedYear);
        var culture = CultureInfo.CurrentCulture;
        var text = new StringBuilder()
            .AppendLine($"Employer: {summary.EmployerName}")
            .AppendLine($"EIN: {summary.EmployerEin}")
            .AppendLine($"Address: {summary.EmployerAddress}")
            .AppendLine($"Tax year: {summary.TaxYear}")
            .AppendLine($"Number of W-2s: {summary.NumberOfW2s}")
            .AppendLine(string.Format(culture, "Wages, tips, other compensation: {0:C2}", summary.TotalWages))
            .AppendLine(string.Format(culture, "Federal income tax withheld: {0:C2}", summary.TotalFederalWithholding))
            .AppendLine(string.Format(culture, "Social security wages: {0:C2}", summary.TotalSocialSecurityWages))
            .AppendLine(string.Format(culture, "Social security tax withheld: {0:C2}", summary.TotalSocialSecurityTax))
            .AppendLine(string.Format(culture, "Medicare wages and tips: {0:C2}", summary.TotalMedicareWages))
            .Append(string.Format(culture, "Medicare tax withheld: {0:C2}", summary.TotalMedicareTax));
        W3SummaryText = text.ToString();
        StatusMessage = $"W-3 summary built for {summary.NumberOfW2s} W-2(s).";
    }

    private void OpenFileLocation()
    {
        var directory = Path.GetDirectoryName(OutputFilePath);
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            StatusMessage = "Output folder not found.";
            return;
        }

        Process.Start(new ProcessStartInfo { FileName = directory, UseShellExecute = true });
    }
}
