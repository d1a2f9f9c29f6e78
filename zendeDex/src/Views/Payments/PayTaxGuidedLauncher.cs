/*
 * Opens a modal tax-payment module prefilled from a scheduled payment, either federal or state,
 * and reports whether the user recorded that payment. Each public method builds a title from the
 * status prefix, payment type and amount, then hands ShowDialogAndGetResultAsync a factory that
 * builds the view model around the host's close action. The factory stores the view model in a
 * local variable, and after the dialog task finishes, that view model's LastRecordSucceeded
 * becomes the result. Payment-type strings are mapped to enums with fallbacks.
 */
using zendeDex.Models;
using zendeDex.Models.Deposits;
using zendeDex.Models.Eftps;
using zendeDex.Models.StateTax;
using zendeDex.Services;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Taxes;

namespace zendeDex.Views.Payments;

/// <summary>
/// Opens the native tax module with continuous guided filing flow for scheduled payments.
/// </summary>
public static class PayTaxGuidedLauncher
{
    public static Task<bool> ShowFederalGuidedPaymentAsync(
        Guid companyId,
        Company company,
        IReportService reportService,
        ITaxPaymentService taxPaymentService,
        PaymentHistory scheduledPayment,
        string statusPrefix)
        {
            // Both lambdas share this local, so the result check reads the view model the factory
            // created. If the factory never runs, it stays null and the result is false.
            PayTaxViewModel? vm = null;
            return ShowDialogAndGetResultAsync(
                $"{statusPrefix} — {scheduledPayment.PaymentType} ({scheduledPayment.Amount:C})",
                close => vm = new PayTaxViewModel(
                    companyId,
                    company,
                    reportService,
                    taxPaymentService,
                    close,
                    ParseFederalPaymentType(scheduledPayment.PaymentType),
                    scheduledPayment.Amount,
                    scheduledPayment.TaxPeriod,
                    initialExpectedFrequency: null,
                    linkedScheduledPaymentId: scheduledPayment.Id,
                    openEftpsTabOnLoad: true,
                    guidedAutoPayMode: true),
                () => vm?.LastRecordSucceeded == true);
        }

        public static Task<bool> ShowStateGuidedPaymentAsync(
        Guid companyId,
        Company company,
        IReportService reportService,
        ITaxPaymentService taxPaymentService,
        PaymentHistory scheduledPayment,
        string statusPrefix)
        {
            // Uses the payment's state code, then the company's state, then "NC", trimmed and
            // upper-cased; for example " nc " becomes "NC".
            var stateCode = !string.IsNullOrWhiteSpace(scheduledPayment.StateCode)
                ? scheduledPayment.StateCode.Trim().ToUpperInvariant()
                : !string.IsNullOrWhiteSpace(company.State) ? company.State.Trim().ToUpperInvariant() : "NC";

            // Both lambdas share this local in the same way as in the federal method.
            PayStateTaxViewModel? vm = null;
            return ShowDialogAndGetResultAsync(
                $"{statusPrefix} — {stateCode} {scheduledPayment.PaymentType} ({scheduledPayment.Amount:C})",
                close => vm = new PayStateTaxViewModel(
                    companyId,
                    company,
                    reportService,
                    taxPaymentService,
                    close,
                    stateCode,
                    ParseStatePaymentType(scheduledPayment.PaymentType),
                    scheduledPayment.Amount,
                    scheduledPayment.TaxPeriod,
                    null,
                    null,
                    linkedScheduledPaymentId: scheduledPayment.Id,
                    openPortalTabOnLoad: true,
                    guidedAutoPayMode: true),
                () => vm?.LastRecordSucceeded == true);
        }

        private static async Task<bool> ShowDialogAndGetResultAsync(string title, Func<Action, object> viewModelFactory, Func<bool> getResult)
        {
            // Returns control to the caller before the dialog is requested.
            await Task.Yield();

            // ConfigureAwait(true) resumes on the captured context, such as the UI thread when
            // called from it, before the view model is read.
            await ModalModuleHost
                .ShowDialogAsync(title, viewModelFactory)
                .ConfigureAwait(true);

            return getResult();
        }

    /// <summary>
    /// Parses case-insensitively. IsDefined rejects numeric strings such as "99", which TryParse
    /// accepts even though no member has that value. Besides enum names, only "941" is recognised,
    /// mapping to Form941Deposit; anything else yields null.
    /// </summary>
    private static EftpsPaymentType? ParseFederalPaymentType(string paymentType)
    {
        if (Enum.TryParse<EftpsPaymentType>(paymentType, ignoreCase: true, out var type)
            && Enum.IsDefined(typeof(EftpsPaymentType), type))
            return type;

        return paymentType.Equals("941", StringComparison.OrdinalIgnoreCase)
            ? EftpsPaymentType.Form941Deposit
            : null;
    }

    /// <summary>
    /// Uses the same name parsing as the federal case, but any unrecognised string falls back to
    /// Withholding instead of null.
    /// </summary>
    private static StateTaxPaymentType ParseStatePaymentType(string paymentType)
    {
        if (Enum.TryParse<StateTaxPaymentType>(paymentType, ignoreCase: true, out var type)
            && Enum.IsDefined(typeof(StateTaxPaymentType), type))
            return type;

        return StateTaxPaymentType.Withholding;
    }
}
