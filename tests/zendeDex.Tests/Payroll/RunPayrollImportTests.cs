using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Bootstrap;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Models.TimeTracking;
using zendeDex.Services.Payroll.SalonManagement;
using zendeDex.Services.Ui;
using zendeDex.SalonServer;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

/// <summary>Hours brought into a payroll run: from the salon-management system (its API stand-in or a JSON export) and from approved timesheets.</summary>
[Collection("Home")]
public class RunPayrollImportTests : TempHome, IDisposable
{
    private static readonly DateTime Start = PayrollWorld.PayDate.AddDays(-13); // Sat 2026-02-28

    public RunPayrollImportTests()
    {
        InlineMainThread.Use();
        UiServiceLocator.Dialog = new QuietDialog();
    }

    public new void Dispose()
    {
        UiServiceLocator.Dialog = new MauiDialogService();
        base.Dispose();
    }

    private static SalonBook Book() => new()
    {
        Technicians = { new Technician { Id = 7, Name = "ana  souza", CommissionRate = 0.4m }, new Technician { Id = 9, Name = "Bea Lima", CommissionRate = 0.5m } },
        Appointments =
        {
            new Appointment { TechnicianId = 7, Start = Start.AddDays(2).AddHours(9), End = Start.AddDays(2).AddHours(11.5), ServiceAmount = 120m, TipCash = 20m },
            new Appointment { TechnicianId = 7, Start = Start.AddDays(13).AddHours(14), End = Start.AddDays(13).AddHours(16), ServiceAmount = 80m, TipCheck = 10m },
            new Appointment { TechnicianId = 7, Start = Start.AddDays(3).AddHours(9), End = Start.AddDays(3).AddHours(12), ServiceAmount = 300m, Cancelled = true },
            new Appointment { TechnicianId = 7, Start = Start.AddDays(14).AddHours(9), End = Start.AddDays(14).AddHours(12), ServiceAmount = 300m },
            new Appointment { TechnicianId = 9, Start = Start.AddDays(4).AddHours(9), End = Start.AddDays(4).AddHours(10), ServiceAmount = 50m }
        }
    };

    [Fact]
    public Task Salon_hours_commission_and_tips_come_into_the_run_from_the_salon_system() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var appointments = Path.Combine(Home, "appointments.json");
        await File.WriteAllTextAsync(appointments, JsonSerializer.Serialize(Book(), new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        var port = Loopback.FreePort();
        await using var salon = zendeDex.SalonServer.SalonServer.Create(port, "staff-key", appointments);
        await salon.StartAsync();
        world.Company.SalonManagementBaseUrl = $"http://127.0.0.1:{port}/";
        world.Company.SalonManagementStaffApiKey = "staff-key";
        await world.Companies.UpdateAsync(world.Company);

        var vm = RunPayrollScreenTests.NewRun(world, Start, PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.PayPeriodStart == Start, () => vm.StatusMessage);
        vm.ImportSalonManagementCommand.Execute(null);
        var row = Assert.Single(vm.Employees);
        await Until(() => row.SourceImported && vm.StatusMessage.StartsWith("Salon import"), () => vm.StatusMessage);

        // 2.5 h + 2 h in the period (the cancelled and the next-period appointments do not count); 40 % of $200; the tips.
        Assert.Equal((4.5m, 80m, 20m, 10m), (row.RegularHours, row.Commission, row.TipCash, row.TipCheck));
        Assert.Equal("Salon import: 1 technician(s) matched, 1 unmatched, 1 new nail-tech link(s).", vm.StatusMessage);
        Assert.Equal(7, (await world.Employees.GetByIdAsync(world.CompanyId, employee.Id))!.SalonNailTechId);
    });

