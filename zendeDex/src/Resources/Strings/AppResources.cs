/*
 * Exposes localized UI text as static string properties, each of which looks up a resource entry
 * whose key is the property's own name. Every property read goes through Get, which asks the
 * class's ResourceManager for that key in EffectiveUICulture and returns the key itself when no
 * entry exists. EffectiveUICulture is a process-wide override set through SetUICulture, or the
 * calling thread's CurrentUICulture while no override has been set. Nothing is cached here, so
 * each read is a fresh lookup, and a culture change affects only reads made after it.
 */
using System.Globalization;
using System.Resources;

namespace zendeDex.Resources.Strings;

public static partial class AppResources
{
    /// <summary>
    /// Static, so it is shared by every thread and every property read. It stays null until
    /// SetUICulture first runs, and it is read and written without any locking.
    /// </summary>
    private static CultureInfo? _uiCultureOverride;

    /// <summary>
    /// Overwrites the override for all later lookups on every thread, and each call replaces the
    /// previous value. Text already fetched keeps its old language, because strings are immutable
    /// and nothing here pushes updates. Callers that need a switch to show must read the properties
    /// again after this call.
    /// </summary>
    public static void SetUICulture(CultureInfo culture)
    {
        _uiCultureOverride = culture;
    }

    /// <summary>
    /// Uses the override when one is set, otherwise CultureInfo.CurrentUICulture, which belongs to
    /// the current thread or async flow. With no override set, two threads with different UI
    /// cultures can therefore get the same property in two languages. Once the override is set,
    /// every thread gets the same language.
    /// </summary>
    public static CultureInfo EffectiveUICulture => _uiCultureOverride ?? CultureInfo.CurrentUICulture;

    /// <summary>
    /// The one lookup path behind every property in this class, so a change to the fallback or
    /// culture rule here changes all of them at once.
    /// </summary>
    private static string Get(string key)
    {
        // The culture is read once into a local before the lookup. A concurrent SetUICulture
        // therefore cannot change the culture partway through a single call.
        var culture = EffectiveUICulture;
        // GetString walks from the requested culture to its parents and then to the neutral
        // resources. For example, with fr-CA it tries fr-CA, then fr, then neutral, and returns
        // null only if none holds the key. The ?? key turns that null into the key itself, so a
        // missing entry shows up as visible text such as Common_Back rather than an empty label or
        // a null reference in the caller.
        return ResourceManager.GetString(key, culture) ?? key;
    }

    /// <summary>
    /// Each property passes nameof of itself, so the property name and the resource key are always
    /// the same string, underscores and casing included. Renaming a property without renaming its
    /// resource entry makes the lookup miss, and the UI then shows the new property name as literal
    /// text.
    /// </summary>
    public static string Common_Back => Get(nameof(Common_Back));
    /// <summary>
    /// Properties are computed on every read, not stored. Reading Common_Continue twice, once
    /// before and once after SetUICulture, can return two different languages.
    /// </summary>
    public static string Common_Continue => Get(nameof(Common_Continue));
    public static string Common_Open => Get(nameof(Common_Open));
    public static string Common_Card => Get(nameof(Common_Card));
    public static string Common_Active => Get(nameof(Common_Active));
    public static string Common_Inactive => Get(nameof(Common_Inactive));
    /// <summary>
    /// Common_Refresh and the later SmsCredits_RefreshButton and BackupRestore_RefreshCloud are
    /// three separate keys. Translating one does not affect the others, even where the texts end up
    /// alike.
    /// </summary>
    public static string Common_Refresh => Get(nameof(Common_Refresh));
    public static string Common_Close => Get(nameof(Common_Close));
    public static string Common_Status => Get(nameof(Common_Status));
    public static string Common_Period => Get(nameof(Common_Period));
    public static string Common_PayDate => Get(nameof(Common_PayDate));
    /// <summary>
    /// Common_Gross, Common_Taxes and Common_Net are independent lookups. Nothing here ties them
    /// together, so a partly translated resource file can show one of them in another language, or
    /// as its bare key, next to the others.
    /// </summary>
    public static string Common_Gross => Get(nameof(Common_Gross));
    public static string Common_Taxes => Get(nameof(Common_Taxes));
    public static string Common_Net => Get(nameof(Common_Net));
    public static string Common_Type => Get(nameof(Common_Type));
    public static string Common_Apply => Get(nameof(Common_Apply));
    public static string Common_Delete => Get(nameof(Common_Delete));
    public static string Common_Prev => Get(nameof(Common_Prev));
    public static string Common_Next => Get(nameof(Common_Next));
    public static string Common_Date => Get(nameof(Common_Date));
    public static string Common_Description => Get(nameof(Common_Description));
    /// <summary>
    /// Each export label is its own key. Adding a new export option means adding both a property
    /// here and a resource entry with exactly the property's name.
    /// </summary>
    public static string Common_ExportCsv => Get(nameof(Common_ExportCsv));
    public static string Common_ExportExcel => Get(nameof(Common_ExportExcel));
    public static string Common_ExportPdf => Get(nameof(Common_ExportPdf));
    public static string Common_Print => Get(nameof(Common_Print));
    public static string Common_Year => Get(nameof(Common_Year));
    public static string Common_GenerateReport => Get(nameof(Common_GenerateReport));
    public static string Common_Results => Get(nameof(Common_Results));
    public static string Common_Save => Get(nameof(Common_Save));
    /// <summary>
    /// Common_Cancel is separate from BackupRestore_PromptPassphraseCancel further down. Each is
    /// resolved on its own, and neither falls back to the other.
    /// </summary>
    public static string Common_Cancel => Get(nameof(Common_Cancel));
    public static string Common_OpenSetupGuide => Get(nameof(Common_OpenSetupGuide));
    public static string Common_Ok => Get(nameof(Common_Ok));
    /// <summary>
    /// The last of the Common_ entries. The prefixes only group keys by convention; lookup
    /// behaviour is identical for every prefix.
    /// </summary>
    public static string Common_Copy => Get(nameof(Common_Copy));

