namespace zendeDex.Services;

/// <summary>
/// A vendor's address is stored as one line, "Street, City, ST 12345", and split back into its
/// parts for the edit form and the 1099 forms.
/// </summary>
internal static class VendorAddressFormatting
{
    public static string BuildStoredAddress(string? street, string? city, string? state, string? zip)
    {
        var cityLine = string.Join(" ", new[] { state?.Trim().ToUpperInvariant(), zip?.Trim() }.Where(s => !string.IsNullOrEmpty(s)));
        if (!string.IsNullOrWhiteSpace(city))
            cityLine = string.IsNullOrEmpty(cityLine) ? city.Trim() : city.Trim() + ", " + cityLine;
        return string.Join(", ", new[] { street?.Trim(), cityLine }.Where(s => !string.IsNullOrEmpty(s)));
    }

    /// <summary>True when a city, state and ZIP were found in the text.</summary>
    public static bool TryParseUsAddressParts(string? text, out string street, out string city, out string state, out string zip)
    {
        ParseStoredAddress(text, out street, out city, out state, out zip);
        return city.Length > 0 && state.Length > 0 && zip.Length > 0;
    }

    /// <summary>The placeholder "—" saved for an empty address reads as empty parts.</summary>
    public static void ParseStoredAddress(string? stored, out string street, out string city, out string state, out string zip)
    {
        var text = stored?.Trim() == "—" ? null : stored;
        (street, city, state, zip) = EmployerUsAddressSplit.Split(text, string.Empty);
    }
}
