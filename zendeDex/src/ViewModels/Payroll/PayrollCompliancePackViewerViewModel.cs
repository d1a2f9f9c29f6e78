/*
 * Loads a payroll compliance pack JSON file and exposes its main sections as display strings and
 * lists for a WPF viewer. It also provides commands to browse for a pack, open its folder, copy a
 * support summary, copy path/value pairs and close the window. Each load reads the file, keeps the
 * raw text and parses it. It then fills every display property from a nested "Evidence" object, or
 * from the root when that object is absent. Small static readers turn missing or mistyped JSON
 * into "-", zero or empty results, so a partial pack still loads.
 */
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows.Input;

namespace zendeDex.ViewModels.Payroll;

public sealed class PayrollCompliancePackViewerViewModel : ViewModelBase
{
    /// <summary>
    /// Supplied by the host; the view model only invokes it from CloseCommand and never closes
    /// anything by itself.
    /// </summary>
    private readonly Action _closeAction;

    private string _filePath = string.Empty;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// Display fields start as "-", the same placeholder the readers return for missing data, so
    /// the view looks the same before loading as it does for an empty pack.
    /// </summary>
    private string _generatedAtText = "-";
    private string _companyText = "-";
    private string _payWindowText = "-";
    private string _readinessText = "-";
    private string _totalsText = "-";
    private string _employeesText = "-";
    private string _supportBundleText = "-";
    private string _rawJson = string.Empty;
    private string _supportTicketSummary = string.Empty;

    /// <summary>
    /// Refilled by PopulatePathValueItems on each load and cleared first, so a new file replaces
    /// the old entries instead of appending. Each entry pairs a JSONPath-style locator with the
    /// element's text for CopyJsonPathValue.
    /// </summary>
    public ObservableCollection<JsonPathValueItem> BlockerItems { get; } = [];
    public ObservableCollection<JsonPathValueItem> RecommendationItems { get; } = [];

    public PayrollCompliancePackViewerViewModel(string initialFilePath, Action closeAction)
    {
        _closeAction = closeAction;

        BrowseCommand = new RelayCommand(BrowsePackFile);
        // The file system is checked again whenever WPF requeries, so deleting the loaded file
        // afterwards disables the command.
        OpenFolderCommand = new RelayCommand(OpenFolder, () => !string.IsNullOrWhiteSpace(FilePath) && File.Exists(FilePath));
        CopySupportSummaryCommand = new RelayCommand(
            CopySupportSummary,
            () => !string.IsNullOrWhiteSpace(SupportTicketSummary));
        CopyJsonPathValueCommand = new RelayCommand(CopyJsonPathValue);
        CloseCommand = new RelayCommand(() => _closeAction());

        // Loads only when the given path exists; otherwise the placeholders stay and the status
        // remains empty.
        if (!string.IsNullOrWhiteSpace(initialFilePath) && File.Exists(initialFilePath))
            LoadFromFile(initialFilePath);
    }

