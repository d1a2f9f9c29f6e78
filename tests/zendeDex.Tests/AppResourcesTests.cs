using System.Globalization;
using zendeDex.Resources.Strings;

namespace zendeDex.Tests;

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

        AppResources.SetUICulture(CultureInfo.GetCultureInfo("vi-VN"));
        Assert.Equal(neutral, AppResources.Common_Save);
        Assert.Equal("Back", AppResources.Common_Back);
        AppResources.SetUICulture(CultureInfo.InvariantCulture);
    }
}
