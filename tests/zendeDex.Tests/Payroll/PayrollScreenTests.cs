using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Garnishments;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Printing;
using zendeDex.Services.Ui;
using zendeDex.Bootstrap;
using zendeDex.Ui;
using zendeDex.ViewModels.Reports;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.DirectDeposit;
using zendeDex.ViewModels.Garnishments;
using zendeDex.ViewModels.Payroll;
using zendeDex.ViewModels.TimeTracking;

namespace zendeDex.Tests.Payroll;

/// <summary>Payroll jobs run through their view models as the window runs them.</summary>
[Collection("Home")]
public class PayrollScreenTests : TempHome
{
    public PayrollScreenTests()
    {
        // No platform here: as the console host does, MAUI is given a main thread (every thread, run inline)
        // and a launcher, which is where the print path hands its PDF.
        InlineMainThread.Use();
        typeof(Launcher).GetMethod("SetDefault", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(null, [Opened]);
    }

    private RecordingLauncher Opened { get; } = new();

    [Fact]
    public async Task Clocking_in_and_out_needs_the_pin_and_leaves_a_closed_entry()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var vm = new ClockInOutViewModel(world.CompanyId, world.Employees, world.TimeTracking, () => { });
        await Until(() => vm.SelectedEmployee is not null, () => vm.StatusMessage);

        vm.Pin = "0000";
        vm.ClockInCommand.Execute(null);
        await Until(() => vm.StatusMessage == "PIN validation failed.", () => vm.StatusMessage);
        Assert.Null(vm.OpenShift);

        vm.Pin = "6789";
        vm.ClockInCommand.Execute(null);
        await Until(() => vm.OpenShift is not null, () => vm.StatusMessage);
        vm.ClockOutCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Clocked out"), () => vm.StatusMessage);

        var entry = Assert.Single(await world.TimeTracking.GetPendingApprovalsAsync(world.CompanyId));
        Assert.Equal((employee.Id, "Main"), (entry.EmployeeId, entry.StoreId));
        Assert.NotNull(entry.ClockOut);
    }

