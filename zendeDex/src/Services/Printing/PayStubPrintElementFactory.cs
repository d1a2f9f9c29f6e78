using zendeDex.Models;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Printing;

/// <summary>
/// Pay stub print surfaces for a set of paychecks, each with the employee's year to date through
/// its pay date: one document per stub, or pages of three stubs.
/// </summary>
public static class PayStubPrintElementFactory
{
    public static async Task<PdfTextDocumentSpec?> CreateSingleElementAsync(
        Paycheck paycheck,
        Employee employee,
        Company company,
        IYtdCalculator ytdCalculator,
        PayStubDisplayOptions options)
    {
        var model = await BuildModelAsync(paycheck, employee, company, ytdCalculator).ConfigureAwait(false);
        return PayStubDocumentBuilder.CreateDocument(model, company, options);
    }

    /// <summary>An employee missing from the lookup still gets a stub, under the name <paramref name="resolveEmployeeName"/> gives.</summary>
    public static async Task<List<object>> BuildPrintElementsAsync(
        IReadOnlyList<Paycheck> paychecks,
        Company company,
        IReadOnlyDictionary<Guid, Employee> employeesById,
        IYtdCalculator ytdCalculator,
        PayStubDisplayOptions options,
        bool threePerPage,
        Func<Guid, string> resolveEmployeeName)
    {
        var models = new List<PayStubModel>();
        foreach (var paycheck in paychecks)
        {
            var employee = employeesById.TryGetValue(paycheck.EmployeeId, out var found)
                ? found
                : new Employee { Id = paycheck.EmployeeId, FullName = resolveEmployeeName(paycheck.EmployeeId) };
            models.Add(await BuildModelAsync(paycheck, employee, company, ytdCalculator).ConfigureAwait(false));
        }

        if (!threePerPage)
            return models.Select(x => (object)PayStubDocumentBuilder.CreateDocument(x, company, options)).ToList();

        var pages = models.Chunk(3).ToList();
        return pages.Select((page, i) => (object)PayStubDocumentBuilder.CreateThreeUpDocument(company, page, options, i + 1, pages.Count)).ToList();
    }

    private static async Task<PayStubModel> BuildModelAsync(Paycheck paycheck, Employee employee, Company company, IYtdCalculator ytdCalculator)
    {
        var ytd = await ytdCalculator.GetYtdAsync(company.Id, paycheck.EmployeeId, paycheck.PayDate.Year, paycheck.PayDate).ConfigureAwait(false);
        return PayStubDocumentBuilder.BuildModel(paycheck, employee, company, ytd);
    }
}
