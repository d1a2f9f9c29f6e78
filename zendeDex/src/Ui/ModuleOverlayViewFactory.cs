/*
 * Chooses the view shown in a module overlay for a view model. Entry and manager view models reuse
 * the modal views, and the four detail view models get their own detail views. Everything else
 * goes to ReportEmbedViewFactory.
 */
using Microsoft.Maui.Controls;
using zendeDex.ViewModels.Accounting;
using zendeDex.ViewModels.Bills;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Finance;
using zendeDex.ViewModels.Income;
using zendeDex.Views.Maui.Modules.Accounting;

namespace zendeDex.Ui;

public static class ModuleOverlayViewFactory
{
    public static View CreateView(object viewModel)
    {
        // These types go through ModalModuleViewFactory, which already binds the view, so this
        // path returns before the binding below.
        if (viewModel is AddIncomeViewModel
            or IncomeTypeManagerViewModel
            or AddExpenseViewModel
            or CategoryManagerViewModel
            or VendorManagerViewModel
            or AddBillViewModel
            or BillCategoryManagerViewModel
            or BillVendorManagerViewModel
            or PayBillViewModel
            or RecurringBillViewModel
            or zendeDex.ViewModels.AR.AddInvoiceViewModel
            or zendeDex.ViewModels.AR.AddPaymentViewModel
            or zendeDex.ViewModels.AR.CustomerManagerViewModel)
        {
            return ModalModuleViewFactory.CreateView(viewModel);
        }

        View view = viewModel switch
        {
            IncomeDetailViewModel =>
                new IncomeDetailModuleView(),

            ExpenseDetailViewModel =>
                new ExpenseDetailModuleView(),

            BillDetailViewModel =>
                new BillDetailModuleView(),

            NetIncomeDetailViewModel =>
                new NetIncomeDetailModuleView(),

            _ =>
                ReportEmbedViewFactory.CreateView(viewModel)
        };

        // Binds every view from the switch, including whatever ReportEmbedViewFactory returned.
        view.BindingContext = viewModel;
        return view;
    }
}
