using zendeDex.Models.TimeTracking;
using zendeDex.Services.TimeTracking;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

[Collection("Home")]
public class TimeTrackingTests : TempHome
{
    [Fact]
    public async Task Clocking_in_with_a_break_and_out_leaves_one_pending_entry()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();

        // The store id is given with padding to check that it is stored trimmed.
        var opened = await world.TimeTracking.ClockInAsync(world.CompanyId, employee.Id, " Store 2 ");
        // Clocking in again while a shift is open returns that same shift and keeps its first
        // store.
        Assert.Equal(opened.EntryId, (await world.TimeTracking.ClockInAsync(world.CompanyId, employee.Id, "Main")).EntryId);
        await world.TimeTracking.StartBreakAsync(world.CompanyId, employee.Id);
        await world.TimeTracking.EndBreakAsync(world.CompanyId, employee.Id);
        var closed = await world.TimeTracking.ClockOutAsync(world.CompanyId, employee.Id, "done");

        Assert.NotNull(closed!.ClockOut);
        Assert.Equal("Store 2", closed.StoreId);
        Assert.DoesNotContain("BreakStartUtc", closed.Notes);
        Assert.Null(await world.TimeTracking.GetOpenShiftAsync(world.CompanyId, employee.Id));
        Assert.Equal(TimeEntryStatus.Pending, Assert.Single(await world.TimeTracking.GetPendingApprovalsAsync(world.CompanyId)).Status);
    }

    [Fact]
    public async Task A_week_of_approved_nine_hour_days_gives_forty_regular_and_five_overtime_hours()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        // The week starts on Sunday 1 March 2026; days 1 to 5 are Monday to Friday.
        var sunday = new DateTime(2026, 3, 1);
        for (var day = 1; day <= 5; day++)
        {
            var entry = await world.TimeTracking.AddOrUpdateEntryAsync(world.CompanyId, new TimeEntry
            {
                EmployeeId = employee.Id, StoreId = "Main", ClockIn = sunday.AddDays(day).AddHours(8), ClockOut = sunday.AddDays(day).AddHours(17)
            }, "manager", "paper timecard");
            await world.TimeTracking.ApproveAsync(world.CompanyId, entry.EntryId, "manager");
        }
        // A rejected Saturday entry counts toward neither the hours nor the daily entries.
        var rejected = await world.TimeTracking.AddOrUpdateEntryAsync(world.CompanyId, new TimeEntry
        {
            EmployeeId = employee.Id, StoreId = "Main", ClockIn = sunday.AddDays(6).AddHours(8), ClockOut = sunday.AddDays(6).AddHours(12)
        }, "manager", "duplicate");
        await world.TimeTracking.RejectAsync(world.CompanyId, rejected.EntryId, "manager", "duplicate");

        var week = await new TimesheetService(world.TimeTracking).GetWeeklyTimesheet(world.CompanyId, employee.Id, sunday);

        // Five 9-hour days make 45 hours: 40 regular and 5 overtime.
        Assert.Equal((40m, 5m), (week.TotalRegularHours, week.TotalOvertimeHours));
        Assert.Equal(5, week.DailyEntries.Count);
    }

    /// <summary>
    /// Worked rows: 5 hours after 38 gives 2 regular (reaching 40) and 3 overtime. 10 hours with
    /// daily overtime gives 8 and 2. Once past 40, as with 6 after 45, every hour is overtime.
    /// </summary>
    [Theory]
    [InlineData(8, 0, false, false, 8, 0)]
    [InlineData(5, 38, false, false, 2, 3)]
    [InlineData(10, 0, true, false, 8, 2)]
    [InlineData(10, 38, true, false, 2, 8)]
    [InlineData(14, 0, false, true, 12, 2)]
    [InlineData(6, 45, false, false, 0, 6)]
    public void Overtime_counts_hours_past_forty_a_week_and_the_daily_limits(
        decimal hours, decimal weekToDate, bool daily, bool doubleTime, decimal regular, decimal overtime)
    {
        var settings = new TimeTrackingSettings { EnableDailyOvertime = daily, EnableDoubleTime = doubleTime };

        var result = new OvertimeCalculationService().Calculate(hours, weekToDate, settings);

        Assert.Equal((regular, overtime), (result.RegularHours, result.OvertimeHours));
    }
}
