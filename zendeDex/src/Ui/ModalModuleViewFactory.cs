/*
 * Maps a view model to the module view that displays it and binds the two together. CreateView
 * matches the view model's runtime type against a fixed list of types and builds a new view with
 * no arguments for the first match. When nothing matches, it falls back to a placeholder view
 * labelled with the view model's type name. ModuleOverlayViewFactory sends its income, expense,
 * bill and receivables entry and manager view models here, so changing those arms affects overlays
 * as well as modals. Nothing is cached: every call returns a fresh view instance.
 */
using Microsoft.Maui.Controls;
using zendeDex.ViewModels.AR;
using zendeDex.ViewModels.Backup;
using zendeDex.ViewModels.Bills;
using zendeDex.ViewModels.Calendar;
using zendeDex.ViewModels.Benefits;
using zendeDex.ViewModels.Dashboard;
using zendeDex.ViewModels.DirectDeposit;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;
using zendeDex.ViewModels.Garnishments;
using zendeDex.ViewModels.Payroll;
using zendeDex.ViewModels.Payments;
using zendeDex.ViewModels.Reports;
using zendeDex.ViewModels.CompanyProfiles;
using zendeDex.ViewModels.Subscription;
using zendeDex.ViewModels.Accounting;
using zendeDex.ViewModels.EFW2;
using zendeDex.ViewModels.Forms1099;
using zendeDex.ViewModels.Recovery;
using zendeDex.ViewModels.Settings;
using zendeDex.ViewModels.StateFiling;
using zendeDex.ViewModels.Taxes;
using zendeDex.ViewModels.Timeline;
using zendeDex.ViewModels.Versioning;
using zendeDex.ViewModels.YearEnd;
using zendeDex.ViewModels.Calibration;
using zendeDex.ViewModels.Ui;
using zendeDex.Views.Maui.Modules;
using zendeDex.Views.Maui.Modules.Modals.Accounting;
using zendeDex.Views.Maui.Modules.Modals.Other;
using zendeDex.Views.Maui.Modules.Modals.Payroll;
using zendeDex.Views.Maui.Modules.Modals.Recovery;
using zendeDex.Views.Maui.Modules.Modals.Reports;
using zendeDex.Views.Maui.Modules.Modals.Taxes;
using zendeDex.Views.Maui.Modules.Modals.YearEnd;

namespace zendeDex.Ui;