    public string FilePath
    {
        get => _filePath;
        private set
        {
            // SetProperty returns true only on a real change, and the requery then makes
            // OpenFolderCommand re-evaluate its CanExecute, which depends on FilePath.
            if (SetProperty(ref _filePath, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string GeneratedAtText
    {
        get => _generatedAtText;
        private set => SetProperty(ref _generatedAtText, value);
    }

    public string CompanyText
    {
        get => _companyText;
        private set => SetProperty(ref _companyText, value);
    }

    public string PayWindowText
    {
        get => _payWindowText;
        private set => SetProperty(ref _payWindowText, value);
    }

    public string ReadinessText
    {
        get => _readinessText;
        private set => SetProperty(ref _readinessText, value);
    }

    public string TotalsText
    {
        get => _totalsText;
        private set => SetProperty(ref _totalsText, value);
    }

    public string EmployeesText
    {
        get => _employeesText;
        private set => SetProperty(ref _employeesText, value);
    }

    public string SupportBundleText
    {
        get => _supportBundleText;
        private set => SetProperty(ref _supportBundleText, value);
    }

    public string RawJson
    {
        get => _rawJson;
        private set => SetProperty(ref _rawJson, value);
    }

    public string SupportTicketSummary
    {
        get => _supportTicketSummary;
        private set
        {
            // Same requery as FilePath; CopySupportSummaryCommand is enabled only while this text
            // is non-blank.
            if (SetProperty(ref _supportTicketSummary, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand BrowseCommand { get; }
    public ICommand OpenFolderCommand { get; }
    public ICommand CopySupportSummaryCommand { get; }
    public ICommand CopyJsonPathValueCommand { get; }
    public ICommand CloseCommand { get; }

    private void BrowsePackFile()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "JSON files (*.json)|*.json",
            Title = global::zendeDex.Resources.Strings.AppResources.RunPayroll_OpenCompliancePack
        };

        // ShowDialog returns a nullable bool, and cancelling gives false, so nothing loads and the
        // current pack stays shown.
        if (dialog.ShowDialog() != true)
            return;

        LoadFromFile(dialog.FileName);
    }

    private void LoadFromFile(string path)
    {
        try
        {
            // The file is read before FilePath and RawJson change, so a read error keeps the
            // previous path and raw text. A parse error comes after they are set, leaving them
            // beside the previous pack's displayed values.
            string payload = File.ReadAllText(path);
            FilePath = path;
            RawJson = payload;

            using var document = JsonDocument.Parse(payload);
            var root = document.RootElement;
            // Accepts both pack shapes, with fields wrapped in "Evidence" or placed directly on
            // the root. In the second case evidence and root are the same element.
            var evidence = root.TryGetProperty("Evidence", out var evidenceElement)
                ? evidenceElement
                : root;

            // The root is tried first because "-" is the readers' missing marker; only then is the
            // evidence section consulted.
            GeneratedAtText = ReadString(root, "GeneratedAtLocal");
            if (GeneratedAtText == "-")
                GeneratedAtText = ReadString(evidence, "GeneratedAtLocal");

            var company = ReadObject(evidence, "Company");
            // A missing Company gives a default element, so both reads return "-" and the text
            // becomes "- (-)".
            CompanyText = ReadString(company, "Name") + " (" + ReadString(company, "LegalName") + ")";

            var payrollWindow = ReadObject(evidence, "PayrollWindow");
            PayWindowText = $"{ReadString(payrollWindow, "PayPeriodStart")} - {ReadString(payrollWindow, "PayPeriodEnd")} | Pay Date: {ReadString(payrollWindow, "PayDate")}";

            var readiness = ReadObject(evidence, "Readiness");
            ReadinessText = $"{ReadString(readiness, "FinalizationReadinessStatus")} | {ReadString(readiness, "FinalizationReadinessScoreDisplay")} | {ReadString(readiness, "FinalizationReadinessSummary")}";

            // The prefixes are fixed lowercase labels and are not derived from the document's
            // property names.
            PopulatePathValueItems(readiness, "Blockers", "$.evidence.readiness.blockers", BlockerItems);
            PopulatePathValueItems(readiness, "Recommendations", "$.evidence.readiness.recommendations", RecommendationItems);

            var totals = ReadObject(evidence, "FinancialTotals");
            // Missing or non-numeric totals show as 0.00. N2 uses the current culture, so 1234.5
            // appears as "1,234.50" under en-US.
            TotalsText = $"Gross {ReadNumber(totals, "BatchGross"):N2} | Taxes {ReadNumber(totals, "BatchTaxes"):N2} | Net {ReadNumber(totals, "BatchNet"):N2}";

            int rowCount = ReadArrayLength(evidence, "EmployeePayrollRows");
            EmployeesText = $"{rowCount} row(s)";
            SupportBundleText = ReadString(evidence, "ExternalSupportBundlePath");
            // ReadString yields an empty string for a JSON null or an empty string, so blank
            // values are normalized to the same "-" placeholder.
            if (string.IsNullOrWhiteSpace(SupportBundleText) || SupportBundleText == "-")
                SupportBundleText = "-";

            // The summary re-reads the JSON instead of reusing the display properties, so its
            // formatting is independent of them.
            SupportTicketSummary = BuildSupportSummary(root, evidence);
            StatusMessage = "Loaded: " + Path.GetFileName(path);
        }
        catch (Exception ex)
        {
            StatusMessage = "Load failed: " + ex.Message;
        }
    }

    private void OpenFolder()
    {
        // Repeats the CanExecute check because Execute can be invoked without it, for example
        // directly from code.
        if (string.IsNullOrWhiteSpace(FilePath) || !File.Exists(FilePath))
            return;

        string? folder = Path.GetDirectoryName(FilePath);
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            return;

        // UseShellExecute hands the directory to the shell's default handler instead of trying to
        // run it as a program.
        Process.Start(new ProcessStartInfo
        {
            FileName = folder,
            UseShellExecute = true
        });
    }

    private void CopySupportSummary()
    {
        // Guard repeated for direct execution.
        if (string.IsNullOrWhiteSpace(SupportTicketSummary))
            return;

        try
        {
            // Clipboard access can throw when another process holds the clipboard; the error is
            // reported in the status.
            System.Windows.Clipboard.SetText(SupportTicketSummary);
            StatusMessage = global::zendeDex.Resources.Strings.AppResources.RunPayroll_CompliancePackSummaryCopied;
        }
        catch (Exception ex)
        {
            StatusMessage = "Copy failed: " + ex.Message;
        }
    }

    private void CopyJsonPathValue(object? parameter)
    {
        // The parameter is either a list row, whose stored path and value are copied, or a key
        // string from the view that ResolveJsonPathAndValue maps. Anything else yields an empty
        // path.
        var (path, value) = parameter switch
        {
            JsonPathValueItem item => (item.Path, item.Value),
            string key when !string.IsNullOrWhiteSpace(key) => ResolveJsonPathAndValue(key),
            _ => (string.Empty, string.Empty)
        };

        // Unknown keys and unsupported parameters both end here with nothing copied and the status
        // unchanged.
        if (string.IsNullOrWhiteSpace(path))
            return;

        try
        {
            // Copied as "path = value", for example "$.evidence.readiness.blockers[2] = text of
            // that blocker".
            System.Windows.Clipboard.SetText(path + " = " + value);
            StatusMessage = global::zendeDex.Resources.Strings.AppResources.RunPayroll_CompliancePackPathValueCopied;
        }
        catch (Exception ex)
        {
            StatusMessage = "Copy failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Returns a default element (ValueKind Undefined) when the parent is not an object or lacks
    /// the property. The other readers treat that like any non-object, so lookups through missing
    /// sections produce placeholders instead of throwing.
    /// </summary>
    private static JsonElement ReadObject(JsonElement parent, string propertyName)
    {
        if (parent.ValueKind == JsonValueKind.Object && parent.TryGetProperty(propertyName, out var value))
            return value;

        return default;
    }

    /// <summary>
    /// ToString gives raw text for strings, JSON text for numbers, booleans, objects and arrays,
    /// and an empty string for null. Property names are matched case-sensitively.
    /// </summary>
    private static string ReadString(JsonElement parent, string propertyName)
    {
        if (parent.ValueKind != JsonValueKind.Object)
            return "-";

        if (!parent.TryGetProperty(propertyName, out var value))
            return "-";

        return value.ToString();
    }

    /// <summary>
    /// Only JSON numbers that fit in a decimal count. A numeric string such as "12.50", or an
    /// out-of-range number, gives 0.
    /// </summary>
    private static decimal ReadNumber(JsonElement parent, string propertyName)
    {
        if (parent.ValueKind != JsonValueKind.Object)
            return 0m;

        if (!parent.TryGetProperty(propertyName, out var value))
            return 0m;

        if (value.ValueKind == JsonValueKind.Number && value.TryGetDecimal(out var decimalValue))
            return decimalValue;

        return 0m;
    }

    /// <summary>
    /// A missing property or a non-array value counts as zero rows.
    /// </summary>
    private static int ReadArrayLength(JsonElement parent, string propertyName)
    {
        if (parent.ValueKind != JsonValueKind.Object)
            return 0;

        if (!parent.TryGetProperty(propertyName, out var value))
            return 0;

        return value.ValueKind == JsonValueKind.Array ? value.GetArrayLength() : 0;
    }

    private static void PopulatePathValueItems(
        JsonElement parent,
        string propertyName,
        string pathPrefix,
        ObservableCollection<JsonPathValueItem> target)
    {
        target.Clear();

        if (parent.ValueKind != JsonValueKind.Object || !parent.TryGetProperty(propertyName, out var arrayValue))
            return;
        if (arrayValue.ValueKind != JsonValueKind.Array)
            return;

        // The index advances for every element, including skipped blank ones, so paths keep their
        // true array positions. For ["a", "", "c"] the items are [0] a and [2] c.
        var index = 0;
        foreach (var item in arrayValue.EnumerateArray())
        {
            var text = item.ToString();
            if (!string.IsNullOrWhiteSpace(text))
                target.Add(new JsonPathValueItem($"{pathPrefix}[{index}]", text));

            index++;
        }
    }

    /// <summary>
    /// Mirrors LoadFromFile's lookups but produces multiline plain text. Its counts include blank
    /// array entries, which the on-screen lists skip.
    /// </summary>
    private static string BuildSupportSummary(JsonElement root, JsonElement evidence)
    {
        var sb = new System.Text.StringBuilder();
        var evidenceHash = ReadString(root, "EvidenceHashSha256");
        var generatedAt = ReadString(root, "GeneratedAtLocal");
        if (generatedAt == "-")
            generatedAt = ReadString(evidence, "GeneratedAtLocal");

        var company = ReadObject(evidence, "Company");
        var companyName = ReadString(company, "Name");
        var legal = ReadString(company, "LegalName");

        var payrollWindow = ReadObject(evidence, "PayrollWindow");
        var periodStart = ReadString(payrollWindow, "PayPeriodStart");
        var periodEnd = ReadString(payrollWindow, "PayPeriodEnd");
        var payDate = ReadString(payrollWindow, "PayDate");

        var readiness = ReadObject(evidence, "Readiness");
        var readinessStatus = ReadString(readiness, "FinalizationReadinessStatus");
        var readinessScore = ReadString(readiness, "FinalizationReadinessScoreDisplay");
        var readinessSummary = ReadString(readiness, "FinalizationReadinessSummary");

        var totals = ReadObject(evidence, "FinancialTotals");
        var gross = ReadNumber(totals, "BatchGross");
        var tax = ReadNumber(totals, "BatchTaxes");
        var net = ReadNumber(totals, "BatchNet");

        int blockers = ReadArrayLength(readiness, "Blockers");
        int recommendations = ReadArrayLength(readiness, "Recommendations");

        sb.AppendLine("PAYROLL COMPLIANCE SUPPORT SUMMARY");
        sb.AppendLine($"Generated: {generatedAt}");
        sb.AppendLine($"Evidence Hash: {evidenceHash}");
        sb.AppendLine($"Company: {companyName} ({legal})");
        sb.AppendLine($"Pay Window: {periodStart} -> {periodEnd} | Pay Date: {payDate}");
        sb.AppendLine($"Readiness: {readinessStatus} | {readinessScore}");
        sb.AppendLine($"Readiness Summary: {readinessSummary}");
        sb.AppendLine($"Blockers: {blockers} | Recommendations: {recommendations}");
        sb.AppendLine($"Totals: Gross {gross:N2} | Taxes {tax:N2} | Net {net:N2}");
        sb.AppendLine($"Employee Rows: {ReadArrayLength(evidence, "EmployeePayrollRows")}");
        // Unlike SupportBundleText, this value is not normalized, so a blank bundle path prints as
        // empty instead of "-".
        sb.AppendLine($"Support Bundle: {ReadString(evidence, "ExternalSupportBundlePath")}");

        AppendArraySamples(sb, readiness, "Blockers", "Blockers");
        AppendArraySamples(sb, readiness, "Recommendations", "Recommendations");

        return sb.ToString();
    }

    /// <summary>
    /// Only the first six elements are taken, and blanks are filtered after that. With two blanks
    /// among them, only four lines appear even if later elements have text. The title is written
    /// only when at least one sample remains.
    /// </summary>
    private static void AppendArraySamples(System.Text.StringBuilder sb, JsonElement parent, string propertyName, string title)
    {
        if (parent.ValueKind != JsonValueKind.Object || !parent.TryGetProperty(propertyName, out var arrayValue) || arrayValue.ValueKind != JsonValueKind.Array)
            return;

        var samples = arrayValue.EnumerateArray()
            .Take(6)
            .Select(x => x.ToString())
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList();

        if (samples.Count == 0)
            return;

        sb.AppendLine($"{title}:");
        foreach (var sample in samples)
            sb.AppendLine($"- {sample}");
    }

    /// <summary>
    /// Keys come from the view. Each path is a fixed label paired with the current display text,
    /// not a value read back from the JSON.
    /// </summary>
    private (string path, string value) ResolveJsonPathAndValue(string key)
    {
        return key switch
        {
            "file" => ("$.filePath", FilePath),
            "generated" => ("$.generatedAtLocal", GeneratedAtText),
            "company" => ("$.evidence.company", CompanyText),
            "window" => ("$.evidence.payrollWindow", PayWindowText),
            "readiness" => ("$.evidence.readiness", ReadinessText),
            "totals" => ("$.evidence.financialTotals", TotalsText),
            "rows" => ("$.evidence.employeePayrollRows.length", EmployeesText),
            "supportBundle" => ("$.evidence.externalSupportBundlePath", SupportBundleText),
            _ => (string.Empty, string.Empty)
        };
    }

    /// <summary>
    /// Immutable pair shown as a list row and passed back as the copy command's parameter.
    /// </summary>
    public sealed record JsonPathValueItem(string Path, string Value);
}
