/*
 * Presents one company in the list: its fields (blank EIN and address shown as a dash), an
 * integrity badge captured once at construction, and a passcode-protection indicator. It also
 * holds per-row unlock state: the typed passcode, its show/hide toggle, an inline message, and a
 * failure counter that triggers a timed lockout. Callers report unlock outcomes through
 * RegisterFailedAttempt and ClearFailedAttempts, and push changed passcode settings through
 * RefreshSecurityFrom. Because the derived properties are computed on each read, these methods
 * raise the change notifications the bindings depend on.
 */
using zendeDex.Models;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels;

/// <summary>
/// View-model for one row in the company list.
/// Wraps a <see cref="Company"/> plus integrity badge display values.
/// </summary>
public sealed class CompanyListRowViewModel : ViewModelBase
{
	private bool _isPasscodeVisible;
	private int _failedAttempts;
	private DateTime? _lockedUntilUtc;
	private string _enteredPasscode = string.Empty;
	private string _inlineStatusMessage = string.Empty;

	/// <summary>
	/// The badge values are copied here once, so a later change in integrity status is not
	/// reflected unless a new row is built.
	/// </summary>
	public CompanyListRowViewModel(Company company, CompanyIntegrityStatus integrityStatus)
	{
		Company = company;
		IntegrityBadgeText = integrityStatus.BadgeText;
		IntegrityTooltip = integrityStatus.Tooltip;
		IntegrityBadgeBackground = integrityStatus.BackgroundHex;
		IntegrityBadgeForeground = integrityStatus.ForegroundHex;
		HasIntegrityWarning = integrityStatus.IsWarning;
	}

	/// <summary>
	/// Underlying company row.
	/// </summary>
	public Company Company { get; }

	public Guid Id => Company.Id;
	public string LegalName => Company.LegalName;
	public string DBAName => Company.DBAName;
	public string BusinessType => Company.BusinessType;
	public string BusinessCategory => Company.BusinessCategory;
	public string EIN => Company.EIN;
	public string Address => Company.Address;
	public string State => Company.State;
	public bool IsActive => Company.IsActive;

	public bool HasIntegrityWarning { get; }
	public string IntegrityBadgeText { get; }
	public string IntegrityTooltip { get; }
	public string IntegrityBadgeBackground { get; }
	public string IntegrityBadgeForeground { get; }
	public bool RequirePasscodeOnOpen => Company.RequirePasscodeOnOpen;
	/// <summary>
	/// Both hash and salt must be non-blank; a company with only one of them counts as having no
	/// passcode.
	/// </summary>
	public bool HasStoredPasscode => !string.IsNullOrWhiteSpace(Company.PasscodeHash) && !string.IsNullOrWhiteSpace(Company.PasscodeSalt);
	/// <summary>
	/// Protection needs both the open-time requirement flag and a complete stored passcode; either
	/// alone yields the unprotected glyph, label and color.
	/// </summary>
	public bool IsPasscodeProtected => RequirePasscodeOnOpen && HasStoredPasscode;
	public int FailedAttempts
	{
		get => _failedAttempts;
		private set => SetProperty(ref _failedAttempts, value);
	}
	public DateTime? LockedUntilUtc
	{
		get => _lockedUntilUtc;
		private set => SetProperty(ref _lockedUntilUtc, value);
	}
	/// <summary>
	/// Read against the clock each time, so it turns false by itself when the time passes, but no
	/// change notification is raised then; only RegisterFailedAttempt and ClearFailedAttempts
	/// notify bindings.
	/// </summary>
	public bool IsTemporarilyLockedOut => LockedUntilUtc.HasValue && LockedUntilUtc.Value > DateTime.UtcNow;
	public int RemainingLockSeconds
	{
		get
		{
			if (!IsTemporarilyLockedOut || !LockedUntilUtc.HasValue)
				return 0;
			// Rounds up partial seconds: with 12.3 seconds left this gives 13.
			var seconds = (int)Math.Ceiling((LockedUntilUtc.Value - DateTime.UtcNow).TotalSeconds);
			// Time can pass between the lockout check and this computation, leaving zero or less;
			// the floor of 1 keeps a locked row from ever showing 0 seconds.
			return Math.Max(1, seconds);
		}
	}
	public string SecurityIconGlyph => IsPasscodeProtected ? "\uE72E" : "\uE7BA";
	public string SecurityLabel => IsPasscodeProtected ? AppResources.CompanyList_SecurityPasscodeProtected : AppResources.CompanyList_StatusSetupPasscode;
	public string SecurityForeground => IsPasscodeProtected ? "#1E8E3E" : "#B91C1C";
	public string EinDisplay => string.IsNullOrWhiteSpace(EIN) ? "—" : EIN;
	public string AddressDisplay => string.IsNullOrWhiteSpace(Address) ? "—" : Address;
	public string ActiveStatusDisplay => IsActive ? AppResources.Common_Active : AppResources.Common_Inactive;
	public string EnteredPasscode
	{
		get => _enteredPasscode;
		// A null from the binding is stored as an empty string, so readers never see null.
		set => SetProperty(ref _enteredPasscode, value ?? string.Empty);
	}

