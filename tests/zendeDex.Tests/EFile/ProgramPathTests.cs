using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.EFile.Models;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.Tests.Tax;
using zendeDex.ViewModels.Calibration;
using zendeDex.ViewModels.EFile;
using zendeDex.ViewModels.Reports;
using zendeDex.ViewModels.Vendors;
using zendeDex.ViewModels.YearEnd;
using static zendeDex.Tests.EFile.EFileScreenTests;

namespace zendeDex.Tests.EFile;

/// <summary>
/// E-file and year-end screens reached the way the program reaches them: the company menu, the
/// reports hub's slot and the modal windows, with the services the start wires.
/// </summary>
[Collection("Home")]
public class ProgramPathTests : TempHome, IDisposable
{
    private readonly RecordingDialog _dialog = new(confirm: true);
    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly IFilePickerService _previousPicker = UiServiceLocator.FilePicker;

    public ProgramPathTests()
    {
        UiServiceLocator.Dialog = _dialog;
        UiServiceLocator.FilePicker = new AcceptSuggestedName();
    }

    void IDisposable.Dispose()
    {
        UiServiceLocator.Dialog = _previousDialog;
        UiServiceLocator.FilePicker = _previousPicker;
        // Reset along with the dialog and picker before the base Dispose, so no test inherits this
        // one's gate.
        App.FeatureGate = null!;
        Dispose();
    }

    [Fact]
    public async Task Vendors_menu_edits_a_vendor_records_and_removes_a_payment_then_deletes_the_vendor()
    {
        var world = await EFileWorld.CreateAsync();
        using var program = new ProgramWindow();
        var vm = await program.OpenModuleAsync<CompanyVendorsHomeViewModel>(world.Company.Id, "Vendors");
        vm.NewName = "Nail Pro LLC";
        vm.NewTin = "98-7654321";
        vm.AddVendorCommand.Execute(null);
        // Waiting on both the selection and the status, because the edit fields below act on the
        // selected vendor.
        await Until(() => vm.SelectedVendor is not null && vm.StatusMessage == AppResources.CompanyVendors_StatusAdded, () => vm.StatusMessage);

        (vm.EditName, vm.EditStreet, vm.EditCity, vm.EditState, vm.EditZip) = ("Nail Pro Supply LLC", "1 Main St", "Raleigh", "NC", "27601");
        vm.SaveVendorCommand.Execute(null);
        await Until(() => vm.StatusMessage == AppResources.CompanyVendors_StatusSaved, () => vm.StatusMessage);
        // The list shows the address as "street, city, state zip".
        Assert.Equal(("Nail Pro Supply LLC", "1 Main St, Raleigh, NC 27601"), (vm.Vendors[0].Name, vm.Vendors[0].Address));

        // Dated inside the selected year, so the payment appears in PaymentsForYear.
        vm.PaymentDate = new DateTime(vm.SelectedYear, 3, 1);
        vm.PayNec = 900m;
        vm.AddPaymentCommand.Execute(null);
        await Until(() => vm.PaymentsForYear.Count == 1, () => vm.StatusMessage);
        // The delete command takes the payment's id as its parameter, not the selection.
        vm.DeletePaymentCommand.Execute(vm.PaymentsForYear[0].Id);
        await Until(() => vm.StatusMessage == AppResources.CompanyVendors_StatusPaymentRemoved, () => vm.StatusMessage);
        Assert.Empty(vm.PaymentsForYear);

        vm.DeleteVendorCommand.Execute(null);
        await Until(() => vm.StatusMessage == AppResources.CompanyVendors_StatusDeleted, () => vm.StatusMessage);
        Assert.Empty(vm.Vendors);
        await using var db = world.CompanyDb.CreateDbContext(world.Company.Id);
        // Deleting must remove the vendor from the company database, not only from the list.
        Assert.Empty(db.Vendors);
    }

