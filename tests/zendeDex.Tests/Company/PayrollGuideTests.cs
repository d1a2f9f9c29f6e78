using zendeDex.Services.Documentation;

namespace zendeDex.Tests.Company;

/// <summary>
/// Shares the "Home" collection with the classes that change HOME, so it never runs while one of
/// them does.
/// </summary>
[Collection("Home")]
public class PayrollGuideTests
{
    [Fact]
    public void The_payroll_guide_loads_from_the_documentation_folder_beside_the_program()
    {
        // Reads from disk beside the program, so the test build must copy the documentation folder
        // to its output.
        var html = EFilePayrollGuideContentLoader.LoadHtml();

        Assert.Contains("<h1>E-file payroll guide</h1>", html);
        // The loader returns a fallback page instead of throwing, so the test also checks that the
        // fallback text is absent.
        Assert.DoesNotContain("Guide could not be loaded", html);
    }
}
