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

        // The surrounding spaces are trimmed from the email before it is stored.
        var tempPassword = await portal.InviteEmployeeAsync(companyId, employee.Id, " ana@example.com ");

        var user = Assert.Single(await portal.GetPortalUsersAsync(companyId));
        Assert.Equal(("ana@example.com", "Employee", employee.Id, PortalInviteStatus.Pending), (user.Email, user.Role, user.LinkedEmployeeId, user.InviteStatus));
        // Portal logins live in their own database file, not in the company database.
        Assert.True(File.Exists(PortalPathHelper.GetPortalDatabaseFilePath()));
        // Only a hash is stored; the password that was returned must verify against it.
        Assert.Equal(PasswordVerificationResult.Success, VerifyStoredPassword(user.UserId, tempPassword));
        // Portal users are listed per company, so another company sees none.
        Assert.Empty(await portal.GetPortalUsersAsync(Guid.NewGuid()));

        var newPassword = await portal.ResetPasswordAsync(companyId, user.UserId);
        // Resetting replaces the hash, so the old temporary password stops working.
        Assert.Equal(PasswordVerificationResult.Failed, VerifyStoredPassword(user.UserId, tempPassword));
        Assert.Equal(PasswordVerificationResult.Success, VerifyStoredPassword(user.UserId, newPassword));

        await portal.DisableAccessAsync(companyId, user.UserId);
        Assert.True(Assert.Single(await portal.GetPortalUsersAsync(companyId)).IsDisabled);
        // Disabling the login also updates the employee's PortalInviteStatus in the company
        // database.
        Assert.Equal(PortalInviteStatus.Disabled, (await new EmployeeService(companyDbs).GetByIdAsync(companyId, employee.Id))!.PortalInviteStatus);
        // A reset requested under another company's id is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => portal.ResetPasswordAsync(Guid.NewGuid(), user.UserId));
    }

    [Fact]
    public async Task Another_company_inviting_the_same_email_leaves_the_first_company_s_portal_login_alone()
    {
        var companyDbs = new CompanyDbContextFactory();
        var portal = new PortalManagementService(companyDbs);
        var (first, second) = (Guid.NewGuid(), Guid.NewGuid());
        var ana = new Employee { Id = Guid.NewGuid(), CompanyId = first, FullName = "Ana Souza" };
        var other = new Employee { Id = Guid.NewGuid(), CompanyId = second, FullName = "Ana S." };
        await new EmployeeService(companyDbs).AddAsync(first, ana);
        await new EmployeeService(companyDbs).AddAsync(second, other);
        var tempPassword = await portal.InviteEmployeeAsync(first, ana.Id, "ana@example.com");

        // Emails are compared ignoring case across companies. The second invite throws and neither
        // relinks nor resets the first login.
        await Assert.ThrowsAsync<InvalidOperationException>(() => portal.InviteEmployeeAsync(second, other.Id, "ANA@example.com"));

        var user = Assert.Single(await portal.GetPortalUsersAsync(first));
        Assert.Equal(ana.Id, user.LinkedEmployeeId);
        Assert.Equal(PasswordVerificationResult.Success, VerifyStoredPassword(user.UserId, tempPassword));
        Assert.Empty(await portal.GetPortalUsersAsync(second));
    }

    private static PasswordVerificationResult VerifyStoredPassword(string userId, string password)
    {
        // With pooling off, disposing the connection releases the file, so TempHome can delete the
        // folder afterwards.
        using var conn = new SqliteConnection("Data Source=" + PortalPathHelper.GetPortalDatabaseFilePath() + ";Pooling=False");
        conn.Open();
        var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT PasswordHash FROM PortalUsers WHERE Id = $id";
        cmd.Parameters.AddWithValue("$id", userId);
        var hash = (string)cmd.ExecuteScalar()!;
        // The hash is checked with ASP.NET Core Identity's default hasher, the same format the
        // portal writes.
        return new PasswordHasher<IdentityUser>().VerifyHashedPassword(new IdentityUser(), hash, password);
    }
}
