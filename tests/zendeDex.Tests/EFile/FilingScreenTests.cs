using System.IO.Compression;
using System.Xml.Linq;
using PdfSharp.Pdf.IO;
using zendeDex.Services;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.Security;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Reports;
using zendeDex.ViewModels.YearEnd;
using static zendeDex.Tests.EFile.EFileScreenTests;

namespace zendeDex.Tests.EFile;

/// <summary>
/// The Form 941/940, submission history and year-end screens, driven as their buttons drive them. Their view models
/// sit in the ModalModuleHost cycle, so this file compiles with -p:JoinAll=true until the cycle is joined.
/// </summary>
[Collection("Home")]
public class FilingScreenTests : TempHome, IDisposable
{
    private readonly FormOverlayService _overlay = new(new FormFieldMapService());
    private readonly PdfExportService _pdf = new(null!);
    /// <summary>
    /// Answers every confirmation with yes and keeps each alert, which the tests poll and quote in
    /// failure messages.
    /// </summary>
    private readonly RecordingDialog _dialog = new(confirm: true);
    /// <summary>
    /// The locator's services are captured when the test class is built and put back in Dispose.
    /// Later tests see the originals.
    /// </summary>
    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly IFilePickerService _previousPicker = UiServiceLocator.FilePicker;

    public FilingScreenTests()
    {
        InlineMainThread.Use();
        UiServiceLocator.Dialog = _dialog;
        UiServiceLocator.FilePicker = new AcceptSuggestedName();
    }

    /// <summary>
    /// Restores the statics this class replaced, including the vault the 941 test installs. It then
    /// calls the inherited TempHome Dispose.
    /// </summary>
    void IDisposable.Dispose()
    {
        UiServiceLocator.Dialog = _previousDialog;
        UiServiceLocator.FilePicker = _previousPicker;
        App.CredentialVaultService = null;
        Dispose();
    }

    /// <summary>
    /// Searches every folder under Home, because the picker chooses where a file lands. It returns
    /// an empty string when nothing matches, so callers can poll on Length.
    /// </summary>
    private string Written(string fileName) => Directory.EnumerateFiles(Home, fileName, SearchOption.AllDirectories).FirstOrDefault() ?? string.Empty;