    /// <summary>
    /// The MainMenu_ entries and the two AccountSwitch_ entries below them are grouped here by
    /// position only. Their order in the class has no effect on lookup.
    /// </summary>
    public static string MainMenu_Settings => Get(nameof(MainMenu_Settings));
    public static string MainMenu_RestoreOldCompany => Get(nameof(MainMenu_RestoreOldCompany));
    public static string MainMenu_SwitchAccount => Get(nameof(MainMenu_SwitchAccount));
    public static string MainMenu_ExitApp => Get(nameof(MainMenu_ExitApp));
    /// <summary>
    /// A title and its body are separate keys. If a translation has one but not the other, the
    /// missing one falls back to its key text while its partner is translated.
    /// </summary>
    public static string MainMenu_ExitAppConfirmTitle => Get(nameof(MainMenu_ExitAppConfirmTitle));
    public static string MainMenu_ExitAppConfirmBody => Get(nameof(MainMenu_ExitAppConfirmBody));
    /// <summary>
    /// MainMenu_CurrentAccountLabel returns only the label text. Any account value shown beside it
    /// is not part of this lookup.
    /// </summary>
    public static string MainMenu_CurrentAccountLabel => Get(nameof(MainMenu_CurrentAccountLabel));
    public static string AccountSwitch_ConfirmTitle => Get(nameof(AccountSwitch_ConfirmTitle));
    public static string AccountSwitch_ConfirmBody => Get(nameof(AccountSwitch_ConfirmBody));

    /// <summary>
    /// FirstCompanySetup_ entries resolve like the rest. Because the fallback is the key itself, a
    /// missing translation here is visible on screen rather than failing silently.
    /// </summary>
    public static string FirstCompanySetup_Title => Get(nameof(FirstCompanySetup_Title));
    public static string FirstCompanySetup_Subtitle => Get(nameof(FirstCompanySetup_Subtitle));
    public static string FirstCompanySetup_AccountLabel => Get(nameof(FirstCompanySetup_AccountLabel));
    public static string FirstCompanySetup_AddCompany => Get(nameof(FirstCompanySetup_AddCompany));
    public static string FirstCompanySetup_ScanDevice => Get(nameof(FirstCompanySetup_ScanDevice));
    public static string FirstCompanySetup_RestoreBackup => Get(nameof(FirstCompanySetup_RestoreBackup));
    public static string FirstCompanySetup_SwitchAccount => Get(nameof(FirstCompanySetup_SwitchAccount));
    /// <summary>
    /// FirstCompanySetup_DontShowAgain and FirstCompanySetup_RemindLater supply text only. Any
    /// stored choice tied to them is not kept in this class.
    /// </summary>
    public static string FirstCompanySetup_DontShowAgain => Get(nameof(FirstCompanySetup_DontShowAgain));
    public static string FirstCompanySetup_RemindLater => Get(nameof(FirstCompanySetup_RemindLater));

