using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Portal;
using zendeDex.Services;
using zendeDex.Services.Portal;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class PortalAccessTests : TempHome
{
    [Fact]
    public async Task Inviting_an_employee_creates_a_portal_login_that_reset_and_disable_update()
    {
        var companyId = Guid.NewGuid();
        var companyDbs = new CompanyDbContextFactory();
        var employee = new Employee { Id = Guid.NewGuid(), CompanyId = companyId, FullName = "Ana Souza" };
        await new EmployeeService(companyDbs).AddAsync(companyId, employee);
        var portal = new PortalManagementService(companyDbs);

        var tempPassword = await portal.InviteEmployeeAsync(companyId, employee.Id, " ana@example.com ");

        var user = Assert.Single(await portal.GetPortalUsersAsync(companyId));
        Assert.Equal(("ana@example.com", "Employee", employee.Id, PortalInviteStatus.Pending), (user.Email, user.Role, user.LinkedEmployeeId, user.InviteStatus));
        Assert.True(File.Exists(PortalPathHelper.GetPortalDatabaseFilePath()));
        Assert.Equal(PasswordVerificationResult.Success, VerifyStoredPassword(user.UserId, tempPassword));
        Assert.Empty(await portal.GetPortalUsersAsync(Guid.NewGuid()));

        var newPassword = await portal.ResetPasswordAsync(companyId, user.UserId);
        Assert.Equal(PasswordVerificationResult.Failed, VerifyStoredPassword(user.UserId, tempPassword));
        Assert.Equal(PasswordVerificationResult.Success, VerifyStoredPassword(user.UserId, newPassword));

        await portal.DisableAccessAsync(companyId, user.UserId);
        Assert.True(Assert.Single(await portal.GetPortalUsersAsync(companyId)).IsDisabled);
        Assert.Equal(PortalInviteStatus.Disabled, (await new EmployeeService(companyDbs).GetByIdAsync(companyId, employee.Id))!.PortalInviteStatus);
        await Assert.ThrowsAsync<InvalidOperationException>(() => portal.ResetPasswordAsync(Guid.NewGuid(), user.UserId));
    }

    private static PasswordVerificationResult VerifyStoredPassword(string userId, string password)
    {
        using var conn = new SqliteConnection("Data Source=" + PortalPathHelper.GetPortalDatabaseFilePath() + ";Pooling=False");
        conn.Open();
        var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT PasswordHash FROM PortalUsers WHERE Id = $id";
        cmd.Parameters.AddWithValue("$id", userId);
        var hash = (string)cmd.ExecuteScalar()!;
        return new PasswordHasher<IdentityUser>().VerifyHashedPassword(new IdentityUser(), hash, password);
    }
}
