/*
 * Shows, inside one content view, the module view that matches the type of its binding context.
 * When the context changes, the factory builds a fresh view for the new view model and the host
 * keeps forcing that view's own binding context back to the hosted model. It listens to the
 * child's property changes and also checks again after dispatch. Handler changes replay the last
 * hosted model, so the content is rebuilt or rechecked when the view is reattached.
 */
using zendeDex.ViewModels;
using zendeDex.Views.Maui;
using zendeDex.Views.Maui.Modules;

namespace zendeDex.Ui;

/// <summary>
/// Hosts the native XAML module that matches the injected view model.
/// </summary>
public class CompanyModuleHostView : ContentView
{
    /// <summary>
    /// The current child view, which carries the PropertyChanged subscription; it is null when
    /// nothing is hosted.
    /// </summary>
    private View? _contentView;
    /// <summary>
    /// The view model the current child was built for, kept so a later handler change can reapply
    /// it.
    /// </summary>
    private object? _hostedViewModel;

    public CompanyModuleHostView()
    {
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        ApplyBindingContext(BindingContext);
    }

    /// <summary>
    /// When a handler is attached again, the stored model is reapplied. If it is still the same
    /// model with content present, this only rechecks the child's context.
    /// </summary>
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler is not null && _hostedViewModel is not null)
            ApplyBindingContext(_hostedViewModel);
    }

    private void ApplyBindingContext(object? viewModel)
    {
        // The same model with an existing child avoids building a new view and only makes sure the
        // child is still bound to it.
        if (_hostedViewModel == viewModel && _contentView is not null)
        {
            EnsureContentBindingContext();
            return;
        }

        // Unsubscribes the old child before it is replaced, so that view can no longer push its
        // context changes into this host.
        DetachContentGuard();
        _hostedViewModel = viewModel;
        if (viewModel is null)
        {
            // A null context clears the content, and _contentView is already null from
            // DetachContentGuard.
            Content = null;
            return;
        }

        var view = CompanyModuleViewFactory.CreateView(viewModel);
        view.HorizontalOptions = LayoutOptions.Fill;
        view.VerticalOptions = LayoutOptions.Fill;
        _contentView = view;
        // Watches the child so that, if something later resets its BindingContext, for example
        // through inheritance from this host, it is set back to the hosted model.
        _contentView.PropertyChanged += OnContentPropertyChanged;
        Content = view;

        EnsureContentBindingContext();
        // A second check after the current dispatcher work catches a context reset made after this
        // method returns.
        Dispatcher?.Dispatch(EnsureContentBindingContext);
    }

    private void EnsureContentBindingContext()
    {
        if (_contentView is null || _hostedViewModel is null)
            return;

        // Assigns only when it differs, so setting it here, which raises PropertyChanged again,
        // stops after one round.
        if (!ReferenceEquals(_contentView.BindingContext, _hostedViewModel))
            _contentView.BindingContext = _hostedViewModel;
    }

    private void OnContentPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(BindingContext))
            return;

        EnsureContentBindingContext();
    }

    private void DetachContentGuard()
    {
        if (_contentView is null)
            return;

        _contentView.PropertyChanged -= OnContentPropertyChanged;
        _contentView = null;
    }
}

public static class CompanyModuleViewFactory
{
    /// <summary>
    /// Matches on the runtime type from top to bottom, so a model that derives from a listed type
    /// gets that arm's view. Any unlisted type gets a placeholder labelled with its type name.
    /// </summary>
    public static View CreateView(object viewModel) =>
        viewModel switch
        {
            CompanyHomeViewModel => new CompanyHomePageView(),
            ViewModels.Dashboard.ComplianceWidgetViewModel => new ComplianceWidgetView(),
            ViewModels.EmployeeScreens.EmployeeListViewModel => new EmployeeListModuleView(),
            ViewModels.Employees.EmployeeCardViewModel => new EmployeeCardModuleView(),
            ViewModels.Payroll.RunPayrollViewModel => new RunPayrollModuleView(),
            ViewModels.Payroll.PaycheckHistoryViewModel => new PaycheckHistoryModuleView(),
            ViewModels.Payroll.PayrollCalendarViewModel => new PayrollCalendarModuleView(),
            ViewModels.Payroll.PayrollScheduleViewModel => new PayrollScheduleModuleView(),
            ViewModels.Reports.ReportsHomeViewModel => new ReportsHomeModuleView(),
            ViewModels.Vendors.CompanyVendorsHomeViewModel => new CompanyVendorsModuleView(),
            ViewModels.Income.IncomeTrackerViewModel => new Views.Maui.Modules.Accounting.IncomeTrackerModuleView(),
            ViewModels.Expenses.ExpenseTrackerViewModel => new Views.Maui.Modules.Accounting.ExpenseTrackerModuleView(),
            ViewModels.Bills.BillTrackerViewModel => new Views.Maui.Modules.Accounting.BillTrackerModuleView(),
            ViewModels.Finance.NetIncomeDashboardViewModel => new Views.Maui.Modules.Accounting.NetIncomeDashboardModuleView(),
            ViewModels.AR.ARDashboardViewModel => new Views.Maui.Modules.Accounting.ARDashboardModuleView(),
            ViewModels.EFile.CredentialManagerViewModel => new CredentialManagerModuleView(),
            ViewModels.Dashboard.PayrollLiabilityDashboardViewModel => new PayrollLiabilityDashboardModuleView(),
            ViewModels.Alerts.AlertCenterViewModel => new AlertCenterModuleView(),
            ViewModels.Compliance.ComplianceReportViewModel => new ComplianceReportModuleView(),
            ViewModels.YearEnd.YearEndHomeViewModel => new YearEndHomeModuleView(),
            ViewModels.Portal.PortalManagementViewModel => new PortalManagementModuleView(),
            UserManagementViewModel => new UserManagementModuleView(),
            ViewModels.AI.AskAiChatViewModel => new AskAiChatModuleView(),
            _ => new PlaceholderModuleView(viewModel.GetType().Name)
        };
}
