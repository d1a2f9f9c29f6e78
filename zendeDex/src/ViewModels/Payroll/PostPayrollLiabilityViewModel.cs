/*
 * Backs the dialog shown after a payroll run. It displays this run's federal and state withholding
 * estimates, rounded to cents, and offers guided tax payments for the calendar quarter of the pay
 * date. Both pay commands go through PayGuidedAsync, which loads that quarter's liabilities, takes
 * the first matching row, works out what is still owed and opens a modal payment view model. The
 * auto-pay command checks EFTPS credentials, makes sure a schedule exists, and walks the due items
 * one guided dialog at a time. All three async commands set IsBusy first and clear it in finally,
 * and IsBusy also drives whether they can execute.
 */
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Payments;
using zendeDex.Resources.Strings;
using zendeDex.Views.Payments;

namespace zendeDex.ViewModels.Payroll
{
    public sealed partial class PostPayrollLiabilityViewModel : ViewModelBase
    {
        private readonly Guid _companyId;
        private readonly Company _company;
        private readonly DateTime _payDate;

        private readonly IPayrollLiabilityService _payrollLiabilityService;
        private readonly IReportService _reportService;
        private readonly ITaxPaymentService _taxPaymentService;
        private readonly IPaymentSchedulerService _paymentSchedulerService;
        private readonly IEftpsPaymentService _eftpsPaymentService;
        private readonly Action _close;
        private readonly ICompanyShellNavigation _shell;

        private bool _isBusy;
        private string _statusMessage = string.Empty;

        /// <summary>
        /// Stores the inputs, derives the quarter label, and wires the commands; the three async
        /// commands are disabled while IsBusy is true.
        /// </summary>
        public PostPayrollLiabilityViewModel(
            Guid companyId,
            Company company,
            IReadOnlyList<Paycheck> paychecks,
            DateTime payDate,
            decimal federalApproxThisRun,
            decimal stateApproxThisRun,
            IPayrollLiabilityService payrollLiabilityService,
            IReportService reportService,
            ITaxPaymentService taxPaymentService,
            IPaymentSchedulerService paymentSchedulerService,
            IEftpsPaymentService eftpsPaymentService,
            Action close,
            ICompanyShellNavigation shell)
        {
            _companyId = companyId;
            _company = company;
            // Only the date part is kept, so the quarter math below and the liability range always
            // start from midnight dates.
            _payDate = payDate.Date;
            // Rounded to cents away from zero, so 1234.565 becomes 1234.57; the display lines and
            // the fallback payment amounts therefore use the same figure.
            FederalApproxThisRun = Math.Round(federalApproxThisRun, 2, MidpointRounding.AwayFromZero);
            StateApproxThisRun = Math.Round(stateApproxThisRun, 2, MidpointRounding.AwayFromZero);

            _payrollLiabilityService = payrollLiabilityService;
            _reportService = reportService;
            _taxPaymentService = taxPaymentService;
            _paymentSchedulerService = paymentSchedulerService;
            _eftpsPaymentService = eftpsPaymentService;
            _close = close;
            _shell = shell;

            // Integer division maps the month to its calendar quarter: for August, (8 - 1) / 3 =
            // 2, plus 1 gives Q3.
            var quarter = ((_payDate.Month - 1) / 3) + 1;
            QuarterLabel = $"{_payDate.Year} Q{quarter}";

            PayFederal941Command = new AsyncRelayCommand(PayFederal941Async, _ => !IsBusy);
            PayStateWithholdingCommand = new AsyncRelayCommand(PayStateWithholdingAsync, _ => !IsBusy);
            // Auto-pay also requires the company's AutoPayEnabled flag, which is read again every
            // time CanExecute is evaluated.
            RunAutoPayNowCommand = new AsyncRelayCommand(RunAutoPayNowAsync, _ => !IsBusy && ShowAutoPayButton);
            ViewLiabilitiesCommand = new RelayCommand(ViewLiabilities);
            CloseCommand = new RelayCommand(_close);
        }

        public string QuarterLabel { get; }
        public decimal FederalApproxThisRun { get; }
        public decimal StateApproxThisRun { get; }

