/*
 * Exposes the app's page text as read-only static string properties, each of which passes one
 * fixed key string to Get and returns the result unchanged. The properties hold no state and cache
 * nothing, so every read of any property makes a fresh Get call and yields whatever Get returns at
 * that moment. In every property shown, the key literal is spelled exactly like the property name.
 * Members are grouped by a page-named prefix, mostly under section comments, and callers read them
 * directly on the static class.
 */
using System.Resources;

namespace zendeDex.Resources.Strings;

public static partial class AppResources
{
    /// <summary>
    /// Opens the device-management group, which runs to ManageDevices_Error_DeviceLimit and, unlike
    /// the groups below, has no section heading of its own. Each getter is an expression body, so
    /// every read is a method call. A caller that shows the same text in many rows can read it once
    /// into a local to avoid repeated Get calls.
    /// </summary>
    public static string ManageDevices_Error_NotFound => Get("ManageDevices_Error_NotFound");
    public static string ManageDevices_Error_Generic => Get("ManageDevices_Error_Generic");
    /// <summary>
    /// SignedOut and RemoteDeactivated each split into a Title key and a Body key. The two halves
    /// are separate lookups, so a dialog that uses both reads two properties and makes two Get
    /// calls.
    /// </summary>
    public static string ManageDevices_SignedOutTitle => Get("ManageDevices_SignedOutTitle");
    public static string ManageDevices_SignedOutBody => Get("ManageDevices_SignedOutBody");
    public static string ManageDevices_RemoteDeactivatedTitle => Get("ManageDevices_RemoteDeactivatedTitle");
    public static string ManageDevices_RemoteDeactivatedBody => Get("ManageDevices_RemoteDeactivatedBody");
    public static string ManageDevices_MustReactivateThisDevice => Get("ManageDevices_MustReactivateThisDevice");
    public static string ManageDevices_ThisDeviceReactivatedHint => Get("ManageDevices_ThisDeviceReactivatedHint");
    /// <summary>
    /// Block, Reactivate and Delete each have matching ConfirmXTitle and ConfirmXBody keys below.
    /// Block also has ConfirmBlockSelfBody, which gives it three confirm strings where the other
    /// two actions have two. An action added in the same style would add its own set of keys
    /// alongside these.
    /// </summary>
    public static string ManageDevices_Block => Get("ManageDevices_Block");
    public static string ManageDevices_Reactivate => Get("ManageDevices_Reactivate");
    public static string ManageDevices_Delete => Get("ManageDevices_Delete");
    public static string ManageDevices_ConfirmBlockTitle => Get("ManageDevices_ConfirmBlockTitle");
    public static string ManageDevices_ConfirmBlockBody => Get("ManageDevices_ConfirmBlockBody");
    public static string ManageDevices_ConfirmBlockSelfBody => Get("ManageDevices_ConfirmBlockSelfBody");
    public static string ManageDevices_ConfirmReactivateTitle => Get("ManageDevices_ConfirmReactivateTitle");
    public static string ManageDevices_ConfirmReactivateBody => Get("ManageDevices_ConfirmReactivateBody");
    public static string ManageDevices_ConfirmDeleteTitle => Get("ManageDevices_ConfirmDeleteTitle");
    public static string ManageDevices_ConfirmDeleteBody => Get("ManageDevices_ConfirmDeleteBody");
    /// <summary>
    /// StatusDeleted and Error_DeviceLimit keep the ManageDevices_ prefix even though they follow
    /// the confirm strings, so the group is contiguous by prefix rather than by kind of text.
    /// </summary>
    public static string ManageDevices_StatusDeleted => Get("ManageDevices_StatusDeleted");
    public static string ManageDevices_Error_DeviceLimit => Get("ManageDevices_Error_DeviceLimit");
    /// <summary>
    /// These two keys use the SessionEnded_ prefix yet sit inside the device-management run, before
    /// the Login heading. A search for ManageDevices_ will not find them.
    /// </summary>
    public static string SessionEnded_SignedInElsewhereTitle => Get("SessionEnded_SignedInElsewhereTitle");
    public static string SessionEnded_SignedInElsewhereBody => Get("SessionEnded_SignedInElsewhereBody");

