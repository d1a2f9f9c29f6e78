using PdfSharp.Pdf.IO;
using zendeDex.EFile.Models;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.EFile;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.EFile.MeF;
using zendeDex.Services.EFile.Nc;
using zendeDex.Services.EFile.Ssa;
using zendeDex.Services.EFW2;
using zendeDex.Services.Security;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.EFile;
using zendeDex.ViewModels.EFW2;
using zendeDex.ViewModels.Reports;
using zendeDex.ViewModels.Vendors;
using zendeDex.ViewModels.YearEnd;

namespace zendeDex.Tests.EFile;

/// <summary>The e-file and year-end screens driven through their view models, as the window would.</summary>
[Collection("Home")]
public class EFileScreenTests : TempHome
{
    private readonly FormOverlayService _overlay = new(new FormFieldMapService());
    private readonly PdfExportService _pdf = new(null!);

    public EFileScreenTests()
    {
        InlineMainThread.Use();
    }

    [Fact]
    public async Task Form941_official_preview_exports_its_PDF()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m, 2000m);
        var report = await world.Reports.GenerateForm941Async(world.Company.Id, 2025, 2);

        var vm = new Form941PreviewViewModel(_overlay.BuildForm941Overlay(report, world.Company), _pdf, _overlay, world.Company, report, () => { });
        Assert.Contains("3,000.00", vm.PdfFieldValues.Values);
        vm.ExportCommand.Execute(null);

        var pdf = await FindAsync("Form941_Official_Q2_2025.pdf");
        Assert.Equal(1, PdfReader.Open(pdf, PdfDocumentOpenMode.Import).PageCount);
    }

    [Fact]
    public async Task Form941_XML_preview_saves_the_file_where_the_dialog_suggests()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m);
        var efile = new EFileService();
        efile.SetCompanyContext(world.Company);
        var xml = await efile.Generate941XmlAsync(await world.Reports.GenerateForm941Async(world.Company.Id, 2025, 2));
        var dialog = new RecordingDialog();
        var previousDialog = UiServiceLocator.Dialog;
        var previousPicker = UiServiceLocator.FilePicker;
        UiServiceLocator.Dialog = dialog;
        UiServiceLocator.FilePicker = new AcceptSuggestedName();
        try
        {
            var folder = Path.Combine(Home, "efile");
            new XmlPreviewViewModel(xml, "Form 941 E-File XML", efile, folder, "Form941_Q2.xml", () => { }).SaveXmlCommand.Execute(null);
            await Until(() => dialog.Alerts.Count > 0, () => "no answer");
            Assert.Equal("XML saved successfully.", dialog.Alerts[0]);
            Assert.Equal(xml, await File.ReadAllTextAsync(Path.Combine(folder, "Form941_Q2.xml")));
        }
        finally
        {
            UiServiceLocator.Dialog = previousDialog;
            UiServiceLocator.FilePicker = previousPicker;
        }
    }

    [Fact]
    public async Task W2_and_W3_previews_export_their_PDFs()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m);
        var w2 = Assert.Single(await world.YearEnd.GenerateAllW2sAsync(world.Company.Id, 2025));
        var w3 = await world.YearEnd.GenerateW3Async(world.Company.Id, 2025);

        var previousPicker = UiServiceLocator.FilePicker;
        UiServiceLocator.FilePicker = new AcceptSuggestedName();
        try
        {
            var w2Preview = new W2PreviewViewModel(w2, world.Company, _overlay, _pdf, () => { }) { SelectedCopy = "B" };
            w2Preview.ExportCommand.Execute(null);
            new W3PreviewViewModel(w3, world.Company, _overlay, _pdf, () => { }).ExportCommand.Execute(null);

            Assert.True(File.Exists(await FindAsync("W2_Ann_Lee_2025_CopyB.pdf")));
            Assert.True(File.Exists(await FindAsync("W3_2025.pdf")));
        }
        finally
        {
            UiServiceLocator.FilePicker = previousPicker;
        }
    }

    [Fact]
    public async Task EFW2_screen_writes_the_file_and_the_W3_totals()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m, 500m);
        var mapper = new Efw2PayrollMapper(world.Companies, world.YearEnd);

        var vm = new Efw2GenerationViewModel(world.Companies, new Efw2GeneratorService(mapper), new W3SummaryService(mapper), null, world.Company.Id)
        {
            SelectedYear = 2025
        };
        await Until(() => vm.SelectedCompany is not null, () => "no company");
        vm.GenerateEfw2FileCommand.Execute(null);
        await Until(() => vm.OutputFilePath.Length > 0, () => vm.StatusMessage);
        Assert.Empty(vm.ValidationErrors);
        Assert.Contains(File.ReadLines(vm.OutputFilePath), l => l.StartsWith("RW123456789"));

        vm.GenerateW3SummaryCommand.Execute(null);
        await Until(() => vm.W3SummaryText.Length > 0, () => vm.StatusMessage);
        Assert.Contains("Number of W-2s: 1", vm.W3SummaryText);
        Assert.Contains("1,500.00", vm.W3SummaryText);
    }

    [Fact]
    public async Task Vendor_screen_stores_a_picked_address_as_one_line_and_masks_the_TIN()
    {
        var world = await EFileWorld.CreateAsync();
        var vm = new CompanyVendorsHomeViewModel(world.Company.Id, new Vendor1099DataService(world.CompanyDb), () => { })
        {
            NewName = "Nail Pro LLC",
            NewTin = "98-7654321",
            NewIsContractor = true
        };
        vm.ApplyNewAddressSuggestion("9 Elm St, Durham, NC 27701");
        vm.AddVendorCommand.Execute(null);
        await Until(() => vm.Vendors.Count == 1, () => vm.StatusMessage);

        Assert.Equal("9 Elm St, Durham, NC 27701", vm.Vendors[0].Address);
        vm.SelectedVendor = vm.Vendors[0];
        Assert.Equal(("9 Elm St", "Durham", "NC", "27701"), (vm.EditStreet, vm.EditCity, vm.EditState, vm.EditZip));
        Assert.Equal("***-**-4321", vm.EditTinDisplay);
    }

    [Fact]
    public async Task Production_center_queues_the_package_and_keeps_it_behind_the_production_gate()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 2, 7), 4000m);
        var transmissions = new EFileTransmissionRepository(world.App);
        var submissions = new EFileSubmissionRepository(world.App);
        var packaging = new EFilePackagingService(new PayrollToEFileMapper(world.Reports), new EFileXmlGenerator(), transmissions);
        await packaging.CreateTransmissionPackageAsync(world.Company.Id, world.Company, PayrollEFileFormType.Form941, 2025, 1);
        var settings = new SettingsService();
        var logger = new EFileComplianceLogger();
        var gate = new FilingReconciliationGateService(world.CompanyDb, world.App);
        var mef = new MeFProductionSubmissionService(submissions, packaging, settings, new CredentialVaultService(logger),
            new MeFSecurityEnvelopeBuilder(), new EFileErrorMapper(), logger, gate);
        var interpreter = new EFileErrorInterpreter(new EFileErrorMapper());
        var dialog = new RecordingDialog();
        var previousDialog = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = dialog;
        try
        {
            var vm = new ProductionEFileCenterViewModel(world.Company.Id, world.Companies, transmissions, submissions, packaging,
                mef, null, null, settings, gate, null, interpreter);
            await Until(() => vm.IrsQueue.Count == 1, () => vm.StatusMessage);
            Assert.False(vm.IsProductionMode);

            vm.RunReadinessCheckCommand.Execute(null);
            await Until(() => vm.ProductionReadinessLabel.Contains("critical"), () => vm.ProductionReadinessLabel);
            Assert.Contains("IRS: Environment must be set to Production.", vm.ReadinessMessages);
            Assert.Contains("SSA: production service is not available.", vm.ReadinessMessages);
            Assert.Contains(vm.GateIssues, i => i.Source == "Gate" && i.Severity == "Critical" && i.CorrectionTarget == EFileCorrectionTarget.PayrollTotals);

            vm.SelectedIrsQueueItem = vm.IrsQueue[0];
            vm.SubmitSelectedIrsCommand.Execute(null);
            await Until(() => vm.StatusMessage.Contains("failed"), () => vm.StatusMessage);
            Assert.Contains("only allowed in Production mode", Assert.Single(dialog.Alerts));
            Assert.Empty(await submissions.GetProductionAsync());
        }
        finally
        {
            UiServiceLocator.Dialog = previousDialog;
        }
    }

    [Theory]
    [InlineData("123456", "Accepted")]
    [InlineData("12345", "Rejected")]
    public async Task Production_center_files_a_941_with_the_MeF_stand_in_and_reads_its_acknowledgment(string efin, string expectedStatus)
    {
        var world = await EFileWorld.CreateAsync();
        var payDate = DateTime.Today.AddDays(-10);
        await world.PayAsync("Ann Lee", "123456789", payDate, 4000m);
        await world.SnapshotPaychecksAsync();

        var port = Loopback.FreePort();
        await using var agencies = zendeDex.EFileAgencies.EFileAgencies.Create(port, Path.Combine(Home, "agencies"), new("mefuser", "pw"));
        await agencies.StartAsync();

        var settings = new SettingsService();
        var s = await settings.LoadAsync();
        s.CurrentEFileEnvironment = zendeDex.Models.EFile.EFileEnvironment.Production;
        s.IrsProductionEndpoint = $"http://127.0.0.1:{port}/mef/submit";
        await settings.SaveAsync(s);
        var logger = new EFileComplianceLogger();
        var vault = new CredentialVaultService(logger);
        using var rsa = System.Security.Cryptography.RSA.Create(2048);
        await vault.SaveIrsCredentialsAsync(world.Company.Id, new zendeDex.Models.EFile.Credentials.IrsCredentials
        {
            EFIN = efin, SoftwareId = "ZDX00001", MeFUserId = "mefuser", MeFPasswordEncrypted = vault.EncryptSecret("pw"),
            TdsCertificate = [1, 2, 3], TdsPrivateKey = rsa.ExportPkcs8PrivateKey()
        });

        var transmissions = new EFileTransmissionRepository(world.App);
        var submissions = new EFileSubmissionRepository(world.App);
        var packaging = new EFilePackagingService(new PayrollToEFileMapper(world.Reports), new EFileXmlGenerator(), transmissions);
        await packaging.CreateTransmissionPackageAsync(world.Company.Id, world.Company, PayrollEFileFormType.Form941, payDate.Year, (payDate.Month + 2) / 3);
        var gate = new FilingReconciliationGateService(world.CompanyDb, world.App);
        var mef = new MeFProductionSubmissionService(submissions, packaging, settings, vault, new MeFSecurityEnvelopeBuilder(), new EFileErrorMapper(), logger, gate);
        var vm = new ProductionEFileCenterViewModel(world.Company.Id, world.Companies, transmissions, submissions, packaging,
            mef, null, null, settings, gate, null, new EFileErrorInterpreter(new EFileErrorMapper()));
        await Until(() => vm.IrsQueue.Count == 1, () => vm.StatusMessage);
        Assert.True(vm.IsProductionMode);

        vm.SelectedIrsQueueItem = vm.IrsQueue[0];
        vm.SubmitSelectedIrsCommand.Execute(null);
        await Until(() => vm.StatusMessage.Contains("submitted"), () => vm.StatusMessage);

        var row = Assert.Single(vm.ProductionHistory);
        Assert.Equal(expectedStatus, row.Status);
        var sent = new System.Xml.XmlDocument { PreserveWhitespace = true };
        sent.Load(Directory.EnumerateFiles(Path.Combine(Home, "agencies", "mef"), "*.received").Single());
        var signed = new WsuSignedXml(sent);
        signed.LoadXml((System.Xml.XmlElement)sent.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0]!);
        Assert.True(signed.CheckSignature(rsa), "the envelope's XML signature does not verify");
        Assert.Equal(expectedStatus == "Accepted" ? 0 : 1, vm.IrsQueue.Count);
        var dialog = new RecordingDialog();
        var previousDialog = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = dialog;
        try
        {
            vm.SelectedHistoryItem = row;
            vm.ViewGateCertificateCommand.Execute(null);
        }
        finally
        {
            UiServiceLocator.Dialog = previousDialog;
        }

        Assert.Contains("\"IsPass\":true", Assert.Single(dialog.Alerts));
        if (expectedStatus == "Rejected")
        {
            var issue = Assert.Single(vm.GateIssues);
            Assert.Equal(("Ack", EFileCorrectionTarget.SignatureSettings), (issue.Source, issue.CorrectionTarget));
            Assert.True(vm.RetrySubmissionCommand.CanExecute(null));
        }
    }

    [Fact]
    public async Task Generated_941_goes_through_the_outbox_and_an_unreadable_package_is_corrected_from_the_dashboard()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 2, 7), 4000m);
        var transmissions = new EFileTransmissionRepository(world.App);
        var submissions = new EFileSubmissionRepository(world.App);
        var packaging = new EFilePackagingService(new PayrollToEFileMapper(world.Reports), new EFileXmlGenerator(), transmissions);
        // The code's own *.test hosts do not resolve here: the receipt and acknowledgment come from its local fallback.
        var offline = new HttpClient(new FederalEFileTests.UnreachableHandler());
        var submitter = new EFileSubmissionService(submissions, packaging, offline);
        var acks = new EFileAcknowledgmentService(submissions, new EFileErrorMapper(), offline);

        var outboxOpened = false;
        var generator = new EFileGenerationViewModel(world.Company.Id, world.Company, new PayrollToEFileMapper(world.Reports), new EFileXmlGenerator(),
            new EFileService(), packaging, () => outboxOpened = true, PayrollEFileFormType.Form941) { SelectedYear = 2025, SelectedQuarter = 1 };
        generator.GenerateXmlCommand.Execute(null);
        await Until(() => !generator.IsBusy, () => generator.ValidationStatus);
        Assert.Equal("Valid XML generated.", generator.ValidationStatus);
        Assert.EndsWith("Form941_2025_Q1.xml", generator.OutputPath);
        generator.CreateTransmissionPackageCommand.Execute(null);
        await Until(() => outboxOpened, () => generator.ValidationStatus);

        var dashboardOpened = false;
        var outbox = new EFileOutboxViewModel(transmissions, packaging, submitter, acks, () => dashboardOpened = true);
        await Until(() => outbox.Records.Count == 1, () => outbox.StatusMessage);
        outbox.SelectedRecord = outbox.Records[0];
        outbox.SubmitSelectedCommand.Execute(null);
        await Until(() => dashboardOpened, () => outbox.StatusMessage);

        // A second filing of the same package whose file is damaged before the acknowledgment is read.
        var second = await submitter.SubmitTransmissionRecordAsync(outbox.Records[0]);
        var good = await File.ReadAllBytesAsync(second.PackagePath);
        await File.WriteAllTextAsync(second.PackagePath, "not a zip");
        EFileCorrectionTarget? navigatedTo = null;
        EFileErrorPanelViewModel? panel = null;
        var dashboard = new EFileDashboardViewModel(world.Company.Id, world.Company, submissions, submitter, acks, packaging,
            new EFileErrorInterpreter(new EFileErrorMapper()), null, second.Id, target => navigatedTo = target, p => panel = p);
        await Until(() => dashboard.SelectedSubmission?.Id == second.Id, () => dashboard.StatusMessage);
        Assert.Contains(dashboard.Submissions, s => s.Status == "Accepted");
        dashboard.PollAcknowledgmentCommand.Execute(null);
        await Until(() => dashboard.SelectedSubmission!.Status == "Rejected", () => dashboard.SelectedSubmission!.Status);
        Assert.True(dashboard.RetrySubmissionCommand.CanExecute(null));

        dashboard.OpenErrorPanelCommand.Execute(null);
        var error = Assert.Single(panel!.Errors);
        Assert.Equal("X0000-008", error.Code);
        panel.SelectedError = error;
        panel.NavigateToErrorCommand.Execute(null);
        Assert.Equal(error.CorrectionTarget, navigatedTo);

        await File.WriteAllBytesAsync(second.PackagePath, good);
        panel.RegenerateXmlCommand.Execute(null);
        await Until(() => panel.StatusMessage.StartsWith("Regenerated"), () => panel.StatusMessage);
        Assert.Equal("CorrectedRepackaged", dashboard.SelectedSubmission!.Status);
        var before = dashboard.Submissions.Count;
        panel.ResubmitCorrectedReturnCommand.Execute(null);
        await Until(() => panel.StatusMessage.StartsWith("Corrected return resubmitted"), () => panel.StatusMessage);
        var corrected = (await submissions.GetAllAsync()).OrderBy(s => s.SubmittedUtc).Last();
        Assert.Equal(before + 1, (await submissions.GetAllAsync()).Count);
        Assert.Equal("Accepted", (await acks.PollAcknowledgmentAsync(corrected.Id)).Status);

        var analytics = new EFileAnalyticsDashboardViewModel(new EFileAnalyticsService(submissions));
        await Until(() => analytics.TotalSubmissions == 3, () => analytics.StatusMessage);
        Assert.Equal(2, analytics.AcceptedCount);
        analytics.SelectedStatus = "Accepted";
        await Until(() => analytics.Submissions.Count == 2, () => analytics.StatusMessage);
    }

    [Fact]
    public async Task The_dashboard_keeps_the_picked_submission_and_its_error_panel_corrects_the_one_it_shows()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 2, 7), 4000m);
        var transmissions = new EFileTransmissionRepository(world.App);
        var submissions = new EFileSubmissionRepository(world.App);
        var packaging = new EFilePackagingService(new PayrollToEFileMapper(world.Reports), new EFileXmlGenerator(), transmissions);
        var offline = new HttpClient(new FederalEFileTests.UnreachableHandler());
        var submitter = new EFileSubmissionService(submissions, packaging, offline);
        var acks = new EFileAcknowledgmentService(submissions, new EFileErrorMapper(), offline);
        var package = await packaging.CreateTransmissionPackageAsync(world.Company.Id, world.Company, PayrollEFileFormType.Form941, 2025, 1, zendeDex.EFile.Models.EFile.EFileFilingType.Original);
        var first = await submitter.SubmitPackageAsync(package);
        var second = await submitter.SubmitPackageAsync(package);

        EFileErrorPanelViewModel? panel = null;
        var dashboard = new EFileDashboardViewModel(world.Company.Id, world.Company, submissions, submitter, acks, packaging,
            new EFileErrorInterpreter(new EFileErrorMapper()), null, first.Id, _ => { }, p => panel = p);
        await Until(() => dashboard.SelectedSubmission?.Id == first.Id, () => dashboard.StatusMessage);
        dashboard.OpenErrorPanelCommand.Execute(null);
        Assert.Equal(first.Id, panel!.Record.Id);

        // The user picks the other filing and polls its acknowledgment; the pick stays.
        dashboard.SelectedSubmission = dashboard.Submissions.Single(s => s.Id == second.Id);
        dashboard.PollAcknowledgmentCommand.Execute(null);
        await Until(() => dashboard.Submissions.Single(s => s.Id == second.Id).Status != "Pending", () => dashboard.StatusMessage);
        Assert.Equal(second.Id, dashboard.SelectedSubmission!.Id);

        // The panel still shows the first filing, and that is the one it repackages.
        panel.RegenerateXmlCommand.Execute(null);
        await Until(() => panel.StatusMessage.StartsWith("Regenerated"), () => panel.StatusMessage);
        var stored = await submissions.GetAllAsync();
        Assert.Equal("CorrectedRepackaged", stored.Single(s => s.Id == first.Id).Status);
        Assert.NotEqual("CorrectedRepackaged", stored.Single(s => s.Id == second.Id).Status);
    }

    [Fact]
    public async Task Vendor_1099_data_entered_on_screen_gives_the_1099_NEC_and_its_preview_PDF()
    {
        var world = await EFileWorld.CreateAsync();
        var dialog = new RecordingDialog();
        var previousDialog = UiServiceLocator.Dialog;
        var previousPicker = UiServiceLocator.FilePicker;
        UiServiceLocator.Dialog = dialog;
        UiServiceLocator.FilePicker = new AcceptSuggestedName();
        try
        {
            var vm = new Vendor1099ManageViewModel(world.Company.Id, new Vendor1099DataService(world.CompanyDb), 2025, () => { })
            {
                NewName = "Nail Pro LLC", NewTin = " 98-7654321 ", NewAddress = "9 Elm St, Durham, NC 27701"
            };
            vm.AddVendorCommand.Execute(null);
            await Until(() => vm.SelectedVendor is not null, () => string.Join(" ", dialog.Alerts));
            // A payment with no income box is refused.
            vm.AddPaymentCommand.Execute(null);
            await Until(() => dialog.Alerts.Count == 2, () => string.Join(" ", dialog.Alerts));
            Assert.Equal(zendeDex.Resources.Strings.AppResources.CompanyVendors_PaymentNeedsIncomeBox, dialog.Alerts[^1]);
            vm.PayNec = 1200m;
            vm.AddPaymentCommand.Execute(null);
            await Until(() => dialog.Alerts.Contains("Payment recorded."), () => string.Join(" ", dialog.Alerts));

            var nec = await world.YearEnd1099.Generate1099NecAsync(world.Company.Id, vm.SelectedVendor!.Id, 2025);
            Assert.Equal((1200m, "98-7654321"), (nec.NonEmployeeCompensation, vm.SelectedVendor.Tin));
            new NEC1099PreviewViewModel(nec, world.Company, _overlay, _pdf, () => { }) { SelectedCopy = "B" }.ExportCommand.Execute(null);
            Assert.True(File.Exists(await FindAsync("1099NEC_Nail_Pro_LLC_2025_CopyB.pdf")));
        }
        finally
        {
            UiServiceLocator.Dialog = previousDialog;
            UiServiceLocator.FilePicker = previousPicker;
        }
    }

    [Fact]
    public async Task Credential_manager_keeps_a_company_s_credentials_and_refuses_local_edits_behind_the_managed_relay()
    {
        var world = await EFileWorld.CreateAsync();
        var settings = new SettingsService();
        var logger = new EFileComplianceLogger();
        var vault = new CredentialVaultService(logger);
        CredentialManagerViewModel Screen() => new(world.Companies, settings, vault,
            new SsaProductionService(vault, new Efw2GeneratorService(new Efw2PayrollMapper(world.Companies, world.YearEnd)), settings, logger),
            new NcDorProductionService(vault, settings, logger), logger, world.Company.Id, world.Company.Name, world.Company.EIN);

        var vm = Screen();
        await Until(() => vm.SaveCredentialsCommand.CanExecute(null), () => vm.StatusMessage);
        vm.IrsEFIN = " 123456 ";
        vm.IrsMeFPassword = " secret ";
        vm.IrsPublicKeyBase64 = "AQID";
        vm.SaveCredentialsCommand.Execute(null);
        await Until(() => vm.StatusMessage == zendeDex.Resources.Strings.AppResources.CredentialManager_CredentialsSaved, () => vm.StatusMessage);
        Assert.Equal("123456", (await vault.LoadIrsCredentialsAsync(world.Company.Id))!.EFIN);
        Assert.Null(await vault.LoadIrsCredentialsAsync());

        var reopened = Screen();
        await Until(() => reopened.IrsEFIN == "123456", () => reopened.StatusMessage);
        Assert.Equal(" secret ", reopened.IrsMeFPassword);
        reopened.ValidateCredentialsCommand.Execute(null);
        // The status reports the count once every group has been checked.
        await Until(() => reopened.ValidationMessages.Count > 0 && reopened.StatusMessage == string.Format(
            zendeDex.Resources.Strings.AppResources.CredentialManager_ValidationCompletedFormat, reopened.ValidationMessages.Count), () => reopened.StatusMessage);
        Assert.DoesNotContain(zendeDex.Resources.Strings.AppResources.CredentialManager_AllGroupsValid, reopened.ValidationMessages);
        // A key box that is not Base64 is refused, and the stored key stays.
        reopened.IrsPublicKeyBase64 = "AQID-";
        reopened.SaveCredentialsCommand.Execute(null);
        await Until(() => reopened.SaveCredentialsCommand.CanExecute(null), () => reopened.StatusMessage);
        Assert.NotEqual(zendeDex.Resources.Strings.AppResources.CredentialManager_CredentialsSaved, reopened.StatusMessage);
        Assert.Equal(new byte[] { 1, 2, 3 }, (await vault.LoadIrsCredentialsAsync(world.Company.Id))!.PublicKey);

        var s = await settings.LoadAsync();
        s.UseManagedEFileApiRelay = true;
        await settings.SaveAsync(s);
        var relayed = Screen();
        await Until(() => relayed.UseManagedApiRelay, () => relayed.StatusMessage);
        Assert.False(relayed.SaveCredentialsCommand.CanExecute(null));
        Assert.Equal(string.Empty, relayed.IrsEFIN);
    }

    private async Task<string> FindAsync(string fileName)
    {
        string? Find() => Directory.EnumerateFiles(Home, fileName, SearchOption.AllDirectories).FirstOrDefault();
        await Until(() => Find() is not null, () => fileName + " was not written");
        return Find()!;
    }

    internal static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition(), status());
    }

    /// <summary>The user accepts the save dialog's suggested name and folder.</summary>
    internal sealed class AcceptSuggestedName : IFilePickerService
    {
        public Task<string?> PickOpenFileAsync(string title, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes) => Task.FromResult<string?>(null);
        public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes, string? initialDirectory = null)
            => Task.FromResult<string?>(Path.Combine(initialDirectory!, suggestedFileName));
        public Task<FolderPickResult?> PickFolderAsync(string title, string? initialDirectory = null) => Task.FromResult<FolderPickResult?>(null);
    }

    /// <summary>A standard XML-DSig verifier that finds the referenced element by its WS-Security wsu:Id.</summary>
    private sealed class WsuSignedXml(System.Xml.XmlDocument document) : System.Security.Cryptography.Xml.SignedXml(document)
    {
        public override System.Xml.XmlElement? GetIdElement(System.Xml.XmlDocument? document, string idValue)
            => document?.SelectSingleNode($"//*[@*[local-name()='Id']='{idValue}']") as System.Xml.XmlElement;
    }

    /// <summary>Keeps each alert's text and answers every question with <paramref name="confirm"/>.</summary>
    internal sealed class RecordingDialog(bool confirm = false) : IDialogService
    {
        public List<string> Alerts { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Alerts.Add(message); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(confirm);
    }
}
