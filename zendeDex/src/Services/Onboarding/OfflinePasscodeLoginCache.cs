/*
 * Saves a salted passcode hash in the onboarding state after an online login, then checks offline
 * attempts against it. Capture and Clear always set both hash fields together. TryLogin returns
 * the saved auth token only when the token and both hash fields are present, the passcode
 * verifies, and the store ID and name match.
 */
#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;
using zendeDex.Models.Onboarding;
using zendeDex.Services.Security;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Cached passcode hash from successful online login; enables offline login when a saved auth token is present.
/// </summary>
public static class OfflinePasscodeLoginCache
{
    public static void Capture(OnboardingState state, string passcodePlain)
    {
        (string hash, string salt) = PasscodeSecurity.HashPasscode(passcodePlain.Trim());
        state.AccountPasscodeHash = hash;
        state.AccountPasscodeSalt = salt;
    }

    public static void Clear(OnboardingState state)
    {
        state.AccountPasscodeHash = string.Empty;
        state.AccountPasscodeSalt = string.Empty;
    }

    public static bool TryLogin(
        OnboardingState state,
        string username,
        string storeId,
        string passcodePlain,
        [NotNullWhen(true)] out string? authToken)
    {
        // Set first so every false return leaves it null, as NotNullWhen(true) promises.
        authToken = null;
        if (string.IsNullOrWhiteSpace(state.AuthToken))
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(state.AccountPasscodeHash) ||
            string.IsNullOrWhiteSpace(state.AccountPasscodeSalt))
        {
            return false;
        }

        if (!PasscodeSecurity.VerifyPasscode(
                passcodePlain.Trim(),
                state.AccountPasscodeHash,
                state.AccountPasscodeSalt))
        {
            return false;
        }

        if (!string.Equals(state.StoreId.Trim(), storeId.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The username is compared with AccountFullName, trimmed and case-insensitive, so " Ana
        // Diaz" matches "ana diaz".
        if (!string.Equals(state.AccountFullName.Trim(), username.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        authToken = state.AuthToken;
        return true;
    }
}
