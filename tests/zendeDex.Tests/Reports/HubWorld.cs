using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using zendeDex.Bootstrap;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Reports;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Reports;

/// <summary>
/// The program's services and a window, a company opened on its "Report" menu key: the reports hub
/// as the workspace builds it. Modules the hub opens as dialogs land on the window's modal stack.
/// Disposing closes the window and drops the record locks, so tests after it run without them again.
/// </summary>
internal sealed class HubWorld : IDisposable
{
    static HubWorld()
    {
        InlineMainThread.Use();
        // The PDF fonts are set up as the app's start does.
        zendeDex.Services.Reports.PdfSharpFontBootstrapper.EnsureConfigured();
        // A desktop opens an exported file with its default application; here that opener does nothing.
        var bin = Path.Combine(Path.GetTempPath(), "zendeDex-tests-opener");
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\nexit 0\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>Gives the main thread and the file opener set up above to tests that use no hub.</summary>
    public static void UseDesktop()
    {
    }

    private HubWorld(ServiceProvider services, Window window, zendeDex.Models.Company company, ReportsHomeViewModel hub) =>
        (Services, Window, Company, Hub) = (services, window, company, hub);

    public ServiceProvider Services { get; }
    public Window Window { get; }
    public zendeDex.Models.Company Company { get; }
    public ReportsHomeViewModel Hub { get; }

    public static async Task<HubWorld> OpenAsync()
    {
        var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        AppServiceStaticsBootstrap.Wire(services);
        // A fresh app whose only window is this one, where the hub's dialogs open.
        Application.Current = new App(services);
        var window = (Window)((Microsoft.Maui.IApplication)Application.Current).CreateWindow(null);
        var companies = services.GetRequiredService<ICompanyService>();
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789", DefaultStore = "Main" });
        var workspace = new CompanyDetailViewModel(services, new RecordingNavigation(), companies,
            services.GetRequiredService<OnboardingStateService>(),
            new CompanyComplianceNavigationTarget { CompanyId = company.Id, StartModuleKey = "Report" });
        await Until(() => workspace.CurrentCompanyModuleViewModel is ReportsHomeViewModel, () => "the reports hub did not open");
        return new HubWorld(services, window, company, (ReportsHomeViewModel)workspace.CurrentCompanyModuleViewModel!);
    }

    public void Dispose()
    {
        ((Microsoft.Maui.IWindow)Window).Destroying();
        // The record locks Wire set keep their log in this test's HOME, which goes away with the test.
        App.LockService = null;
    }

    /// <summary>The view model of the dialog the last command pushed.</summary>
    public async Task<T> DialogAsync<T>()
    {
        await Until(() => Window.Navigation.ModalStack.LastOrDefault() is NavigationPage { CurrentPage: ContentPage { Content.BindingContext: T } },
            () => "no " + typeof(T).Name + " dialog");
        return (T)((ContentPage)((NavigationPage)Window.Navigation.ModalStack[^1]).CurrentPage).Content.BindingContext;
    }

    /// <summary>Opens the report center in the hub's slot and generates the card over the last 90 days; returns what opened in the slot.</summary>
    public async Task<T> GenerateCardAsync<T>(string key)
    {
        Hub.ShowReportCenterCommand.Execute(null);
        await Until(() => Hub.CurrentReport is ReportCenterViewModel { Cards.Count: 44 }, () => "the report center did not load");
        var center = (ReportCenterViewModel)Hub.CurrentReport!;
        var card = center.Cards.Single(c => c.Definition.Key == key);
        card.StartDate = DateTime.Today.AddDays(-90);
        card.GenerateReportCommand.Execute(null);
        await Until(() => Hub.CurrentReport is T, () => center.StatusMessage);
        return (T)Hub.CurrentReport!;
    }

    /// <summary>Runs a detail screen's CSV, Excel and PDF export buttons; returns the three files, each checked to hold data.</summary>
    public static async Task<string[]> ExportAllAsync(object detail)
    {
        string Status() => (string)detail.GetType().GetProperty("StatusMessage")!.GetValue(detail)!;
        var paths = new List<string>();
        foreach (var label in new[] { "CSV", "Excel", "PDF" })
        {
            var command = label == "PDF" ? "ExportPdfCommand" : "Export" + (label == "CSV" ? "Csv" : "Excel") + "Command";
            ((System.Windows.Input.ICommand)detail.GetType().GetProperty(command)!.GetValue(detail)!).Execute(null);
            await Until(() => Status().StartsWith(label + " exported: "), Status);
            paths.Add(Status()[(label.Length + " exported: ".Length)..]);
            Assert.True(new FileInfo(paths[^1]).Length > 0, paths[^1]);
        }

        Assert.StartsWith("%PDF", File.ReadAllText(paths[2]));
        return paths.ToArray();
    }

    /// <summary>Pat Lee paid 1,000.00 gross in an approved run; returns the run's id.</summary>
    public async Task<Guid> PostApprovedRunAsync(DateTime payDate)
    {
        var batchId = Guid.NewGuid();
        await using var db = new CompanyDbContextFactory().CreateDbContext(Company.Id);
        var employee = new Employee { Id = Guid.NewGuid(), CompanyId = Company.Id, FirstName = "Pat", LastName = "Lee", FullName = "Pat Lee", Department = "Styling", HireDate = payDate.AddYears(-1) };
        db.Employees.Add(employee);
        db.Paychecks.Add(new Paycheck
        {
            Id = Guid.NewGuid(), EmployeeId = employee.Id, PayrollBatchId = batchId, PayDate = payDate, PeriodStart = payDate.AddDays(-13), PeriodEnd = payDate,
            HoursWorked = 80m, GrossPay = 1000m, FederalWithholding = 100m, StateWithholding = 40m, SocialSecurityTax = 62m, MedicareTax = 14.5m, NetPay = 783.5m
        });
        db.PayrollBatches.Add(new PayrollBatch
        {
            BatchId = batchId, CompanyId = Company.Id, PayDate = payDate, PayPeriodStart = payDate.AddDays(-13), PayPeriodEnd = payDate,
            Status = PayrollBatchStatus.Approved, CreatedAt = DateTime.UtcNow
        });
        await db.SaveChangesAsync();
        return batchId;
    }
}
