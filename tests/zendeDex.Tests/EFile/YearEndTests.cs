using System.Globalization;
using System.Xml.Linq;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.IO;
using zendeDex.Models;
using zendeDex.Models.EFW2;
using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.Services.EFW2;
using zendeDex.Services.Forms1099;
using zendeDex.Services.Forms1099.Fire;
using zendeDex.Services.Forms1099.Iris;
using zendeDex.Services.Calendar;
using zendeDex.Services.Compliance;
using zendeDex.Services.Portal;
using zendeDex.Services.YearEnd;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Forms1099;
using zendeDex.ViewModels.YearEnd;

namespace zendeDex.Tests.EFile;

[Collection("Home")]
public class YearEndTests : TempHome
{
    /// <summary>
    /// Each test installs the inline main thread before any view model runs.
    /// </summary>
    public YearEndTests() => InlineMainThread.Use();

    [Fact]
    public async Task W2s_W3_and_the_EFW2_file_agree_and_every_record_is_512_characters()
    {
        var world = await EFileWorld.CreateAsync();
        // Ann gets two amounts on one pay date, and both count toward her wages.
        await world.PayAsync("Ann Marie Lee", "123-45-6789", new DateTime(2025, 3, 7), 1000m, 1500m);
        await world.PayAsync("Bo Diaz", "987654321", new DateTime(2025, 6, 6), 2000m);

        var w2s = await world.YearEnd.GenerateAllW2sAsync(world.Company.Id, 2025);
        var w3 = await world.YearEnd.GenerateW3Async(world.Company.Id, 2025);
        Assert.Equal(2, w3.EmployeeCount);
        Assert.Equal(4500m, w3.TotalWages);
        Assert.Equal(w2s.Sum(w => w.FederalWithholding), w3.TotalFederalWithholding);
        Assert.Equal("123-45-6789", w2s.Single(w => w.EmployeeName == "Ann Marie Lee").SSNMasked);

        var result = await new Efw2GeneratorService(new Efw2PayrollMapper(world.Companies, world.YearEnd))
            .GenerateAsync(world.Company.Id, 2025, testMode: true, generateCorrectedW2C: false);
        Assert.Empty(result.ValidationErrors);
        var lines = File.ReadAllLines(result.FilePath);
        Assert.All(lines, l => Assert.Equal(512, l.Length));
        // One RW record per employee, so two here; the RT record follows the employee records and
        // RF closes the file.
        Assert.Equal(new[] { "RA", "RE", "RW", "RW", "RT", "RU", "RV", "RV", "RS", "RF" }, lines.Select(l => l[..2]));
        // Ann's SSN was entered with dashes, and the record carries only the nine digits.
        var ann = lines.Single(l => l.StartsWith("RW123456789"));
        // Names are upper-cased into 15-character slots: ANN goes in the first-name slot, MARIE in
        // the middle-name slot.
        Assert.Equal("ANN", ann[11..26].Trim());
        Assert.Equal("MARIE", ann[26..41].Trim());
        // This 11-character field holds Ann's 1,000 + 1,500 = 2,500.00 as 250000 whole cents,
        // zero-filled.
        Assert.Equal("00000250000", ann[187..198]);
        // The employee count is 2, zero-filled to seven digits.
        Assert.Equal("0000002", lines.Single(l => l.StartsWith("RT"))[2..9]);
        // The 15-character total is 4,500.00 in cents: Ann's 2,500 plus Bo's 2,000.
        Assert.Equal("000000000450000", lines.Single(l => l.StartsWith("RT"))[9..24]);
    }

    /// <summary>
    /// 1234.565 is 123,456.5 cents and rounds up to 123457, so the midpoint is not rounded to even;
    /// -12.5 loses its sign and becomes 1250 cents.
    /// </summary>
    [Theory]
    [InlineData(1234.565, 11, "00000123457")]
    [InlineData(0, 7, "0000000")]
    [InlineData(-12.5, 5, "01250")]
    public void EFW2_money_fields_are_zero_filled_whole_cents(double amount, int length, string expected)
        => Assert.Equal(expected, Efw2FieldFormatter.Money((decimal)amount, length));

