// LOCAL TRIAL ONLY - never commit. Stands in for Ui/ModalModuleViewFactory while its views are unjoined.
namespace zendeDex.Ui
{
    public static class ModalModuleViewFactory
    {
        public static View CreateView(object viewModel) => new ContentView();
    }
}
namespace zendeDex.ViewModels.Payroll
{
    // LOCAL TRIAL ONLY: a-tax's PostPayrollLiabilityViewModel is not joined yet.
    public sealed class PostPayrollLiabilityViewModel
    {
        public PostPayrollLiabilityViewModel(Guid companyId, global::zendeDex.Models.Company company, IReadOnlyList<global::zendeDex.Models.Paycheck> paychecks, DateTime payDate, decimal federal, decimal state,
            IPayrollLiabilityService a, IReportService b, ITaxPaymentService c, global::zendeDex.Services.Payments.IPaymentSchedulerService d, global::zendeDex.Services.Payments.IEftpsPaymentService e, Action close, ICompanyShellNavigation shell) { }
    }
}
