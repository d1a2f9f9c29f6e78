namespace zendeDex.Services;

/// <summary>
/// A vendor's complete TIN (nine digits, SSN or EIN) is masked on screen; a TIN still being typed
/// shows as typed.
/// </summary>
internal static class VendorTinMasking
{
    public static bool ShouldMask(string? tin) => TinDisplayHelper.DigitsOnly(tin).Length == 9;

    public static string MaskForDisplay(string? tin) => TinDisplayHelper.MaskTin(tin);
}
