using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Printing;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

/// <summary>
/// Tests in the "Home" collection never run in parallel with each other.
/// </summary>
[Collection("Home")]
public class PrintingTests : TempHome
{
    private static async Task<(PayrollWorld World, Employee Employee, Paycheck Check)> PaidAsync()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        // The check test reads 1001 back as "1001" and, padded to six digits, as C001001 in the
        // MICR line.
        check.CheckNumber = 1001;
        await world.RunAsync(check);
        return (world, employee, check);
    }

    [Fact]
    public async Task A_pay_stub_is_built_from_the_paycheck_and_exported_as_a_pdf()
    {
        var (world, employee, check) = await PaidAsync();
        var stub = PayStubDocumentBuilder.BuildModel(check, employee, world.Company, new YtdSummary { Gross = 2000m, Net = check.NetPay });
        var spec = PayStubDocumentBuilder.CreateDocument(stub, world.Company, PayStubDisplayOptions.FromCompany(world.Company));
        var path = Path.Combine(Home, "stub.pdf");

        await new PdfExportService(null!).ExportReportAsync(spec, path);

        Assert.Equal("***-**-6789", stub.EmployeeSsnMasked);
        var text = PayStubDocumentBuilder.FormatPreviewText(spec);
        Assert.Contains("Ana Souza", text);
        Assert.Contains($"Net: {check.NetPay}", text);
        // A PDF file always begins with the bytes "%PDF".
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 4));
    }

    [Fact]
    public async Task A_check_page_carries_payee_amount_in_words_and_masked_micr_and_exports_as_a_pdf()
    {
        var (world, _, check) = await PaidAsync();
        world.Company.RoutingNumberEncrypted = "053000196";
        world.Company.AccountNumberEncrypted = "000123456789";
        var page = CheckPrintPreviewBuilder.BuildPage("StandardThreeCheckClassic", new CheckLayoutSnapshot(), world.Company, [check],
            _ => "Ana Souza", [], 100, 100, true, "Thank you", "Page 1 of 1");
        var spec = CheckPrintPreviewBuilder.ToRenderSpec(page, null);
        var path = Path.Combine(Home, "check.pdf");

        await new PdfExportService(null!).ExportReportAsync(spec, path);

        Assert.Equal("Ana Souza", spec.Values["Payee"]);
        Assert.Equal("1001", spec.Values["CheckNumber"]);
        // 80 h at $25 is $2,000 gross, so the net after withholding lands in the thousands.
        Assert.StartsWith("One Thousand ", spec.Values["AmountWords"]);
        // The last six characters are the cents as "NN/100"; for example, a net of 1234.56 ends
        // "56/100".
        Assert.Equal($"{(int)(check.NetPay % 1 * 100):00}/100", spec.Values["AmountWords"][^6..]);
        // Routing 053000196 (9 digits) becomes A*****0196 and account 000123456789 (12 digits)
        // becomes ********6789: only the last four digits stay visible.
        Assert.Equal("C001001 A*****0196 ********6789", spec.Values["MicrLine"]);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 4));
    }

    [Fact]
    public async Task A_check_layout_saved_as_the_oldest_flat_position_map_keeps_its_field_positions()
    {
        var world = await PayrollWorld.CreateAsync();
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
        {
            // This is the flat map of field name to point. The "s2_" prefix must come back as the
            // "Slot2_" key with the point unchanged.
            db.Add(new zendeDex.Models.Printing.CheckLayoutSetting
            {
                Id = Guid.NewGuid(), CompanyId = world.CompanyId, TemplateName = "StandardThreeCheck", PrinterName = "Default", UpdatedAt = DateTime.UtcNow,
                FieldPositionsJson = "{\"Payee\":{\"X\":40,\"Y\":90},\"s2_Payee\":{\"X\":40,\"Y\":350}}"
            });
            await db.SaveChangesAsync();
        }

        var layout = await new CheckLayoutService(world.CompanyDb).GetLayoutAsync(world.CompanyId, "StandardThreeCheck", "Default");

        Assert.Equal(new zendeDex.Models.Printing.LayoutPoint(40, 90), layout.FieldPositions["Payee"]);
        Assert.Equal(new zendeDex.Models.Printing.LayoutPoint(40, 350), layout.FieldPositions["Slot2_Payee"]);
    }
}