    [Fact]
    public async Task Vendor_1099s_feed_the_1096_overlay_FIRE_and_IRIS_files()
    {
        var world = await EFileWorld.CreateAsync();
        await world.AddVendorAsync("Nail Pro LLC", "98-7654321", new DateTime(2025, 4, 1), 1200m);
        // With no NEC amount, the landlord files only a MISC for rent.
        await world.AddVendorAsync("Landlord Inc", "11-2223333", new DateTime(2025, 4, 1), 0m, rent: 24000m);
        // This payment is dated 2024, so it stays out of every 2025 form.
        await world.AddVendorAsync("Small Job", "22-3334444", new DateTime(2024, 4, 1), 500m);

        var nec = Assert.Single(await world.YearEnd1099.GenerateAll1099NecAsync(world.Company.Id, 2025));
        // The display TIN keeps only the last four digits, while the raw TIN keeps all nine digits
        // without the dash.
        Assert.Equal("***-**-4321", nec.VendorTIN);
        Assert.Equal("987654321", nec.VendorTinRaw);
        var form1096 = await world.YearEnd1099.Generate1096Async(world.Company.Id, 2025);
        Assert.Equal(2, form1096.TotalForms);
        // 1,200 of NEC plus 24,000 of rent.
        Assert.Equal(25200m, form1096.TotalPayments);

        var overlay = new FormOverlayService(new FormFieldMapService());
        var spec = overlay.Build1099NecOverlay(nec, "B");
        Assert.Equal("1,200.00", spec.Values["NonEmployeeCompensation"]);
        Assert.True(spec.Positions.ContainsKey("VendorTIN"));
        Assert.Equal("25,200.00", overlay.Build1096Overlay(form1096).Values["TotalPayments"]);

        var fire = await new FIREGeneratorService(world.Companies, world.YearEnd1099).GenerateFIREAsync(world.Company.Id, 2025);
        // Records are split on \n and a trailing \r is trimmed, so either line ending passes.
        var records = fire.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToList();
        // Every FIRE record must be exactly 750 characters.
        Assert.All(records, r => Assert.Equal(750, r.Length));
        // NEC and MISC payees, plus the mapper's all-zero INT and DIV forms for the MISC payee.
        Assert.Equal(4, records.Count(r => r[0] == 'B'));

        var iris = XDocument.Parse(await new IRISGeneratorService(world.Companies, world.YearEnd1099).GenerateIRISAsync(world.Company.Id, 2025));
        // IRIS carries the raw TIN, not the masked one.
        Assert.Equal("987654321", iris.Root!.Element("Forms")!.Element("Form1099NEC")!.Element("VendorTIN")!.Value);
    }

    [Fact]
    public async Task The_1096_counts_a_contractor_s_federal_withholding_and_form_once()
    {
        var world = await EFileWorld.CreateAsync();
        var contractor = await world.AddVendorAsync("Nail Pro LLC", "98-7654321", new DateTime(2025, 4, 1), 1200m);
        await world.AddVendorAsync("Landlord Inc", "11-2223333", new DateTime(2025, 4, 1), 0m, rent: 24000m);
        await using (var db = world.CompanyDb.CreateDbContext(world.Company.Id))
        {
            // This second row for the same contractor carries only withholding. It must raise the
            // withholding total without adding a form or a payment.
            db.Vendor1099Payments.Add(new Vendor1099Payment { Id = Guid.NewGuid(), VendorId = contractor.Id, PayDate = new DateTime(2025, 6, 1), FederalWithholding = 100m });
            await db.SaveChangesAsync();
        }

        var form1096 = await world.YearEnd1099.Generate1096Async(world.Company.Id, 2025);

        // It is still NEC plus MISC, so the contractor is not counted twice.
        Assert.Equal(2, form1096.TotalForms);
        Assert.Equal(100m, form1096.TotalFederalWithholding);
        // The 100 of withholding is not added to the 1,200 + 24,000 of payments.
        Assert.Equal(25200m, form1096.TotalPayments);
    }