    /// <summary>
    /// DiscoverCompanies_ entries follow the same lookup. The column names below are separate keys,
    /// so each column header can be translated on its own.
    /// </summary>
    public static string DiscoverCompanies_Title => Get(nameof(DiscoverCompanies_Title));
    public static string DiscoverCompanies_Subtitle => Get(nameof(DiscoverCompanies_Subtitle));
    public static string DiscoverCompanies_Scan => Get(nameof(DiscoverCompanies_Scan));
    public static string DiscoverCompanies_Attach => Get(nameof(DiscoverCompanies_Attach));
    public static string DiscoverCompanies_ColumnName => Get(nameof(DiscoverCompanies_ColumnName));
    public static string DiscoverCompanies_ColumnSource => Get(nameof(DiscoverCompanies_ColumnSource));
    public static string DiscoverCompanies_ColumnEmployees => Get(nameof(DiscoverCompanies_ColumnEmployees));
    public static string DiscoverCompanies_ColumnSize => Get(nameof(DiscoverCompanies_ColumnSize));
    public static string DiscoverCompanies_ColumnActions => Get(nameof(DiscoverCompanies_ColumnActions));
    public static string DiscoverCompanies_NoneFound => Get(nameof(DiscoverCompanies_NoneFound));
    /// <summary>
    /// Entries whose names end in Format are returned exactly as stored. Get performs no
    /// placeholder substitution, so any placeholders in the resource text come back unfilled.
    /// </summary>
    public static string DiscoverCompanies_FoundFormat => Get(nameof(DiscoverCompanies_FoundFormat));
    public static string DiscoverCompanies_ScanFailedFormat => Get(nameof(DiscoverCompanies_ScanFailedFormat));
    public static string DiscoverCompanies_AttachConfirmTitle => Get(nameof(DiscoverCompanies_AttachConfirmTitle));
    public static string DiscoverCompanies_AttachConfirmBodyFormat => Get(nameof(DiscoverCompanies_AttachConfirmBodyFormat));
    public static string DiscoverCompanies_AttachedFormat => Get(nameof(DiscoverCompanies_AttachedFormat));
    public static string DiscoverCompanies_AuditRecorded => Get(nameof(DiscoverCompanies_AuditRecorded));
    /// <summary>
    /// DiscoverCompanies_AttachFailed and DiscoverCompanies_AttachFailedFormat are two distinct
    /// keys looked up independently. A missing one never borrows the other's text.
    /// </summary>
    public static string DiscoverCompanies_AttachFailed => Get(nameof(DiscoverCompanies_AttachFailed));
    public static string DiscoverCompanies_AttachFailedFormat => Get(nameof(DiscoverCompanies_AttachFailedFormat));
    /// <summary>
    /// The Source entries are separate keys, and only DiscoverCompanies_SourceOtherAccountFormat
    /// carries the Format ending. That entry's text is returned raw, with no value merged in.
    /// </summary>
    public static string DiscoverCompanies_SourceOtherAccountFormat => Get(nameof(DiscoverCompanies_SourceOtherAccountFormat));
    public static string DiscoverCompanies_SourceUnassigned => Get(nameof(DiscoverCompanies_SourceUnassigned));
    public static string DiscoverCompanies_SourceOrphanDb => Get(nameof(DiscoverCompanies_SourceOrphanDb));
    public static string DiscoverCompanies_EmployeeCountFormat => Get(nameof(DiscoverCompanies_EmployeeCountFormat));

