using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models.Eftps;
using zendeDex.Models.Provider;
using zendeDex.Models.StateTax;
using zendeDex.Services;
using zendeDex.Services.Filing.States;
using zendeDex.Services.Liability;
using zendeDex.Tests.Backup;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Provider;
using zendeDex.ViewModels.Reports;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Provider;

/// <summary>The filing, tax-payment and liability modules of the provider platform the start composes (App.ProviderPlatform), each run once.</summary>
[Collection("Home")]
public class ProviderModulesTests : TempHome, IDisposable
{
    /// <summary>
    /// The plain Dispose() call binds to TempHome's public Dispose and not to this method, because
    /// an explicit interface implementation is reachable only through the interface. The started
    /// program is stopped before that runs.
    /// </summary>
    void IDisposable.Dispose()
    {
        ProgramWindow.Stop();
        Dispose();
    }

    [Fact]
    public async Task The_composed_filing_payment_and_liability_modules_store_their_submissions_and_audit_events()
    {
        var services = ProgramWindow.Start();
        var company = await services.GetRequiredService<ICompanyService>().AddAsync(new zendeDex.Models.Company
        {
            Id = Guid.NewGuid(), Name = "Acme Salon", LegalName = "Acme Salon LLC", EIN = "12-3456789", State = "NC", Address = "100 Main St, Raleigh, NC 27601"
        });
        var hub = await ProgramWindow.OpenModuleAsync<ReportsHomeViewModel>(services, company.Id, "Report");
        // Opening the admin center switches the hub's slot to it; the platform is then read from
        // App.ProviderPlatform.
        hub.ShowProviderAdminCenterCommand.Execute(null);
        Assert.IsType<ProviderAdminCenterViewModel>(hub.CurrentReport);
        var platform = App.ProviderPlatform!;

        var f941 = await platform.Filing.Federal941.GenerateAndValidateAsync(company.Id, 2026, 1);
        var f940 = await platform.Filing.Federal940.GenerateAndValidateAsync(company.Id, 2026);
        var request = new StateFilingAdapterRequest { CompanyId = company.Id, TaxYear = 2026, Period = "2026-Q1", WithholdingAmount = 120m, WagesPaid = 2000m, EmployeeCount = 1 };
        var states = new[] { await platform.Filing.NorthCarolina.SubmitWithholdingAsync(request), await platform.Filing.SouthCarolina.SubmitSutaAsync(request),
            await platform.Filing.Georgia.SubmitPaymentAsync(request, 120m) };
        var federalPayment = await platform.MoneyMovement.FederalTaxPayment.RecordExternalConfirmationAsync(company.Id,
            new EftpsPaymentRequest { PaymentType = EftpsPaymentType.Form941Deposit, Amount = 250m, PaymentDate = DateTime.Today, TaxPeriod = "2026-Q1", EIN = "12-3456789" }, "270612345678901");
        var statePayment = await platform.MoneyMovement.StateTaxPayment.SubmitAutomatedPaymentAsync(company.Id,
            new StatePaymentRequest { StateCode = "GA", Amount = 120m, TaxPeriod = "2026-Q1", PaymentType = StateTaxPaymentType.Withholding, PaymentDate = DateTime.Today }, new StatePortalCredentials());
        var liability = await platform.Liability.LiabilityPayment.ReconcilePaymentAsync(new LiabilityPaymentRequest
        {
            CompanyId = company.Id, LiabilityId = Guid.NewGuid(), LiabilityType = "Form941", AmountDue = 100m, AmountPaid = 60m
        });

        var stored = await platform.Repository.ListFilingSubmissionsAsync(company.Id);
        // Five filing submissions: the 941, the 940 and the three state submissions (NC, SC, GA).
        // The payments and the liability reconciliation are not stored as filing submissions.
        Assert.Equal(5, stored.Count);
        // The 941 is stored with the quarter alone as its period, "Q1", not "2026-Q1".
        Assert.Equal(("Q1", ProviderSubmissionStatus.Validated), stored.Where(x => x.Id == f941.SubmissionId).Select(x => (x.Period, x.Status)).Single());
        Assert.Contains(stored, x => x.Id == f940.SubmissionId && x.FormType == ProviderFilingFormType.Form940 && x.Status == ProviderSubmissionStatus.Validated);
        Assert.All(states, s => Assert.Contains(stored, x => x.Id == s.SubmissionId && x.Status == s.Status));
        Assert.True(federalPayment.Success, federalPayment.Message);
        // 100.00 due less 60.00 paid leaves 40.00, which makes the payment Partial.
        Assert.Equal((LiabilityPaymentMode.Partial, 40m), (liability.Mode, liability.RemainingBalance));
        var audit = await platform.Repository.ListAuditEventsAsync(company.Id, null);
        // This is a lower bound, so a module that logs several events still passes. On failure the
        // message lists the event types that were logged.
        Assert.True(audit.Count >= 9, string.Join(", ", audit.Select(x => x.EventType)));
        Assert.Equal("GA", statePayment.StateCode);
    }
}
