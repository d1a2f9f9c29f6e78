using zendeDex.Services.EFile;
using zendeDex.Services.Reports;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Reports;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class ReportViewerJobTests : TempHome
{
    // No platform here: as the console host does, MAUI is given a main thread (every thread, run
    // inline); the PDF fonts are set up as the app's start does.
    static ReportViewerJobTests()
    {
        InlineMainThread.Use();
        PdfSharpFontBootstrapper.EnsureConfigured();
    }

    [Fact]
    public async Task A_generated_payroll_detail_report_is_searched_and_exported_as_csv_excel_and_pdf_as_shown()
    {
        var world = new ReportWorld();
        await world.PostPaycheckAsync(DateTime.Today.AddDays(-3), Guid.NewGuid());
        var engine = new ReportEngine(new ReportDataService(world.CompanyDb, world.App, world.Companies));
        var table = await engine.GenerateAsync(world.CompanyId, "payroll-detail",
            new ReportFilter { StartDate = DateTime.Today.AddMonths(-1), EndDate = DateTime.Today });
        table.CompanyName = world.Company.Name;
        // Masking is on here, so the SSN column shows only its last four digits.
        var viewer = new ReportViewerViewModel(table, new ExportService(), () => { }, _ => { }, "Owner View", maskSensitiveData: true);

        // Search filters the page rows. "pat" matching "Pat Lee" shows the match ignores case.
        viewer.SearchText = "nobody";
        Assert.Empty(viewer.PageRows);
        viewer.SearchText = "pat";
        var row = Assert.Single(viewer.PageRows);
        Assert.Equal(table.Columns, viewer.VisibleColumns);
        Assert.Equal("***-**-6789", row.Display["Employee SSN (Masked)"]);

        // A deselected column is dropped from the export header as well as from view.
        viewer.ColumnOptions.Single(c => c.Name == "NetPay").IsSelected = false;
        viewer.ExportCsvCommand.Execute(null);
        var csv = await File.ReadAllLinesAsync(await StatusAfterAsync(viewer, "CSV exported: "));
        Assert.Equal(string.Join(",", table.Columns.Where(c => c != "NetPay")), csv[0]);
        Assert.Contains("Pat Lee", csv[1]);

        viewer.ExportExcelCommand.Execute(null);
        // The Excel export is XML spreadsheet text, so it loads as an XDocument whose cells are
        // "Data" elements.
        var sheet = System.Xml.Linq.XDocument.Load(await StatusAfterAsync(viewer, "Excel exported: "));
        Assert.Contains(sheet.Descendants(), e => e.Name.LocalName == "Data" && e.Value == "Pat Lee");

        viewer.ExportPdfCommand.Execute(null);
        var pdf = await File.ReadAllBytesAsync(await StatusAfterAsync(viewer, "PDF exported: "));
        // Every PDF file starts with the ASCII bytes %PDF.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
    }

    [Fact]
    public void Presets_sorting_grouping_and_corrections_follow_the_rows()
    {
        var table = new ReportDataTable
        {
            ReportKey = "filing-gate-exceptions",
            ReportTitle = "Filing Gate Exceptions",
            Columns = ["Reference", "Severity", "Amount", "CorrectionTarget", "BankAccountNumber"],
            Rows =
            [
                Row("A", "Warning", "900.00", "PayrollTotals", "123456789"),
                Row("B", "Critical", "1,200.00", "EmployerInfo", "987654321"),
                Row("C", "Critical", "50.00", "PayrollTotals", "555")
            ]
        };
        var opened = new List<EFileCorrectionTarget>();

        // "HR Safe" hides Amount and turns masking on, even though maskSensitiveData is false.
        var viewer = new ReportViewerViewModel(table, new ExportService(), () => { }, opened.Add, "HR Safe", maskSensitiveData: false);
        Assert.DoesNotContain("Amount", viewer.VisibleColumns);
        Assert.True(viewer.MaskSensitiveData);
        // The nine-digit account shows as five stars followed by its last four digits.
        Assert.Equal("*****6789", viewer.PageRows[0].Display["BankAccountNumber"]);

        viewer.SelectedPreset = viewer.Presets.Single(p => p.PresetName == "Owner View");
        viewer.SortColumn = "Amount";
        viewer.SortDescending = true;
        // The amounts carry thousands separators. B coming first shows they sort as numbers,
        // because as text "900.00" would sort above "1,200.00".
        Assert.Equal(["B", "A", "C"], viewer.PageRows.Select(r => r.Display["Reference"]));
        viewer.GroupColumn = "Severity";
        // Each group reports its row count: two critical rows and one warning row.
        Assert.Equal([new ReportGroupSummaryItem("Critical", 2), new ReportGroupSummaryItem("Warning", 1)], viewer.GroupSummaries);
        // The first chart item is B, the top row of the current sort.
        Assert.Equal("B", viewer.ChartItems[0].Label);

        Assert.True(viewer.HasCorrectionTargets);
        viewer.OpenAllCorrectionsCommand.Execute(null);
        // Each target opens once. A and C both point at PayrollTotals, yet it appears a single
        // time.
        Assert.Equal([EFileCorrectionTarget.EmployerInfo, EFileCorrectionTarget.PayrollTotals], opened);
    }

    [Fact]
    public async Task A_saved_preset_is_offered_again_for_the_same_report_and_a_system_name_is_refused()
    {
        var table = new ReportDataTable { ReportTitle = "Payroll Summary Report", Columns = ["Department", "GrossPay", "NetPay"], Rows = [] };
        var viewer = new ReportViewerViewModel(table, new ExportService(), () => { }, _ => { }, "Owner View", maskSensitiveData: false);
        viewer.PresetNameInput = "HR Safe";
        viewer.SavePresetCommand.Execute(null);
        // System preset names are reserved, so saving under one ends in a status message and the
        // preset stays as it was.
        await StatusAfterAsync(viewer, "'HR Safe' is a system preset");

        viewer.ColumnOptions.Single(c => c.Name == "NetPay").IsSelected = false;
        viewer.PresetNameInput = "Payroll desk";
        viewer.SavePresetCommand.Execute(null);
        await StatusAfterAsync(viewer, "Preset saved: ");

        // A fresh viewer given a differently cased name still finds the saved preset. It must come
        // from storage, and the name lookup ignores case.
        var reopened = new ReportViewerViewModel(table, new ExportService(), () => { }, _ => { }, "payroll desk", maskSensitiveData: true);
        // Presets load in the background, so wait for the selection to land.
        for (var i = 0; i < 600 && reopened.SelectedPreset is null; i++)
            await Task.Delay(50);
        Assert.Equal("Payroll desk", reopened.SelectedPreset?.PresetName);
        Assert.Equal(["Department", "GrossPay"], reopened.VisibleColumns);
        // The preset was saved from an unmasked viewer, and its setting wins over the true passed
        // here.
        Assert.False(reopened.MaskSensitiveData);
    }

    private static Dictionary<string, string> Row(string reference, string severity, string amount, string target, string account) =>
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Reference"] = reference, ["Severity"] = severity, ["Amount"] = amount, ["CorrectionTarget"] = target, ["BankAccountNumber"] = account
        };

    private static async Task<string> StatusAfterAsync(ReportViewerViewModel viewer, string prefix)
    {
        // This allows about 30 seconds, then returns the text after the prefix, which the export
        // tests read as a file path.
        for (var i = 0; i < 600 && !viewer.StatusMessage.StartsWith(prefix); i++)
            await Task.Delay(50);
        Assert.StartsWith(prefix, viewer.StatusMessage);
        return viewer.StatusMessage[prefix.Length..];
    }
}