	/// <summary>
	/// Copies the passcode settings from <paramref name="source"/> into the wrapped company
	/// and notifies the security-related bindings.
	/// </summary>
	public void RefreshSecurityFrom(Company source)
	{
		Company.PasscodeHash = source.PasscodeHash;
		Company.PasscodeSalt = source.PasscodeSalt;
		Company.RequirePasscodeOnOpen = source.RequirePasscodeOnOpen;
		// The wrapped company was changed directly, bypassing SetProperty, so each property
		// derived from its passcode fields is announced by hand.
		OnPropertyChanged(nameof(RequirePasscodeOnOpen));
		OnPropertyChanged(nameof(HasStoredPasscode));
		OnPropertyChanged(nameof(IsPasscodeProtected));
		OnPropertyChanged(nameof(SecurityIconGlyph));
		OnPropertyChanged(nameof(SecurityLabel));
		OnPropertyChanged(nameof(SecurityForeground));
	}
	public bool IsPasscodeVisible
	{
		get => _isPasscodeVisible;
		set
		{
			// Dependent text and glyph are announced only when the value actually changes.
			if (SetProperty(ref _isPasscodeVisible, value))
			{
				OnPropertyChanged(nameof(PasscodeVisibilityText));
				OnPropertyChanged(nameof(PasscodeVisibilityIconGlyph));
			}
		}
	}
	public string PasscodeVisibilityText => IsPasscodeVisible ? AppResources.CompanyList_Hide : AppResources.CompanyList_Show;
	public string PasscodeVisibilityIconGlyph => IsPasscodeVisible ? "\uE8F4" : "\uE890";
	public string InlineStatusMessage
	{
		get => _inlineStatusMessage;
		set => SetProperty(ref _inlineStatusMessage, value);
	}

	public void RegisterFailedAttempt()
	{
		FailedAttempts++;
		// The counter is not reset when a lock expires, so from the fifth failure on every failure
		// restarts the window: a sixth failure 10 seconds into a lock sets a fresh 30 seconds from
		// that moment.
		if (FailedAttempts >= 5)
		{
			LockedUntilUtc = DateTime.UtcNow.AddSeconds(30);
		}
		OnPropertyChanged(nameof(IsTemporarilyLockedOut));
		OnPropertyChanged(nameof(RemainingLockSeconds));
	}

	public void ClearFailedAttempts()
	{
		// Clearing the lock time as well ends any running lockout at once, not just the count.
		FailedAttempts = 0;
		LockedUntilUtc = null;
		OnPropertyChanged(nameof(IsTemporarilyLockedOut));
		OnPropertyChanged(nameof(RemainingLockSeconds));
	}
}
