using zendeDex.Models.Security;
using zendeDex.Services.Security;

namespace zendeDex.Tests.Company;

public class AccessRoleTests
{
    /// <summary>
    /// Names are trimmed and matched without regard to case, short and long forms both resolve, and
    /// unknown names or null give Unknown.
    /// </summary>
    [Theory]
    [InlineData("Administrator", AppUserRole.Admin)]
    [InlineData(" admin ", AppUserRole.Admin)]
    [InlineData("Accountant", AppUserRole.Accountant)]
    [InlineData("Boss", AppUserRole.Unknown)]
    [InlineData(null, AppUserRole.Unknown)]
    public void Stored_role_names_resolve_to_roles(string? stored, AppUserRole expected)
        => Assert.Equal(expected, new AppAuthorizationService().ResolveRole(stored));
}