    // ── LoginPage: OTP + passcode feedback (Login_*) ──
    public static string Login_Error_OtpInvalidInput => Get("Login_Error_OtpInvalidInput");
    /// <summary>
    /// The Otp error keys form a family of six, counting InvalidInput just above, and the Passcode
    /// error keys a family of three. Both families use the names RateLimited and ServerError, so
    /// the same failure name leads to a different key depending on which family the caller picks.
    /// </summary>
    public static string Login_Error_OtpAccountNotFound => Get("Login_Error_OtpAccountNotFound");
    public static string Login_Error_OtpRateLimited => Get("Login_Error_OtpRateLimited");
    public static string Login_Error_OtpDeliveryUnavailable => Get("Login_Error_OtpDeliveryUnavailable");
    public static string Login_Error_OtpServerError => Get("Login_Error_OtpServerError");
    public static string Login_Error_OtpInvalidCode => Get("Login_Error_OtpInvalidCode");
    public static string Login_Error_PasscodeInvalid => Get("Login_Error_PasscodeInvalid");
    public static string Login_Error_PasscodeRateLimited => Get("Login_Error_PasscodeRateLimited");
    public static string Login_Error_PasscodeServerError => Get("Login_Error_PasscodeServerError");
    /// <summary>
    /// NoNetwork contains neither Otp nor Passcode, so it is the one login error key tied to
    /// neither family.
    /// </summary>
    public static string Login_Error_NoNetwork => Get("Login_Error_NoNetwork");
    /// <summary>
    /// The remaining Login_ keys lack the Error_ segment, which is what separates them from the
    /// error keys within this prefix.
    /// </summary>
    public static string Login_SignInWithPasscode => Get("Login_SignInWithPasscode");
    public static string Login_SendOtp => Get("Login_SendOtp");
    public static string Login_VerifyOtpSignIn => Get("Login_VerifyOtpSignIn");
    public static string Login_BackToLanding => Get("Login_BackToLanding");
    public static string Login_BackToSignIn => Get("Login_BackToSignIn");

    // ── RegistrationPage (Registration_*) ──
    public static string Registration_Title => Get("Registration_Title");
    /// <summary>
    /// After Title and Subtitle come the NextStep and Form pairs and then three Step pairs
    /// (Account, Passcode, Otp), each a Title key followed by a Hint key.
    /// </summary>
    public static string Registration_Subtitle => Get("Registration_Subtitle");
    public static string Registration_NextStepTitle => Get("Registration_NextStepTitle");
    public static string Registration_NextStepBody => Get("Registration_NextStepBody");
    public static string Registration_FormTitle => Get("Registration_FormTitle");
    public static string Registration_FormSubtitle => Get("Registration_FormSubtitle");
    public static string Registration_StepAccountTitle => Get("Registration_StepAccountTitle");
    public static string Registration_StepAccountHint => Get("Registration_StepAccountHint");
    public static string Registration_StepPasscodeTitle => Get("Registration_StepPasscodeTitle");
    public static string Registration_StepPasscodeHint => Get("Registration_StepPasscodeHint");
    public static string Registration_StepOtpTitle => Get("Registration_StepOtpTitle");
    public static string Registration_StepOtpHint => Get("Registration_StepOtpHint");
    /// <summary>
    /// OtpStatusPending and OtpStatusSent are separate keys, so moving from one text to the other
    /// means reading the other property. Nothing here derives either text from a shared string.
    /// </summary>
    public static string Registration_OtpStatusPending => Get("Registration_OtpStatusPending");
    public static string Registration_OtpStatusSent => Get("Registration_OtpStatusSent");
    public static string Registration_PhoneLabel => Get("Registration_PhoneLabel");
    public static string Registration_PasscodeLabel => Get("Registration_PasscodeLabel");
    public static string Registration_ConfirmPasscodeLabel => Get("Registration_ConfirmPasscodeLabel");
    public static string Registration_StatusLabel => Get("Registration_StatusLabel");
    /// <summary>
    /// StatusFormat and OtpRequestedFormat are the first keys in this group that end in Format.
    /// Like every other getter, these do no formatting: the fetched string is returned untouched,
    /// and any substitution happens at the caller.
    /// </summary>
    public static string Registration_StatusFormat => Get("Registration_StatusFormat");
    public static string Registration_OtpStepLabel => Get("Registration_OtpStepLabel");
    public static string Registration_OtpRequestedFormat => Get("Registration_OtpRequestedFormat");
    public static string Registration_VerifyOtp => Get("Registration_VerifyOtp");
    /// <summary>
    /// These two error keys begin with Register_ rather than Registration_ even though they sit in
    /// this section, so a search or filter for Registration_ skips them.
    /// </summary>
    public static string Register_Error_RegisterValidation => Get("Register_Error_RegisterValidation");
    public static string Register_Error_RegisterServerError => Get("Register_Error_RegisterServerError");

