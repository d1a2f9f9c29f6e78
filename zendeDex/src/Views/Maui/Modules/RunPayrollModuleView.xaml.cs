/*
 * Keeps the payroll screen's toggle buttons and status badges styled to match a
 * RunPayrollViewModel taken from the binding context. Styles are reapplied when the view loads,
 * when the binding context changes, and when the view model reports a change to one of seven
 * listed properties. Before a new view model is attached, the handler is removed from the old one.
 * The view-change click finds the hosting page, shows an action sheet, and runs the quarterly
 * change command with "employee" or "all".
 */
using zendeDex.Resources.Strings;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollModuleView : Ui.MacSafeContentView
{
    /// <summary>
    /// The view model currently subscribed to, kept so its PropertyChanged handler can be removed
    /// when the binding context changes.
    /// </summary>
    private RunPayrollViewModel? _viewModel;

    public RunPayrollModuleView()
    {
        InitializeComponent();

        // Subscribe to visual state updates
        Loaded += OnLoaded;
        BindingContextChanged += OnBindingContextChanged;
    }

    private void OnLoaded(object? sender, EventArgs e)
    {
        UpdateToggleButtonStyles();
    }

    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        // Removing the handler first stops a replaced view model from still restyling this view.
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // If the binding context is any other type, this is null, and restyling stops until a
        // RunPayrollViewModel is bound again.
        _viewModel = BindingContext as RunPayrollViewModel;

        if (_viewModel != null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        UpdateToggleButtonStyles();
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these seven properties affect any colour set below, so other changes are ignored.
        if (e.PropertyName is nameof(RunPayrollViewModel.IsListEntryMode)
            or nameof(RunPayrollViewModel.IsCardEntryMode)
            or nameof(RunPayrollViewModel.IsBatchReviewed)
            or nameof(RunPayrollViewModel.IsBatchApproved)
            or nameof(RunPayrollViewModel.IsSimpleMode)
            or nameof(RunPayrollViewModel.IsAdvancedMode)
            or nameof(RunPayrollViewModel.IsPeriodLocked))
        {
            UpdateToggleButtonStyles();
        }
    }

    private void UpdateToggleButtonStyles()
    {
        // With no view model bound, the controls keep whatever colours they already have.
        if (_viewModel == null)
        {
            return;
        }

        var primary = Color.FromArgb("#2D6A4F");
        var primaryText = Colors.White;
        var transparent = Colors.Transparent;

        // Application.Current must be set and its resources must hold a Color under "Primary", or
        // this cast throws.
        var resourcesPrimary = (Color)Application.Current!.Resources["Primary"];

        if (ListModeButton != null && CardModeButton != null)
        {
            // Each button follows its own flag, so if both flags were true, both would show as
            // selected.
            ListModeButton.BackgroundColor = _viewModel.IsListEntryMode ? primary : transparent;
            ListModeButton.TextColor = _viewModel.IsListEntryMode ? primaryText : resourcesPrimary;

            CardModeButton.BackgroundColor = _viewModel.IsCardEntryMode ? primary : transparent;
            CardModeButton.TextColor = _viewModel.IsCardEntryMode ? primaryText : resourcesPrimary;
        }

        if (SimpleModeButton != null && AdvancedModeButton != null)
        {
            SimpleModeButton.BackgroundColor = _viewModel.IsSimpleMode ? primary : transparent;
            SimpleModeButton.TextColor = _viewModel.IsSimpleMode ? primaryText : resourcesPrimary;

            AdvancedModeButton.BackgroundColor = _viewModel.IsAdvancedMode ? primary : transparent;
            AdvancedModeButton.TextColor = _viewModel.IsAdvancedMode ? primaryText : resourcesPrimary;
        }

        if (ReviewedBadge != null)
        {
            ReviewedBadge.BackgroundColor = _viewModel.IsBatchReviewed
                ? Color.FromArgb("#E8F5E9")
                : Color.FromArgb("#FDECEC");
        }

        if (ApprovedBadge != null)
        {
            ApprovedBadge.BackgroundColor = _viewModel.IsBatchApproved
                ? Color.FromArgb("#E8F5E9")
                : Color.FromArgb("#FDECEC");
        }

        if (PeriodLockBadge != null)
        {
            // This badge takes the two colours in the opposite order from the reviewed and
            // approved badges.
            PeriodLockBadge.BackgroundColor = _viewModel.IsPeriodLocked
                ? Color.FromArgb("#FDECEC")
                : Color.FromArgb("#E8F5E9");
        }
    }

    private async void OnViewChangeClicked(object? sender, EventArgs e)
    {
        // Being async void, this runs as a fire-and-forget event handler and simply returns when
        // it cannot act.
        if (BindingContext is not RunPayrollViewModel vm)
        {
            return;
        }

        var page = ResolveHostPage();
        if (page is null)
        {
            return;
        }

        var selection = await page.DisplayActionSheet(
            AppResources.RunPayroll_ViewChange,
            "Cancel",
            null,
            AppResources.RunPayroll_ViewChangeThisEmployee,
            AppResources.RunPayroll_ViewChangeAllEmployees);

        // Cancel or a dismissed sheet gives a value matching neither option, so no command runs.
        if (selection == AppResources.RunPayroll_ViewChangeThisEmployee)
        {
            vm.OpenQuarterlyChangeWindowCommand.Execute("employee");
        }
        else if (selection == AppResources.RunPayroll_ViewChangeAllEmployees)
        {
            vm.OpenQuarterlyChangeWindowCommand.Execute("all");
        }
    }

    /// <summary>
    /// Walks up the parent chain to the nearest Page; if none is found, it falls back to the first
    /// window's page, or null when there is no window.
    /// </summary>
    private Page? ResolveHostPage()
    {
        Element? current = this;
        while (current is not null)
        {
            if (current is Page page)
            {
                return page;
            }

            current = current.Parent;
        }

        return Application.Current?.Windows.FirstOrDefault()?.Page;
    }
}
