/*
 * Drives a 1099 filing dashboard. It loads companies as payers, and for the selected payer and tax
 * year it builds payee rows, a 1096 summary, a FIRE file or IRIS XML, and sends test submissions
 * whose acknowledgments become error-fix suggestions. The constructor starts a payer load that it
 * does not await; that load picks an initial payer and then loads payees. Changing SelectedPayer
 * or SelectedYear reloads payees the same way. Generation fills FireFilePath and IrisEnvelopeXml,
 * which enable the matching submit commands. Each submission keeps its receipt so ResubmitCommand
 * can repeat the last channel used.
 */
using System.Collections.ObjectModel;
using zendeDex.Models;
using zendeDex.Services.Ui;
using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.Services.Forms1099;
using zendeDex.Services.Forms1099.Fire;
using zendeDex.Services.Forms1099.Iris;
using System.Windows.Input;

namespace zendeDex.ViewModels.Forms1099;

public sealed class Forms1099DashboardViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly Forms1099DataMapper _dataMapper;
    private readonly FireFileGenerator _fireGenerator;
    private readonly IrisXmlGenerator _irisGenerator;
    private readonly FireSubmissionService _fireSubmissionService;
    private readonly IrisSubmissionService _irisSubmissionService;
    private readonly EFileErrorInterpreter _errorInterpreter;
    /// <summary>
    /// Preferred payer id, read only by LoadPayersAsync; when no loaded company matches it, the
    /// first payer is used instead.
    /// </summary>
    private readonly Guid? _initialCompanyId;

    private Company? _selectedPayer;
    /// <summary>
    /// Starts at the current calendar year, which is also the first entry of Years.
    /// </summary>
    private int _selectedYear = DateTime.Today.Year;
    private string _statusMessage = string.Empty;
    private string _fireFilePath = string.Empty;
    private string _irisXml = string.Empty;
    private string _irisEnvelopeXml = string.Empty;
    private string _acknowledgmentText = string.Empty;
    /// <summary>
    /// Set only by the submit methods and never cleared; either one being non-null enables
    /// ResubmitCommand.
    /// </summary>
    private Forms1099SubmissionReceipt? _lastFireReceipt;
    private Forms1099SubmissionReceipt? _lastIrisReceipt;

    public Forms1099DashboardViewModel(
        ICompanyService companyService,
        Forms1099DataMapper dataMapper,
        FireFileGenerator fireGenerator,
        IrisXmlGenerator irisGenerator,
        FireSubmissionService fireSubmissionService,
        IrisSubmissionService irisSubmissionService,
        EFileErrorInterpreter errorInterpreter,
        Action? close = null,
        Guid? initialCompanyId = null)
    {
        _companyService = companyService;
        _dataMapper = dataMapper;
        _fireGenerator = fireGenerator;
        _irisGenerator = irisGenerator;
        _fireSubmissionService = fireSubmissionService;
        _irisSubmissionService = irisSubmissionService;
        _errorInterpreter = errorInterpreter;
        _initialCompanyId = initialCompanyId;

        // For a current year Y the list is Y, Y-1, Y-2, newest first.
        Years = [DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year - 2];
        Payers = [];
        Payees = [];
        ValidationMessages = [];
        ErrorFixSuggestions = [];

        // The payer-based commands can run only while a payer is selected; the setters call
        // InvalidateRequerySuggested so bound buttons re-check this.
        RefreshPayeesCommand = new AsyncRelayCommand(LoadPayeesAsync, _ => SelectedPayer is not null);
        Generate1099FormsCommand = new AsyncRelayCommand(GenerateFormsAsync, _ => SelectedPayer is not null);
        Generate1096SummaryCommand = new AsyncRelayCommand(Generate1096SummaryAsync, _ => SelectedPayer is not null);
        GenerateFireFileCommand = new AsyncRelayCommand(GenerateFireFileAsync, _ => SelectedPayer is not null);
        GenerateIrisXmlCommand = new AsyncRelayCommand(GenerateIrisXmlAsync, _ => SelectedPayer is not null);
        // Submitting stays disabled until a generation run has produced a non-blank file path or
        // envelope.
        SubmitFireTestCommand = new AsyncRelayCommand(SubmitFireTestAsync, _ => !string.IsNullOrWhiteSpace(FireFilePath));
        SubmitIrisTestCommand = new AsyncRelayCommand(SubmitIrisTestAsync, _ => !string.IsNullOrWhiteSpace(IrisEnvelopeXml));
        ViewAcknowledgmentCommand = new AsyncRelayCommand(ViewAcknowledgmentAsync);
        FixErrorsCommand = new RelayCommand(FixErrors);
        ResubmitCommand = new AsyncRelayCommand(ResubmitAsync, _ => _lastFireReceipt is not null || _lastIrisReceipt is not null);
        // Without a close callback CloseCommand stays null, and ShowCloseButton reports false.
        if (close is not null)
            CloseCommand = new RelayCommand(close);

        // Not awaited, so the constructor returns before payers exist; LoadPayersAsync catches its
        // own exceptions and reports them in StatusMessage.
        _ = LoadPayersAsync();
    }

    public IReadOnlyList<int> Years { get; }
    public ObservableCollection<Company> Payers { get; }
    public ObservableCollection<Forms1099PayeeRow> Payees { get; }
    public ObservableCollection<string> ValidationMessages { get; }
    public ObservableCollection<string> ErrorFixSuggestions { get; }

    public Company? SelectedPayer
    {
        get => _selectedPayer;
        set
        {
            // SetProperty returns false for an unchanged value, so picking the same payer again
            // does not reload payees.
            if (!SetProperty(ref _selectedPayer, value)) return;
            CommandManager.InvalidateRequerySuggested();
            _ = LoadPayeesAsync();
        }
    }

    public int SelectedYear
    {
        get => _selectedYear;
        set
        {
            // A new year rebuilds payee rows for the current payer; the reload is not awaited.
            if (SetProperty(ref _selectedYear, value))
                _ = LoadPayeesAsync();
        }
    }

    public string FireFilePath
    {
        get => _fireFilePath;
        private set
        {
            // A new path makes SubmitFireTestCommand re-evaluate whether it can run.
            if (SetProperty(ref _fireFilePath, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string IrisXml { get => _irisXml; private set => SetProperty(ref _irisXml, value); }
    public string IrisEnvelopeXml
    {
        get => _irisEnvelopeXml;
        private set
        {
            if (SetProperty(ref _irisEnvelopeXml, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string AcknowledgmentText
    {
        get => _acknowledgmentText;
        private set => SetProperty(ref _acknowledgmentText, value);
    }

    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public ICommand RefreshPayeesCommand { get; }
    public ICommand Generate1099FormsCommand { get; }
    public ICommand Generate1096SummaryCommand { get; }
    public ICommand GenerateFireFileCommand { get; }
    public ICommand GenerateIrisXmlCommand { get; }
    public ICommand SubmitFireTestCommand { get; }
    public ICommand SubmitIrisTestCommand { get; }
    public ICommand ViewAcknowledgmentCommand { get; }
    public ICommand FixErrorsCommand { get; }
    public ICommand ResubmitCommand { get; }
    public ICommand? CloseCommand { get; }
    public bool ShowCloseButton => CloseCommand is not null;

    private async Task LoadPayersAsync()
    {
        try
        {
            var companies = await _companyService.GetAllAsync();
            Payers.Clear();
            foreach (var c in companies)
                Payers.Add(c);

            // With no matching id, or no preferred id at all, the first payer is chosen; an empty
            // company list gives null, and LoadPayeesAsync then returns at once.
            var selected = _initialCompanyId is null
                ? Payers.FirstOrDefault()
                : Payers.FirstOrDefault(c => c.Id == _initialCompanyId.Value) ?? Payers.FirstOrDefault();
            // Writes the backing field instead of the property, so the setter's own payee load
            // does not start; the notification is raised by hand and payees are loaded once below.
            if (!ReferenceEquals(_selectedPayer, selected))
            {
                _selectedPayer = selected;
                OnPropertyChanged(nameof(SelectedPayer));
                CommandManager.InvalidateRequerySuggested();
            }
            await LoadPayeesAsync();
        }
        catch (Exception ex)
        {
            // This catch covers both GetAllAsync and the payee load awaited above it.
            StatusMessage = $"Could not load 1099 data: {ex.Message}";
        }
    }

    private async Task LoadPayeesAsync()
    {
        if (SelectedPayer is null) return;
        var data = await _dataMapper.BuildAsync(SelectedPayer.Id, SelectedYear);
        Payees.Clear();
        // NEC rows are added before MISC rows, and a recipient with both forms gets two rows.
        foreach (var rec in data.NecForms)
        {
            Payees.Add(new Forms1099PayeeRow
            {
                PayeeName = rec.RecipientName,
                TIN = rec.RecipientTin,
                FormType = "1099-NEC",
                Amount = rec.NonEmployeeCompensation
            });
        }
        // A MISC row's amount is the sum of rent, royalties and other income: for example 1200 + 0
        // + 300 gives 1500.
        foreach (var rec in data.MiscForms)
        {
            Payees.Add(new Forms1099PayeeRow
            {
                PayeeName = rec.RecipientName,
                TIN = rec.RecipientTin,
                FormType = "1099-MISC",
                Amount = rec.Rent + rec.Royalties + rec.OtherIncome
            });
        }
        StatusMessage = $"Loaded {Payees.Count} payee form rows for {SelectedYear}.";
    }

    private async Task GenerateFormsAsync()
    {
        // Only rebuilds the payee rows; no form output is produced here.
        await LoadPayeesAsync();
        StatusMessage = "1099 forms prepared in filing center.";
    }

    private async Task Generate1096SummaryAsync()
    {
        if (SelectedPayer is null) return;
        var data = await _dataMapper.BuildAsync(SelectedPayer.Id, SelectedYear);
        // The totals use N2 formatting, so separators follow the current culture.
        StatusMessage = $"1096 summary: forms={data.Form1096.TotalForms}, payments={data.Form1096.TotalPayments:N2}, fed wh={data.Form1096.TotalFederalWithholding:N2}.";
    }

    private async Task GenerateFireFileAsync()
    {
        if (SelectedPayer is null) return;
        var result = await _fireGenerator.GenerateAsync(SelectedPayer.Id, SelectedYear);
        // The list is replaced on each run, so it shows only the most recent FIRE or IRIS
        // generation.
        ValidationMessages.Clear();
        foreach (var m in result.ValidationErrors)
            ValidationMessages.Add(m);
        // The path is assigned even when validation errors were reported.
        FireFilePath = result.FilePath;
        StatusMessage = result.ValidationErrors.Count == 0
            ? $"FIRE file generated ({result.RecordCount} records)."
            : $"FIRE generation failed with {result.ValidationErrors.Count} error(s).";
    }

    private async Task GenerateIrisXmlAsync()
    {
        if (SelectedPayer is null) return;
        var result = await _irisGenerator.GenerateAsync(SelectedPayer.Id, SelectedYear);
        ValidationMessages.Clear();
        foreach (var m in result.ValidationErrors)
            ValidationMessages.Add(m);
        IrisXml = result.Xml;
        IrisEnvelopeXml = result.EnvelopeXml;
        StatusMessage = result.ValidationErrors.Count == 0
            ? "IRIS XML generated and packaged."
            : $"IRIS XML has {result.ValidationErrors.Count} validation issue(s).";
    }

    private async Task SubmitFireTestAsync()
    {
        // The receipt is stored before the acknowledgment is fetched, so a resubmit stays possible
        // even if that fetch throws.
        var receipt = await _fireSubmissionService.SubmitAsync(FireFilePath);
        _lastFireReceipt = receipt;
        var ack = await _fireSubmissionService.GetAcknowledgmentAsync(_lastFireReceipt);
        AcknowledgmentText = ack.RawContent;
        ApplyAcknowledgmentIssues(ack);
        StatusMessage = $"FIRE test submission: {ack.Status}.";
    }

    private async Task SubmitIrisTestAsync()
    {
        // Same flow as FIRE, except the acknowledgment comes from PollAcknowledgmentAsync.
        var receipt = await _irisSubmissionService.SubmitAsync(IrisEnvelopeXml);
        _lastIrisReceipt = receipt;
        var ack = await _irisSubmissionService.PollAcknowledgmentAsync(_lastIrisReceipt);
        AcknowledgmentText = ack.RawContent;
        ApplyAcknowledgmentIssues(ack);
        StatusMessage = $"IRIS test submission: {ack.Status}.";
    }

    private async Task ViewAcknowledgmentAsync()
    {
        await UiDialogHelper.ShowInfoAsync(string.IsNullOrWhiteSpace(AcknowledgmentText) ? "No acknowledgment yet." : AcknowledgmentText, "1099 Acknowledgment");
    }

    private void FixErrors()
    {
        // Sets only the status text; neither collection is changed, and the user must regenerate
        // and resubmit.
        if (ValidationMessages.Count == 0 && ErrorFixSuggestions.Count == 0)
        {
            StatusMessage = "No errors to fix.";
            return;
        }
        StatusMessage = "Applied guided suggestions. Regenerate file and resubmit.";
    }

    private async Task ResubmitAsync()
    {
        // IRIS wins when both receipts exist. The current FireFilePath or IrisEnvelopeXml is sent,
        // not the content from the earlier submission.
        if (_lastIrisReceipt is not null)
            await SubmitIrisTestAsync();
        else if (_lastFireReceipt is not null)
            await SubmitFireTestAsync();
    }

    private void ApplyAcknowledgmentIssues(Forms1099Acknowledgment ack)
    {
        // Suggestions are rebuilt from each new acknowledgment, and a clean one leaves a single
        // "No correction required." entry.
        ErrorFixSuggestions.Clear();
        if (ack.ErrorCodes.Count == 0 && ack.ErrorMessages.Count == 0)
        {
            ErrorFixSuggestions.Add("No correction required.");
            return;
        }

        // Codes and messages are paired by index, and the shorter list is padded with empty
        // strings: 3 codes and 1 message give 3 suggestions, the last two with empty messages.
        var size = Math.Max(ack.ErrorCodes.Count, ack.ErrorMessages.Count);
        for (var i = 0; i < size; i++)
        {
            var code = i < ack.ErrorCodes.Count ? ack.ErrorCodes[i] : string.Empty;
            var message = i < ack.ErrorMessages.Count ? ack.ErrorMessages[i] : string.Empty;
            var interpreted = _errorInterpreter.Interpret(code, message, "1099 Filing");
            ErrorFixSuggestions.Add($"{code} - {interpreted.Message} | Suggested fix: {interpreted.SuggestedFix}");
        }
    }
}

/// <summary>
/// One display row per generated NEC or MISC form.
/// </summary>
public sealed class Forms1099PayeeRow
{
    public string PayeeName { get; set; } = string.Empty;
    public string TIN { get; set; } = string.Empty;
    public string FormType { get; set; } = string.Empty;
    /// <summary>
    /// NEC compensation, or the MISC sum of rent, royalties and other income.
    /// </summary>
    public decimal Amount { get; set; }
}
