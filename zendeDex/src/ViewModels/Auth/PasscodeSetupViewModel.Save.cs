using System.Net;
using zendeDex.Resources.Strings;
using zendeDex.Services.Onboarding;

namespace zendeDex.ViewModels.Auth;

public sealed partial class PasscodeSetupViewModel
{
    /// <summary>
    /// Sets the account passcode on the server with the signed-in token, then keeps its hash for
    /// the offline sign-in and closes the dialog with true.
    /// </summary>
    private async Task SaveAsync()
    {
        // Both fields are compared trimmed, so surrounding spaces alone never count as a mismatch.
        if (string.IsNullOrWhiteSpace(NewPasscode) || NewPasscode.Trim() != ConfirmPasscode.Trim())
        {
            StatusMessage = AppResources.PasscodeSetup_Status_Mismatch;
            return;
        }

        var state = await _stateService.LoadAsync().ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(state.AuthToken))
        {
            StatusMessage = AppResources.PasscodeSetup_Status_NoToken;
            return;
        }

        IsBusy = true;
        StatusMessage = AppResources.PasscodeSetup_Status_Saving;
        try
        {
            await _apiService.SetPasscodeAsync(state.AuthToken, NewPasscode.Trim()).ConfigureAwait(true);
            // Runs only after the server accepted the passcode, so a rejected passcode never
            // replaces the cached offline data.
            OfflinePasscodeLoginCache.Capture(state, NewPasscode);
            state.SuggestPasscodeReset = false;
            await _stateService.SaveAsync(state).ConfigureAwait(true);
            StatusMessage = AppResources.PasscodeSetup_Status_Saved;
            CloseRequested?.Invoke(this, true);
        }
        catch (OnboardingApiException ex) when (ex.StatusCode == HttpStatusCode.BadRequest)
        {
            // A 400 response shows the raw response body; any other failure shows the exception
            // message.
            StatusMessage = string.Format(AppResources.PasscodeSetup_Status_InvalidFormat, ex.ResponseBody);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.PasscodeSetup_Status_FailedFormat, ex.Message);
        }
        finally
        {
            // The early returns above never set IsBusy, so it only needs clearing here.
            IsBusy = false;
        }
    }
}