    // ── DevicePage (Device_*) ──
    public static string Device_Title => Get("Device_Title");
    /// <summary>
    /// The eight Device properties from Title to StationType map one-to-one onto eight distinct
    /// keys, and no key is reused between them.
    /// </summary>
    public static string Device_Subtitle => Get("Device_Subtitle");
    public static string Device_DeviceId => Get("Device_DeviceId");
    public static string Device_MachineName => Get("Device_MachineName");
    public static string Device_OsVersion => Get("Device_OsVersion");
    public static string Device_HardwareHash => Get("Device_HardwareHash");
    public static string Device_StoreSelection => Get("Device_StoreSelection");
    public static string Device_StationType => Get("Device_StationType");

    // ── StoreSetupPage (StoreSetup_*) ──
    public static string StoreSetup_Title => Get("StoreSetup_Title");
    /// <summary>
    /// Renaming one of these properties leaves its key literal untouched, which breaks the
    /// name-equals-key pattern unless the literal is edited along with it. Editing only the literal
    /// changes which entry Get is asked for, while the property name stays the same.
    /// </summary>
    public static string StoreSetup_Subtitle => Get("StoreSetup_Subtitle");
    public static string StoreSetup_StoreName => Get("StoreSetup_StoreName");
    public static string StoreSetup_StoreCode => Get("StoreSetup_StoreCode");
    public static string StoreSetup_Address => Get("StoreSetup_Address");
    public static string StoreSetup_StationName => Get("StoreSetup_StationName");
    public static string StoreSetup_Finish => Get("StoreSetup_Finish");

    // ── CompanyListPage (CompanyList_*) ──
    public static string CompanyList_Title => Get("CompanyList_Title");
    /// <summary>
    /// CompanyList is a large group of thirty-one keys. The Col, View, Filter, SearchResult, Empty
    /// and Status runs each sit together, which keeps related keys easy to find when adding one.
    /// </summary>
    public static string CompanyList_Subtitle => Get("CompanyList_Subtitle");
    public static string CompanyList_SearchTooltip => Get("CompanyList_SearchTooltip");
    public static string CompanyList_BusinessCategory => Get("CompanyList_BusinessCategory");
    public static string CompanyList_View => Get("CompanyList_View");
    public static string CompanyList_EinPrefix => Get("CompanyList_EinPrefix");
    public static string CompanyList_StatusPrefix => Get("CompanyList_StatusPrefix");
    public static string CompanyList_PasscodeOpenTooltip => Get("CompanyList_PasscodeOpenTooltip");
    public static string CompanyList_PasscodeCompanyTooltip => Get("CompanyList_PasscodeCompanyTooltip");
    /// <summary>
    /// Eight column-header keys carry the Col segment: LegalName, Ein, State, Status, Security,
    /// Passcode, Actions and Message. A table that reads these getters while drawing calls Get once
    /// for each read.
    /// </summary>
    public static string CompanyList_ColLegalName => Get("CompanyList_ColLegalName");
    public static string CompanyList_ColEin => Get("CompanyList_ColEin");
    public static string CompanyList_ColState => Get("CompanyList_ColState");
    public static string CompanyList_ColStatus => Get("CompanyList_ColStatus");
    public static string CompanyList_ColSecurity => Get("CompanyList_ColSecurity");
    public static string CompanyList_ColPasscode => Get("CompanyList_ColPasscode");
    public static string CompanyList_ColActions => Get("CompanyList_ColActions");
    public static string CompanyList_ColMessage => Get("CompanyList_ColMessage");
    public static string CompanyList_FilterAll => Get("CompanyList_FilterAll");
    public static string CompanyList_ViewCards => Get("CompanyList_ViewCards");
    public static string CompanyList_ViewList => Get("CompanyList_ViewList");
    /// <summary>
    /// Both SearchResult keys end in Format. Choosing between them is up to the caller, since these
    /// getters take no count or search text.
    /// </summary>
    public static string CompanyList_SearchResultCompaniesFormat => Get("CompanyList_SearchResultCompaniesFormat");
    public static string CompanyList_SearchResultMatchesFormat => Get("CompanyList_SearchResultMatchesFormat");
    /// <summary>
    /// EmptyNoMatch and EmptyNoCompanies are distinct keys. Which one applies is decided by the
    /// caller, because this class takes no inputs.
    /// </summary>
    public static string CompanyList_EmptyNoMatch => Get("CompanyList_EmptyNoMatch");
    public static string CompanyList_EmptyNoCompanies => Get("CompanyList_EmptyNoCompanies");
    public static string CompanyList_StatusSetupPasscode => Get("CompanyList_StatusSetupPasscode");
    /// <summary>
    /// StatusTooManyAttemptsFormat and StatusIncorrectPasscodeFormat are the Format-suffixed
    /// members of the Status run, interleaved with the plain StatusSetupPasscode and
    /// StatusEnterPasscode keys.
    /// </summary>
    public static string CompanyList_StatusTooManyAttemptsFormat => Get("CompanyList_StatusTooManyAttemptsFormat");
    public static string CompanyList_StatusEnterPasscode => Get("CompanyList_StatusEnterPasscode");
    public static string CompanyList_StatusIncorrectPasscodeFormat => Get("CompanyList_StatusIncorrectPasscodeFormat");
    public static string CompanyList_SecurityPasscodeProtected => Get("CompanyList_SecurityPasscodeProtected");
    /// <summary>
    /// Show and Hide are a pair of keys read independently. Switching the text between them is a
    /// matter of which property the caller reads.
    /// </summary>
    public static string CompanyList_Show => Get("CompanyList_Show");
    public static string CompanyList_Hide => Get("CompanyList_Hide");

