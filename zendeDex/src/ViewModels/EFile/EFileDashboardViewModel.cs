/*
 * Drives a WPF dashboard for e-file submissions. It loads the submission records from the
 * repository into an observable list and tracks the selected one. Its commands inspect the
 * selected record's package, payload and acknowledgment, or act on it through the submission,
 * acknowledgment and packaging services. Every action that changes a submission ends by calling
 * RefreshAsync, which rebuilds the list and re-points the selection. The dashboard also builds an
 * error panel for the selected record and hands it callbacks to regenerate, resubmit and navigate,
 * so the panel reaches the services only through the dashboard.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using zendeDex.Services.EFile;
using System.Text.Json;
using zendeDex.EFile.Models.EFile;
using zendeDex.EFile.Models;
using zendeDex.Models;
using zendeDex.Services;
using System.Windows;

namespace zendeDex.ViewModels.EFile;

public sealed class EFileDashboardViewModel : ViewModelBase
{
    /// <summary>
    /// Company ID and company are used only when a package is rebuilt, where they are passed to
    /// CreateTransmissionPackageAsync.
    /// </summary>
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IEFileSubmissionRepository _submissionRepository;
    private readonly EFileSubmissionService _submissionService;
    private readonly EFileAcknowledgmentService _ackService;
    private readonly EFilePackagingService _packagingService;
    private readonly EFileErrorInterpreter _errorInterpreter;
    /// <summary>
    /// The optional callbacks may be null. Analytics then does nothing, the error panel shows a
    /// notice instead of opening, and correction navigation falls back to
    /// DefaultNavigateToCorrectionTarget.
    /// </summary>
    private readonly Action? _openAnalyticsAction;
    /// <summary>
    /// Used only by RefreshAsync, and only while nothing is selected, to preselect a submission
    /// once rows load.
    /// </summary>
    private readonly Guid? _initialSelectionId;
    private readonly Action<EFileCorrectionTarget>? _navigateToCorrectionTarget;
    private readonly Action<EFileErrorPanelViewModel>? _openErrorPanelAction;

    private EFileSubmissionRecord? _selectedSubmission;
    private string _statusMessage = string.Empty;

    public EFileDashboardViewModel(
        Guid companyId,
        Company company,
        IEFileSubmissionRepository submissionRepository,
        EFileSubmissionService submissionService,
        EFileAcknowledgmentService acknowledgmentService,
        EFilePackagingService packagingService,
        EFileErrorInterpreter errorInterpreter,
        Action? openAnalyticsAction = null,
        Guid? initialSelectionId = null,
        Action<EFileCorrectionTarget>? navigateToCorrectionTarget = null,
        Action<EFileErrorPanelViewModel>? openErrorPanelAction = null)
    {
        _companyId = companyId;
        _company = company;
        _submissionRepository = submissionRepository;
        _submissionService = submissionService;
        _ackService = acknowledgmentService;
        _packagingService = packagingService;
        _errorInterpreter = errorInterpreter;
        _openAnalyticsAction = openAnalyticsAction;
        _initialSelectionId = initialSelectionId;
        _navigateToCorrectionTarget = navigateToCorrectionTarget;
        _openErrorPanelAction = openErrorPanelAction;

        Submissions = new ObservableCollection<EFileSubmissionRecord>();

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Selection-dependent commands are re-evaluated because the SelectedSubmission setter asks
        // WPF to re-query CanExecute.
        ViewEnvelopeCommand = new RelayCommand(ViewEnvelope, () => SelectedSubmission is not null);
        ViewPayloadXmlCommand = new RelayCommand(ViewPayloadXml, () => SelectedSubmission is not null);
        ViewAcknowledgmentCommand = new RelayCommand(ViewAcknowledgment, () => SelectedSubmission is not null);
        // Always enabled; executing it does nothing when no analytics action was supplied.
        ViewAnalyticsCommand = new RelayCommand(() => _openAnalyticsAction?.Invoke());
        OpenErrorPanelCommand = new RelayCommand(OpenErrorPanel, () => SelectedSubmission is not null);
        RegenerateXmlCommand = new AsyncRelayCommand(RegenerateXmlAsync, _ => SelectedSubmission is not null);
        ResubmitCorrectedReturnCommand = new AsyncRelayCommand(ResubmitCorrectedReturnAsync, _ => SelectedSubmission is not null);
        // Retry is enabled only for a selected record whose Status is Rejected or Failed, compared
        // ignoring case.
        RetrySubmissionCommand = new AsyncRelayCommand(RetrySubmissionAsync, _ => CanRetrySelected());
        PollAcknowledgmentCommand = new AsyncRelayCommand(PollAcknowledgmentAsync, _ => SelectedSubmission is not null);

        // The first load is started but not awaited, so the constructor returns before any rows
        // are in Submissions.
        _ = RefreshAsync();
    }

    public ObservableCollection<EFileSubmissionRecord> Submissions { get; }

    public EFileSubmissionRecord? SelectedSubmission
    {
        get => _selectedSubmission;
        set
        {
            // Re-querying only on a real change makes bound buttons enable or disable as soon as
            // the selection moves.
            if (SetProperty(ref _selectedSubmission, value))
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public System.Windows.Input.ICommand RefreshCommand { get; }
    public System.Windows.Input.ICommand ViewEnvelopeCommand { get; }
    public System.Windows.Input.ICommand ViewPayloadXmlCommand { get; }
    public System.Windows.Input.ICommand ViewAcknowledgmentCommand { get; }
    public System.Windows.Input.ICommand ViewAnalyticsCommand { get; }
    public System.Windows.Input.ICommand OpenErrorPanelCommand { get; }
    public System.Windows.Input.ICommand RegenerateXmlCommand { get; }
    public System.Windows.Input.ICommand ResubmitCorrectedReturnCommand { get; }
    public System.Windows.Input.ICommand RetrySubmissionCommand { get; }
    public System.Windows.Input.ICommand PollAcknowledgmentCommand { get; }

    /// <summary>
    /// Public so the view can reload on demand. Retry, poll, regenerate and resubmit all call it
    /// after their service call so the new status appears.
    /// </summary>
    public async Task RefreshAsync()
    {
        IReadOnlyList<EFileSubmissionRecord> rows =
            await _submissionRepository.GetAllAsync();

        // Rows are replaced wholesale; the selection is re-pointed below at the reloaded instance
        // with the same ID when one exists.
        Guid? selectedId = SelectedSubmission?.Id ?? _initialSelectionId;
        Submissions.Clear();
        foreach (EFileSubmissionRecord row in rows)
            Submissions.Add(row);

        // The current selection is kept across refreshes, falling back to the initial submission
        // when nothing is selected; if it is gone, the previous selection object is kept even
        // though it is no longer in the reloaded list.
        if (selectedId.HasValue)
            SelectedSubmission = Submissions.FirstOrDefault(x => x.Id == selectedId.Value) ?? SelectedSubmission;

        // With three rows loaded the status reads "Loaded 3 submissions."; an empty repository
        // gives the no-submissions text.
        StatusMessage = Submissions.Count == 0 ? "No submissions yet." : $"Loaded {Submissions.Count} submissions.";
    }

    private void ViewEnvelope()
    {
        if (SelectedSubmission is null)
            return;

        try
        {
            // The envelope is read from the package file at the record's PackagePath. Any read or
            // parse exception lands in the catch below and is shown as an error box.
            EFileEnvelope envelope = _packagingService.ReadEnvelopeFromPackage(SelectedSubmission.PackagePath);

            MessageBox.Show(
                $"Envelope ID: {envelope.EnvelopeId}{Environment.NewLine}" +
                $"Created UTC: {envelope.CreatedUtc:O}{Environment.NewLine}" +
                $"Software ID: {envelope.SoftwareId}{Environment.NewLine}" +
                $"Originator: {envelope.OriginatorName}{Environment.NewLine}" +
                $"Jurisdiction: {envelope.Jurisdiction}{Environment.NewLine}" +
                $"Filing Type: {envelope.FilingType}",
                "Envelope Details",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Unable to view envelope: " + ex.Message,
                "E-File Dashboard",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void ViewPayloadXml()
    {
        if (SelectedSubmission is null)
            return;

        try
        {
            EFileTransmissionPackage package =
                _packagingService.ReadPackageFromDisk(SelectedSubmission.PackagePath);

            // Only the first raw payload is shown. A package with none, or whose first payload is
            // blank, gets the warning instead.
            string xml = package.RawPayloads.FirstOrDefault() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(xml))
            {
                MessageBox.Show(
                    "Payload XML not found in package.",
                    "E-File Dashboard",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The XML goes to a temp file so the shell can open it in whatever program is
            // registered for .xml.
            string temp = WriteTempXml("payload", xml);
            OpenFile(temp);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Unable to view payload XML: " + ex.Message,
                "E-File Dashboard",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void ViewAcknowledgment()
    {
        if (SelectedSubmission is null)
            return;

        // The acknowledgment comes from the record's stored AcknowledgmentXml, not from the
        // package file; a null, empty or whitespace value counts as none.
        if (string.IsNullOrWhiteSpace(SelectedSubmission.AcknowledgmentXml))
        {
            MessageBox.Show(
                "No acknowledgment is available yet.",
                "E-File Dashboard",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        string temp = WriteTempXml("ack", SelectedSubmission.AcknowledgmentXml);
        OpenFile(temp);
    }

    private async Task RetrySubmissionAsync()
    {
        if (SelectedSubmission is null)
            return;

        try
        {
            // On success the list is reloaded to pick up the new status. On an exception only the
            // message box is shown and no refresh happens.
            await _submissionService.RetrySubmissionAsync(SelectedSubmission.Id);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Retry failed: " + ex.Message,
                "E-File Dashboard",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private async Task PollAcknowledgmentAsync()
    {
        if (SelectedSubmission is null)
            return;

        try
        {
            // Same pattern as retry: the service polls by record ID, then the reload shows
            // whatever it stored.
            await _ackService.PollAcknowledgmentAsync(SelectedSubmission.Id);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Acknowledgment polling failed: " + ex.Message,
                "E-File Dashboard",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private bool CanRetrySelected()
    {
        if (SelectedSubmission is null)
            return false;

        // For example, "failed" and "REJECTED" both qualify, while "CorrectedRepackaged" or a null
        // Status do not.
        return string.Equals(SelectedSubmission.Status, "Rejected", StringComparison.OrdinalIgnoreCase)
            || string.Equals(SelectedSubmission.Status, "Failed", StringComparison.OrdinalIgnoreCase);
    }

    private async Task RegenerateXmlAsync()
    {
        if (SelectedSubmission is null)
            return;

        // Shared with the error panel, which calls RegenerateXmlForAsync directly for the record
        // it captured.
        await RegenerateXmlForAsync(SelectedSubmission);
    }

    private async Task RegenerateXmlForAsync(EFileSubmissionRecord record)
    {
        // The existing package supplies the tax year and period to rebuild for. Exceptions from
        // any step here propagate to the caller.
        EFileTransmissionPackage package = _packagingService.ReadPackageFromDisk(record.PackagePath);
        // Only the first return's metadata is used. A package with no returns stops here before
        // anything on the record changes.
        EFileReturnMetadata? originalReturn = package.Envelope.Returns.FirstOrDefault()
            ?? throw new InvalidOperationException("Package has no return metadata.");

        // FormType must name a PayrollEFileFormType member, matched ignoring case; otherwise
        // nothing is rebuilt.
        if (!Enum.TryParse(record.FormType, true, out PayrollEFileFormType parsedFormType))
            throw new InvalidOperationException($"Unsupported form type for regenerate: {record.FormType}");

        // A period such as "Q3" yields 3; anything unparseable falls back to quarter 1.
        int quarter = ParseQuarter(originalReturn.Period);
        // The package is rebuilt from the current company data rather than copied from the old
        // package.
        EFileTransmissionPackage regenerated = await _packagingService.CreateTransmissionPackageAsync(
            _companyId,
            _company,
            parsedFormType,
            originalReturn.TaxYear,
            quarter);

        // The record is re-pointed at the new package so later views and resubmission read the
        // rebuilt files.
        record.PackageId = regenerated.PackageId;
        record.PackagePath = regenerated.SerializedPackagePath;
        record.EnvelopeId = regenerated.Envelope.EnvelopeId;
        // Keeps the previous ReturnId if the regenerated envelope carries no returns.
        record.ReturnId = regenerated.Envelope.Returns.FirstOrDefault()?.ReturnId ?? record.ReturnId;
        record.Status = "CorrectedRepackaged";
        AppendAudit(record, "CorrectedAndRepackaged", "XML regenerated and package rebuilt.");

        // The record is persisted before the reload, so RefreshAsync reads back the updated row.
        await _submissionRepository.UpdateAsync(record);
        await RefreshAsync();
    }

    private async Task ResubmitCorrectedReturnAsync()
    {
        if (SelectedSubmission is null)
            return;

        // The service is given only the ID and works from the stored record; the list is reloaded
        // afterwards to show the new state.
        await _submissionService.SubmitFromSubmissionRecordAsync(SelectedSubmission.Id);
        await RefreshAsync();
    }

    private void OpenErrorPanel()
    {
        if (SelectedSubmission is null)
            return;

        if (_openErrorPanelAction is null)
        {
            MessageBox.Show(
                "Error panel navigation is not configured.",
                "E-File Dashboard",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        // The panel captures the record selected now; the callbacks act on that same record.
        EFileSubmissionRecord record = SelectedSubmission;
        // Regenerate and resubmit act on the captured record even if the dashboard selection
        // changes while the panel is open. Navigation uses the supplied callback, or the
        // message-box default when none was given.
        var panel = new EFileErrorPanelViewModel(
            record,
            _errorInterpreter,
            () => RegenerateXmlForAsync(record),
            async () =>
            {
                await _submissionService.SubmitFromSubmissionRecordAsync(record.Id);
                await RefreshAsync();
            },
            target => (_navigateToCorrectionTarget ?? DefaultNavigateToCorrectionTarget)(target));

        // The caller decides how the panel is shown; the dashboard keeps no reference to it.
        _openErrorPanelAction(panel);
    }

    /// <summary>
    /// Maps a period label to a quarter number, defaulting to 1. For example, " q2 " trims and
    /// upper-cases to "Q2" and gives 2; "Q5", "Q" or "2024" give 1.
    /// </summary>
    private static int ParseQuarter(string period)
    {
        if (string.IsNullOrWhiteSpace(period))
            return 1;

        string normalized = period.Trim().ToUpperInvariant();
        // normalized[1..] drops the leading Q, so "Q" alone parses an empty string, fails, and
        // falls through to 1.
        if (normalized.StartsWith("Q", StringComparison.Ordinal) &&
            int.TryParse(normalized[1..], out int quarter) &&
            quarter is >= 1 and <= 4)
        {
            return quarter;
        }

        return 1;
    }

    private static void DefaultNavigateToCorrectionTarget(EFileCorrectionTarget target)
    {
        // Any target value not listed, including ones added to the enum later, shows the generic
        // "Filing details" area.
        string area = target switch
        {
            EFileCorrectionTarget.EmployerInfo => "Employer info",
            EFileCorrectionTarget.CompanyInfo => "Company info",
            EFileCorrectionTarget.PayrollTotals => "Payroll totals",
            EFileCorrectionTarget.FilingPeriod => "Filing period",
            EFileCorrectionTarget.SignatureSettings => "Signature settings",
            _ => "Filing details"
        };

        MessageBox.Show(
            "Navigate to: " + area,
            "Guided Correction",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    /// <summary>
    /// Appends one timestamped event to the record's JSON audit trail in memory; the caller must
    /// persist the record afterwards.
    /// </summary>
    private static void AppendAudit(EFileSubmissionRecord record, string eventName, string details)
    {
        List<AuditEventDto> events;
        try
        {
            // A null or malformed trail throws and is caught, so the trail restarts with just the
            // new event and earlier entries are dropped.
            events = JsonSerializer.Deserialize<List<AuditEventDto>>(record.AuditTrailJson) ?? [];
        }
        catch
        {
            events = [];
        }

        events.Add(new AuditEventDto
        {
            TimestampUtc = DateTime.UtcNow,
            Event = eventName,
            Details = details
        });

        record.AuditTrailJson = JsonSerializer.Serialize(events);
    }

    /// <summary>
    /// The file name combines the prefix with the UTC time to the millisecond, in the form
    /// zendeDex_ack_yyyyMMddHHmmssfff.xml.
    /// </summary>
    private static string WriteTempXml(string prefix, string xml)
    {
        string path = Path.Combine(
            Path.GetTempPath(),
            $"zendeDex_{prefix}_{DateTime.UtcNow:yyyyMMddHHmmssfff}.xml");

        File.WriteAllText(path, xml);
        return path;
    }

    private static void OpenFile(string filePath)
    {
        // UseShellExecute must be true so a document path, not an executable, is opened by its
        // associated application.
        _ = Process.Start(new ProcessStartInfo
        {
            FileName = filePath,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Returns a one-line summary of a record's errors. Messages win over codes: messages ["Bad
    /// EIN","Missing total"] give "Bad EIN; Missing total", while codes ["R1","R2"] with no
    /// messages give "R1, R2".
    /// </summary>
    public string GetErrorSummary(EFileSubmissionRecord record)
    {
        try
        {
            var codes = JsonSerializer.Deserialize<List<string>>(record.ErrorCodesJson) ?? [];
            var messages = JsonSerializer.Deserialize<List<string>>(record.ErrorMessagesJson) ?? [];
            if (codes.Count == 0 && messages.Count == 0)
                return string.Empty;

            if (messages.Count > 0)
                return string.Join("; ", messages);

            return string.Join(", ", codes);
        }
        catch
        {
            // Null or malformed JSON in either column throws during deserialization and yields an
            // empty summary.
            return string.Empty;
        }
    }

    /// <summary>
    /// Shape of each audit entry serialized into AuditTrailJson.
    /// </summary>
    private sealed class AuditEventDto
    {
        public DateTime TimestampUtc { get; set; }
        public string Event { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
    }
}

/// <summary>
/// Lists the interpreted errors of one submission record and offers navigation to the area to
/// correct. Regenerate and resubmit are run through delegates supplied by the creator, so the panel
/// itself touches no service except the interpreter.
/// </summary>
public sealed class EFileErrorPanelViewModel : ViewModelBase
{
    private readonly EFileErrorInterpreter _interpreter;
    private readonly Func<Task> _regenerateAsync;
    private readonly Func<Task> _resubmitAsync;
    private readonly Action<EFileCorrectionTarget> _navigateToCorrectionTarget;

    private EFileInterpretedError? _selectedError;
    private string _statusMessage = string.Empty;

    public EFileErrorPanelViewModel(
        EFileSubmissionRecord record,
        EFileErrorInterpreter interpreter,
        Func<Task> regenerateAsync,
        Func<Task> resubmitAsync,
        Action<EFileCorrectionTarget> navigateToCorrectionTarget)
    {
        Record = record;
        _interpreter = interpreter;
        _regenerateAsync = regenerateAsync;
        _resubmitAsync = resubmitAsync;
        _navigateToCorrectionTarget = navigateToCorrectionTarget;

        Errors = new ObservableCollection<EFileInterpretedError>();
        // Errors are built only here, once per panel, and are not reloaded after a regenerate or
        // resubmit.
        RefreshErrors();

        NavigateToErrorCommand = new RelayCommand(NavigateToError, () => SelectedError is not null);
        // Unlike the dashboard's versions, these two commands have no enable condition.
        RegenerateXmlCommand = new AsyncRelayCommand(RegenerateXmlAsync);
        ResubmitCorrectedReturnCommand = new AsyncRelayCommand(ResubmitCorrectedReturnAsync);
    }

    public EFileSubmissionRecord Record { get; }

    public ObservableCollection<EFileInterpretedError> Errors { get; }

    public EFileInterpretedError? SelectedError
    {
        get => _selectedError;
        set
        {
            if (SetProperty(ref _selectedError, value))
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public System.Windows.Input.ICommand NavigateToErrorCommand { get; }
    public System.Windows.Input.ICommand RegenerateXmlCommand { get; }
    public System.Windows.Input.ICommand ResubmitCorrectedReturnCommand { get; }

    private void RefreshErrors()
    {
        Errors.Clear();

        var codes = ParseJsonArray(Record.ErrorCodesJson);
        var messages = ParseJsonArray(Record.ErrorMessagesJson);
        var fields = ParseJsonArray(Record.ErrorFieldsJson);

        // Fields alone do not count as details: a record with fields but no codes or messages gets
        // no rows.
        if (codes.Count == 0 && messages.Count == 0)
        {
            StatusMessage = "No error details available for this submission.";
            return;
        }

        // Columns are zipped by index and padded with empty strings. For example, 2 codes, 3
        // messages and 1 field give 3 rows, and row 3 has an empty code and field.
        int max = Math.Max(codes.Count, Math.Max(messages.Count, fields.Count));
        for (int i = 0; i < max; i++)
        {
            string code = i < codes.Count ? codes[i] : string.Empty;
            string message = i < messages.Count ? messages[i] : string.Empty;
            string field = i < fields.Count ? fields[i] : string.Empty;

            // The interpreter turns each raw triple into an error carrying a CorrectionTarget used
            // by NavigateToError.
            Errors.Add(_interpreter.Interpret(code, message, field));
        }

        StatusMessage = $"Loaded {Errors.Count} mapped filing error(s).";
    }

    private void NavigateToError()
    {
        if (SelectedError is null)
            return;

        // The selected error's CorrectionTarget is handed to the navigation callback.
        _navigateToCorrectionTarget(SelectedError.CorrectionTarget);
    }

    private async Task RegenerateXmlAsync()
    {
        try
        {
            // The status message changes only on success; a failure shows an error box and leaves
            // the old status.
            await _regenerateAsync();
            StatusMessage = "Regenerated XML and repackaged corrected return.";
        }
        catch (Exception ex)
        {
            MessageBox.Show("Regenerate failed: " + ex.Message, "E-File Error Panel", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task ResubmitCorrectedReturnAsync()
    {
        try
        {
            await _resubmitAsync();
            StatusMessage = "Corrected return resubmitted successfully.";
        }
        catch (Exception ex)
        {
            MessageBox.Show("Resubmit failed: " + ex.Message, "E-File Error Panel", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Parses a JSON array of strings. A blank input, a JSON null or malformed JSON all give an
    /// empty list.
    /// </summary>
    private static List<string> ParseJsonArray(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return [];

        try
        {
            return JsonSerializer.Deserialize<List<string>>(json) ?? [];
        }
        catch
        {
            return [];
        }
    }
}