    [Fact]
    public async Task Vendors_menu_adds_a_vendor_with_the_TIN_typed_into_the_add_card()
    {
        var world = await EFileWorld.CreateAsync();
        using var program = new ProgramWindow();
        var vm = await program.OpenModuleAsync<CompanyVendorsHomeViewModel>(world.Company.Id, "Vendors");
        var view = new zendeDex.Views.Maui.Modules.CompanyVendorsModuleView { BindingContext = vm };
        // The add card's TIN entry stands beside its show/hide button.
        var tin = (Microsoft.Maui.Controls.Entry)((Microsoft.Maui.Controls.Layout)ViewButtons.For(view, vm.ToggleNewTinVisibilityCommand).Parent).Children[0];
        vm.NewName = "Birch Supply LLC";
        // Text is typed into the Entry, not set on the view model. The stored TIN therefore proves
        // the binding carries it.
        tin.Text = "12-3457788";
        Assert.Equal("12-3457788", tin.Text);

        // Runs the command bound to the view's button, as a tap would.
        ViewButtons.For(view, vm.AddVendorCommand).Command.Execute(null);
        await Until(() => vm.StatusMessage == AppResources.CompanyVendors_StatusAdded, () => vm.StatusMessage);
        await using var db = world.CompanyDb.CreateDbContext(world.Company.Id);
        Assert.Equal("12-3457788", db.Vendors.Single().Tin);
    }

    [Fact]
    public async Task Form_941_calibration_window_opens_from_the_form_and_closes()
    {
        var world = await EFileWorld.CreateAsync();
        using var program = new ProgramWindow();
        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.Company.Id, "Report");
        reports.ShowForm941Command.Execute(null);
        var form = Assert.IsType<Form941ViewModel>(reports.CurrentReport);
        // The platform offers no calibration, so the form hides the button; the window itself still opens.
        Assert.False(form.IsFormCalibrationSupported);

