using zendeDex.Services;

namespace zendeDex.ViewModels.Payroll;

// The pay stub view models show the employee's SSN as the printed stub does: "***-**-6789".
public partial class PayStubViewModel
{
    private static string MaskSsn(string? ssn) => TinDisplayHelper.MaskTin(ssn);
}

public sealed partial class PayStubViewerViewModel
{
    private static string MaskSsn(string? ssn) => TinDisplayHelper.MaskTin(ssn);
}