    // ── CompanyHomePage (CompanyHome_*) ──
    public static string CompanyHome_Title => Get("CompanyHome_Title");
    /// <summary>
    /// CompanyHome has four keys, the smallest headed group, and CompanyPrefix is the only one of
    /// them whose key ends in Prefix.
    /// </summary>
    public static string CompanyHome_Subtitle => Get("CompanyHome_Subtitle");
    public static string CompanyHome_CompanyPrefix => Get("CompanyHome_CompanyPrefix");
    public static string CompanyHome_OpenCompanyCard => Get("CompanyHome_OpenCompanyCard");

    // ── AddCompanyPage (AddCompany_*) ──
    public static string AddCompany_Title => Get("AddCompany_Title");
    /// <summary>
    /// AddCompany keys fall into field labels, three Status keys and the Issue entries. Among the
    /// keys before ReadinessCheck, NameRequired is the only one ending in Required.
    /// </summary>
    public static string AddCompany_Subtitle => Get("AddCompany_Subtitle");
    public static string AddCompany_NameRequired => Get("AddCompany_NameRequired");
    public static string AddCompany_Ein => Get("AddCompany_Ein");
    public static string AddCompany_Phone => Get("AddCompany_Phone");
    public static string AddCompany_Email => Get("AddCompany_Email");
    public static string AddCompany_AddressStreet => Get("AddCompany_AddressStreet");
    public static string AddCompany_City => Get("AddCompany_City");
    public static string AddCompany_State => Get("AddCompany_State");
    public static string AddCompany_Zip => Get("AddCompany_Zip");
    public static string AddCompany_StartDate => Get("AddCompany_StartDate");
    public static string AddCompany_Notes => Get("AddCompany_Notes");
    public static string AddCompany_ReadinessCheck => Get("AddCompany_ReadinessCheck");
    /// <summary>
    /// ReadyToSave, MissingRequired and ReadinessFailed are three separate strings. The getters
    /// never merge them or pick among them.
    /// </summary>
    public static string AddCompany_StatusReadyToSave => Get("AddCompany_StatusReadyToSave");
    public static string AddCompany_StatusMissingRequired => Get("AddCompany_StatusMissingRequired");
    public static string AddCompany_StatusReadinessFailed => Get("AddCompany_StatusReadinessFailed");
    /// <summary>
    /// Issue keys name six fields (CompanyName, Ein, AddressStreet, City, State, Zip) and are
    /// followed by IssueRequired. Three Message keys exist, for Ein, State and Zip only;
    /// CompanyName, AddressStreet and City have no Message counterpart.
    /// </summary>
    public static string AddCompany_IssueCompanyName => Get("AddCompany_IssueCompanyName");
    public static string AddCompany_IssueEin => Get("AddCompany_IssueEin");
    public static string AddCompany_IssueAddressStreet => Get("AddCompany_IssueAddressStreet");
    public static string AddCompany_IssueCity => Get("AddCompany_IssueCity");
    public static string AddCompany_IssueState => Get("AddCompany_IssueState");
    public static string AddCompany_IssueZip => Get("AddCompany_IssueZip");
    public static string AddCompany_IssueRequired => Get("AddCompany_IssueRequired");
    public static string AddCompany_IssueEinMessage => Get("AddCompany_IssueEinMessage");
    public static string AddCompany_IssueStateMessage => Get("AddCompany_IssueStateMessage");
    public static string AddCompany_IssueZipMessage => Get("AddCompany_IssueZipMessage");