/// <summary>
/// Holds no state: the whole mapping lives in the switch expression. Adding a module means adding
/// one arm that pairs a view model type with its view, placed before the discard arm.
/// </summary>
public static class ModalModuleViewFactory
{
    /// <summary>
    /// Expects a non-null view model; null matches only the discard arm, where GetType throws a
    /// NullReferenceException. The returned view already has its BindingContext set, so callers
    /// only need to place it in a layout or host.
    /// </summary>
    public static View CreateView(object viewModel)
    {
        // Arms are tested top to bottom, and a type pattern also matches subclasses, so a view
        // model derived from a listed type gets its base type's view unless its own arm comes
        // earlier. Some arms write the type with its namespace, for example the time-tracking,
        // auth and account-setup ones, which settles exactly which type is matched. Example: a
        // TimesheetApprovalViewModel instance yields a new TimesheetApprovalModuleView, while an
        // unlisted FooViewModel yields PlaceholderModuleView("FooViewModel"), since Type.Name
        // leaves out the namespace.
        View view = viewModel switch
        {
            PayTaxViewModel =>
                new PayTaxModuleView(),

            PayStateTaxViewModel =>
                new PayStateTaxModuleView(),

            PaymentHistoryViewModel =>
                new PaymentHistoryModuleView(),

            TaxPaymentCenterViewModel =>
                new TaxPaymentCenterModuleView(),

            PayrollLiabilityDetailViewModel =>
                new PayrollLiabilityDetailModuleView(),

            SubmitStateFilingViewModel =>
                new SubmitStateFilingModuleView(),

            StateFilingHistoryViewModel =>
                new StateFilingHistoryModuleView(),

            PayrollCorrectionsViewModel =>
                new PayrollCorrectionsModuleView(),

            SupplementalPayrollViewModel =>
                new SupplementalPayrollModuleView(),

            UploadNachaViewModel =>
                new UploadNachaModuleView(),

            zendeDex.ViewModels.Accounting.AccountMappingViewModel =>
                new AccountMappingModuleView(),

            zendeDex.ViewModels.Accounting.PayrollExportViewModel =>
                new PayrollExportModuleView(),

            GarnishmentSetupViewModel =>
                new GarnishmentSetupModuleView(),

            GarnishmentRemittanceViewModel =>
                new GarnishmentRemittanceModuleView(),

            BenefitPlanSetupViewModel =>
                new BenefitPlanSetupModuleView(),

            EmployeeBenefitsViewModel =>
                new EmployeeBenefitsModuleView(),

            WorkersCompSetupViewModel =>
                new WorkersCompSetupModuleView(),

            ExportCalendarViewModel =>
                new ExportCalendarModuleView(),

            zendeDex.ViewModels.TimeTracking.ClockInOutViewModel =>
                new ClockInOutModuleView(),

            zendeDex.ViewModels.TimeTracking.TimesheetApprovalViewModel =>
                new TimesheetApprovalModuleView(),

            PostPayrollLiabilityViewModel =>
                new PostPayrollLiabilityModuleView(),

            AddIncomeViewModel =>
                new AddIncomeModuleView(),

            IncomeTypeManagerViewModel =>
                new IncomeTypeManagerModuleView(),

            AddExpenseViewModel =>
                new AddExpenseModuleView(),

            CategoryManagerViewModel =>
                new ExpenseCategoryManagerModuleView(),

            VendorManagerViewModel =>
                new ExpenseVendorManagerModuleView(),

            AddBillViewModel =>
                new AddBillModuleView(),

            BillCategoryManagerViewModel =>
                new BillCategoryManagerModuleView(),

            BillVendorManagerViewModel =>
                new BillVendorManagerModuleView(),

            PayBillViewModel =>
                new PayBillModuleView(),

            RecurringBillViewModel =>
                new RecurringBillModuleView(),

            AddInvoiceViewModel =>
                new AddInvoiceModuleView(),

            AddPaymentViewModel =>
                new AddPaymentModuleView(),

            CustomerManagerViewModel =>
                new CustomerManagerModuleView(),

            BackupRestoreHubViewModel =>
                new BackupRestoreHubModuleView(),

            SafeModeViewModel =>
                new SafeModeModuleView(),

            DisasterRecoveryWizardViewModel =>
                new DisasterRecoveryWizardModuleView(),

            SnapshotBrowserViewModel =>
                new SnapshotBrowserModuleView(),

            SnapshotDiffViewModel =>
                new SnapshotDiffModuleView(),

            TimelineViewModel =>
                new TimelineModuleView(),

            DataMaintenanceViewModel =>
                new DataMaintenanceModuleView(),

            W2PreviewViewModel =>
                new W2PreviewModuleView(),

            W3PreviewViewModel =>
                new W3PreviewModuleView(),

            NEC1099PreviewViewModel =>
                new NEC1099PreviewModuleView(),

            MISC1099PreviewViewModel =>
                new MISC1099PreviewModuleView(),

            Form1096PreviewViewModel =>
                new Form1096PreviewModuleView(),

            FIREPreviewViewModel =>
                new FIREPreviewModuleView(),

            IRISPreviewViewModel =>
                new IRISPreviewModuleView(),

            RunYearEndViewModel =>
                new RunYearEndModuleView(),

            YearEndHistoryViewModel =>
                new YearEndHistoryModuleView(),

            Efw2GenerationViewModel =>
                new Efw2GenerationModuleView(),

            Forms1099DashboardViewModel =>
                new Forms1099DashboardModuleView(),

            XmlPreviewViewModel =>
                new XmlPreviewModuleView(),

            TransmissionPreviewViewModel =>
                new TransmissionPreviewModuleView(),

            SubmissionViewModel =>
                new SubmissionModuleView(),

            Form941PreviewViewModel =>
                new Form941PreviewModuleView(),

            Form940PreviewViewModel =>
                new Form940PreviewModuleView(),

            Nc3PreviewViewModel =>
                new Nc3PreviewModuleView(),

            Nc5PreviewViewModel =>
                new Nc5PreviewModuleView(),

            CompanyUnlockViewModel =>
                new CompanyUnlockModuleView(),

            TaxUpdateViewModel =>
                new TaxUpdateModuleView(),

            PayStubViewerViewModel =>
                new PayStubViewerModuleView(),

            PaycheckViewerViewModel =>
                new PaycheckViewerModuleView(),

            Vendor1099ManageViewModel =>
                new Vendor1099ManageModuleView(),

            PayrollCompliancePackViewerViewModel =>
                new PayrollCompliancePackViewerModuleView(),

            FormCalibrationViewModel =>
                new FormCalibrationModuleView(),

            SubscriptionSelectionViewModel =>
                new SubscriptionSelectionModuleView(),

            TimelineEventDetailViewModel =>
                new TimelineEventDetailModuleView(),

            JsonTextPreviewViewModel =>
                new JsonTextPreviewModuleView(),

            ViewModels.Auth.PasscodeSetupViewModel =>
                new PasscodeSetupModuleView(),

            ViewModels.AccountSetup.DiscoverLocalCompaniesViewModel =>
                new DiscoverLocalCompaniesModuleView(),

            ViewModels.AccountSetup.FirstCompanySetupViewModel =>
                new FirstCompanySetupModuleView(),

            _ =>
                new PlaceholderModuleView(viewModel.GetType().Name)
        };

        // Binding happens after construction and for every arm, including the placeholder, so the
        // views need no constructor argument and receive their view model through the normal
        // binding-context change.
        view.BindingContext = viewModel;
        // The caller gets the same view model instance it passed in, now bound to the new view.
        return view;
    }
}
