using System.Collections.ObjectModel;
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Steps of the phone OTP sign-in shared by the sign-in screens: look up the accounts a phone number
/// belongs to, let the user pick one when there are several, and request the code for it.
/// </summary>
public static class PosLoginOtpFlow
{
    /// <summary>In phone lookup mode the server must resolve the account until both store and username are known.</summary>
    public static bool NeedsAccountLookup(string? username, string? storeId, bool usePhoneAccountLookup)
        => usePhoneAccountLookup && (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(storeId));

    public static async Task<PosLoginOtpSendResult> SendOtpAsync(
        IOnboardingApiService api,
        string phone,
        string? username,
        string? storeId,
        PosLoginStoreOption? selectedOption,
        bool showAccountPicker,
        bool usePhoneAccountLookup,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(phone))
            return new PosLoginOtpSendResult { ErrorMessage = "phone_required" };

        if (showAccountPicker && selectedOption is null)
            return new PosLoginOtpSendResult { ErrorMessage = "select_account" };

        var lookup = selectedOption is null && NeedsAccountLookup(username, storeId, usePhoneAccountLookup);
        var request = new PosLoginOtpRequest
        {
            PhoneNumber = phone.Trim(),
            StoreId = selectedOption?.StoreId ?? (lookup ? null : storeId?.Trim()),
            Username = selectedOption?.Username ?? (lookup ? null : username?.Trim())
        };

        var response = await api.RequestPosLoginOtpAsync(request, cancellationToken).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(response.ErrorCode))
            return new PosLoginOtpSendResult { ErrorMessage = response.ErrorCode };

        if (!response.OtpSent && response.Accounts.Count > 1)
            return new PosLoginOtpSendResult { RequiresAccountSelection = true, StoreOptions = response.Accounts };

        return new PosLoginOtpSendResult
        {
            OtpSent = response.OtpSent,
            ResolvedStoreId = response.ResolvedStoreId,
            ResolvedUsername = response.ResolvedUsername,
            StoreOptions = response.Accounts
        };
    }

    public static async Task<PosLoginAccountLookupResult> LookupAccountsAsync(
        IOnboardingApiService api,
        string phone,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(phone))
            return new PosLoginAccountLookupResult { ErrorCode = "phone_required" };

        var response = await api.LookupPosLoginAccountsAsync(new PosLoginOtpRequest { PhoneNumber = phone.Trim() }, cancellationToken).ConfigureAwait(true);
        return new PosLoginAccountLookupResult
        {
            ErrorCode = response.ErrorCode,
            RequiredAction = response.RequiredAction,
            ResolvedStoreId = response.ResolvedStoreId,
            ResolvedUsername = response.ResolvedUsername,
            Options = response.Accounts
        };
    }

    /// <summary>
    /// Fills the picker. One account is selected outright and its store and username are suggested;
    /// several show the picker with nothing selected.
    /// </summary>
    public static void ApplyAccountOptions(
        ObservableCollection<PosLoginStoreOption> target,
        IReadOnlyList<PosLoginStoreOption> options,
        out PosLoginStoreOption? selected,
        out string? suggestedStoreId,
        out string? suggestedUsername,
        out bool showPicker)
    {
        target.Clear();
        foreach (var option in options)
            target.Add(option);

        selected = options.Count == 1 ? options[0] : null;
        suggestedStoreId = selected?.StoreId;
        suggestedUsername = selected?.Username;
        showPicker = options.Count > 1;
    }
}

public sealed class PosLoginOtpSendResult
{
    public bool OtpSent { get; init; }
    /// <summary>An error code (phone_required, select_account, required_fields, server_error or the server's own).</summary>
    public string? ErrorMessage { get; init; }
    public bool RequiresAccountSelection { get; init; }
    public IReadOnlyList<PosLoginStoreOption> StoreOptions { get; init; } = [];
    public string? ResolvedStoreId { get; init; }
    public string? ResolvedUsername { get; init; }
}

public sealed class PosLoginAccountLookupResult
{
    public string? ErrorCode { get; init; }
    /// <summary>What the account must do before signing in, e.g. open_billing or contact_support.</summary>
    public string? RequiredAction { get; init; }
    public IReadOnlyList<PosLoginStoreOption> Options { get; init; } = [];
    public string? ResolvedStoreId { get; init; }
    public string? ResolvedUsername { get; init; }
}