    // ── UserManagementPage (UserManagement_*) ──
    public static string UserManagement_Title => Get("UserManagement_Title");
    /// <summary>
    /// UserManagement is the second-largest group, with forty-one keys. Its members are interleaved
    /// by kind rather than sorted, so a new key is easiest to keep grouped when placed next to
    /// others with the same segment.
    /// </summary>
    public static string UserManagement_Subtitle => Get("UserManagement_Subtitle");
    public static string UserManagement_CompanyFormat => Get("UserManagement_CompanyFormat");
    public static string UserManagement_RoleManagement => Get("UserManagement_RoleManagement");
    public static string UserManagement_RoleManagementSubtitle => Get("UserManagement_RoleManagementSubtitle");
    public static string UserManagement_SaveRole => Get("UserManagement_SaveRole");
    public static string UserManagement_CapabilityHeader => Get("UserManagement_CapabilityHeader");
    public static string UserManagement_AccessHeader => Get("UserManagement_AccessHeader");
    public static string UserManagement_AdminRecoveryTools => Get("UserManagement_AdminRecoveryTools");
    /// <summary>
    /// Backups, Restore, SafeMode, DrWizard, Snapshots and Timeline match, one-to-one and in the
    /// same order, the six Hint keys further down, from HintBackups to HintTimeline.
    /// </summary>
    public static string UserManagement_Backups => Get("UserManagement_Backups");
    public static string UserManagement_Restore => Get("UserManagement_Restore");
    public static string UserManagement_SafeMode => Get("UserManagement_SafeMode");
    public static string UserManagement_DrWizard => Get("UserManagement_DrWizard");
    public static string UserManagement_Snapshots => Get("UserManagement_Snapshots");
    public static string UserManagement_Timeline => Get("UserManagement_Timeline");
    public static string UserManagement_SelectRolePrompt => Get("UserManagement_SelectRolePrompt");
    /// <summary>
    /// Four Capability keys name single capabilities. CapabilityHeader above and
    /// CapabilityStatusAllowed and CapabilityStatusBlocked at the end of the group also start with
    /// Capability, so filtering on that segment returns seven keys.
    /// </summary>
    public static string UserManagement_CapabilityAskAiAssistant => Get("UserManagement_CapabilityAskAiAssistant");
    public static string UserManagement_CapabilityBulkActions => Get("UserManagement_CapabilityBulkActions");
    public static string UserManagement_CapabilitySwitchCompany => Get("UserManagement_CapabilitySwitchCompany");
    public static string UserManagement_CapabilityReadOnlyWorkspace => Get("UserManagement_CapabilityReadOnlyWorkspace");
    /// <summary>
    /// These getters test no service. They only return text for their keys, the same way as every
    /// other property here.
    /// </summary>
    public static string UserManagement_SnapshotServiceNotInitialized => Get("UserManagement_SnapshotServiceNotInitialized");
    public static string UserManagement_TimelineServiceNotInitialized => Get("UserManagement_TimelineServiceNotInitialized");
    public static string UserManagement_WindowVersioning => Get("UserManagement_WindowVersioning");
    public static string UserManagement_WindowTimeline => Get("UserManagement_WindowTimeline");
    /// <summary>
    /// Four keys ending in Format sit together here (CurrentRole, LoadRoleFailed, RoleUpdated,
    /// SaveRoleFailed), while a fifth, CompanyFormat, is near the top of the group.
    /// </summary>
    public static string UserManagement_CurrentRoleFormat => Get("UserManagement_CurrentRoleFormat");
    public static string UserManagement_LoadRoleFailedFormat => Get("UserManagement_LoadRoleFailedFormat");
    public static string UserManagement_RoleUpdatedFormat => Get("UserManagement_RoleUpdatedFormat");
    public static string UserManagement_SaveRoleFailedFormat => Get("UserManagement_SaveRoleFailedFormat");
    public static string UserManagement_CurrentRoleLabel => Get("UserManagement_CurrentRoleLabel");
    public static string UserManagement_WorkspaceRoleLabel => Get("UserManagement_WorkspaceRoleLabel");
    public static string UserManagement_AccessPreviewSection => Get("UserManagement_AccessPreviewSection");
    public static string UserManagement_SavingRole => Get("UserManagement_SavingRole");
    public static string UserManagement_RecoveryIntro => Get("UserManagement_RecoveryIntro");
    public static string UserManagement_HintBackups => Get("UserManagement_HintBackups");
    public static string UserManagement_HintRestore => Get("UserManagement_HintRestore");
    public static string UserManagement_HintSafeMode => Get("UserManagement_HintSafeMode");
    public static string UserManagement_HintDrWizard => Get("UserManagement_HintDrWizard");
    public static string UserManagement_HintSnapshots => Get("UserManagement_HintSnapshots");
    public static string UserManagement_HintTimeline => Get("UserManagement_HintTimeline");
    public static string UserManagement_CapabilityStatusAllowed => Get("UserManagement_CapabilityStatusAllowed");
    public static string UserManagement_CapabilityStatusBlocked => Get("UserManagement_CapabilityStatusBlocked");

