using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services.Compliance;
using zendeDex.ViewModels.Dashboard;

namespace zendeDex.ViewModels;

/// <summary>
/// Home module of a company workspace: the two large actions (company card, setup guide) and the
/// company's compliance widget, whose full report opens the compliance module.
/// </summary>
public class CompanyHomeViewModel : ViewModelBase
{
    public CompanyHomeViewModel(
        Company company,
        IComplianceScoringService scoringService,
        Action openCompanyCard,
        Action openSetupGuide,
        Action openFullComplianceReport)
    {
        Company = company;
        ComplianceWidget = new ComplianceWidgetViewModel(company.Id, scoringService, openFullComplianceReport);
        OpenCompanyCardCommand = new RelayCommand(openCompanyCard);
        OpenSetupGuideCommand = new RelayCommand(openSetupGuide);
    }

    public Company Company { get; }

    public ComplianceWidgetViewModel ComplianceWidget { get; }

    public ICommand OpenCompanyCardCommand { get; }

    public ICommand OpenSetupGuideCommand { get; }
}
