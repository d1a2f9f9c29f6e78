/*
 * Builds a fresh module view for a given view model, chosen by the view model's runtime type, and
 * binds the view model to it, so callers pass only the view model and get back a ready control.
 * Unrecognised types get a placeholder view labelled with the type's simple name instead of
 * failing.
 */
using zendeDex.ViewModels.AI;
using zendeDex.ViewModels.AR;
using zendeDex.ViewModels.Audit;
using zendeDex.ViewModels.Banking;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Dashboard;
using zendeDex.ViewModels.EFile;
using zendeDex.ViewModels.Executive;
using zendeDex.ViewModels.Provider;
using zendeDex.ViewModels.Reports;
using zendeDex.ViewModels.TimeTracking;
using zendeDex.Views.Maui.Modules;
using zendeDex.Views.Maui.Modules.Reports;
using zendeDex.Views.Maui.Modules.ReportsHub;
using Microsoft.Maui.Controls;

namespace zendeDex.Ui;

/// <summary>Truy vấn báo cáo / legacy host dùng <see cref="View"/> thay vì <see cref="Page"/> để tránh lỗi NavigationPage("not supported").</summary>
public static class ReportEmbedViewFactory
{
    /// <summary>
    /// Each call constructs a new view and nothing is cached, so two calls with the same view model
    /// return two distinct views that share one binding context.
    /// </summary>
    public static View CreateView(object viewModel)
    {
        // Arms are tested top to bottom, and the first type the object is an instance of wins. If
        // a listed view model derives from another listed one, the arm that appears first takes
        // it. For example, an object of an unlisted type named FooViewModel reaches the discard
        // arm and yields a placeholder built with the string "FooViewModel". A null argument
        // matches no type pattern, reaches the discard arm, and throws NullReferenceException from
        // GetType.
        View view = viewModel switch
        {
            ReportCenterViewModel => new ReportCenterModuleView(),
            ReportViewerViewModel => new ReportViewerModuleView(),
            PayrollBulkReprintViewModel => new PayrollBulkReprintModuleView(),
            ProfitAndLossReportViewModel => new ProfitAndLossReportModuleView(),
            APAgingReportViewModel => new APAgingReportModuleView(),
            ARAgingReportViewModel => new ARAgingReportModuleView(),
            CashflowStatementViewModel => new CashflowStatementModuleView(),
            CashflowTimelineViewModel => new CashflowTimelineModuleView(),
            AccountingCloseIntegrityViewModel => new AccountingCloseIntegrityModuleView(),
            CollectionsAutomationViewModel => new CollectionsAutomationModuleView(),
            ExecutiveDashboardViewModel => new ExecutiveDashboardModuleView(),
            FinancialAdvisorViewModel => new FinancialAdvisorModuleView(),
            PricingOptimizationViewModel => new PricingOptimizationModuleView(),
            BankReconciliationViewModel => new BankReconciliationModuleView(),
            AuditTrailViewModel => new AuditTrailModuleView(),
            Form941ViewModel => new Form941ModuleView(),
            Form940ViewModel => new Form940ModuleView(),
            Nc5ViewModel => new Nc5ModuleView(),
            Nc3ViewModel => new Nc3ModuleView(),
            SubmissionHistoryViewModel => new SubmissionHistoryModuleView(),
            TimesheetViewModel => new TimesheetModuleView(),
            LaborCostAnalyticsDashboardViewModel => new LaborCostAnalyticsModuleView(),
            EFileGenerationViewModel => new EFileGenerationModuleView(),
            EFileOutboxViewModel => new EFileOutboxModuleView(),
            EFileDashboardViewModel => new EFileDashboardModuleView(),
            EFileErrorPanelViewModel => new EFileErrorPanelModuleView(),
            EFileAnalyticsDashboardViewModel => new EFileAnalyticsModuleView(),
            ProductionEFileCenterViewModel => new ProductionEFileCenterModuleView(),
            ProviderAdminCenterViewModel => new ProviderAdminCenterModuleView(),
            ComplianceCenterViewModel => new ComplianceCenterModuleView(),
            ProfitAndLossDetailViewModel => new ProfitAndLossDetailModuleView(),
            CashflowDetailViewModel => new CashflowDetailModuleView(),
            APAgingDetailViewModel => new APAgingDetailModuleView(),
            ARDetailViewModel => new ARDetailModuleView(),
            ExecutiveDetailViewModel => new ExecutiveDetailModuleView(),
            FinancialAdvisorDetailViewModel => new FinancialAdvisorDetailModuleView(),
            PricingDetailViewModel => new PricingDetailModuleView(),
            ApplyPriceViewModel => new ApplyPriceModuleView(),
            BankReconciliationDetailViewModel => new BankReconciliationDetailModuleView(),
            ReconciliationHistoryViewModel => new ReconciliationHistoryModuleView(),
            AuditTrailDetailViewModel => new AuditTrailDetailModuleView(),
            _ => new PlaceholderModuleView(viewModel.GetType().Name),
        };
        // The binding context is assigned after construction, on every branch including the
        // placeholder. Bindings declared inside the module view therefore resolve against this
        // view model and not against any default context.
        view.BindingContext = viewModel;
        return view;
    }
}