    [Fact]
    public async Task Filing_center_lists_the_payees_and_test_files_FIRE_and_IRIS_with_fix_suggestions_for_each_acknowledgment()
    {
        var world = await EFileWorld.CreateAsync();
        await world.AddVendorAsync("Nail Pro LLC", "98-7654321", new DateTime(2025, 4, 1), 1200m);
        await world.AddVendorAsync("Landlord Inc", "11-2223333", new DateTime(2025, 4, 1), 0m, rent: 24000m);
        var mapper = new Forms1099DataMapper(world.Companies, world.YearEnd1099);
        // The code's own *.test hosts do not resolve here: receipts and acknowledgments come from its sandbox fallback.
        var offline = new HttpClient(new FederalEFileTests.UnreachableHandler());
        var vm = new Forms1099DashboardViewModel(world.Companies, mapper, new FireFileGenerator(mapper), new IrisXmlGenerator(mapper),
            new FireSubmissionService(offline), new IrisSubmissionService(offline), new EFileErrorInterpreter(new EFileErrorMapper()), null, world.Company.Id)
        { SelectedYear = 2025 };
        // The view model works in the background, so tests poll the status message instead of
        // awaiting the call.
        await Until(() => vm.StatusMessage == "Loaded 2 payee form rows for 2025.", () => vm.StatusMessage);
        Assert.Equal(["1099-NEC", "1099-MISC"], vm.Payees.Select(p => p.FormType));
        // Before any acknowledgment there is nothing to fix.
        vm.FixErrorsCommand.Execute(null);
        Assert.Equal("No errors to fix.", vm.StatusMessage);

        vm.Generate1096SummaryCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("1096 summary"), () => vm.StatusMessage);
        Assert.StartsWith("1096 summary: forms=2, payments=25,200.00", vm.StatusMessage);

