using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Timeline;
using zendeDex.Services;
using zendeDex.Services.Recovery;
using zendeDex.Services.Timeline;
using zendeDex.Services.Versioning;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Backup;

/// <summary>
/// xUnit runs the tests of one collection one after another, so tests sharing "Home" never overlap.
/// </summary>
[Collection("Home")]
public class SnapshotTimelineTests : TempHome
{
    [Fact]
    public async Task A_snapshot_is_diffed_against_live_data_rolled_back_and_shown_on_the_timeline()
    {
        var factory = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(factory);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });
        var employeeId = Guid.NewGuid();
        await new EmployeeService(new CompanyDbContextFactory()).AddAsync(company.Id, new Employee { Id = employeeId, CompanyId = company.Id, FirstName = "Ana", LastName = "Souza" });
        var recoveryLog = new RecoveryLogService(factory);
        var snapshots = new SnapshotService(factory, new CompanyDbContextFactory(), new SettingsService(), recoveryLog, companies);

        // The snapshot is taken before the edit below, so the rename to "Anna" is what the diff
        // must show and the rollback must undo.
        var snapshot = await snapshots.CreateEmployeesSnapshotAsync(company.Id, "Before raise", "v1", "owner");
        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
        {
            (await db.Employees.SingleAsync()).FirstName = "Anna";
            await db.SaveChangesAsync();
        }

        var stored = await snapshots.GetDecryptedPayloadJsonAsync(snapshot);
        // The stored payload is encrypted: the last name must not appear in it as plain text,
        // while the decrypted form still holds the original first name.
        Assert.DoesNotContain("Souza", snapshot.PayloadJson);
        Assert.Contains("\"Ana\"", stored);
        // The current payload is built from live data, so it already carries the edited name.
        Assert.Contains("\"Anna\"", await snapshots.BuildCurrentPayloadJsonAsync(snapshot));

        // Employee scope with this id restores only that one record, not the whole company.
        var rollback = await new RollbackService(factory, new CompanyDbContextFactory(), new SettingsService(), companies, snapshots, recoveryLog)
            .RollbackAsync(company.Id, snapshot.SnapshotId, RollbackScope.Employee, employeeId, "owner", "desk-1");

        Assert.True(rollback.Success, rollback.Message);
        await using (var db = new CompanyDbContextFactory().CreateDbContext(company.Id))
            Assert.Equal("Ana", (await db.Employees.SingleAsync()).FirstName);

        var timeline = await new TimelineService(factory, new CompanyDbContextFactory(), snapshots).GetTimelineAsync(company.Id, new TimelineQuery());
        Assert.Contains(timeline, e => e.SnapshotId == snapshot.SnapshotId && e.EventType == TimelineEventType.Snapshot);
        // A rollback also writes a snapshot of the state just before it, listed on the timeline
        // under this title.
        Assert.Contains(timeline, e => e.Title == "Pre-Rollback Snapshot");
        // The lowercase keyword still finds "SnapshotRollbackSuccess", so the keyword filter
        // ignores case.
        var rollbacks = await new TimelineService(factory, new CompanyDbContextFactory(), snapshots).GetTimelineAsync(company.Id, new TimelineQuery { EventType = TimelineEventType.Rollback, Keyword = "success" });
        Assert.Contains(rollbacks, e => e.Title == "SnapshotRollbackSuccess");
    }

    [Fact]
    public async Task A_rollback_to_another_companys_snapshot_is_refused()
    {
        var factory = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(factory);
        var a = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "A Co", EIN = "12-3456789" });
        var b = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "B Co", EIN = "98-7654321" });
        var recoveryLog = new RecoveryLogService(factory);
        var snapshots = new SnapshotService(factory, new CompanyDbContextFactory(), new SettingsService(), recoveryLog, companies);
        // An empty label and version are accepted when creating a snapshot.
        var snapshot = await snapshots.CreateCompanySnapshotAsync(a.Id, "", "", "owner");

        // The snapshot belongs to company a but the rollback names company b, which must be
        // refused with this exact message.
        var result = await new RollbackService(factory, new CompanyDbContextFactory(), new SettingsService(), companies, snapshots, recoveryLog)
            .RollbackAsync(b.Id, snapshot.SnapshotId, RollbackScope.EntireCompany, null, "owner", "desk-1");

        Assert.False(result.Success);
        Assert.Equal("Snapshot company mismatch.", result.Message);
    }
}
