using System.Globalization;
using zendeDex.Resources.Strings;

namespace zendeDex.Tests;

// In the "Home" collection: the culture is the program's own, so no test that changes it may run beside another.
[Collection("Home")]
public class AppResourcesTests
{
    [Fact]
    public void Properties_ResolveToNeutralText_AndUnknownCultureFallsBack()
    {
        AppResources.SetUICulture(CultureInfo.InvariantCulture);
        Assert.Equal("Back", AppResources.Common_Back);
        Assert.NotEqual(nameof(AppResources.CompanyList_Title), AppResources.CompanyList_Title);
        Assert.Contains("{0}", AppResources.BackupRestore_StatusCloudFailedFormat);
        var neutral = AppResources.Common_Save;

        AppResources.SetUICulture(CultureInfo.GetCultureInfo("fr-FR"));
        Assert.Equal(neutral, AppResources.Common_Save);
        Assert.Equal("Back", AppResources.Common_Back);
        AppResources.SetUICulture(CultureInfo.InvariantCulture);
    }
}
