/*
 * Drives a passcode dialog that unlocks one company. The passcode is validated through the company
 * service. Success closes the dialog with true and Cancel closes it with false. Each failed
 * validation counts toward a per-instance limit of five, after which the unlock command is
 * disabled.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Resources.Strings;
using zendeDex.Services;

namespace zendeDex.ViewModels.CompanyProfiles;

public sealed class CompanyUnlockViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly Guid _companyId;
    private readonly Action<bool> _closeWithResult;
    /// <summary>
    /// The count only grows and is never reset, so lockout lasts for the life of this view model.
    /// </summary>
    private int _attempts;
    private string _passcode = string.Empty;
    private string _message = string.Empty;

    public CompanyUnlockViewModel(
        ICompanyService companyService,
        Guid companyId,
        Action<bool> closeWithResult,
        string? dialogTitle = null,
        string? headerText = null,
        string? subtitleText = null,
        string? unlockButtonText = null)
    {
        _companyService = companyService;
        _companyId = companyId;
        _closeWithResult = closeWithResult;
        // Each caller-supplied text overrides its resource default. Null means use the default.
        DialogTitle = dialogTitle ?? AppResources.CompanyUnlock_Title;
        HeaderText = headerText ?? AppResources.CompanyUnlock_Header;
        SubtitleText = subtitleText ?? AppResources.CompanyUnlock_Subtitle;
        UnlockButtonText = unlockButtonText ?? AppResources.CompanyUnlock_Unlock;
        // IsLockedOut is computed, so this check relies on the requery triggered after a failed
        // attempt.
        UnlockCommand = new AsyncRelayCommand(UnlockAsync, _ => !IsLockedOut);
        CancelCommand = new RelayCommand(() => _closeWithResult(false));
    }

    public string DialogTitle { get; }

    public string HeaderText { get; }

    public string SubtitleText { get; }

    public string UnlockButtonText { get; }

    public string Passcode
    {
        get => _passcode;
        set => SetProperty(ref _passcode, value);
    }

    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    public bool IsLockedOut => _attempts >= 5;

    public ICommand UnlockCommand { get; }

    public ICommand CancelCommand { get; }

    private async Task UnlockAsync()
    {
        await TryUnlockAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// The override lets a caller supply the passcode directly instead of using the bound property.
    /// Blank input and lockout return false without counting an attempt.
    /// </summary>
    internal async Task<bool> TryUnlockAsync(string? passcodeOverride = null)
    {
        if (IsLockedOut)
        {
            Message = AppResources.CompanyUnlock_TooManyAttemptsTryLater;
            return false;
        }

        var input = (passcodeOverride ?? Passcode ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(input))
        {
            Message = AppResources.CompanyList_StatusEnterPasscode;
            return false;
        }

        // Writes the trimmed value back so the bound field shows what was actually validated.
        if (!string.Equals(Passcode, input, StringComparison.Ordinal))
        {
            Passcode = input;
        }

        // ConfigureAwait(true) resumes on the captured UI context, so the property changes and the
        // close callback below run there.
        var ok = await _companyService.ValidatePasscodeAsync(_companyId, input).ConfigureAwait(true);
        if (ok)
        {
            _closeWithResult(true);
            return true;
        }

        // On the fifth failure, _attempts reaches 5, so the locked message is shown. Before that,
        // the message is formatted with the current count and the limit of 5.
        _attempts++;
        Message = IsLockedOut
            ? AppResources.CompanyUnlock_TooManyAttemptsLocked
            : string.Format(AppResources.CompanyUnlock_IncorrectAttemptsFormat, _attempts, 5);
        // IsLockedOut has no setter, so the view is told about its change here. The requery then
        // disables UnlockCommand.
        OnPropertyChanged(nameof(IsLockedOut));
        CommandManager.InvalidateRequerySuggested();
        return false;
    }
}