    [Fact]
    public async Task The_nacha_upload_step_reads_the_file_totals_and_records_the_batch_as_sent()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        await world.AddApprovedAccountAsync(employee);
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty, directDeposit: true);
        var batch = await world.RunAsync(check);
        var generator = new NachaFileGenerator(world.Companies, world.CompanyDb, new NachaBatchBuilder(),
            new PrenoteService(world.CompanyDb, world.Employees), world.Employees);
        var file = await generator.GenerateFileAsync(world.CompanyId, batch.BatchId);

        var vm = new UploadNachaViewModel(world.CompanyId, batch.BatchId, file.FilePath, generator, () => { });
        await Until(() => vm.RecordCount > 0, () => vm.StatusMessage);
        vm.MarkSentCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Batch marked sent"), () => vm.StatusMessage);

        Assert.Equal((1, check.NetPay, 10), (vm.EmployeeCount, vm.TotalAmount, vm.RecordCount));
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        Assert.NotNull((await db.PayrollBatches.SingleAsync()).NachaSentAt);
        Assert.Contains(await world.Companies.GetAuditLogsAsync(world.CompanyId), x => x.Action == "NachaFileUploaded");
    }

    [Fact]
    public async Task Printing_numbers_the_paper_checks_sends_the_check_and_stub_pdfs_to_the_printer_and_fills_the_registers()
    {
        var world = await PayrollWorld.CreateAsync();
        var ana = await world.AddEmployeeAsync();
        var ben = await world.AddEmployeeAsync("Ben Ortiz", 20m);
        var checks = new[] { await world.CalculatePaycheckAsync(ana, 80m, Guid.Empty), await world.CalculatePaycheckAsync(ben, 40m, Guid.Empty) };
        var batch = await world.RunAsync(checks);
        var printed = 0;
        var vm = new CheckPrintingViewModel(world.CompanyId, world.Company, world.Batches, world.Paychecks, world.Employees, world.Companies,
            new CheckLayoutService(world.CompanyDb), new SettingsService(), new PdfExportService(new MauiPrintService()),
            checks, batch.BatchId, passcode => world.Companies.ValidatePasscodeAsync(world.CompanyId, passcode), () => { }, () => printed++);
        await Until(() => vm.PreviewPage.Fields.Count > 0 && vm.FilteredPrintQueue.All(x => x.EmployeeName.Length > 0), () => vm.StatusMessage);
        Assert.True(vm.HasPendingPrintTasks);

        vm.StartingCheckNumber = 2001;
        vm.ApplyStartNumbersCommand.Execute(null);
        vm.PrintPaychecksCommand.Execute(null);
        await Until(() => vm.FilteredHistoryRows.Count == 2, () => vm.StatusMessage);
        vm.PrintPayStubsCommand.Execute(null);
        await Until(() => vm.FilteredStubHistory.Count == 2, () => vm.StatusMessage);

        Assert.Equal(2, Opened.Files.Count);
        Assert.All(Opened.Files, path => Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 4)));
        Assert.Equal([2001, 2002], vm.FilteredHistoryRows.OrderBy(x => x.CheckNumber).Select(x => x.CheckNumber));
        Assert.Equal(("Ana Souza", 2001), vm.FilteredHistoryRows.Select(x => (x.EmployeeName, x.CheckNumber)).Single(x => x.CheckNumber == 2001));
        Assert.False(vm.HasPendingPrintTasks);
        Assert.Equal(2, printed);
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        Assert.Equal(2, await db.PrintedCheckHistories.CountAsync());
        Assert.Equal(2001, (await db.Paychecks.SingleAsync(x => x.EmployeeId == ana.Id)).CheckNumber);
    }

    [Fact]
    public async Task Reprinting_a_register_row_needs_the_company_passcode()
    {
        var world = await PayrollWorld.CreateAsync();
        await world.Companies.SetPasscodeAsync(world.CompanyId, "4321", requireOnOpen: false);
        var check = await world.CalculatePaycheckAsync(await world.AddEmployeeAsync(), 80m, Guid.Empty);
        check.CheckNumber = 1001;
        var batch = await world.RunAsync(check);
        await world.Batches.RecordBatchPrintedAsync(world.CompanyId, batch.BatchId, [check]);
        var vm = new CheckPrintingViewModel(world.CompanyId, world.Company, world.Batches, world.Paychecks, world.Employees, world.Companies,
            new CheckLayoutService(world.CompanyDb), new SettingsService(), new PdfExportService(new MauiPrintService()),
            [check], batch.BatchId, passcode => world.Companies.ValidatePasscodeAsync(world.CompanyId, passcode), () => { });
        await Until(() => vm.FilteredHistoryRows.Count == 1, () => vm.StatusMessage);
        vm.FilteredHistoryRows[0].ReprintSelected = true;

        vm.Passcode = "1111";
        vm.ReprintMarkedChecksCommand.Execute(null);
        await Until(() => vm.StatusMessage.Contains("passcode"), () => vm.StatusMessage);
        Assert.Empty(Opened.Files);

        vm.Passcode = "4321";
        vm.ReprintMarkedChecksCommand.Execute(null);
        await Until(() => vm.FilteredHistoryRows.Any(x => x.ReprintedAt.HasValue), () => vm.StatusMessage);
        Assert.Single(Opened.Files);
    }

    [Fact]
    public async Task A_signature_drawn_past_the_pad_left_edge_is_saved_whole()
    {
        var world = await PayrollWorld.CreateAsync();
        var check = await world.CalculatePaycheckAsync(await world.AddEmployeeAsync(), 80m, Guid.Empty);
        var batch = await world.RunAsync(check);
        var vm = new CheckPrintingViewModel(world.CompanyId, world.Company, world.Batches, world.Paychecks, world.Employees, world.Companies,
            new CheckLayoutService(world.CompanyDb), new SettingsService(), new PdfExportService(new MauiPrintService()),
            [check], batch.BatchId, passcode => world.Companies.ValidatePasscodeAsync(world.CompanyId, passcode), () => { });
        var view = new zendeDex.Views.Maui.Modules.CheckPrintingModuleView { BindingContext = vm };
        vm.SetSignatureCapturePresenter(view.CaptureSignatureAsync);
        var overlay = view.FindByName<zendeDex.Views.Maui.Modules.SignatureCaptureOverlayView>("SignatureOverlay");

        vm.DrawSignatureCommand.Execute(null);
        Microsoft.Maui.IGraphicsView pad = overlay.FindByName<Microsoft.Maui.Controls.GraphicsView>("SignatureCanvas");
        pad.StartInteraction([new Microsoft.Maui.Graphics.PointF(-10, 20)]);
        pad.DragInteraction([new Microsoft.Maui.Graphics.PointF(40, 20)]);
        pad.EndInteraction([new Microsoft.Maui.Graphics.PointF(40, 20)], true);
        ((Microsoft.Maui.Controls.IButtonController)overlay.FindByName<Microsoft.Maui.Controls.Button>("SaveButton")).SendClicked();
        await Until(() => vm.StatusMessage == zendeDex.Resources.Strings.AppResources.CheckPrinting_SignatureCaptured, () => vm.StatusMessage);

        // The 50-unit stroke at 3x is at least 150 pixels of ink, clear of the image's left edge.
        var png = Convert.FromBase64String((await world.Companies.GetByIdAsync(world.CompanyId)).CheckSignatureImageEncrypted!);
        using var bitmap = SkiaSharp.SKBitmap.Decode(png);
        var inked = Enumerable.Range(0, bitmap.Width).Where(x => Enumerable.Range(0, bitmap.Height).Any(y => bitmap.GetPixel(x, y).Red < 128)).ToList();
        Assert.True(inked[0] > 0 && inked[^1] - inked[0] >= 150, $"ink from {inked[0]} to {inked[^1]} of {bitmap.Width}");
        // Cropped to the stroke: (3-unit ink + 16 padding) x 3 high, not down from the pad's top.
        Assert.Equal(57, bitmap.Height);
    }

    [Fact]
    public async Task Garnishment_withholdings_are_remitted_per_agency_sent_then_confirmed()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        await world.Garnishments.SaveOrderAsync(world.CompanyId, new GarnishmentOrder
        {
            EmployeeId = employee.Id, Type = GarnishmentType.ChildSupport, IssuingAgency = "NC Child Support", CaseNumber = "CS-1",
            StartDate = new DateTime(2026, 1, 1), OrderAmountType = GarnishmentOrderAmountType.FixedAmount, OrderAmountValue = 100m
        });
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        var batch = await world.RunAsync(check);
        await world.Garnishments.RecordBatchTransactionsAsync(world.CompanyId, batch.BatchId, [check]);

        var vm = new GarnishmentRemittanceViewModel(world.CompanyId, world.Garnishments, new PdfExportService(null!), () => { });
        await Until(() => vm.Rows.Count == 1, () => vm.StatusMessage);
        Assert.Equal(("NC Child Support", 1, 100m), (vm.Rows[0].Agency, vm.Rows[0].TransactionCount, vm.Rows[0].TotalAmount));

        vm.MarkSentCommand.Execute(null);
        await Until(() => vm.StatusMessage.Contains("marked sent"), () => vm.StatusMessage);
        Assert.Single(vm.Rows);
        vm.MarkConfirmedCommand.Execute(null);
        await Until(() => vm.StatusMessage.Contains("marked confirmed"), () => vm.StatusMessage);
        Assert.Empty(vm.Rows);
        Assert.Equal(GarnishmentRemittanceStatus.Confirmed, Assert.Single(await world.Garnishments.GetTransactionsAsync(world.CompanyId)).RemittanceStatus);
    }

    [Fact]
    public async Task The_pay_stub_viewer_exports_and_prints_the_stub_its_view_shows()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        await world.RunAsync(check);
        var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        Microsoft.Maui.Controls.Application.Current ??= new App(services);
        var previousPicker = UiServiceLocator.FilePicker;
        UiServiceLocator.FilePicker = new SaveInFolderPicker(Home);
        try
        {
            var ytd = await new YtdCalculator(world.CompanyDb).GetYtdAsync(world.CompanyId, employee.Id, 2026, PayrollWorld.PayDate);
            var vm = new PayStubViewerViewModel(check, employee, world.Company, ytd, new PdfExportService(new MauiPrintService()), () => { },
                PayStubDisplayOptions.FromCompany(world.Company));
            // As ModalModuleHost does: the view for the view model, bound to it.
            ModalModuleViewFactory.CreateView(vm);

            vm.ExportPdfCommand.Execute(null);
            await Until(() => File.Exists(Path.Combine(Home, "PayStub_Ana_Souza_20260313.pdf")), () => "no stub exported");
            vm.PrintCommand.Execute(null);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Assert.Single(Opened.Files)), 0, 4));
        }
        finally
        {
            UiServiceLocator.FilePicker = previousPicker;
        }
    }

    [Fact]
    public async Task Bulk_reprint_lists_the_posted_checks_of_the_date_range_and_prints_their_stubs()
    {
        var world = await PayrollWorld.CreateAsync();
        var ana = await world.AddEmployeeAsync();
        var ben = await world.AddEmployeeAsync("Ben Ortiz", 20m);
        await world.RunAsync(await world.CalculatePaycheckAsync(ana, 80m, Guid.Empty), await world.CalculatePaycheckAsync(ben, 40m, Guid.Empty));
        var vm = new PayrollBulkReprintViewModel(world.CompanyId, world.Paychecks, world.Companies, world.Employees,
            new PdfExportService(new MauiPrintService()), () => { }, false, new SettingsService(), world.Batches);

        vm.PayDateFrom = new DateTime(2026, 4, 1);
        vm.PayDateTo = new DateTime(2026, 4, 30);
        vm.RefreshCommand.Execute(null);
        await Until(() => vm.StatusMessage == "Loaded 0 pay stubs.", () => vm.StatusMessage);
        Assert.Empty(vm.Rows);
        vm.PayDateFrom = new DateTime(2026, 3, 1);
        vm.PayDateTo = new DateTime(2026, 3, 31);
        vm.RefreshCommand.Execute(null);
        await Until(() => vm.Rows.Count == 2, () => vm.StatusMessage);

        vm.PrintAllPayStubsCommand.Execute(null);
        await Until(() => vm.StatusMessage == "Sent 2 pay stubs to the printer.", () => vm.StatusMessage);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Assert.Single(Opened.Files)), 0, 4));
    }

    [Fact]
    public async Task A_draft_paycheck_is_deleted_from_the_history_and_audited()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var draft = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        draft.PayrollBatchId = null;
        await world.Paychecks.AddAsync(world.CompanyId, draft);
        var previousDialog = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = new YesDialog();
        try
        {
            // The employee's paycheck history as the company workspace opens it.
            var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
            AppServiceStaticsBootstrap.Wire(services);
            var workspace = new zendeDex.ViewModels.CompanyDetailViewModel(services, new zendeDex.Tests.Company.AccountJobTests.RecordingNavigation(),
                services.GetRequiredService<ICompanyService>(), services.GetRequiredService<zendeDex.Services.Onboarding.OnboardingStateService>(),
                new zendeDex.ViewModels.Compliance.CompanyComplianceNavigationTarget { CompanyId = world.CompanyId, StartModuleKey = "Employee" });
            await Until(() => workspace.SelectedModuleKey == "Employee", () => "workspace not open");
            workspace.ShowPaycheckHistory(employee.Id);
            await Until(() => workspace.CurrentCompanyModuleViewModel is PaycheckHistoryViewModel { Paychecks.Count: 1 }, () => "no history");
            var vm = (PaycheckHistoryViewModel)workspace.CurrentCompanyModuleViewModel!;

            Assert.True(vm.DeleteDraftPaycheckCommand.CanExecute(vm.Paychecks[0]));
            ViewButtons.For(new zendeDex.Views.Maui.Modules.PaycheckHistoryModuleView { BindingContext = vm }, vm.DeleteDraftPaycheckCommand, vm.Paychecks[0]).Command.Execute(vm.Paychecks[0]);
            await Until(() => vm.Paychecks.Count == 0, () => vm.StatusMessage);
            Assert.Empty(await world.Paychecks.GetByEmployeeAsync(world.CompanyId, employee.Id));
            Assert.Contains(await world.Employees.GetAuditLogsAsync(world.CompanyId, employee.Id), x => x.Action == "DraftPaycheckDeleted");
        }
        finally
        {
            UiServiceLocator.Dialog = previousDialog;
        }
    }

    [Fact]
    public async Task A_paper_paycheck_viewed_from_the_history_shows_the_check_and_exports_and_prints_it_and_opens_its_correction()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        await world.RunAsync(check);
        var services = zendeDex.Tests.Backup.ProgramWindow.Start();
        var previousPicker = UiServiceLocator.FilePicker;
        UiServiceLocator.FilePicker = new SaveInFolderPicker(Home);
        try
        {
            var workspace = new zendeDex.ViewModels.CompanyDetailViewModel(services, new zendeDex.Tests.Company.AccountJobTests.RecordingNavigation(),
                services.GetRequiredService<ICompanyService>(), services.GetRequiredService<zendeDex.Services.Onboarding.OnboardingStateService>(),
                new zendeDex.ViewModels.Compliance.CompanyComplianceNavigationTarget { CompanyId = world.CompanyId, StartModuleKey = "Employee" });
            await Until(() => workspace.SelectedModuleKey == "Employee", () => "workspace not open");
            workspace.ShowPaycheckHistory(employee.Id);
            await Until(() => workspace.CurrentCompanyModuleViewModel is PaycheckHistoryViewModel { Paychecks.Count: 1 }, () => "no history");
            var history = (PaycheckHistoryViewModel)workspace.CurrentCompanyModuleViewModel!;

            // The row's View paycheck button on the history screen.
            var screen = new zendeDex.Views.Maui.Modules.PaycheckHistoryModuleView { BindingContext = history };
            ViewButtons.For(screen, history.ViewPaycheckCommand, history.Paychecks[0]).Command.Execute(history.Paychecks[0]);
            var viewer = await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<PaycheckViewerViewModel>();
            await Until(() => viewer.CheckPreview is not null, () => "no check preview");
            var modal = (NavigationPage)Microsoft.Maui.Controls.Application.Current!.Windows[0].Page!.Navigation.ModalStack[^1];
            Assert.IsType<zendeDex.Views.Maui.Modules.Modals.Payroll.PaycheckViewerModuleView>(((ContentPage)modal.CurrentPage).Content);

            viewer.ExportPdfCommand.Execute(null);
            var pdf = Path.Combine(Home, "Paycheck_Ana_Souza_20260313.pdf");
            await Until(() => File.Exists(pdf), () => "no check exported");
            var page = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).Pages[0];
            var text = System.Text.Encoding.Latin1.GetString(page.Contents.CreateSingleContent().Stream.UnfilteredValue);
            Assert.Contains("(Ana Souza) Tj", text);
            Assert.Contains(check.NetPay.ToString("N2", System.Globalization.CultureInfo.CurrentCulture), text);
            viewer.PrintCommand.Execute(null);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Assert.Single(Opened.Files)), 0, 4));

            // The row's Create correction opens the corrections window on this check.
            ViewButtons.For(screen, history.CreateCorrectionCommand, history.Paychecks[0]).Command.Execute(history.Paychecks[0]);
            var corrections = await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<PayrollCorrectionsViewModel>();
            await Until(() => corrections.SelectedOriginalPaycheck?.Id == check.Id, () => corrections.StatusMessage);
        }
        finally
        {
            UiServiceLocator.FilePicker = previousPicker;
            zendeDex.Tests.Backup.ProgramWindow.Stop();
        }
    }

    private static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(25);
        Assert.True(condition(), status());
    }

    /// <summary>The launcher the print path opens its PDF with; records the files.</summary>
    private sealed class RecordingLauncher : ILauncher
    {
        public List<string> Files { get; } = new();

        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(false);

        public Task<bool> OpenAsync(Uri uri) => Task.FromResult(false);

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            Files.Add(request.File.FullPath);
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => Task.FromResult(false);
    }
}