    // ── PortalManagementPage (PortalManagement_*) ──
    public static string PortalManagement_Title => Get("PortalManagement_Title");
    /// <summary>
    /// PortalManagement is the largest group, with forty-five keys, and it ends with most of the
    /// Format-suffixed keys in the file.
    /// </summary>
    public static string PortalManagement_Subtitle => Get("PortalManagement_Subtitle");
    public static string PortalManagement_OpenPortal => Get("PortalManagement_OpenPortal");
    public static string PortalManagement_Refresh => Get("PortalManagement_Refresh");
    /// <summary>
    /// Employee and Vendor use parallel keys: InviteEmployee and InviteVendor, their Intro keys,
    /// EmployeeEmailTooltip and VendorEmailTooltip, and further down EmployeeInvitedPasswordFormat
    /// and VendorInvitedPasswordFormat. A further invitee kind would need a key in each of these
    /// sets.
    /// </summary>
    public static string PortalManagement_InviteEmployee => Get("PortalManagement_InviteEmployee");
    public static string PortalManagement_InviteEmployeeIntro => Get("PortalManagement_InviteEmployeeIntro");
    public static string PortalManagement_InviteVendor => Get("PortalManagement_InviteVendor");
    public static string PortalManagement_InviteVendorIntro => Get("PortalManagement_InviteVendorIntro");
    public static string PortalManagement_InviteEmailLabel => Get("PortalManagement_InviteEmailLabel");
    public static string PortalManagement_EmployeeEmailTooltip => Get("PortalManagement_EmployeeEmailTooltip");
    public static string PortalManagement_VendorEmailTooltip => Get("PortalManagement_VendorEmailTooltip");
    public static string PortalManagement_InviteToPortal => Get("PortalManagement_InviteToPortal");
    public static string PortalManagement_PortalUsersSection => Get("PortalManagement_PortalUsersSection");
    public static string PortalManagement_UserCountFormat => Get("PortalManagement_UserCountFormat");
    public static string PortalManagement_LogCountFormat => Get("PortalManagement_LogCountFormat");
    public static string PortalManagement_PortalUsersIntro => Get("PortalManagement_PortalUsersIntro");
    public static string PortalManagement_NoPortalUsers => Get("PortalManagement_NoPortalUsers");
    public static string PortalManagement_ResetPassword => Get("PortalManagement_ResetPassword");
    public static string PortalManagement_DisableAccess => Get("PortalManagement_DisableAccess");
    public static string PortalManagement_ActivityLogsSection => Get("PortalManagement_ActivityLogsSection");
    public static string PortalManagement_ActivityLogsIntro => Get("PortalManagement_ActivityLogsIntro");
    public static string PortalManagement_NoActivityLogs => Get("PortalManagement_NoActivityLogs");
    /// <summary>
    /// Eleven Col keys run together here, from ColEmail to ColUserAgent. Each one is a separate
    /// lookup.
    /// </summary>
    public static string PortalManagement_ColEmail => Get("PortalManagement_ColEmail");
    public static string PortalManagement_ColRole => Get("PortalManagement_ColRole");
    public static string PortalManagement_ColStatus => Get("PortalManagement_ColStatus");
    public static string PortalManagement_ColDisabled => Get("PortalManagement_ColDisabled");
    public static string PortalManagement_ColLastAccess => Get("PortalManagement_ColLastAccess");
    public static string PortalManagement_ColUserId => Get("PortalManagement_ColUserId");
    public static string PortalManagement_ColDocument => Get("PortalManagement_ColDocument");
    public static string PortalManagement_ColYear => Get("PortalManagement_ColYear");
    public static string PortalManagement_ColTimestamp => Get("PortalManagement_ColTimestamp");
    public static string PortalManagement_ColIpAddress => Get("PortalManagement_ColIpAddress");
    public static string PortalManagement_ColUserAgent => Get("PortalManagement_ColUserAgent");
    /// <summary>
    /// Ten of the twelve keys from here to the end of the group end in Format; DisableConfirmTitle
    /// and AccessDisabled do not. Failed keys exist for Refresh, Invite, Reset, Disable and
    /// OpenPortal.
    /// </summary>
    public static string PortalManagement_LoadedStatusFormat => Get("PortalManagement_LoadedStatusFormat");
    public static string PortalManagement_RefreshFailedFormat => Get("PortalManagement_RefreshFailedFormat");
    public static string PortalManagement_EmployeeInvitedPasswordFormat => Get("PortalManagement_EmployeeInvitedPasswordFormat");
    public static string PortalManagement_VendorInvitedPasswordFormat => Get("PortalManagement_VendorInvitedPasswordFormat");
    public static string PortalManagement_InviteFailedFormat => Get("PortalManagement_InviteFailedFormat");
    public static string PortalManagement_ResetPasswordFormat => Get("PortalManagement_ResetPasswordFormat");
    public static string PortalManagement_ResetFailedFormat => Get("PortalManagement_ResetFailedFormat");
    /// <summary>
    /// Disable has DisableConfirmTitle, DisableConfirmFormat and DisableFailedFormat, with
    /// AccessDisabled between them. These getters only return text and confirm nothing.
    /// </summary>
    public static string PortalManagement_DisableConfirmTitle => Get("PortalManagement_DisableConfirmTitle");
    public static string PortalManagement_DisableConfirmFormat => Get("PortalManagement_DisableConfirmFormat");
    public static string PortalManagement_AccessDisabled => Get("PortalManagement_AccessDisabled");
    public static string PortalManagement_DisableFailedFormat => Get("PortalManagement_DisableFailedFormat");
    public static string PortalManagement_OpenPortalFailedFormat => Get("PortalManagement_OpenPortalFailedFormat");