        public bool ShowAutoPayButton => _company.AutoPayEnabled;

        public string FederalApproxLine =>
            $"This run — federal (941-style): {FederalApproxThisRun:C}";

        public string StateApproxLine =>
            $"This run — state withholding: {StateApproxThisRun:C}";

        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // SetProperty returns true only when the value actually changes; asking WPF to
                // re-query CanExecute then enables or disables the buttons to match the busy
                // state.
                if (SetProperty(ref _isBusy, value))
                    CommandManager.InvalidateRequerySuggested();
            }
        }

        public ICommand PayFederal941Command { get; }
        public ICommand PayStateWithholdingCommand { get; }
        public ICommand RunAutoPayNowCommand { get; }
        public ICommand ViewLiabilitiesCommand { get; }
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Navigates the shell to the liabilities list first, then closes this dialog.
        /// </summary>
        private void ViewLiabilities()
        {
            _shell.ShowPayrollLiabilities();
            _close();
        }

        /// <summary>
        /// Opens the guided EFTPS payment for this quarter's 941, prefilled with what the quarter
        /// still owes (this run's estimate when no liability row is found yet).
        /// </summary>
        private Task PayFederal941Async() =>
            PayGuidedAsync(l => l.JurisdictionType == LiabilityJurisdictionType.Federal
                                && l.LiabilityType is PayrollLiabilityType.Form941Deposit or PayrollLiabilityType.Form941Quarterly,
                FederalApproxThisRun,
                (close, amount, period, li) => new ViewModels.Taxes.PayTaxViewModel(
                    _companyId, _company, _reportService, _taxPaymentService, close,
                    Models.Eftps.EftpsPaymentType.Form941Deposit, amount, period,
                    li?.ExpectedDepositFrequency, li?.IsNextDayRequired ?? false,
                    li is null ? null : TaxLiabilityPaymentContext.FromSummary(li),
                    openEftpsTabOnLoad: true, guidedAutoPayMode: true),
                "Pay Federal Payroll Tax (EFTPS)");

        /// <summary>
        /// Opens the guided state portal payment for this quarter's withholding in the company's
        /// state.
        /// </summary>
        private Task PayStateWithholdingAsync() =>
            PayGuidedAsync(l => l.JurisdictionType == LiabilityJurisdictionType.State
                                && l.LiabilityType == PayrollLiabilityType.StateWithholding,
                StateApproxThisRun,
                (close, amount, period, li) => new ViewModels.Taxes.PayStateTaxViewModel(
                    _companyId, _company, _reportService, _taxPaymentService, close,
                    li?.JurisdictionCode ?? _company.State, Models.StateTax.StateTaxPaymentType.Withholding, amount, period,
                    li?.ExpectedDepositFrequency, li is null ? null : TaxLiabilityPaymentContext.FromSummary(li),
                    openPortalTabOnLoad: true, guidedAutoPayMode: true),
                "Pay State Tax");

        /// <summary>
        /// Takes a predicate that selects the liability row, a fallback amount for when no row
        /// matches, and a factory that gets the dialog's close callback, the amount, the period
        /// label and the matched row (or null), and returns the view model shown under the title.
        /// Any exception from loading or from the dialog becomes a status message instead of
        /// propagating.
        /// </summary>
        private async Task PayGuidedAsync(
            Func<PayrollLiabilitySummary, bool> match,
            decimal fallbackAmount,
            Func<Action, decimal, string, PayrollLiabilitySummary?, object> createViewModel,
            string title)
        {
            IsBusy = true;
            StatusMessage = string.Empty;
            try
            {
                // Quarter start month is (month - 1) / 3 * 3 + 1, so August gives 7 / 3 = 2, times
                // 3 = 6, plus 1 = July 1. The range end is three months on, minus one day, which
                // is September 30, the quarter's last day.
                var quarterStart = new DateTime(_payDate.Year, ((_payDate.Month - 1) / 3 * 3) + 1, 1);
                var liabilities = await _payrollLiabilityService.GetLiabilitiesAsync(
                    _companyId, new DateRange(quarterStart, quarterStart.AddMonths(3).AddDays(-1)));
                // Only the first match in the order the service returns is used; any further
                // matching rows are ignored.
                var liability = liabilities.FirstOrDefault(match);
                // The remaining balance is due minus paid minus scheduled, floored at zero. For
                // example, 5000 due, 3000 paid and 2500 scheduled would give -500, so the amount
                // becomes 0. The run estimate is used only when no row matches.
                var amount = liability is null
                    ? fallbackAmount
                    : Math.Max(0m, liability.AmountDue - liability.AmountPaid - liability.AmountScheduled);
                // When there is no row, the label is built as "yyyy-Qn" from the quarter start;
                // this uses a hyphen, while QuarterLabel uses a space.
                var period = liability?.Period ?? $"{quarterStart.Year}-Q{((quarterStart.Month - 1) / 3) + 1}";
                // ConfigureAwait(true) resumes on the captured context, so the StatusMessage and
                // IsBusy updates after the dialog run where they started.
                await Services.Ui.ModalModuleHost.ShowDialogAsync(title, close => createViewModel(close, amount, period, liability)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                StatusMessage = "Could not open the payment: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task RunAutoPayNowAsync()
        {
            IsBusy = true;
            StatusMessage = string.Empty;
            try
            {
                // Credentials are checked before any schedule work. On failure the message joins
                // the resource text with the returned error, or with nothing when the error is
                // null, and the command stops.
                var (ok, err) = await _eftpsPaymentService.ValidateCredentialsAsync(_companyId);
                if (!ok)
                {
                    StatusMessage = AppResources.TaxAutoPay_MissingEftpsCredentials + " " + (err ?? string.Empty);
                    return;
                }

                // Builds its own context factory from the SQLite connection string on each run
                // instead of taking one through the constructor.
                var contextFactory = new AppDbContextFactory(
                    new DbContextOptionsBuilder<AppDbContext>()
                        .UseSqlite(DatabasePathHelper.GetSqliteConnectionString())
                        .Options);

                var guided = new TaxAutoPayGuidedService(contextFactory, _paymentSchedulerService, _eftpsPaymentService);
                // The schedule is generated before due items are queried, so the query sees any
                // newly created entries.
                await guided.EnsureScheduleGeneratedAsync(_companyId);
                var due = await guided.GetDueAutoPayItemsAsync(_companyId);
                if (due.Count == 0)
                {
                    StatusMessage = AppResources.TaxAutoPay_NoDueItems;
                    return;
                }

                // Yielding lets the rest of the method resume through the current synchronization
                // context instead of continuing inline.
                await Task.Yield();

                var completedFederal = 0;
                var completedState = 0;
                // Items are paid in the order returned; any jurisdiction other than Federal goes
                // to the state launcher.
                foreach (var item in due)
                {
                    bool done;
                    if (item.JurisdictionType == PaymentJurisdictionType.Federal)
                    {
                        done = await PayTaxGuidedLauncher.ShowFederalGuidedPaymentAsync(
                            _companyId,
                            _company,
                            _reportService,
                            _taxPaymentService,
                            item,
                            AppResources.TaxAutoPay_GuidedStepPrefix).ConfigureAwait(true);
                        if (done) completedFederal++;
                    }
                    else
                    {
                        done = await PayTaxGuidedLauncher.ShowStateGuidedPaymentAsync(
                            _companyId,
                            _company,
                            _reportService,
                            _taxPaymentService,
                            item,
                            AppResources.TaxAutoPay_GuidedStepPrefix).ConfigureAwait(true);
                        if (done) completedState++;
                    }

                    // The first guided payment that is not completed ends the loop, so the
                    // remaining items stay due and the summary reports fewer completed than due.
                    if (!done)
                    {
                        break;
                    }
                }

                // The format arguments are, in order, the total completed, the due count, the
                // federal completions and the state completions; for example, 2 of 4 done as 1
                // federal and 1 state.
                StatusMessage = string.Format(AppResources.TaxAutoPay_RunSummary,
                    completedFederal + completedState, due.Count, completedFederal, completedState);
            }
            catch (Exception ex)
            {
                // Credential, schedule or dialog exceptions all end up here; IsBusy is still
                // cleared by finally.
                StatusMessage = "Auto-pay failed: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
