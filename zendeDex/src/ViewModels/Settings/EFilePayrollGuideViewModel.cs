/*
 * Backs a page that shows a payroll e-file guide as HTML, loaded once at construction, with a back
 * button whose caption and destination both come from the context's back target. The caption
 * switch and GoBack must stay in step: Settings and CompanyWorkspace have their own branches, and
 * every other target goes to the company list. The copy command puts the same HTML on the
 * clipboard and reports the outcome through StatusMessage.
 */
using System.Diagnostics;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Documentation;
using System.Windows.Input;
using WpfClipboard = System.Windows.Clipboard;

namespace zendeDex.ViewModels.Settings;

public class EFilePayrollGuideViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly EFilePayrollGuideContext _context;
    private string _statusMessage = string.Empty;

    public EFilePayrollGuideViewModel(INavigationService navigation, EFilePayrollGuideContext? context = null)
    {
        _navigation = navigation;
        // With no context given, the main-menu context is used.
        _context = context ?? EFilePayrollGuideContext.ForMainMenu();

        HtmlContent = EFilePayrollGuideContentLoader.LoadHtml();
        BackButtonCaption = ResolveBackCaption(_context);

        BackCommand = new RelayCommand(GoBack);
        CopyHtmlCommand = new RelayCommand(CopyHtml);
        OpenIrsEFileOverviewCommand = new RelayCommand(OpenIrsEFileOverview);
    }

    public EFilePayrollGuideContext GuideContext => _context;

    public string HtmlContent { get; }

    public string BackButtonCaption { get; }

    public ICommand BackCommand { get; }

    public ICommand CopyHtmlCommand { get; }

    public ICommand OpenIrsEFileOverviewCommand { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Any target other than Settings and CompanyWorkspace gets the company-list caption, matching
    /// GoBack's default branch.
    /// </summary>
    private static string ResolveBackCaption(EFilePayrollGuideContext ctx) =>
        ctx.BackTarget switch
        {
            EFilePayrollGuideBackTarget.Settings => AppResources.EFilePayrollGuide_BackToSettings,
            EFilePayrollGuideBackTarget.CompanyWorkspace => AppResources.EFilePayrollGuide_BackToCompany,
            _ => AppResources.EFilePayrollGuide_BackToCompanyList,
        };

    private void GoBack()
    {
        switch (_context.BackTarget)
        {
            case EFilePayrollGuideBackTarget.Settings:
                _navigation.NavigateTo<SettingsViewModel>();
                break;
            case EFilePayrollGuideBackTarget.CompanyWorkspace:
                // A workspace context without a company id has no detail page to open, so it falls
                // back to the company list, though the caption still reads as back to the company.
                if (_context.CompanyId.HasValue)
                {
                    _navigation.NavigateTo<CompanyDetailViewModel>(_context.CompanyId.Value);
                }
                else
                {
                    _navigation.NavigateTo<CompanyListViewModel>();
                }

                break;
            default:
                _navigation.NavigateTo<CompanyListViewModel>();
                break;
        }
    }

    private void CopyHtml()
    {
        // Clipboard access can throw when another process holds it, so the message is shown rather
        // than propagated.
        try
        {
            WpfClipboard.SetText(HtmlContent);
            StatusMessage = AppResources.EFilePayrollGuide_CopyHtmlDone;
        }
        catch (System.Exception ex)
        {
            StatusMessage = string.Format(AppResources.EFilePayrollGuide_CopyHtmlFailed, ex.Message);
        }
    }

    private static void OpenIrsEFileOverview()
    {
        // UseShellExecute lets the address open in the default browser; without it, starting a URL
        // fails on .NET Core.
        Process.Start(new ProcessStartInfo
        {
            FileName = "https://www.irs.gov/tax-professionals/e-file-for-business-and-self-employed-individuals",
            UseShellExecute = true,
        });
    }
}
