/*
 * Shows a company detail screen: a collapsible left-hand menu of module links built in code from a
 * CompanyDetailViewModel, and a right-hand grid that mounts the view for the view model's current
 * module. When the binding context changes or a handler attaches, the view mounts the current
 * module view, rebuilds the menu, snaps the menu width and refreshes the toggle icon. After that,
 * view model property changes remount the module, rebuild the menu, or animate the menu width.
 * Every width change goes through ApplyMenuWidth, where a session counter lets only the newest
 * animation's callbacks act.
 */
using Microsoft.Maui.Graphics;
using zendeDex.Ui;
using zendeDex.ViewModels;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace zendeDex.Views.Maui;

public partial class CompanyDetailPageView : MacSafeContentView
{
    /// <summary>
    /// Expanded menu width; also the divisor for the opacity fade and the width at which the clip
    /// is dropped.
    /// </summary>
    private const double MenuWidth = 280;
    /// <summary>
    /// Duration of a width animation, and below it the rate passed to Animation.Commit.
    /// </summary>
    private const uint MenuAnimationMs = 360;
    private const uint AnimationRate = 8;
    private CompanyDetailViewModel? _detailVm;
    /// <summary>
    /// Bumped by every ApplyMenuWidth call; animation callbacks capture the value and do nothing
    /// once it has moved on.
    /// </summary>
    private int _menuAnimationSession;
    /// <summary>
    /// Last positive measured panel height, used by UpdateMenuClip when the panel currently reports
    /// no height.
    /// </summary>
    private double _menuPanelHeight;

    public CompanyDetailPageView()
    {
        InitializeComponent();

        ToggleCompanyMenuIconLabel.FontFamily = "FluentIcons";

        // Taps go through the command's CanExecute, so nothing happens with no view model bound or
        // when the command refuses.
        var toggleTap = new TapGestureRecognizer();
        toggleTap.Tapped += (_, _) =>
        {
            if (_detailVm?.ToggleCompanyMenuCommand.CanExecute(null) == true)
                _detailVm.ToggleCompanyMenuCommand.Execute(null);
        };
        ToggleCompanyMenuButton.GestureRecognizers.Add(toggleTap);

        // Uses the same thresholds as UpdateMenuClip: at a width request of 0.5 or less, or within
        // 0.5 of 280, no clip is kept.
        CompanyMenuPanel.SizeChanged += (_, _) =>
        {
            if (CompanyMenuPanel.Height > 0) _menuPanelHeight = CompanyMenuPanel.Height;
            if (CompanyMenuPanel.WidthRequest <= 0.5 || Math.Abs(CompanyMenuPanel.WidthRequest - MenuWidth) < 0.5)
                CompanyMenuPanel.Clip = null;
        };

        HandlerChanged += (_, _) =>
        {
            // A null handler means the view is being detached, so there is nothing to sync.
            if (Handler is null) return;
            SyncModuleHost();
            RebuildCompanyMenuUi();
            ApplyMenuWidth(GetTargetMenuWidth(), animate: false);
            UpdateToggleMenuIcon();
        };

        // Resizes of the whole view also refresh the stored panel height.
        SizeChanged += (_, _) =>
        {
            if (CompanyMenuPanel.Height > 0) _menuPanelHeight = CompanyMenuPanel.Height;
        };
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // The old view model is unsubscribed before the new one is taken, so only the current one
        // drives this view.
        DetachDetailVm();
        // Any other context type gives null here; the menu then targets the full 280 width and the
        // rebuild returns early.
        _detailVm = BindingContext as CompanyDetailViewModel;
        if (_detailVm is not null)
            _detailVm.PropertyChanged += OnDetailVmPropertyChanged;

        SyncModuleHost();
        RebuildCompanyMenuUi();
        // Binding snaps the menu to its target width without a transition.
        ApplyMenuWidth(GetTargetMenuWidth(), animate: false);
        UpdateToggleMenuIcon();
    }

    private void UpdateToggleMenuIcon()
    {
        // The first glyph is shown only when the menu is collapsed; the second is used otherwise,
        // including with no view model.
        ToggleCompanyMenuIconLabel.Text = _detailVm?.IsCompanyMenuCollapsed == true
            ? "\uE76C"
            : "\uE76B";
        ToggleCompanyMenuIconLabel.FontFamily = "FluentIcons";
    }