    // ── CompanyCardPage (CompanyCard_*) ──
    public static string CompanyCard_PrefixDba => Get("CompanyCard_PrefixDba");
    /// <summary>
    /// CompanyCard opens with four Prefix keys (Dba, Ein, Status, Passcode). CompanyList spells the
    /// same idea as EinPrefix and StatusPrefix, with Prefix at the end, so the two groups order
    /// this segment differently.
    /// </summary>
    public static string CompanyCard_PrefixEin => Get("CompanyCard_PrefixEin");
    public static string CompanyCard_PrefixStatus => Get("CompanyCard_PrefixStatus");
    public static string CompanyCard_PrefixPasscode => Get("CompanyCard_PrefixPasscode");
    public static string CompanyCard_ArchiveCompany => Get("CompanyCard_ArchiveCompany");
    public static string CompanyCard_DeleteCompany => Get("CompanyCard_DeleteCompany");
    public static string CompanyCard_ResetPasscode => Get("CompanyCard_ResetPasscode");
    public static string CompanyCard_OpenWorkspace => Get("CompanyCard_OpenWorkspace");
    /// <summary>
    /// The keys from OpenCompanyDataFile through OpenRestoreWizard, and DataRecoverySection,
    /// resolve to text only. Reading them opens nothing.
    /// </summary>
    public static string CompanyCard_OpenCompanyDataFile => Get("CompanyCard_OpenCompanyDataFile");
    public static string CompanyCard_OpenCompanyBackupsFolder => Get("CompanyCard_OpenCompanyBackupsFolder");
    public static string CompanyCard_OpenBackupCenter => Get("CompanyCard_OpenBackupCenter");
    public static string CompanyCard_OpenRestoreWizard => Get("CompanyCard_OpenRestoreWizard");
    public static string CompanyCard_DataRecoverySection => Get("CompanyCard_DataRecoverySection");
    public static string CompanyCard_RequestLock => Get("CompanyCard_RequestLock");
    public static string CompanyCard_TabCompanyDetails => Get("CompanyCard_TabCompanyDetails");
    public static string CompanyCard_CompanyDetailsTitle => Get("CompanyCard_CompanyDetailsTitle");
    public static string CompanyCard_CompanyDetailsSubtitle => Get("CompanyCard_CompanyDetailsSubtitle");
    public static string CompanyCard_LegalNameRequired => Get("CompanyCard_LegalNameRequired");
    public static string CompanyCard_DbaName => Get("CompanyCard_DbaName");
    public static string CompanyCard_LegalEntityType => Get("CompanyCard_LegalEntityType");
    /// <summary>
    /// Ten LegalEntity_ keys follow, one for each suffix. Each is its own lookup, so a list of
    /// choices built from these properties makes ten Get calls every time it is built.
    /// </summary>
    public static string CompanyCard_LegalEntity_SoleProprietorship => Get("CompanyCard_LegalEntity_SoleProprietorship");
    public static string CompanyCard_LegalEntity_SingleMemberLlc => Get("CompanyCard_LegalEntity_SingleMemberLlc");
    public static string CompanyCard_LegalEntity_MultiMemberLlc => Get("CompanyCard_LegalEntity_MultiMemberLlc");
    public static string CompanyCard_LegalEntity_Partnership => Get("CompanyCard_LegalEntity_Partnership");
    public static string CompanyCard_LegalEntity_Llp => Get("CompanyCard_LegalEntity_Llp");
    public static string CompanyCard_LegalEntity_Lp => Get("CompanyCard_LegalEntity_Lp");
    public static string CompanyCard_LegalEntity_CCorp => Get("CompanyCard_LegalEntity_CCorp");
    public static string CompanyCard_LegalEntity_SCorp => Get("CompanyCard_LegalEntity_SCorp");
    public static string CompanyCard_LegalEntity_Pllc => Get("CompanyCard_LegalEntity_Pllc");
    public static string CompanyCard_LegalEntity_Nonprofit => Get("CompanyCard_LegalEntity_Nonprofit");
    /// <summary>
    /// The field keys from Industry to Website share no segment beyond CompanyCard_. Their order in
    /// the file does not affect lookup, because each property names its key directly.
    /// </summary>
    public static string CompanyCard_Industry => Get("CompanyCard_Industry");
    public static string CompanyCard_BusinessType => Get("CompanyCard_BusinessType");
    public static string CompanyCard_BusinessCategory => Get("CompanyCard_BusinessCategory");
    public static string CompanyCard_NaicsCode => Get("CompanyCard_NaicsCode");
    public static string CompanyCard_Address => Get("CompanyCard_Address");
    public static string CompanyCard_ZipCode => Get("CompanyCard_ZipCode");
    public static string CompanyCard_Website => Get("CompanyCard_Website");
    /// <summary>
    /// SalonManagementBaseUrl and its Hint are the last pair. As with every property here, the
    /// getter does not detect a missing or renamed entry: it returns whatever Get gives back for
    /// the literal.
    /// </summary>
    public static string CompanyCard_SalonManagementBaseUrl => Get("CompanyCard_SalonManagementBaseUrl");
    public static string CompanyCard_SalonManagementBaseUrlHint => Get("CompanyCard_SalonManagementBaseUrlHint");
}