        vm.GenerateFireFileCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("FIRE file generated"), () => vm.StatusMessage);
        Assert.True(File.Exists(vm.FireFilePath));
        vm.SubmitFireTestCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("FIRE test submission"), () => vm.StatusMessage);
        AssertSuggestions(vm, "FIRE test submission: Good.");

        vm.GenerateIrisXmlCommand.Execute(null);
        await Until(() => vm.StatusMessage == "IRIS XML generated and packaged.", () => vm.StatusMessage);
        vm.SubmitIrisTestCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("IRIS test submission"), () => vm.StatusMessage);
        // A null clean status forces the error-code branch, so the IRIS fallback acknowledgment is
        // expected to carry error codes.
        AssertSuggestions(vm, null);
        // Fixes are applied only because the IRIS acknowledgment left coded suggestions.
        vm.FixErrorsCommand.Execute(null);
        Assert.Equal("Applied guided suggestions. Regenerate file and resubmit.", vm.StatusMessage);
    }

    /// <summary>A clean acknowledgment asks for nothing; each error code gets its interpreted fix.</summary>
    private static void AssertSuggestions(Forms1099DashboardViewModel vm, string? cleanStatus)
    {
        var suggestion = Assert.Single(vm.ErrorFixSuggestions);
        if (vm.StatusMessage == cleanStatus)
            Assert.Equal("No correction required.", suggestion);
        else
            Assert.Matches(@"^[ER]\d+ - .+ \| Suggested fix: .+", suggestion);
    }

    private static async Task Until(Func<bool> condition, Func<string> status)
    {
        // The poll runs 600 times at 50 ms, about 30 seconds. On failure, the last status is
        // shown.
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition(), status());
    }

    [Fact]
    public async Task Calibrated_positions_override_the_default_map()
    {
        var maps = new FormFieldMapService();
        await maps.SaveAsync("1096", new Dictionary<string, FormFieldPosition> { ["TotalForms"] = new() { FieldName = "TotalForms", X = 10, Y = 20, FontSize = 9 } });

        var spec = new FormOverlayService(maps).Build1096Overlay(new zendeDex.Models.YearEnd.Form1096Model { TotalForms = 3 });
        // The calibrated X of 10 replaces the default for TotalForms.
        Assert.Equal(10, spec.Positions["TotalForms"].X);
        // Fields that were not calibrated keep their default positions.
        Assert.Equal(72, spec.Positions["CompanyName"].X);
        // A form with nothing saved loads as empty.
        Assert.Empty(await maps.LoadAsync("Form941"));
    }

    [Fact]
    public async Task Official_941_blank_is_prefilled_with_split_EIN_and_money_pairs()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 8, 1), 1234.5m);
        var report = await world.Reports.GenerateForm941Async(world.Company.Id, 2025, 3);
        var values = new FormOverlayService(new FormFieldMapService()).GetForm941FieldValues(report, world.Company);

        var blank = await new OfficialGovernmentFormPdfService().GetLocalIrsBlankPdfPathAsync(OfficialFormPdfKind.Form941);
        Assert.NotNull(blank);
        var prefill = new OfficialFormPdfPrefillService(new FormFieldMapService());
        // A blank whose form name does not match yields no file.
        Assert.Null(await prefill.TryPrefillAndGetFileUriAsync(blank!, "Form940", values));
        var uri = await prefill.TryPrefillAndGetFileUriAsync(blank!, "Form941", values);
        Assert.NotNull(uri);

        using var doc = PdfReader.Open(new Uri(uri!).LocalPath, PdfDocumentOpenMode.Import);
        string Field(string path) => ((PdfTextField)doc.AcroForm!.Fields[path]!).Text;
        // The EIN is split into a two-digit prefix here and the remaining seven digits on page 3.
        Assert.Equal("12", Field("topmostSubform[0].Page1[0].Header[0].EntityArea[0].f1_1[0]"));
        Assert.Equal("3456789", Field("topmostSubform[0].Page3[0].EIN_Number[0].f1_2[0]"));
        Assert.Equal("Raleigh", Field("topmostSubform[0].Page1[0].Header[0].EntityArea[0].f1_6[0]"));
        // Money is split into a dollars field and a cents field: 1,234.50 becomes "1,234" and
        // "50".
        Assert.Equal("1,234", Field("topmostSubform[0].Page1[0].f1_13[0]"));
        Assert.Equal("50", Field("topmostSubform[0].Page1[0].f1_14[0]"));
        // Index 2 is the third checkbox, matching quarter 3.
        Assert.True(((PdfCheckBoxField)doc.AcroForm.Fields["topmostSubform[0].Page1[0].Header[0].ReportForQuarter[0].c1_1[2]"]!).Checked);
    }

    [Fact]
    public async Task Year_end_run_packages_every_form_and_shows_up_in_the_history()
    {
        var world = await EFileWorld.CreateAsync();
        await world.PayAsync("Ann Lee", "123456789", new DateTime(2025, 5, 2), 1000m);
        await world.AddVendorAsync("Bo Fix LLC", "987654321", new DateTime(2025, 6, 1), 800m);
        var overlay = new FormOverlayService(new FormFieldMapService());
        var pdf = new PdfExportService(null!);
        var engine = new DepositFrequencyEngine(world.CompanyDb, world.Companies);
        var liabilities = new PayrollLiabilityService(world.Reports, world.App, world.CompanyDb, world.Companies, engine, null!);
        var reminders = new ReminderEngineService(liabilities, engine, world.App, world.CompanyDb);
        var portal = new PortalManagementService(world.CompanyDb);
        // Wired as NavigationServiceRegistration wires it.
        var automation = new YearEndAutomationService(world.App, world.CompanyDb, world.Companies, new EmployeeService(world.CompanyDb),
            new Vendor1099DataService(world.CompanyDb), world.YearEnd, world.YearEnd1099, new FIREGeneratorService(world.Companies, world.YearEnd1099),
            new IRISGeneratorService(world.Companies, world.YearEnd1099), new Efw2GeneratorService(new Efw2PayrollMapper(world.Companies, world.YearEnd)), overlay, pdf, portal,
            new ComplianceScoringService(liabilities, engine, reminders, world.App), reminders, new ComplianceCalendarBuilder(liabilities, reminders, engine, world.Companies),
            new CalendarExportService(), new YearEndPackageBuilder(pdf));

        var vm = new RunYearEndViewModel(world.Company.Id, world.Companies, automation, portal, () => { }) { SelectedYear = 2025 };
        // The run starts only once the company has been loaded asynchronously.
        for (var i = 0; i < 600 && vm.SelectedCompany is null; i++)
            await Task.Delay(50);
        vm.RunYearEndCommand.Execute(null);
        // The "Ready." check covers the moment before the run sets IsBusy. The wait lasts at most
        // 400 × 50 ms, 20 seconds.
        for (var i = 0; i < 400 && (vm.IsBusy || vm.ProgressText == "Ready."); i++)
            await Task.Delay(50);

        // The run log is the failure message.
        Assert.True(vm.ProgressText == "Completed.", vm.LogsText);
        Assert.True(File.Exists(vm.PackagePath));
        using (var zip = System.IO.Compression.ZipFile.OpenRead(vm.PackagePath))
            Assert.Contains(zip.Entries, e => e.Name.Contains("W2", StringComparison.OrdinalIgnoreCase));

        var history = new YearEndHistoryViewModel(world.Company.Id, automation, () => { });
        for (var i = 0; i < 600 && history.Jobs.Count == 0; i++)
            await Task.Delay(50);
        Assert.Equal(2025, Assert.Single(history.Jobs).Year);
        Assert.Equal("Loaded 1 year-end run(s).", history.StatusMessage);
    }
}