    [Fact]
    public async Task Form941_screen_makes_the_report_its_PDF_and_the_transmission_XML_which_is_submitted_and_listed()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m, 2000m);
        var efile = new EFileService();
        var simulator = new SubmissionSimulatorService(new AckBuilderService(), world.App);
        // The transmission step reads the vault from this static; Dispose clears it again.
        App.CredentialVaultService = new CredentialVaultService(new EFileComplianceLogger());
        var vm = new Form941ViewModel(world.Company.Id, world.Reports, _pdf, _overlay, efile, new TransmissionService(new DigitalSignatureService()),
            simulator, new SettingsService(), world.Company);
        // Years load asynchronously, and selecting 2025 before it appears would not take effect.
        await Until(() => vm.AvailableYears.Contains(2025), () => "years");
        vm.SelectedYear = 2025;
        vm.SelectedQuarter = 2;

        vm.GenerateReportCommand.Execute(null);
        await Until(() => vm.HasReport, () => string.Join(" ", _dialog.Alerts));
        Assert.Equal(3000m, vm.Report!.TotalWages);
        vm.ExportCommand.Execute(null);
        await Until(() => Written("Form941_2025_Q2.pdf").Length > 0, () => string.Join(" ", _dialog.Alerts));
        Assert.Equal(1, PdfReader.Open(Written("Form941_2025_Q2.pdf"), PdfDocumentOpenMode.Import).PageCount);

        // The ERO is still a placeholder: the user confirms, and the package is saved where the dialog suggests.
        vm.GenerateTransmissionCommand.Execute(null);
        await Until(() => _dialog.Alerts.Any(a => a.StartsWith("Transmission package created:")), () => string.Join(" ", _dialog.Alerts));
        var zip = Written("Form941_Q2_Transmission.zip");
        using (var archive = ZipFile.OpenRead(zip))
        using (var payload = archive.GetEntry("payload.xml")!.Open())
            Assert.Equal("3000.00", XDocument.Load(payload).Root!.Element("TotalWages")!.Value);

        var submit = new SubmissionViewModel(world.Company.Id, world.Company, simulator, efile, zip, "Form941", 2025, "Q2", () => { });
        submit.SubmitCommand.Execute(null);
        await Until(() => submit.StatusMessage.Length > 0, () => string.Join(" ", _dialog.Alerts));
        Assert.StartsWith("Accepted", submit.StatusMessage);

        var history = new SubmissionHistoryViewModel(world.Company.Id, world.Company, simulator, efile);
        await Until(() => history.Items.Count == 1, () => "history");
        Assert.Equal(("Form941", "Q2", true), (history.Items[0].ReturnType, history.Items[0].Period, history.Items[0].Success));

        // A package whose folder is gone is reported, not opened.
        Directory.Delete(Path.GetDirectoryName(zip)!, recursive: true);
        history.SelectedItem = history.Items[0];
        history.OpenZipFolderCommand.Execute(null);
        // Only the last alert is checked, since earlier steps have already added alerts.
        Assert.Equal("ZIP folder not found.", _dialog.Alerts[^1]);
    }

    [Fact]
    public async Task Form940_screen_makes_the_report_and_its_PDF()
    {
        var world = await EFileWorld.CreateAsync();
        // FUTA wages count only the first 7,000 paid to each employee, so 5000 + 4000 = 9000 paid
        // gives 7000.
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 5000m, 4000m);
        var vm = new Form940ViewModel(world.Company.Id, world.Reports, _pdf, _overlay, new EFileService(), new TransmissionService(new DigitalSignatureService()),
            new SubmissionSimulatorService(new AckBuilderService(), world.App), new SettingsService(), world.Company);
        await Until(() => vm.AvailableYears.Contains(2025), () => "years");
        vm.SelectedYear = 2025;

        vm.GenerateReportCommand.Execute(null);
        await Until(() => vm.HasReport, () => string.Join(" ", _dialog.Alerts));
        Assert.Equal(7000m, vm.Report!.TotalFUTAWages);
        vm.ExportCommand.Execute(null);
        await Until(() => Written("Form940_2025.pdf").Length > 0, () => string.Join(" ", _dialog.Alerts));
    }

    [Fact]
    public async Task Year_end_screen_writes_five_W2_copies_per_employee_and_says_when_there_is_no_one()
    {
        var world = await EFileWorld.CreateAsync();
        // Builds a fresh screen on each call, so the second run sees the employee paid after the
        // first.
        YearEndHomeViewModel Screen() => new(world.Company.Id, world.Company, new EmployeeService(world.CompanyDb), world.YearEnd, world.YearEnd1099,
            new Vendor1099DataService(world.CompanyDb), null!, null!, _overlay, _pdf, world.Companies, null!, null!, null!) { SelectedYear = 2025 };

        var empty = Screen();
        empty.GenerateAllW2sCommand.Execute(null);
        await Until(() => !empty.IsBusy && empty.StatusMessage.Length > 0, () => empty.StatusMessage);
        Assert.Equal("No employees found for W-2 generation.", empty.StatusMessage);

        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m);
        var vm = Screen();
        vm.GenerateAllW2sCommand.Execute(null);
        await Until(() => !vm.IsBusy && vm.StatusMessage.StartsWith("Generated"), () => vm.StatusMessage);
        Assert.StartsWith("Generated 1 W-2 set(s) (5 PDF files) in ", vm.StatusMessage);
        // Each employee gets five copies, A, B, C, 2 and D, one PDF each.
        foreach (var copy in new[] { "A", "B", "C", "2", "D" })
            Assert.NotEmpty(Written($"W2_Ann_Lee_2025_Copy{copy}.pdf"));
    }

    [Fact]
    public async Task Year_end_screen_keeps_the_W2s_of_two_employees_with_the_same_name()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m);
        // Same name, different SSN. Both W-2 sets must survive, 2 × 5 = 10 files, so the second
        // cannot overwrite the first.
        await world.PayAsync("Ann Lee", "987654321", new DateTime(2025, 5, 2), 2000m);
        var vm = new YearEndHomeViewModel(world.Company.Id, world.Company, new EmployeeService(world.CompanyDb), world.YearEnd, world.YearEnd1099,
            new Vendor1099DataService(world.CompanyDb), null!, null!, _overlay, _pdf, world.Companies, null!, null!, null!) { SelectedYear = 2025 };

        vm.GenerateAllW2sCommand.Execute(null);
        await Until(() => !vm.IsBusy && vm.StatusMessage.StartsWith("Generated"), () => vm.StatusMessage);

        Assert.StartsWith("Generated 2 W-2 set(s) (10 PDF files) in ", vm.StatusMessage);
        // The wildcard after the name allows whatever distinguishes the two employees' file names.
        Assert.Equal(10, Directory.EnumerateFiles(Home, "W2_Ann_Lee*_2025_Copy*.pdf", SearchOption.AllDirectories).Count());
    }
}
