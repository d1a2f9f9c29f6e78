using zendeDex.Database;
using zendeDex.Models.AR;
using zendeDex.Services.AR;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Accounting;

[Collection("Home")]
public class ReceivablesJobTests : TempHome
{
    [Fact]
    public async Task An_invoice_with_lines_and_a_part_payment_ages_into_its_bucket()
    {
        var companyId = Guid.NewGuid();
        var service = new ARAggregationService(new CompanyDbContextFactory());
        var invoice = new ARInvoice { CustomerName = "House Account", Category = "Service", StoreLocation = "Main", InvoiceDate = DateTime.Today.AddDays(-80), DueDate = DateTime.Today.AddDays(-45), TaxAmount = 10m };
        await service.UpsertInvoiceAsync(companyId, invoice, new[]
        {
            new ARInvoiceLineItem { Description = "Consulting", Quantity = 2, Rate = 100m },
            new ARInvoiceLineItem { Description = " ", Quantity = 1, Rate = 999m }
        });
        await service.RecordPaymentAsync(companyId, invoice.Id, new ARPaymentEntry { PaymentDate = DateTime.Today, AmountPaid = 60m, PaymentMethod = "Check" });

        var filter = new ARFilter { StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today };
        var row = Assert.Single((await service.GetAgingDataAsync(companyId, filter)).CustomerRows);

        Assert.Equal(("House Account", 150m, 150m), (row.Customer, row.Days31To60, row.TotalBalance));
        Assert.Equal(60m, Assert.Single(await service.GetPaymentHistoryAsync(companyId, filter)).AmountPaid);
        Assert.Equal(150m, (await service.GetDashboardAsync(companyId, filter)).TotalOverdue);
    }

    [Fact]
    public async Task A_payment_that_settles_an_invoice_counts_as_received_on_the_dashboard()
    {
        var companyId = Guid.NewGuid();
        var service = new ARAggregationService(new CompanyDbContextFactory());
        var invoice = new ARInvoice { CustomerName = "House Account", Category = "Service", StoreLocation = "Main", InvoiceDate = DateTime.Today.AddDays(-20), DueDate = DateTime.Today.AddDays(-5) };
        await service.UpsertInvoiceAsync(companyId, invoice, new[] { new ARInvoiceLineItem { Description = "Consulting", Quantity = 1, Rate = 100m } });
        await service.RecordPaymentAsync(companyId, invoice.Id, new ARPaymentEntry { PaymentDate = DateTime.Today, AmountPaid = 100m, PaymentMethod = "Check" });

        var data = await service.GetDashboardAsync(companyId, new ARFilter { StartDate = DateTime.Today.AddMonths(-1), EndDate = DateTime.Today });

        Assert.Equal(100m, data.PaymentsReceived);
        Assert.Equal((DateTime.Today, 100m), Assert.Single(data.PaymentsTrend));
    }
}
