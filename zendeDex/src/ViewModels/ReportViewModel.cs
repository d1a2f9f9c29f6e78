/*
 * Holds the company a report view works with. The company is set once at construction and exposed
 * read-only, and the class adds no other state or behavior.
 */
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Security;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Backup;
using zendeDex.ViewModels.Recovery;
using zendeDex.ViewModels.Versioning;
using zendeDex.ViewModels.Timeline;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels;

public class ReportViewModel : ViewModelBase
{
    public ReportViewModel(Company company)
    {
        Company = company;
    }

    public Company Company { get; }
}