    /// <summary>
    /// The BackupRestore_ entries span the rest of the class, mixed with other prefixes. Where one
    /// sits among them does not matter, because only its key string is used.
    /// </summary>
    public static string BackupRestore_WindowTitle => Get(nameof(BackupRestore_WindowTitle));
    public static string BackupRestore_Subtitle => Get(nameof(BackupRestore_Subtitle));
    public static string BackupRestore_TabBackup => Get(nameof(BackupRestore_TabBackup));
    public static string BackupRestore_TabRestore => Get(nameof(BackupRestore_TabRestore));
    public static string BackupRestore_RestoreIntroWorkspace => Get(nameof(BackupRestore_RestoreIntroWorkspace));
    public static string BackupRestore_RestoreIntroStandalone => Get(nameof(BackupRestore_RestoreIntroStandalone));
    public static string BackupRestore_BackupFile => Get(nameof(BackupRestore_BackupFile));
    public static string BackupRestore_Browse => Get(nameof(BackupRestore_Browse));
    public static string BackupRestore_CloudGroup => Get(nameof(BackupRestore_CloudGroup));
    /// <summary>
    /// This key contains a second underscore, and nameof keeps it as written. The resource entry
    /// must be named BackupRestore_CloudGroup_Account exactly for the lookup to hit.
    /// </summary>
    public static string BackupRestore_CloudGroup_Account => Get(nameof(BackupRestore_CloudGroup_Account));
    public static string BackupRestore_CloudGroup_AccountHint => Get(nameof(BackupRestore_CloudGroup_AccountHint));
    public static string BackupRestore_PasscodeReminderTitle => Get(nameof(BackupRestore_PasscodeReminderTitle));
    public static string BackupRestore_PasscodeReminderBody => Get(nameof(BackupRestore_PasscodeReminderBody));
    public static string BackupRestore_RestorePasscodeReminder => Get(nameof(BackupRestore_RestorePasscodeReminder));
    /// <summary>
    /// A Settings_ key placed among the BackupRestore_ entries. Position in the class does not
    /// affect which resource entry is found.
    /// </summary>
    public static string Settings_CloudBackup_PasscodeReminder => Get(nameof(Settings_CloudBackup_PasscodeReminder));
    /// <summary>
    /// The cloud error entries are plain keys, except BackupRestore_Cloud_Error_ServerFormat, whose
    /// text is returned raw with any placeholders intact.
    /// </summary>
    public static string BackupRestore_Cloud_Error_Forbidden => Get(nameof(BackupRestore_Cloud_Error_Forbidden));
    public static string BackupRestore_Cloud_Error_NotFound => Get(nameof(BackupRestore_Cloud_Error_NotFound));
    public static string BackupRestore_Cloud_Error_ServerFormat => Get(nameof(BackupRestore_Cloud_Error_ServerFormat));
    public static string BackupRestore_Cloud_Error_Network => Get(nameof(BackupRestore_Cloud_Error_Network));
    /// <summary>
    /// The subscription banner and read-only entries resolve through the same Get. Switching the
    /// override changes every one of them together on their next read.
    /// </summary>
    public static string SubscriptionBanner_Renew => Get(nameof(SubscriptionBanner_Renew));
    public static string SubscriptionBanner_Dismiss => Get(nameof(SubscriptionBanner_Dismiss));
    public static string Subscription_ReadOnlyBanner => Get(nameof(Subscription_ReadOnlyBanner));
    public static string Subscription_ReadOnlyAccountingBanner => Get(nameof(Subscription_ReadOnlyAccountingBanner));
    /// <summary>
    /// The payroll and accounting denial messages are separate keys. Each area's text can be
    /// translated or missing independently of the other.
    /// </summary>
    public static string Subscription_PayrollReadOnlyMutationDenied => Get(nameof(Subscription_PayrollReadOnlyMutationDenied));
    public static string Subscription_AccountingReadOnlyMutationDenied => Get(nameof(Subscription_AccountingReadOnlyMutationDenied));
    public static string Subscription_PayrollViewDenied => Get(nameof(Subscription_PayrollViewDenied));
    public static string Subscription_AccountingViewDenied => Get(nameof(Subscription_AccountingViewDenied));
    public static string SubscriptionBanner_TrialEndingTitle => Get(nameof(SubscriptionBanner_TrialEndingTitle));
    public static string SubscriptionBanner_RenewalDueTitle => Get(nameof(SubscriptionBanner_RenewalDueTitle));
    public static string SubscriptionBanner_ExpiringBodyFormat => Get(nameof(SubscriptionBanner_ExpiringBodyFormat));
    public static string SubscriptionBanner_CancelScheduledTitle => Get(nameof(SubscriptionBanner_CancelScheduledTitle));
    public static string SubscriptionBanner_CancelScheduledBodyFormat => Get(nameof(SubscriptionBanner_CancelScheduledBodyFormat));
    public static string SubscriptionBanner_PausedTitle => Get(nameof(SubscriptionBanner_PausedTitle));
    public static string SubscriptionBanner_PausedBodyFormat => Get(nameof(SubscriptionBanner_PausedBodyFormat));
    /// <summary>
    /// SubscriptionBanner_PausedBodyNoDate and SubscriptionBanner_PausedBodyFormat are different
    /// keys. Choosing between them is not done here; this class only returns whichever one is read.
    /// </summary>
    public static string SubscriptionBanner_PausedBodyNoDate => Get(nameof(SubscriptionBanner_PausedBodyNoDate));
    public static string Subscription_PausedReadOnlyBanner => Get(nameof(Subscription_PausedReadOnlyBanner));
    public static string SubscriptionBanner_GraceTitle => Get(nameof(SubscriptionBanner_GraceTitle));
    public static string SubscriptionBanner_GraceBodyFormat => Get(nameof(SubscriptionBanner_GraceBodyFormat));
    public static string SubscriptionBanner_ExpiredTitle => Get(nameof(SubscriptionBanner_ExpiredTitle));
    public static string SubscriptionBanner_ExpiredBodyFormat => Get(nameof(SubscriptionBanner_ExpiredBodyFormat));
    /// <summary>
    /// The NewDevice_ entries hold a title plus two Format bodies. All three resolve separately
    /// through Get.
    /// </summary>
    public static string NewDevice_AlertTitle => Get(nameof(NewDevice_AlertTitle));
    public static string NewDevice_AlertBodyFormat => Get(nameof(NewDevice_AlertBodyFormat));
    public static string NewDevice_MultipleBodyFormat => Get(nameof(NewDevice_MultipleBodyFormat));
    /// <summary>
    /// The Verify entries include a Running text and three Format results. Each is an independent
    /// key with the same missing-key fallback.
    /// </summary>
    public static string BackupRestore_VerifyButton => Get(nameof(BackupRestore_VerifyButton));
    public static string BackupRestore_Verify_Running => Get(nameof(BackupRestore_Verify_Running));
    public static string BackupRestore_Verify_OkFormat => Get(nameof(BackupRestore_Verify_OkFormat));
    public static string BackupRestore_Verify_FailedFormat => Get(nameof(BackupRestore_Verify_FailedFormat));
    /// <summary>
    /// The safety-snapshot status texts are separate entries from the BackupRestore_SafetyOn and
    /// BackupRestore_SafetyOff labels further down.
    /// </summary>
    public static string BackupRestore_StatusSafetySnapshotSelected => Get(nameof(BackupRestore_StatusSafetySnapshotSelected));
    public static string BackupRestore_StatusSafetySnapshotReady => Get(nameof(BackupRestore_StatusSafetySnapshotReady));
    public static string BackupRestore_Verify_SafetyOkFormat => Get(nameof(BackupRestore_Verify_SafetyOkFormat));
    /// <summary>
    /// The LiabilityReminders_ entries resolve like the rest. The lead-days label returns only
    /// text, and any number shown with it comes from elsewhere.
    /// </summary>
    public static string LiabilityReminders_SectionTitle => Get(nameof(LiabilityReminders_SectionTitle));
    public static string LiabilityReminders_SectionDescription => Get(nameof(LiabilityReminders_SectionDescription));
    public static string LiabilityReminders_EnableToggle => Get(nameof(LiabilityReminders_EnableToggle));
    public static string LiabilityReminders_SmsToggle => Get(nameof(LiabilityReminders_SmsToggle));
    public static string LiabilityReminders_EmailToggle => Get(nameof(LiabilityReminders_EmailToggle));
    public static string LiabilityReminders_PhoneLabel => Get(nameof(LiabilityReminders_PhoneLabel));
    public static string LiabilityReminders_EmailLabel => Get(nameof(LiabilityReminders_EmailLabel));
    public static string LiabilityReminders_LeadDaysLabel => Get(nameof(LiabilityReminders_LeadDaysLabel));
    public static string LiabilityReminders_SaveButton => Get(nameof(LiabilityReminders_SaveButton));
    public static string LiabilityReminders_SendTestButton => Get(nameof(LiabilityReminders_SendTestButton));
    /// <summary>
    /// The test subject and body are looked up in EffectiveUICulture at the moment they are read.
    /// Reading them after an override change yields the new language.
    /// </summary>
    public static string LiabilityReminders_TestSubject => Get(nameof(LiabilityReminders_TestSubject));
    public static string LiabilityReminders_TestBody => Get(nameof(LiabilityReminders_TestBody));
    public static string LiabilityReminders_StatusSaved => Get(nameof(LiabilityReminders_StatusSaved));
    public static string LiabilityReminders_StatusTestSentFormat => Get(nameof(LiabilityReminders_StatusTestSentFormat));
    public static string LiabilityReminders_StatusTestFailedFormat => Get(nameof(LiabilityReminders_StatusTestFailedFormat));
    public static string LiabilityReminders_StatusOk => Get(nameof(LiabilityReminders_StatusOk));
    /// <summary>
    /// The three status texts include one Format entry, LiabilityReminders_StatusFailedFormat,
    /// which comes back unformatted like every Format entry.
    /// </summary>
    public static string LiabilityReminders_StatusSkipped => Get(nameof(LiabilityReminders_StatusSkipped));
    public static string LiabilityReminders_StatusFailedFormat => Get(nameof(LiabilityReminders_StatusFailedFormat));
    /// <summary>
    /// The notification subject and body are both Format entries, returned raw in the effective
    /// culture of the reading thread, or in the override when one is set.
    /// </summary>
    public static string LiabilityReminders_NotificationSubjectFormat => Get(nameof(LiabilityReminders_NotificationSubjectFormat));
    public static string LiabilityReminders_NotificationBodyFormat => Get(nameof(LiabilityReminders_NotificationBodyFormat));
    /// <summary>
    /// The SmsCredits_ entries form a small group. SmsCredits_WalletSummaryFormat is returned with
    /// its placeholders unfilled.
    /// </summary>
    public static string SmsCredits_SectionTitle => Get(nameof(SmsCredits_SectionTitle));
    public static string SmsCredits_WalletSummaryFormat => Get(nameof(SmsCredits_WalletSummaryFormat));
    public static string SmsCredits_RefreshButton => Get(nameof(SmsCredits_RefreshButton));
    public static string SmsCredits_BuyCreditButton => Get(nameof(SmsCredits_BuyCreditButton));
    public static string SmsCredits_OutOfCreditNotice => Get(nameof(SmsCredits_OutOfCreditNotice));
    /// <summary>
    /// The BackupRestore_ entries resume here. The Col entries are column headers, each its own
    /// key.
    /// </summary>
    public static string BackupRestore_RefreshCloud => Get(nameof(BackupRestore_RefreshCloud));
    public static string BackupRestore_UseCloudBackup => Get(nameof(BackupRestore_UseCloudBackup));
    public static string BackupRestore_ColCreated => Get(nameof(BackupRestore_ColCreated));
    public static string BackupRestore_ColBackupId => Get(nameof(BackupRestore_ColBackupId));
    public static string BackupRestore_ColSize => Get(nameof(BackupRestore_ColSize));
    public static string BackupRestore_BackupPasscode => Get(nameof(BackupRestore_BackupPasscode));
    public static string BackupRestore_PreviewMetadata => Get(nameof(BackupRestore_PreviewMetadata));
    public static string BackupRestore_RestoreDocuments => Get(nameof(BackupRestore_RestoreDocuments));
    public static string BackupRestore_RestoreSettings => Get(nameof(BackupRestore_RestoreSettings));
    public static string BackupRestore_RestartAfter => Get(nameof(BackupRestore_RestartAfter));
    public static string BackupRestore_RestoreAllCompanies => Get(nameof(BackupRestore_RestoreAllCompanies));
    public static string BackupRestore_CompaniesInBackup => Get(nameof(BackupRestore_CompaniesInBackup));
    public static string BackupRestore_ConfirmOverwrite => Get(nameof(BackupRestore_ConfirmOverwrite));
    public static string BackupRestore_SafetyBackup => Get(nameof(BackupRestore_SafetyBackup));
    public static string BackupRestore_SettingsHint => Get(nameof(BackupRestore_SettingsHint));
    public static string BackupRestore_ImpactTitle => Get(nameof(BackupRestore_ImpactTitle));
    public static string BackupRestore_ExecTitle => Get(nameof(BackupRestore_ExecTitle));
    public static string BackupRestore_MetadataTitle => Get(nameof(BackupRestore_MetadataTitle));
    /// <summary>
    /// The Status entries include plain texts and Format texts. A missing one shows its property
    /// name, which makes untranslated statuses easy to spot.
    /// </summary>
    public static string BackupRestore_StatusSelectFilePasscode => Get(nameof(BackupRestore_StatusSelectFilePasscode));
    public static string BackupRestore_StatusMetadataLoaded => Get(nameof(BackupRestore_StatusMetadataLoaded));
    public static string BackupRestore_StatusPreviewFailedFormat => Get(nameof(BackupRestore_StatusPreviewFailedFormat));
    public static string BackupRestore_StatusCloudLoadedFormat => Get(nameof(BackupRestore_StatusCloudLoadedFormat));
    public static string BackupRestore_StatusCloudListFailedFormat => Get(nameof(BackupRestore_StatusCloudListFailedFormat));
    public static string BackupRestore_StatusCloudDownloadFailedFormat => Get(nameof(BackupRestore_StatusCloudDownloadFailedFormat));
    public static string BackupRestore_StatusFullBackupNotAllowedPasscode => Get(nameof(BackupRestore_StatusFullBackupNotAllowedPasscode));
    public static string BackupRestore_StatusHistoryLoadFailedFormat => Get(nameof(BackupRestore_StatusHistoryLoadFailedFormat));
    public static string BackupRestore_StatusCompanyScopeRequired => Get(nameof(BackupRestore_StatusCompanyScopeRequired));
    public static string BackupRestore_StatusCreating => Get(nameof(BackupRestore_StatusCreating));
    public static string BackupRestore_StatusSavedFormat => Get(nameof(BackupRestore_StatusSavedFormat));
    /// <summary>
    /// The four cloud upload suffixes are independent keys, and only
    /// BackupRestore_CloudUploadFailedSuffixFormat ends in Format. Joining a suffix onto other text
    /// happens outside this class.
    /// </summary>
    public static string BackupRestore_CloudUploadSuccessSuffix => Get(nameof(BackupRestore_CloudUploadSuccessSuffix));
    public static string BackupRestore_CloudUploadAttemptedFailedSuffix => Get(nameof(BackupRestore_CloudUploadAttemptedFailedSuffix));
    public static string BackupRestore_CloudUploadFailedSuffixFormat => Get(nameof(BackupRestore_CloudUploadFailedSuffixFormat));
    public static string BackupRestore_CloudUploadSkippedSuffix => Get(nameof(BackupRestore_CloudUploadSkippedSuffix));
    public static string BackupRestore_StatusFailedFormat => Get(nameof(BackupRestore_StatusFailedFormat));
    public static string BackupRestore_StatusCloudDisabled => Get(nameof(BackupRestore_StatusCloudDisabled));
    /// <summary>
    /// The passphrase prompt's title, message and both buttons are four separate lookups, so a
    /// partial translation can mix languages within one prompt.
    /// </summary>
    public static string BackupRestore_PromptPassphraseTitle => Get(nameof(BackupRestore_PromptPassphraseTitle));
    public static string BackupRestore_PromptPassphraseMessage => Get(nameof(BackupRestore_PromptPassphraseMessage));
    public static string BackupRestore_PromptPassphraseAccept => Get(nameof(BackupRestore_PromptPassphraseAccept));
    public static string BackupRestore_PromptPassphraseCancel => Get(nameof(BackupRestore_PromptPassphraseCancel));
    public static string BackupRestore_StatusDownloading => Get(nameof(BackupRestore_StatusDownloading));
    public static string BackupRestore_StatusCloudSucceededFormat => Get(nameof(BackupRestore_StatusCloudSucceededFormat));
    public static string BackupRestore_StatusCloudFailedFormat => Get(nameof(BackupRestore_StatusCloudFailedFormat));
    /// <summary>
    /// The workspace and standalone confirm bodies are distinct keys sharing one
    /// BackupRestore_ConfirmTitle.
    /// </summary>
    public static string BackupRestore_ConfirmWorkspaceBody => Get(nameof(BackupRestore_ConfirmWorkspaceBody));
    public static string BackupRestore_ConfirmStandaloneBody => Get(nameof(BackupRestore_ConfirmStandaloneBody));
    public static string BackupRestore_ConfirmTitle => Get(nameof(BackupRestore_ConfirmTitle));
    public static string BackupRestore_ResultTitle => Get(nameof(BackupRestore_ResultTitle));
    public static string BackupRestore_SelectCompaniesWarning => Get(nameof(BackupRestore_SelectCompaniesWarning));
    public static string BackupRestore_OpenSafetyFolder => Get(nameof(BackupRestore_OpenSafetyFolder));
    public static string BackupRestore_RunRestore => Get(nameof(BackupRestore_RunRestore));
    public static string BackupRestore_TargetUnknown => Get(nameof(BackupRestore_TargetUnknown));
    /// <summary>
    /// Returned as stored. This class does not validate the shape or content of this text.
    /// </summary>
    public static string BackupRestore_FileFilter => Get(nameof(BackupRestore_FileFilter));
    /// <summary>
    /// The Yes, No and Unknown values and the Avail entries below them are separate keys, even
    /// though the words may overlap.
    /// </summary>
    public static string BackupRestore_ValueYes => Get(nameof(BackupRestore_ValueYes));
    public static string BackupRestore_ValueNo => Get(nameof(BackupRestore_ValueNo));
    public static string BackupRestore_ValueUnknown => Get(nameof(BackupRestore_ValueUnknown));
    public static string BackupRestore_AvailIncluded => Get(nameof(BackupRestore_AvailIncluded));
    public static string BackupRestore_AvailMissing => Get(nameof(BackupRestore_AvailMissing));
    public static string BackupRestore_AvailUnknown => Get(nameof(BackupRestore_AvailUnknown));
    /// <summary>
    /// The action and scope labels are plain lookups. BackupRestore_ScopeSelectedFormat alone is
    /// returned with placeholders unfilled.
    /// </summary>
    public static string BackupRestore_ActionRestore => Get(nameof(BackupRestore_ActionRestore));
    public static string BackupRestore_ActionSkip => Get(nameof(BackupRestore_ActionSkip));
    public static string BackupRestore_ActionSettingsOn => Get(nameof(BackupRestore_ActionSettingsOn));
    public static string BackupRestore_ActionSettingsOff => Get(nameof(BackupRestore_ActionSettingsOff));
    public static string BackupRestore_ScopeAll => Get(nameof(BackupRestore_ScopeAll));
    public static string BackupRestore_ScopeSelectedFormat => Get(nameof(BackupRestore_ScopeSelectedFormat));
    /// <summary>
    /// Each impact line is its own key, so each one can be reordered, dropped or translated
    /// independently.
    /// </summary>
    public static string BackupRestore_ImpactLine1 => Get(nameof(BackupRestore_ImpactLine1));
    public static string BackupRestore_ImpactLineDb => Get(nameof(BackupRestore_ImpactLineDb));
    public static string BackupRestore_ImpactLineDocs => Get(nameof(BackupRestore_ImpactLineDocs));
    public static string BackupRestore_ImpactLineSettings => Get(nameof(BackupRestore_ImpactLineSettings));
    public static string BackupRestore_ImpactLineTip => Get(nameof(BackupRestore_ImpactLineTip));
    /// <summary>
    /// The Exec lines mix Format entries, Target and Selected, with plain ones, AppDb and Safety.
    /// All are returned raw.
    /// </summary>
    public static string BackupRestore_ExecLineTargetFormat => Get(nameof(BackupRestore_ExecLineTargetFormat));
    public static string BackupRestore_ExecLineSelectedFormat => Get(nameof(BackupRestore_ExecLineSelectedFormat));
    public static string BackupRestore_ExecLineAppDb => Get(nameof(BackupRestore_ExecLineAppDb));
    public static string BackupRestore_ExecLineSafety => Get(nameof(BackupRestore_ExecLineSafety));
    public static string BackupRestore_SafetyOn => Get(nameof(BackupRestore_SafetyOn));
    public static string BackupRestore_SafetyOff => Get(nameof(BackupRestore_SafetyOff));
    /// <summary>
    /// The Meta_ entries are field labels, each resolved separately.
    /// BackupRestore_Meta_SecurityEncryptedFormat is the only Format key among them.
    /// </summary>
    public static string BackupRestore_Meta_BackupId => Get(nameof(BackupRestore_Meta_BackupId));
    public static string BackupRestore_Meta_Company => Get(nameof(BackupRestore_Meta_Company));
    public static string BackupRestore_Meta_CompanyId => Get(nameof(BackupRestore_Meta_CompanyId));
    public static string BackupRestore_Meta_CompaniesCount => Get(nameof(BackupRestore_Meta_CompaniesCount));
    public static string BackupRestore_Meta_CreatedUtc => Get(nameof(BackupRestore_Meta_CreatedUtc));
    public static string BackupRestore_Meta_CreatedLocal => Get(nameof(BackupRestore_Meta_CreatedLocal));
    public static string BackupRestore_Meta_CreatedBy => Get(nameof(BackupRestore_Meta_CreatedBy));
    public static string BackupRestore_Meta_Version => Get(nameof(BackupRestore_Meta_Version));
    public static string BackupRestore_Meta_Security => Get(nameof(BackupRestore_Meta_Security));
    public static string BackupRestore_Meta_SecurityEncryptedFormat => Get(nameof(BackupRestore_Meta_SecurityEncryptedFormat));
    public static string BackupRestore_Meta_SecurityPlain => Get(nameof(BackupRestore_Meta_SecurityPlain));
    public static string BackupRestore_Meta_CompanyPasscodeProtected => Get(nameof(BackupRestore_Meta_CompanyPasscodeProtected));
    public static string BackupRestore_Meta_IncludesAppDb => Get(nameof(BackupRestore_Meta_IncludesAppDb));
    public static string BackupRestore_Meta_IncludesCompanyDb => Get(nameof(BackupRestore_Meta_IncludesCompanyDb));
    public static string BackupRestore_Meta_IncludesDocuments => Get(nameof(BackupRestore_Meta_IncludesDocuments));
    public static string BackupRestore_Meta_IncludesTaxForms => Get(nameof(BackupRestore_Meta_IncludesTaxForms));
    public static string BackupRestore_Meta_IncludesSettings => Get(nameof(BackupRestore_Meta_IncludesSettings));
    public static string BackupRestore_Meta_CompanyDocFiles => Get(nameof(BackupRestore_Meta_CompanyDocFiles));
    public static string BackupRestore_Meta_YearEndDocFiles => Get(nameof(BackupRestore_Meta_YearEndDocFiles));
    public static string BackupRestore_Meta_SourceMachine => Get(nameof(BackupRestore_Meta_SourceMachine));
    public static string BackupRestore_Meta_Stores => Get(nameof(BackupRestore_Meta_Stores));
    public static string BackupRestore_Meta_FileName => Get(nameof(BackupRestore_Meta_FileName));
    public static string BackupRestore_Meta_FileSize => Get(nameof(BackupRestore_Meta_FileSize));
    public static string BackupRestore_Meta_Notes => Get(nameof(BackupRestore_Meta_Notes));
    /// <summary>
    /// The BackupScope_ entries are option labels. Their order here has no bearing on any list
    /// order shown elsewhere.
    /// </summary>
    public static string BackupRestore_BackupScopeTitle => Get(nameof(BackupRestore_BackupScopeTitle));
    public static string BackupRestore_BackupScope_AppDb => Get(nameof(BackupRestore_BackupScope_AppDb));
    public static string BackupRestore_BackupScope_CompanyDb => Get(nameof(BackupRestore_BackupScope_CompanyDb));
    public static string BackupRestore_BackupScope_CompanyDocs => Get(nameof(BackupRestore_BackupScope_CompanyDocs));
    public static string BackupRestore_BackupScope_YearEnd => Get(nameof(BackupRestore_BackupScope_YearEnd));
    public static string BackupRestore_BackupScope_TaxExports => Get(nameof(BackupRestore_BackupScope_TaxExports));
    public static string BackupRestore_BackupScope_SettingsOptional => Get(nameof(BackupRestore_BackupScope_SettingsOptional));
    /// <summary>
    /// The three preset labels are independent keys with the usual key-text fallback.
    /// </summary>
    public static string BackupRestore_QuickPresetsTitle => Get(nameof(BackupRestore_QuickPresetsTitle));
    public static string BackupRestore_Preset_FullProtection => Get(nameof(BackupRestore_Preset_FullProtection));
    public static string BackupRestore_Preset_FastOperational => Get(nameof(BackupRestore_Preset_FastOperational));
    public static string BackupRestore_Preset_ComplianceForms => Get(nameof(BackupRestore_Preset_ComplianceForms));
    public static string BackupRestore_CloudRetentionForCompany => Get(nameof(BackupRestore_CloudRetentionForCompany));
    public static string BackupRestore_BackupNotesLabel => Get(nameof(BackupRestore_BackupNotesLabel));
    /// <summary>
    /// The step title and scope labels, each with a separate hint key, resolve independently.
    /// </summary>
    public static string BackupRestore_StepWhatTitle => Get(nameof(BackupRestore_StepWhatTitle));
    public static string BackupRestore_Scope_ThisCompany => Get(nameof(BackupRestore_Scope_ThisCompany));
    public static string BackupRestore_Scope_ThisCompanyHint => Get(nameof(BackupRestore_Scope_ThisCompanyHint));
    public static string BackupRestore_Scope_FullEnvironment => Get(nameof(BackupRestore_Scope_FullEnvironment));
    /// <summary>
    /// The last property follows the same nameof pattern as every entry above. Any key added later
    /// must match its resource entry name exactly, or it will display its own name.
    /// </summary>
    public static string BackupRestore_Scope_FullEnvironmentHint => Get(nameof(BackupRestore_Scope_FullEnvironmentHint));
}
