/*
 * Keeps a report preview area in step with the bound view model's current report, and offers a
 * "More" action sheet that runs one of the view model's commands. When the binding context
 * changes, the property-changed handler moves from the old view model to the new one. Loading the
 * view, a new binding context, or a change to CurrentReport or HasOpenReport each remounts the
 * preview.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using zendeDex.ViewModels.Reports;
using Microsoft.Maui.Controls.Shapes;

namespace zendeDex.Views.Maui.Modules;

public partial class ReportsHomeModuleView : MacSafeContentView
{
    private ReportsHomeViewModel? _vm;

    public ReportsHomeModuleView()
    {
        InitializeComponent();
        Loaded += (_, _) => SyncPreview();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Detach from the previous view model first, so it can no longer trigger remounts on this
        // view.
        if (_vm is not null)
            _vm.PropertyChanged -= OnViewModelPropertyChanged;

        // Any context that is not a ReportsHomeViewModel leaves this null, and the preview is then
        // mounted with a null report.
        _vm = BindingContext as ReportsHomeViewModel;
        if (_vm is not null)
            _vm.PropertyChanged += OnViewModelPropertyChanged;

        SyncPreview();
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is "CurrentReport" or "HasOpenReport")
            SyncPreview();
    }

    private void SyncPreview()
    {
        // The task is discarded, so the caller does not wait for the mount.
        _ = SyncPreviewAsync();
    }

    private async Task SyncPreviewAsync()
    {
        // Yielding lets the current event or handler finish before the preview is mounted.
        await Task.Yield();
        UiViewMountHelper.Mount(ReportPreviewHost, _vm?.CurrentReport, ReportEmbedViewFactory.CreateView);
    }

    private async void OnStateMoreClicked(object? sender, EventArgs e)
    {
        if (_vm is null)
            return;

        var page = ResolveHostPage();
        if (page is null)
            return;

        var choice = await page.DisplayActionSheet(
            AppResources.ReportsHome_More,
            "Cancel",
            null,
            AppResources.ReportsHome_Nc5,
            AppResources.ReportsHome_Nc3,
            AppResources.ReportsHome_Submissions,
            AppResources.ReportsHome_SubmitStateFiling,
            AppResources.ReportsHome_FilingHistory).ConfigureAwait(true);

        // The choice is matched by label text, so a Cancel or dismissed sheet matches no branch
        // and nothing runs.
        if (choice == AppResources.ReportsHome_Nc5)
            _vm.ShowNc5Command.Execute(null);
        else if (choice == AppResources.ReportsHome_Nc3)
            _vm.ShowNc3Command.Execute(null);
        else if (choice == AppResources.ReportsHome_Submissions)
            _vm.ShowSubmissionHistoryCommand.Execute(null);
        else if (choice == AppResources.ReportsHome_SubmitStateFiling)
            _vm.OpenSubmitStateFilingWindowCommand.Execute(null);
        else if (choice == AppResources.ReportsHome_FilingHistory)
            _vm.OpenStateFilingHistoryWindowCommand.Execute(null);
    }

    private Page? ResolveHostPage()
    {
        // Walks up the parent chain to the nearest Page, falling back to the first window's page
        // when no ancestor is a Page.
        for (Element? element = this; element != null; element = element.Parent)
        {
            if (element is Page page)
                return page;
        }

        return Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
    }
}