    private void OnDetailVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CompanyDetailViewModel.CurrentCompanyModuleViewModel))
            SyncModuleHost();

        // Collapse state changes animate the menu instead of rebuilding it, because of the else
        // below.
        if (e.PropertyName is nameof(CompanyDetailViewModel.IsCompanyMenuCollapsed)
            or nameof(CompanyDetailViewModel.IsCompanyMenuExpanded))
        {
            UpdateToggleMenuIcon();
            AnimateCompanyMenuToTarget();
        }
        else if (ShouldRebuildCompanyMenu(e.PropertyName))
        {
            RebuildCompanyMenuUi();
        }
    }

    /// <summary>
    /// A null or empty name, meaning all properties changed, rebuilds. Otherwise only the listed
    /// names do, so a new menu label property must be added here or its text stays stale.
    /// </summary>
    private static bool ShouldRebuildCompanyMenu(string? propertyName) =>
        string.IsNullOrEmpty(propertyName) ||
        propertyName is nameof(CompanyDetailViewModel.SelectedModuleKey)
            or nameof(CompanyDetailViewModel.ReportCenterLabel)
            or nameof(CompanyDetailViewModel.YearEndFormsLabel)
            or nameof(CompanyDetailViewModel.IsWorkspaceGroupExpanded)
            or nameof(CompanyDetailViewModel.IsAccountingGroupExpanded)
            or nameof(CompanyDetailViewModel.IsComplianceGroupExpanded)
            or nameof(CompanyDetailViewModel.IsOperationsGroupExpanded)
            or nameof(CompanyDetailViewModel.GroupWorkspaceLabel)
            or nameof(CompanyDetailViewModel.ExpenseTrackerLabel)
            or nameof(CompanyDetailViewModel.UserManagementLabel)
            or nameof(CompanyDetailViewModel.GroupAccountingLabel)
            or nameof(CompanyDetailViewModel.GroupOperationsLabel)
            or nameof(CompanyDetailViewModel.PayrollCalendarLabel)
            or nameof(CompanyDetailViewModel.GroupPayrollComplianceLabel)
            or nameof(CompanyDetailViewModel.HomeLabel)
            or nameof(CompanyDetailViewModel.EmployeeLabel)
            or nameof(CompanyDetailViewModel.VendorsLabel)
            or nameof(CompanyDetailViewModel.IncomeTrackerLabel)
            or nameof(CompanyDetailViewModel.BillsLabel)
            or nameof(CompanyDetailViewModel.AskAiLabel)
            or nameof(CompanyDetailViewModel.NetIncomeDashboardLabel)
            or nameof(CompanyDetailViewModel.AccountsReceivableLabel)
            or nameof(CompanyDetailViewModel.PayrollLiabilitiesLabel)
            or nameof(CompanyDetailViewModel.EFileSetupLabel)
            or nameof(CompanyDetailViewModel.AlertsLabel)
            or nameof(CompanyDetailViewModel.ComplianceReportLabel)
            or nameof(CompanyDetailViewModel.PortalManagementLabel);

    // ────────────────────────────────────────────
    // Company menu UI build
    // ────────────────────────────────────────────
    private void RebuildCompanyMenuUi()
    {
        // Returning before Clear leaves any existing items in place when no view model is bound.
        if (_detailVm is null) return;

        // Each rebuild clears the host and re-adds every header and item in order.
        ShellMenuUiBuilder.Clear(CompanyMenuItemsHost);

        // The toggle lambda only flips the view model flag. The items appear or disappear later,
        // when that flag's change reaches ShouldRebuildCompanyMenu.
        AddGroup(_detailVm.GroupWorkspaceLabel,
            _detailVm.IsWorkspaceGroupExpanded,
            () => _detailVm.IsWorkspaceGroupExpanded = !_detailVm.IsWorkspaceGroupExpanded,
            () =>
            {
                // The last argument is the key compared with SelectedModuleKey ignoring case, so a
                // selected key of "home" highlights this item.
                AddModuleItem(_detailVm.HomeLabel, _detailVm.ShowHomeCommand, "Home");
                AddModuleItem(_detailVm.EmployeeLabel, _detailVm.ShowEmployeeCommand, "Employee");
                AddModuleItem(_detailVm.VendorsLabel, _detailVm.ShowVendorsCommand, "Vendors");
                AddModuleItem(_detailVm.ReportCenterLabel, _detailVm.ShowReportCommand, "Report");
            });

        AddGroup(_detailVm.GroupAccountingLabel,
            _detailVm.IsAccountingGroupExpanded,
            () => _detailVm.IsAccountingGroupExpanded = !_detailVm.IsAccountingGroupExpanded,
            () =>
            {
                AddModuleItem(_detailVm.IncomeTrackerLabel, _detailVm.ShowIncomeTrackerCommand, "Income");
                AddModuleItem(_detailVm.ExpenseTrackerLabel, _detailVm.ShowExpenseTrackerCommand, "Expense");
                AddModuleItem(_detailVm.BillsLabel, _detailVm.ShowBillsCommand, "Bills");
                AddModuleItem(_detailVm.NetIncomeDashboardLabel, _detailVm.ShowNetIncomeDashboardCommand, "Finance");
                AddModuleItem(_detailVm.AccountsReceivableLabel, _detailVm.ShowArDashboardCommand, "AR");
            });

        AddGroup(_detailVm.GroupPayrollComplianceLabel,
            _detailVm.IsComplianceGroupExpanded,
            () => _detailVm.IsComplianceGroupExpanded = !_detailVm.IsComplianceGroupExpanded,
            () =>
            {
                AddModuleItem(_detailVm.EFileSetupLabel, _detailVm.ShowEFileSetupCommand, "EFileSetup");
                AddModuleItem(_detailVm.PayrollCalendarLabel, _detailVm.ShowPayrollCalendarCommand, "PayrollCalendar");
                AddModuleItem(_detailVm.PayrollLiabilitiesLabel, _detailVm.ShowPayrollLiabilitiesCommand, "PayrollLiabilities");
                AddModuleItem(_detailVm.AlertsLabel, _detailVm.ShowAlertsCommand, "Alerts");
                AddModuleItem(_detailVm.ComplianceReportLabel, _detailVm.ShowComplianceReportCommand, "Compliance");
                AddModuleItem(_detailVm.YearEndFormsLabel, _detailVm.ShowYearEndFormsCommand, "YearEnd");
            });

        AddGroup(_detailVm.GroupOperationsLabel,
            _detailVm.IsOperationsGroupExpanded,
            () => _detailVm.IsOperationsGroupExpanded = !_detailVm.IsOperationsGroupExpanded,
            () =>
            {
                AddModuleItem(_detailVm.PortalManagementLabel, _detailVm.ShowPortalManagementCommand, "PortalManagement");
                AddModuleItem(_detailVm.UserManagementLabel, _detailVm.ShowUserManagementCommand, "Users");
            });

        // Always visible, no header: a single separator then AI
        ShellMenuUiBuilder.AddSeparator(CompanyMenuItemsHost);
        // The AI item is indented, unlike the module items, and is highlighted when the selected
        // key is "AskAI".
        ShellMenuUiBuilder.AddTextMenuItem(CompanyMenuItemsHost, _detailVm.AskAiLabel,
            _detailVm.OpenAskAiAssistantCommand, IsModuleSelected("AskAI"), indented: true);

        // Runs after all items are added so the fix also reaches the new labels.
        UiViewMountHelper.ApplyPlatformTextFix(CompanyMenuPanel);
        UpdateToggleMenuIcon();
    }

    private void AddGroup(string title,
                          bool isExpanded,
                          Action toggleExpanded,
                          Action addItems)
    {
        // The header is always added; a collapsed group contributes only its header.
        ShellMenuUiBuilder.AddSectionHeader(CompanyMenuItemsHost, title, isExpanded, toggleExpanded);
        if (isExpanded) addItems();
    }

    private void AddModuleItem(string text, ICommand? command, string moduleKey) =>
        ShellMenuUiBuilder.AddTextMenuItem(CompanyMenuItemsHost, text, command,
            selected: IsModuleSelected(moduleKey), indented: false);

    /// <summary>
    /// With no view model the key is null, and string.Equals(null, "Home") is false, so nothing is
    /// highlighted.
    /// </summary>
    private bool IsModuleSelected(string moduleKey) =>
        string.Equals(_detailVm?.SelectedModuleKey, moduleKey, StringComparison.OrdinalIgnoreCase);

    // ────────────────────────────────────────────
    // Menu animation
    // ────────────────────────────────────────────
    private double GetTargetMenuWidth() =>
        _detailVm?.IsCompanyMenuCollapsed == true ? 0 : MenuWidth;

    private void AnimateCompanyMenuToTarget()
    {
        var target = GetTargetMenuWidth();
        // Within 0.5 of the target it snaps instead. This still cancels any running animation,
        // re-enables the toggle and reports the width to the view model.
        if (Math.Abs(CompanyMenuPanel.WidthRequest - target) < 0.5)
        {
            ApplyMenuWidth(target, animate: false);
            return;
        }
        ApplyMenuWidth(target, animate: true);
    }

    private void ApplyMenuWidth(double width, bool animate)
    {
        // Incrementing before the abort makes callbacks from the aborted animation see a stale
        // session and return.
        _menuAnimationSession++;
        this.AbortAnimation("CompanyMenuWidth");
        UpdateMenuClip(width);

        if (!animate)
        {
            CompanyMenuPanel.WidthRequest = width;
            // Widths of 0.5 or less count as closed: the panel ignores input and the scroll view
            // is disabled and fully transparent.
            CompanyMenuPanel.InputTransparent = width <= 0.5;
            CompanyMenuScroll.IsEnabled = width > 0.5;
            CompanyMenuScroll.Opacity = width <= 0.5 ? 0 : 1;
            SetToggleEnabled(true);
            // The view model is told the width only after it has been applied.
            _detailVm?.SyncCompanyMenuVisualState(width);
            UpdateMenuClip(width);
            return;
        }

        // The toggle button ignores taps until the finished callback re-enables it.
        SetToggleEnabled(false);
        var session = _menuAnimationSession;
        // Starting from the current WidthRequest lets an interrupted animation continue from where
        // it stopped rather than from 0 or 280.
        var fromWidth = CompanyMenuPanel.WidthRequest;
        var opening = width > fromWidth;
        // CubicOut when opening, CubicIn when closing.
        var easing = opening ? Easing.CubicOut : Easing.CubicIn;

        var startOpacity = CompanyMenuScroll.Opacity;

        var animation = new Animation(v =>
        {
            // Frames from a superseded animation are ignored.
            if (session != _menuAnimationSession) return;
            CompanyMenuPanel.WidthRequest = v;
            CompanyMenuPanel.InputTransparent = v <= 0.5;
            CompanyMenuScroll.IsEnabled = v > 0.5;
            UpdateMenuClip(v);
            // Example: opening with a start opacity of 0.6, at v = 56 the value t = 0.2, so
            // opacity stays 0.6; at v = 224, t = 0.8 and opacity rises to 0.8.
            if (opening)
            {
                // Monotonic: once we pop past startOpacity the content can only fade in.
                var t = Math.Clamp(v / MenuWidth, 0, 1);
                CompanyMenuScroll.Opacity = Math.Max(startOpacity, t);
            }
            else
            {
                // While closing, opacity follows width: 0.5 at v = 140 and 0 at v = 0.
                CompanyMenuScroll.Opacity = Math.Clamp(v / MenuWidth, 0, 1);
            }
        }, fromWidth, width);

        animation.Commit(this, "CompanyMenuWidth",
            rate: AnimationRate,
            length: MenuAnimationMs,
            easing: easing,
            finished: (_, _) =>
            {
                // A stale finish is ignored; otherwise the end state is set exactly as in the
                // non-animated branch.
                if (session != _menuAnimationSession) return;
                CompanyMenuPanel.WidthRequest = width;
                CompanyMenuPanel.InputTransparent = width <= 0.5;
                CompanyMenuScroll.IsEnabled = width > 0.5;
                CompanyMenuScroll.Opacity = width <= 0.5 ? 0 : 1;
                SetToggleEnabled(true);
                UpdateMenuClip(width);
                _detailVm?.SyncCompanyMenuVisualState(width);
            });
    }

    /// <summary>
    /// InputTransparent is used rather than IsEnabled, so taps pass through instead of reaching the
    /// button.
    /// </summary>
    private void SetToggleEnabled(bool enabled) =>
        ToggleCompanyMenuButton.InputTransparent = !enabled;

    private void UpdateMenuClip(double width)
    {
        // Clipping applies only at widths between closed and fully open, that is, during an
        // animation.
        if (width <= 0.5 || Math.Abs(width - MenuWidth) < 0.5)
        {
            CompanyMenuPanel.Clip = null;
            return;
        }

        // Keep full content height during the width animation — never cut vertically.
        var h = CompanyMenuPanel.Height;
        // Height falls back from the live height, to the last recorded one, to a fixed 800.
        if (h <= 0) h = _menuPanelHeight > 0 ? _menuPanelHeight : 800;
        // The clip starts at the origin and is the animated width wide, at full panel height.
        CompanyMenuPanel.Clip = new RectangleGeometry(new Microsoft.Maui.Graphics.Rect(0, 0, width, h));
    }

    // ────────────────────────────────────────────
    // Module host (right-side page content)
    // ────────────────────────────────────────────
    private void SyncModuleHost()
    {
        // Passes null to Mount when no view model or module is current; otherwise the factory
        // builds the view for the module view model.
        UiViewMountHelper.Mount(ModuleHostGrid, _detailVm?.CurrentCompanyModuleViewModel,
            vm => CompanyModuleViewFactory.CreateView(vm));
        RefreshMacText();
    }

    private void DetachDetailVm()
    {
        // Clearing the field as well makes later calls treat the view as unbound.
        if (_detailVm is null) return;
        _detailVm.PropertyChanged -= OnDetailVmPropertyChanged;
        _detailVm = null;
    }
}
