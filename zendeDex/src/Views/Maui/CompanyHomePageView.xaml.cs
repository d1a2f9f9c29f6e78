using zendeDex.ViewModels;
using zendeDex.Ui;
using Microsoft.Extensions.DependencyInjection;

namespace zendeDex.Views.Maui;

/// <summary>
/// Trang chủ công ty — 2 nút nghiệp vụ lớn (Mở thẻ công ty, Hướng dẫn thao tác).
/// </summary>
public partial class CompanyHomePageView : MacSafeContentView
{
    private CompanyHomeViewModel? _homeVm;

    public CompanyHomePageView()
    {
        InitializeComponent();
        // Re-mount on handler attach too, since a binding context set before the view had a
        // platform handler would leave the compliance panel unmounted.
        HandlerChanged += (_, _) =>
        {
            if (Handler is not null)
            {
                SyncComplianceHost();
            }
        };
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // A non-CompanyHomeViewModel context yields null, so the host grid is mounted with no
        // widget.
        _homeVm = BindingContext as CompanyHomeViewModel;
        SyncComplianceHost();
    }

    private void SyncComplianceHost()
    {
        // Runs on both handler and context changes, so the panel follows the current company's
        // widget.
        UiViewMountHelper.Mount(ComplianceHostGrid, _homeVm?.ComplianceWidget, CompanyModuleViewFactory.CreateView);
        RefreshMacText();
    }
}
