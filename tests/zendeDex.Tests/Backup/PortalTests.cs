using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Recovery;
using zendeDex.Services.Sync;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Backup;

/// <summary>Cloud copies and record locks through the portal stand-in in stubs/, started on a free local port.</summary>
[Collection("Home")]
public class PortalTests : TempHome
{
    internal static async Task<(Microsoft.AspNetCore.Builder.WebApplication Server, string Url)> StartPortalAsync(string dataFolder)
    {
        var port = Loopback.FreePort();
        var server = zendeDex.PortalServer.PortalServer.Create(port, "portal-key", dataFolder);
        await server.StartAsync();
        return (server, $"http://127.0.0.1:{port}");
    }

    internal static async Task ConfigureCloudAsync(string url, string apiKey)
    {
        var settings = new SettingsService();
        var s = await settings.LoadAsync();
        s.OptInCloudBackupEnabled = true;
        s.OptInCloudBackup = true;
        s.PortalBackupApiBaseUrl = url;
        s.PortalBackupApiKey = apiKey;
        s.PortalBackupUsername = "owner@acme.test";
        s.PortalBackupStoreId = "HQ-1";
        s.PortalBackupUserPasscode = "123";
        await settings.SaveAsync(s);
    }

    [Fact]
    public async Task A_backup_uploaded_to_the_cloud_is_listed_downloaded_and_restored()
    {
        var (server, url) = await StartPortalAsync(Path.Combine(Home, "portal"));
        await using var _ = server;
        await ConfigureCloudAsync(url, "portal-key");
        var factory = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(factory);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });

        var created = await new LocalBackupService(factory, companies).CreateBackupAsync(new BackupCreateOptions
        {
            CompanyId = company.Id, Passcode = "4321", IncludeCompanyDatabase = true, RetentionCount = 5, CompanyCloudRetentionCount = 3, UploadToCloud = true
        });
        Assert.True(created.Success, created.CloudMessage);
        Assert.True(created.CloudUploaded, created.CloudMessage);

        var cloud = new CloudBackupService(new SettingsService());
        var listed = Assert.Single(await cloud.ListAsync(company.Id));
        Assert.Equal("Acme Nails", listed.CompanyName);
        Assert.Single(await cloud.ListByStoreAsync("HQ-1"));
        var downloaded = await cloud.DownloadAsync(company.Id, listed.BackupId, Path.Combine(Home, "dl"));
        Assert.Equal(await File.ReadAllBytesAsync(created.BackupFilePath), await File.ReadAllBytesAsync(downloaded));

        var restored = await new RestoreService(companies).RestoreAsync(new BackupRestoreRequest { BackupFilePath = downloaded, CompanyPasscode = "4321" });
        Assert.True(restored.Success, restored.Message);
    }

    [Fact]
    public async Task An_upload_with_the_wrong_api_key_is_refused_and_the_local_backup_stays()
    {
        var (server, url) = await StartPortalAsync(Path.Combine(Home, "portal"));
        await using var _ = server;
        await ConfigureCloudAsync(url, "wrong-key");
        var factory = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(factory);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Nails", EIN = "12-3456789" });

        var created = await new LocalBackupService(factory, companies).CreateBackupAsync(new BackupCreateOptions
        {
            CompanyId = company.Id, Passcode = "4321", IncludeCompanyDatabase = true, UploadToCloud = true
        });

        Assert.True(created.Success);
        Assert.True(created.CloudAttempted);
        Assert.False(created.CloudUploaded);
        Assert.Contains("401", created.CloudMessage);
        Assert.True(File.Exists(created.BackupFilePath));
    }

    [Fact]
    public async Task A_record_held_on_another_device_is_refused_until_its_release_reaches_the_lock_hub()
    {
        var (server, url) = await StartPortalAsync(Path.Combine(Home, "portal"));
        await using var _ = server;
        await ConfigureCloudAsync(url, "portal-key");
        var companyId = Guid.NewGuid();
        using var other = new HttpClient { BaseAddress = new Uri(url) };
        other.DefaultRequestHeaders.Add("X-Backup-Api-Key", "portal-key");
        var held = await (await other.PostAsJsonAsync("/api/lock/acquire", new { companyId, entityName = "Employee", entityId = "E1", lockedByUserId = "clerk", lockedByDeviceId = "tablet", lockType = 0, durationSeconds = 300 }))
            .Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        var locks = new LockService(new SettingsService(), new RecoveryLogService(TestDatabases.CreateAppFactory()));

        var refused = await locks.AcquireLockAsync(companyId, "Employee", "E1");
        Assert.False(refused.Granted);
        Assert.Contains("clerk", refused.Message);

        var released = new TaskCompletionSource<string>();
        locks.LockChanged += (_, e) => released.TrySetResult(e.EventType);
        await other.PostAsJsonAsync("/api/lock/release", new { companyId, lockId = held.GetProperty("lock").GetProperty("lockId").GetGuid(), lockedByUserId = "clerk", lockedByDeviceId = "tablet" });
        Assert.Equal("released", await released.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        var granted = await locks.AcquireLockAsync(companyId, "Employee", "E1");
        Assert.True(granted.Granted);
        Assert.False(granted.IsOfflineMode);
        Assert.True(locks.CanEdit(companyId, "Employee", "E1"));
        Assert.Equal(granted.Lock!.LockId, (await locks.GetStatusAsync(companyId, "Employee", "E1"))!.LockId);
    }

    [Fact]
    public async Task A_lock_server_unreachable_at_the_first_acquire_is_used_once_it_answers()
    {
        var port = Loopback.FreePort();
        await ConfigureCloudAsync($"http://127.0.0.1:{port}", "portal-key");
        var locks = new LockService(new SettingsService(), new RecoveryLogService(TestDatabases.CreateAppFactory()));
        var companyId = Guid.NewGuid();
        Assert.True((await locks.AcquireLockAsync(companyId, "Employee", "E1")).IsOfflineMode);

        await using var server = zendeDex.PortalServer.PortalServer.Create(port, "portal-key", Path.Combine(Home, "portal"));
        await server.StartAsync();
        var granted = await locks.AcquireLockAsync(companyId, "Employee", "E2");

        Assert.True(granted.Granted);
        Assert.False(granted.IsOfflineMode);
    }

    [Fact]
    public async Task A_lock_hub_that_cannot_be_set_up_leaves_the_lock_to_the_server_and_a_cancelled_acquire_grants_nothing()
    {
        var port = Loopback.FreePort();
        await ConfigureCloudAsync($"http://127.0.0.1:{port}", "portal-key");
        await using var server = zendeDex.PortalServer.PortalServer.Create(port, "portal-key", Path.Combine(Home, "portal"));
        var hang = false;
        server.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/lockHub"))
                context.Response.StatusCode = 503;
            else if (hang)
                await Task.Delay(Timeout.Infinite, context.RequestAborted);
            else
                await next();
        });
        await server.StartAsync();
        var locks = new LockService(new SettingsService(), new RecoveryLogService(TestDatabases.CreateAppFactory()));
        var companyId = Guid.NewGuid();

        var granted = await locks.AcquireLockAsync(companyId, "Employee", "E1");
        Assert.True(granted.Granted);
        Assert.False(granted.IsOfflineMode);

        hang = true;
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => locks.AcquireLockAsync(companyId, "Employee", "E2", cancellationToken: cancel.Token));
        Assert.False(locks.CanEdit(companyId, "Employee", "E2"));
    }
}