        // Opening goes through the command even though the button is hidden, and must show a modal
        // that closes cleanly.
        form.OpenCalibrationCommand.Execute(null);
        var calibration = await program.ModalAsync<FormCalibrationViewModel>();
        Assert.Equal("Form 941", calibration.DisplayName);
        calibration.CloseCommand.Execute(null);
        await Until(() => program.Window.Navigation.ModalStack.Count == 0, () => "calibration window still open");
    }

    [Fact]
    public async Task Form_941_official_form_preview_opens_on_the_host_s_window_with_the_941_figures_and_exports()
    {
        // Launching the console host replaces these statics; they are captured here and restored
        // in the finally block.
        var previous = (Microsoft.Maui.Controls.Application.Current, App.WorkspaceSubscription, UiServiceLocator.Print, UiServiceLocator.Lifecycle, UiServiceLocator.SecurityScopedFolders);
        InlineMainThread.Use();
        (App.EFileTransmissionRepository, App.SnapshotService) = (null, null);
        var window = zendeDex.Host.ConsolePlatform.Launch();
        try
        {
            // The host starts asynchronously. Describe reports what the window shows if no view
            // model appears.
            await Until(() => zendeDex.Host.ConsolePlatform.CurrentViewModel(window) is not null, () => zendeDex.Host.ConsolePlatform.Describe(window));
            // The start wires the platform's pickers and dialogs; this test answers them itself.
            (UiServiceLocator.Dialog, UiServiceLocator.FilePicker) = (_dialog, new AcceptSuggestedName());
            var world = await EFileWorld.CreateAsync();
            await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m, 2000m);
            // Uses the launched host's service provider, so the report hub gets the services the
            // start wired.
            var reports = await zendeDex.Tests.Backup.ProgramWindow.OpenModuleAsync<ReportsHomeViewModel>(App.Services, world.Company.Id, "Report");
            reports.ShowForm941Command.Execute(null);
            var form = Assert.IsType<Form941ViewModel>(reports.CurrentReport);
            (form.SelectedYear, form.SelectedQuarter) = (2025, 2);
            form.GenerateReportCommand.Execute(null);
            await Until(() => form.HasReport, () => "no 941");

            form.PreviewOfficialFormCommand.Execute(null);
            var preview = await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<Form941PreviewViewModel>();
            // The preview is the top modal, a NavigationPage whose current page holds the overlay
            // view.
            var page = (Microsoft.Maui.Controls.ContentPage)((Microsoft.Maui.Controls.NavigationPage)window.Page!.Navigation.ModalStack[^1]).CurrentPage;
            var overlay = page.Content.GetVisualTreeDescendants().OfType<zendeDex.Views.Maui.Modules.FormOverlayPreviewContentView>().Single();
            // The overlay must render exactly the values the preview computed.
            Assert.Equal(preview.PdfFieldValues, overlay.RenderSpec!.Values);
            // The 1000 + 2000 wages appear formatted with a thousands separator.
            Assert.Contains("3,000.00", overlay.RenderSpec.Values.Values);
            preview.ExportCommand.Execute(null);
            await Until(() => Directory.EnumerateFiles(Home, "Form941_Official_Q2_2025.pdf", SearchOption.AllDirectories).Any(), () => string.Join(" ", _dialog.Alerts));
        }
        finally
        {
            // The start's statics go back as they were for the tests after this one.
            (Microsoft.Maui.Controls.Application.Current, App.WorkspaceSubscription, UiServiceLocator.Print, UiServiceLocator.Lifecycle, UiServiceLocator.SecurityScopedFolders) = previous;
            App.Navigation = null;
        }
    }

    [Fact]
    public async Task Reports_hub_takes_a_941_from_the_generator_through_the_outbox_dashboard_retry_and_analytics()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 2, 7), 4000m);
        using var program = new ProgramWindow();
        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.Company.Id, "Report");

        reports.ShowGenerate941XmlCommand.Execute(null);
        var generator = Assert.IsType<EFileGenerationViewModel>(reports.CurrentReport);
        (generator.SelectedYear, generator.SelectedQuarter) = (2025, 1);
        generator.GenerateXmlCommand.Execute(null);
        // Packaging is only offered after a valid XML. Creating the package switches the hub to
        // the outbox.
        await Until(() => generator.ValidationStatus == "Valid XML generated.", () => generator.ValidationStatus);
        generator.CreateTransmissionPackageCommand.Execute(null);
        await Until(() => reports.CurrentReport is EFileOutboxViewModel, () => generator.ValidationStatus);

        var outbox = (EFileOutboxViewModel)reports.CurrentReport!;
        await Until(() => outbox.Records.Count == 1, () => outbox.StatusMessage);
        outbox.SelectedRecord = outbox.Records[0];
        outbox.SubmitSelectedCommand.Execute(null);
        // Submitting switches the hub to the dashboard, where the new submission is listed.
        await Until(() => reports.CurrentReport is EFileDashboardViewModel, () => outbox.StatusMessage);

        // The package is damaged before its acknowledgment is read: rejected, and a retry files it again once it is whole.
        var dashboard = (EFileDashboardViewModel)reports.CurrentReport!;
        await Until(() => dashboard.Submissions.Count == 1, () => dashboard.StatusMessage);
        dashboard.SelectedSubmission = dashboard.Submissions[0];
        var path = dashboard.SelectedSubmission.PackagePath;
        var good = await File.ReadAllBytesAsync(path);
        // Overwriting the zip makes the acknowledgment poll reject it with a single X0000-008
        // error.
        await File.WriteAllTextAsync(path, "not a zip");
        dashboard.PollAcknowledgmentCommand.Execute(null);
        await Until(() => dashboard.Submissions.Any(s => s.Status == "Rejected"), () => string.Join(",", dashboard.Submissions.Select(s => s.Status)));
        dashboard.SelectedSubmission = dashboard.Submissions.Single(s => s.Status == "Rejected");
        dashboard.OpenErrorPanelCommand.Execute(null);
        var panel = Assert.IsType<EFileErrorPanelViewModel>(reports.CurrentReport);
        // The error panel's view comes from the same factory the hub uses. Its one CollectionView
        // lists the interpreted errors.
        var panelView = Assert.IsType<zendeDex.Views.Maui.Modules.ReportsHub.EFileErrorPanelModuleView>(zendeDex.Ui.ReportEmbedViewFactory.CreateView(panel));
        var errors = panelView.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.CollectionView>().Single().ItemsSource;
        Assert.Equal("X0000-008", Assert.IsType<EFileInterpretedError>(Assert.Single(errors)).Code);
        // The good bytes go back before the retry. The retry files a second submission and keeps
        // the rejected one, so the count is 2.
        await File.WriteAllBytesAsync(path, good);
        dashboard.RetrySubmissionCommand.Execute(null);
        await Until(() => dashboard.Submissions.Count == 2, () => string.Join(" ", _dialog.Alerts));

        dashboard.ViewAnalyticsCommand.Execute(null);
        var analytics = Assert.IsType<EFileAnalyticsDashboardViewModel>(reports.CurrentReport);
        await Until(() => analytics.TotalSubmissions == 2, () => analytics.StatusMessage);
        // The retried submission is the only one not rejected.
        var retried = dashboard.Submissions.Single(s => s.Status != "Rejected");
        analytics.SelectedSubmission = analytics.Submissions.Single(s => s.Id == retried.Id);
        analytics.OpenSelectedSubmissionCommand.Execute(null);
        var reopened = Assert.IsType<EFileDashboardViewModel>(reports.CurrentReport);
        await Until(() => reopened.SelectedSubmission?.Id == retried.Id, () => reopened.StatusMessage);
    }

    [Fact]
    public async Task Year_end_menu_runs_the_close_in_its_window_packaging_the_SSA_EFW2_and_the_history_window_lists_the_run_and_its_logs()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m);
        // Two employees are paid 1000 + 8728 = 9728.00, written in cents as "000000000972800".
        await world.PayAsync("Bo Diaz", "987654321", new DateTime(2025, 11, 6), 8728m);
        using var program = new ProgramWindow();
        var home = await program.OpenModuleAsync<YearEndHomeViewModel>(world.Company.Id, "YearEnd");

        home.RunYearEndCommand.Execute(null);
        var run = await program.ModalAsync<RunYearEndViewModel>();
        await Until(() => run.SelectedCompany is not null, () => run.ProgressText);
        run.SelectedYear = 2025;
        run.RunYearEndCommand.Execute(null);
        // "Ready." is the text before the run, so a changed text with IsBusy off means the run has
        // ended.
        await Until(() => !run.IsBusy && run.ProgressText != "Ready.", () => run.ProgressText);
        Assert.True(run.ProgressText == "Completed.", run.ProgressText);
        using (var zip = System.IO.Compression.ZipFile.OpenRead(run.PackagePath))
        using (var efw2 = new StreamReader(zip.Entries.Single(e => e.Name == "EFW2_2025.txt").Open()))
        {
            // Lines are split on the platform newline; RemoveEmptyEntries drops the trailing empty
            // piece.
            var lines = efw2.ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // EFW2 records are fixed at 512 characters each.
            Assert.All(lines, l => Assert.Equal(512, l.Length));
            // There is one RW record per employee here, hence two.
            Assert.Equal(new[] { "RA", "RE", "RW", "RW", "RT", "RU", "RV", "RV", "RS", "RF" }, lines.Select(l => l[..2]));
            // Slice [9..24] is the 15 characters that hold the total wages.
            Assert.Equal("000000000972800", lines.Single(l => l.StartsWith("RT"))[9..24]);
        }

        run.CloseCommand.Execute(null);
        await Until(() => program.Window.Navigation.ModalStack.Count == 0, () => "run window still open");

        home.OpenYearEndHistoryCommand.Execute(null);
        var history = await program.ModalAsync<YearEndHistoryViewModel>();
        await Until(() => history.StatusMessage == "Loaded 1 year-end run(s).", () => history.StatusMessage);
        history.SelectedJob = history.Jobs[0];
        history.ViewLogsCommand.Execute(null);
        await Until(() => _dialog.Alerts.Any(a => a.Contains("Year: 2025")), () => string.Join(" ", _dialog.Alerts));
        Assert.Contains(_dialog.Alerts, a => a.Contains(".zip"));
    }

    [Fact]
    public async Task EFile_setup_shows_the_managed_relay_s_masked_credentials_and_saves_the_environment_and_Form_8655()
    {
        var world = await EFileWorld.CreateAsync();
        // A free loopback port lets the local agency server run without clashing with other
        // listeners.
        var port = Loopback.FreePort();
        var data = Path.Combine(Home, "agencies");
        await using var relay = zendeDex.EFileAgencies.EFileAgencies.Create(port, data, new(RelayApiKey: "relay-key"));
        await relay.StartAsync();
        // The relay file is keyed by company id. It holds IRS fields and only an SSA submitter id,
        // with nothing for NC.
        Directory.CreateDirectory(Path.Combine(data, "relay"));
        await File.WriteAllTextAsync(Path.Combine(data, "relay", $"{world.Company.Id:D}.json"),
            """{"IRS":{"EFIN":"123456","SoftwareId":"ZD2025SW","MeFUserId":"acmemef"},"SSA":{"SubmitterId":"SUB12345"}}""");
        using var program = new ProgramWindow();
        var settings = program.Services.GetRequiredService<ISettingsService>();
        var s = await settings.LoadAsync();
        (s.UseManagedEFileApiRelay, s.ManagedEFileApiBaseUrl, s.ManagedEFileApiKey) = (true, $"http://127.0.0.1:{port}/", "relay-key");
        await settings.SaveAsync(s);

        var vm = await program.OpenModuleAsync<CredentialManagerViewModel>(world.Company.Id, "EFileSetup");
        await Until(() => vm.NcRelayLastChecked.Length > 0, () => vm.IrsRelayMissingSettings);
        Assert.True(vm.IrsRelayConfigured);
        // Only the last four EFIN digits show. SSA lacks the BSO user and NC lacks both keys
        // because the relay file omits them.
        Assert.Equal(("**3456", "BsoUsername", "ApiKey; ClientId"), (vm.IrsRelayEfinMasked, vm.SsaRelayMissingSettings, vm.NcRelayMissingSettings));
        // Local credential saving is not available in this state.
        Assert.False(vm.SaveCredentialsCommand.CanExecute(null));

        vm.SelectedEnvironment = EFileEnvironment.Production;
        vm.SaveEnvironmentCommand.Execute(null);
        // The expected status is built from the same resource format the view model uses.
        await Until(() => vm.StatusMessage == string.Format(AppResources.CredentialManager_EnvironmentSetFormat, EFileEnvironment.Production), () => vm.StatusMessage);
        Assert.Equal(EFileEnvironment.Production, (await settings.LoadAsync()).CurrentEFileEnvironment);

        (vm.Form8655Status, vm.Form8655ReferenceNumber) = (Form8655AuthorizationStatus.Approved, " 8655-001 ");
        vm.SaveForm8655AuthorizationCommand.Execute(null);
        await Until(() => vm.StatusMessage == AppResources.CredentialManager_Form8655Saved, () => vm.StatusMessage);
        var company = await program.Services.GetRequiredService<ICompanyService>().GetByIdAsync(world.Company.Id);
        // The reference number is stored trimmed of the spaces typed around it.
        Assert.Equal((Form8655AuthorizationStatus.Approved, "8655-001"), (company.Form8655Status, company.Form8655ReferenceNumber));
    }

    [Fact]
    public async Task Production_center_from_the_reports_hub_checks_readiness_with_every_agency_wired_and_routes_a_gate_issue_to_its_form()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 2, 7), 4000m);
        using var program = new ProgramWindow();
        // The package is made before the hub opens, so the center's IRS queue starts with one
        // item.
        await App.EFilePackagingService!.CreateTransmissionPackageAsync(world.Company.Id, world.Company, PayrollEFileFormType.Form941, 2025, 1);
        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.Company.Id, "Report");

        reports.ShowProductionEFileCenterCommand.Execute(null);
        var center = Assert.IsType<ProductionEFileCenterViewModel>(reports.CurrentReport);
        await Until(() => center.IrsQueue.Count == 1, () => center.StatusMessage);
        center.RunReadinessCheckCommand.Execute(null);
        // The label gives the verdict once every agency and transmission has been checked.
        await Until(() => center.ReadinessMessages.Count > 0 && center.GateIssues.Count > 0
            && center.ProductionReadinessLabel.StartsWith("Production readiness:"), () => center.ProductionReadinessLabel);
        Assert.Contains("IRS: Environment must be set to Production.", center.ReadinessMessages);
        // Every agency is wired, so no readiness message may report one as not available.
        Assert.DoesNotContain(center.ReadinessMessages, m => m.Contains("not available"));

        var issue = center.GateIssues.First(i => i.CorrectionTarget == EFileCorrectionTarget.PayrollTotals);
        // In this setup a PayrollTotals issue opens the Form 940 screen.
        center.OpenCorrectionTargetCommand.Execute(issue);
        Assert.IsType<Form940ViewModel>(reports.CurrentReport);
    }

    [Fact]
    public async Task Production_center_gate_checks_last_year_s_Q2_941_and_NC_5_and_its_940_against_their_own_periods()
    {
        var year = DateTime.Today.Year - 1;
        var world = await EFileWorld.CreateAsync();
        // Both pay dates fall in Q2 of the same year. The 941 and NC-5 are packaged for quarter 2
        // and the 940 for quarter 4.
        await world.PayAsync("Ann Lee", "123456789", new DateTime(year, 4, 20), 4864m);
        await world.PayAsync("Bo Diaz", "987654321", new DateTime(year, 5, 4), 4864m);
        await world.SnapshotPaychecksAsync();
        using var program = new ProgramWindow();
        foreach (var (form, quarter) in new[] { (PayrollEFileFormType.Form941, 2), (PayrollEFileFormType.Nc5, 2), (PayrollEFileFormType.Form940, 4) })
            await App.EFilePackagingService!.CreateTransmissionPackageAsync(world.Company.Id, world.Company, form, year, quarter);
        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.Company.Id, "Report");

        reports.ShowProductionEFileCenterCommand.Execute(null);
        var center = Assert.IsType<ProductionEFileCenterViewModel>(reports.CurrentReport);
        // The 941 and 940 go to the IRS queue, and the NC-5 to the NC queue.
        await Until(() => center.IrsQueue.Count == 2 && center.NcQueue.Count == 1, () => center.StatusMessage);
        center.RunReadinessCheckCommand.Execute(null);
        await Until(() => center.ProductionReadinessLabel.StartsWith("Production readiness:"), () => center.ProductionReadinessLabel);
        // Each form is checked against its own period, so none raises a gate issue.
        Assert.DoesNotContain(center.GateIssues, i => i.Source == "Gate");
    }

    [Fact]
    public async Task Production_center_uploads_the_EFW2_from_the_year_end_screen_to_SSA_and_files_the_NC_5_with_NC_DOR()
    {
        var world = await EFileWorld.CreateAsync();
        var payDate = DateTime.Today.AddDays(-10);
        await world.PayAsync("Ann Lee", "123456789", payDate, 4000m);
        await world.SnapshotPaychecksAsync();

        var port = Loopback.FreePort();
        // The agency server's BSO and NC client secrets match the credentials saved in the vault
        // below, so both uploads authenticate.
        await using var agencies = zendeDex.EFileAgencies.EFileAgencies.Create(port, Path.Combine(Home, "agencies"),
            new(BsoUser: "bsouser", BsoPassword: "bso-pw", NcClientId: "nc-client", NcClientSecret: "nc-secret"));
        await agencies.StartAsync();
        using var program = new ProgramWindow();
        var settings = program.Services.GetRequiredService<ISettingsService>();
        var s = await settings.LoadAsync();
        // The Production environment with endpoints on the local server sends both agencies'
        // traffic there.
        s.CurrentEFileEnvironment = EFileEnvironment.Production;
        (s.SsaProductionEndpoint, s.NcProductionEndpoint, s.NcProductionTokenEndpoint) =
            ($"http://127.0.0.1:{port}/ssa/upload", $"http://127.0.0.1:{port}/nc/efile", $"http://127.0.0.1:{port}/nc/oauth/token");
        await settings.SaveAsync(s);
        var vault = App.CredentialVaultService!;
        await vault.SaveSsaCredentialsAsync(world.Company.Id, new zendeDex.Models.EFile.Credentials.SsaCredentials
        {
            SubmitterId = "SUB12345", TransmitterPin = "1111", EmployerPin = "2222", BsoUsername = "bsouser", BsoPasswordEncrypted = vault.EncryptSecret("bso-pw")
        });
        await vault.SaveNcDorCredentialsAsync(world.Company.Id, new zendeDex.Models.EFile.Credentials.NcDorCredentials
        {
            ApiKey = "nc-api", ClientId = "nc-client", ClientSecretEncrypted = vault.EncryptSecret("nc-secret")
        });
        // Quarter from month: (month + 2) / 3, for example May gives 7 / 3 = 2 and December gives
        // 4.
        await App.EFilePackagingService!.CreateTransmissionPackageAsync(world.Company.Id, world.Company, PayrollEFileFormType.Nc5, payDate.Year, (payDate.Month + 2) / 3);

        var yearEnd = await program.OpenModuleAsync<YearEndHomeViewModel>(world.Company.Id, "YearEnd");
        yearEnd.OpenEfw2GenerationCommand.Execute(null);
        var efw2 = await program.ModalAsync<zendeDex.ViewModels.EFW2.Efw2GenerationViewModel>();
        await Until(() => efw2.SelectedCompany is not null, () => efw2.StatusMessage);
        efw2.SelectedYear = payDate.Year;
        efw2.GenerateEfw2FileCommand.Execute(null);
        await Until(() => File.Exists(efw2.OutputFilePath), () => efw2.StatusMessage);

        var reports = await program.OpenModuleAsync<ReportsHomeViewModel>(world.Company.Id, "Report");
        reports.ShowProductionEFileCenterCommand.Execute(null);
        var center = Assert.IsType<ProductionEFileCenterViewModel>(reports.CurrentReport);
        await Until(() => center.NcQueue.Count == 1, () => center.StatusMessage);
        // What AddSsaQueueFile queues once the file is picked (the console host's native open panel has no window and cancels).
        center.SsaQueue.Add(ProductionSsaQueueItem.FromFile(efw2.OutputFilePath, world.Company.Name, world.Company.EIN));
        center.SelectedSsaQueueItem = center.SsaQueue[0];
        center.SubmitSelectedSsaCommand.Execute(null);
        // A successful SSA upload removes the item from the queue.
        await Until(() => center.StatusMessage.StartsWith("SSA") && center.SsaQueue.Count == 0, () => center.StatusMessage);

        center.SelectedNcQueueItem = center.NcQueue[0];
        center.SubmitSelectedNcCommand.Execute(null);
        await Until(() => center.StatusMessage.StartsWith("NC "), () => center.StatusMessage);
        Assert.Contains("submitted", center.StatusMessage);

        foreach (var agency in new[] { "SSA", "NC" })
        {
            // There is exactly one history row per agency after the two submissions.
            center.SelectedHistoryItem = center.ProductionHistory.Single(r => r.Record.Jurisdiction == agency);
            center.PollAcknowledgmentCommand.Execute(null);
            await Until(() => center.ProductionHistory.Single(r => r.Record.Jurisdiction == agency).Status == "Accepted",
                () => agency + ": " + center.ProductionHistory.Single(r => r.Record.Jurisdiction == agency).Record.ErrorMessagesJson);
        }
    }

    [Fact]
    public async Task Year_end_menu_previews_and_saves_the_1099_MISC_the_1096_the_FIRE_file_and_the_IRIS_XML()
    {
        var year = DateTime.Today.Year - 1;
        var world = await EFileWorld.CreateAsync();
        await world.AddVendorAsync("Nail Pro LLC", "98-7654321", new DateTime(year, 4, 1), 1200m);
        // The landlord has no nonemployee pay, only 24000 rent, and is the vendor selected for the
        // 1099-MISC.
        var landlord = await world.AddVendorAsync("Landlord Inc", "11-2223333", new DateTime(year, 4, 1), 0m, rent: 24000m);
        using var program = new ProgramWindow();
        var home = await program.OpenModuleAsync<YearEndHomeViewModel>(world.Company.Id, "YearEnd");
        await Until(() => home.Vendors.Count == 2, () => home.StatusMessage);
        home.SelectedYear = year;
        home.SelectedVendor = home.Vendors.Single(v => v.Id == landlord.Id);

        home.Generate1099MiscCommand.Execute(null);
        var misc = await program.ModalAsync<MISC1099PreviewViewModel>();
        misc.ExportCommand.Execute(null);
        await Until(() => _dialog.Alerts.Any(a => a.StartsWith("PDF exported to:")), () => string.Join(" ", _dialog.Alerts));
        // The exported file name carries the landlord's name with underscores for spaces.
        Assert.Contains(_dialog.Alerts, a => a.Contains("1099MISC_Landlord_Inc_"));

        home.Generate1096Command.Execute(null);
        var form1096 = await program.ModalAsync<Form1096PreviewViewModel>();
        form1096.ExportCommand.Execute(null);
        await Until(() => Directory.EnumerateFiles(Home, "*1096*.pdf", SearchOption.AllDirectories).Any(), () => string.Join(" ", _dialog.Alerts));

        home.GenerateFireCommand.Execute(null);
        var fire = await program.ModalAsync<FIREPreviewViewModel>();
        fire.SaveCommand.Execute(null);
        home.GenerateIrisCommand.Execute(null);
        var iris = await program.ModalAsync<IRISPreviewViewModel>();
        iris.SaveCommand.Execute(null);
        string Saved(string name) => Directory.EnumerateFiles(Home, name, SearchOption.AllDirectories).FirstOrDefault() ?? string.Empty;
        await Until(() => _dialog.Alerts.Contains("FIRE file saved.") && _dialog.Alerts.Contains("IRIS XML saved."), () => string.Join(" ", _dialog.Alerts));
        // The saved FIRE file must match the previewed text exactly.
        Assert.Equal(fire.ContentText, await File.ReadAllTextAsync(Saved($"FIRE_{year}.txt")));
        // The IRIS XML carries the vendor TIN without its hyphen.
        Assert.Contains("987654321", await File.ReadAllTextAsync(Saved($"IRIS_{year}.xml")));
    }

    [Fact]
    public async Task Year_end_menu_opens_the_1099_filing_center_which_test_files_the_FIRE_file()
    {
        var year = DateTime.Today.Year - 1;
        var world = await EFileWorld.CreateAsync();
        await world.AddVendorAsync("Nail Pro LLC", "98-7654321", new DateTime(year, 4, 1), 1200m);
        using var program = new ProgramWindow();
        var home = await program.OpenModuleAsync<YearEndHomeViewModel>(world.Company.Id, "YearEnd");
        home.SelectedYear = year;

        home.OpenForms1099FilingCenterCommand.Execute(null);
        var center = await program.ModalAsync<zendeDex.ViewModels.Forms1099.Forms1099DashboardViewModel>();
        await Until(() => center.StatusMessage == $"Loaded 1 payee form rows for {year}.", () => center.StatusMessage);
        center.GenerateFireFileCommand.Execute(null);
        await Until(() => center.StatusMessage.StartsWith("FIRE file generated"), () => center.StatusMessage);
        // The code's own *.test host does not resolve here: the receipt comes from its sandbox fallback.
        center.SubmitFireTestCommand.Execute(null);
        await Until(() => center.StatusMessage.StartsWith("FIRE test submission"), () => center.StatusMessage);
        // The test-filed FIRE run yields exactly one suggestion.
        Assert.Single(center.ErrorFixSuggestions);
    }
}