    [Theory]
    [InlineData(true, 80.0)]
    [InlineData(false, null)]
    public async Task A_saved_salon_export_file_matches_technicians_by_their_saved_id(bool commissionEnabled, double? commission)
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync("Ana S. Pereira");
        employee.SalonNailTechId = 7;
        var file = Path.Combine(Home, "salon-export.json");
        await File.WriteAllTextAsync(file, JsonSerializer.Serialize(zendeDex.SalonServer.SalonServer.Export(Book(), Start, PayrollWorld.PayDate)));
        var service = new SalonManagementPayrollImportService();
        var keys = new HashSet<string> { "tip_cash", "tip_check" };
        if (commissionEnabled)
            keys.Add("commission");

        var result = service.MatchEmployees([employee], service.ParseExportFile(await File.ReadAllTextAsync(file)), keys);

        var line = Assert.Single(result.Matched);
        Assert.Equal((employee.Id, 4.5m, (decimal?)commission, (decimal?)20m), (line.EmployeeId, line.RegularHours, line.Commission, line.TipCash));
        Assert.Equal("Bea Lima", Assert.Single(result.Unmatched).Name);
        Assert.Empty(result.NewNailTechMappings);
    }

    [Fact]
    public Task Approved_timesheet_hours_come_into_the_run() => OnMainLoop.Run(async () =>
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        for (var day = 2; day <= 6; day++)
        {
            var entry = await world.TimeTracking.AddOrUpdateEntryAsync(world.CompanyId, new TimeEntry
            {
                EmployeeId = employee.Id, StoreId = "Main", ClockIn = Start.AddDays(day).AddHours(8), ClockOut = Start.AddDays(day).AddHours(17)
            }, "manager", "paper timecard");
            await world.TimeTracking.ApproveAsync(world.CompanyId, entry.EntryId, "manager");
        }
        // Entered but never approved: left out.
        await world.TimeTracking.AddOrUpdateEntryAsync(world.CompanyId, new TimeEntry
        {
            EmployeeId = employee.Id, StoreId = "Main", ClockIn = Start.AddHours(8), ClockOut = Start.AddHours(12)
        }, "manager", "pending");

        var vm = RunPayrollScreenTests.NewRun(world, Start, PayrollWorld.PayDate, PayrollWorld.PayDate);
        await Until(() => vm.IsPayrollEmployeesReady && vm.PayPeriodStart == Start, () => vm.StatusMessage);
        vm.ImportTimesheetsCommand.Execute(null);
        var row = Assert.Single(vm.Employees);
        await Until(() => vm.StatusMessage.StartsWith("Hours imported from approved timesheets"), () => vm.StatusMessage);

        Assert.Equal((40m, 5m, true), (row.RegularHours, row.OvertimeHours, row.SourceImported));
        await Until(() => vm.BatchGross == 40m * 25m + 5m * 37.5m, () => vm.BatchGross.ToString());
    });

    [Fact]
    public async Task The_program_builds_the_run_screen_with_its_import_services_from_its_registrations()
    {
        var world = await PayrollWorld.CreateAsync();
        var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection()
            .AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();

        var vm = Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<zendeDex.ViewModels.Payroll.RunPayrollViewModel>(
            services, world.CompanyId, (ICompanyShellNavigation)new NoShell(), new zendeDex.Services.Payroll.PayrollReadinessService());

        Assert.True(vm.ImportSalonManagementCommand.CanExecute(null) || !vm.IsEditEnabled);
    }

    private sealed class NoShell : ICompanyShellNavigation
    {
        public void ShowHome() { }
        public void OpenSetupGuide() { }
        public void ShowEmployeeList() { }
        public void ShowAddEmployee(Guid? employeeId) { }
        public void ShowPayrollSchedule() { }
        public void ShowPayrollCalendar() { }
        public void ShowPayrollLiabilities() { }
        public void ShowRunPayroll() { }
        public void ShowRunPayroll(DateTime payPeriodStart, DateTime payPeriodEnd, DateTime payDate) { }
        public void ShowRunPayroll(IReadOnlyCollection<Guid> employeeIds) { }
        public void ShowRunPayroll(Employee employee) { }
        public void ShowPaycheckHistory(Guid employeeId) { }
    }

    private static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 400 && !condition(); i++)
            await Task.Delay(25);
        Assert.True(condition(), status());
    }

    private sealed class QuietDialog : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }
}
