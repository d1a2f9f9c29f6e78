using System;
using System.Resources;

namespace zendeDex.Resources.Strings
{
    public static partial class AppResources
    {
        public static string BackupRestore_StepHowTitle
        {
            get { return Get("BackupRestore_StepHowTitle"); }
        }

        public static string BackupRestore_Destination_LocalAlways
        {
            get { return Get("BackupRestore_Destination_LocalAlways"); }
        }

        public static string BackupRestore_Destination_AlsoCloud
        {
            get { return Get("BackupRestore_Destination_AlsoCloud"); }
        }

        public static string BackupRestore_AdvancedContentsTitle
        {
            get { return Get("BackupRestore_AdvancedContentsTitle"); }
        }

        public static string BackupRestore_EstimatedSizeCalculating
        {
            get { return Get("BackupRestore_EstimatedSizeCalculating"); }
        }

        public static string BackupRestore_EstimatedSizeFormat
        {
            get { return Get("BackupRestore_EstimatedSizeFormat"); }
        }

        public static string BackupRestore_EstimatedSizeUnavailable
        {
            get { return Get("BackupRestore_EstimatedSizeUnavailable"); }
        }

        public static string BackupRestore_BackupPasscodeHelpEnabled
        {
            get { return Get("BackupRestore_BackupPasscodeHelpEnabled"); }
        }

        public static string BackupRestore_BackupPasscodeHelpDisabled
        {
            get { return Get("BackupRestore_BackupPasscodeHelpDisabled"); }
        }

        public static string BackupRestore_SettingsBackupWarningText
        {
            get { return Get("BackupRestore_SettingsBackupWarningText"); }
        }

        public static string BackupRestore_StatusEnablePasscodeFirst
        {
            get { return Get("BackupRestore_StatusEnablePasscodeFirst"); }
        }

        public static string BackupRestore_StatusPasscodeRequired
        {
            get { return Get("BackupRestore_StatusPasscodeRequired"); }
        }

        public static string BackupRestore_StatusSelectCategory
        {
            get { return Get("BackupRestore_StatusSelectCategory"); }
        }

        public static string BackupRestore_StatusCloudOptInRequired
        {
            get { return Get("BackupRestore_StatusCloudOptInRequired"); }
        }

        public static string BackupRestore_StatusLocalCreatedFormat
        {
            get { return Get("BackupRestore_StatusLocalCreatedFormat"); }
        }

        public static string BackupRestore_StatusCloudUploadedFormat
        {
            get { return Get("BackupRestore_StatusCloudUploadedFormat"); }
        }

        public static string BackupRestore_StatusBackupFailedFormat
        {
            get { return Get("BackupRestore_StatusBackupFailedFormat"); }
        }

        public static string BackupRestore_StatusPresetFull
        {
            get { return Get("BackupRestore_StatusPresetFull"); }
        }

        public static string BackupRestore_StatusPresetFast
        {
            get { return Get("BackupRestore_StatusPresetFast"); }
        }

        public static string BackupRestore_StatusPresetForms
        {
            get { return Get("BackupRestore_StatusPresetForms"); }
        }

        public static string BackupRestore_RestoreStepSourceTitle
        {
            get { return Get("BackupRestore_RestoreStepSourceTitle"); }
        }

        public static string BackupRestore_RestoreStepSourceHint
        {
            get { return Get("BackupRestore_RestoreStepSourceHint"); }
        }

        public static string BackupRestore_BackupContentsSummaryTitle
        {
            get { return Get("BackupRestore_BackupContentsSummaryTitle"); }
        }

        public static string BackupRestore_BackupContentsSummaryFormat
        {
            get { return Get("BackupRestore_BackupContentsSummaryFormat"); }
        }

        public static string BackupRestore_ContentsSingleCompanyFormat
        {
            get { return Get("BackupRestore_ContentsSingleCompanyFormat"); }
        }

        public static string BackupRestore_ContentsMultiCompanyFormat
        {
            get { return Get("BackupRestore_ContentsMultiCompanyFormat"); }
        }

        public static string BackupRestore_ApplyRecommendedRestore
        {
            get { return Get("BackupRestore_ApplyRecommendedRestore"); }
        }

        public static string BackupRestore_ApplyRecommendedRestoreHint
        {
            get { return Get("BackupRestore_ApplyRecommendedRestoreHint"); }
        }

        public static string BackupRestore_StatusRecommendedApplied
        {
            get { return Get("BackupRestore_StatusRecommendedApplied"); }
        }

        public static string Settings_AutoBackup_Title
        {
            get { return Get("Settings_AutoBackup_Title"); }
        }

        public static string Settings_AutoBackup_Subtitle
        {
            get { return Get("Settings_AutoBackup_Subtitle"); }
        }

        public static string Settings_AutoBackup_Enabled
        {
            get { return Get("Settings_AutoBackup_Enabled"); }
        }

        public static string Settings_AutoBackup_Frequency
        {
            get { return Get("Settings_AutoBackup_Frequency"); }
        }

        public static string Settings_AutoBackup_Folder
        {
            get { return Get("Settings_AutoBackup_Folder"); }
        }

        public static string Settings_AutoBackup_BrowseFolder
        {
            get { return Get("Settings_AutoBackup_BrowseFolder"); }
        }

        public static string Settings_AutoBackup_BeforePayroll
        {
            get { return Get("Settings_AutoBackup_BeforePayroll"); }
        }

        public static string Settings_AutoBackup_BeforeYearEnd
        {
            get { return Get("Settings_AutoBackup_BeforeYearEnd"); }
        }

        public static string Settings_AutoBackup_BeforeUpdates
        {
            get { return Get("Settings_AutoBackup_BeforeUpdates"); }
        }

        public static string Settings_AutoBackup_Scope
        {
            get { return Get("Settings_AutoBackup_Scope"); }
        }

        public static string Settings_AutoBackup_Scope_CompanyOnly
        {
            get { return Get("Settings_AutoBackup_Scope_CompanyOnly"); }
        }

        public static string Settings_AutoBackup_Scope_FullEnvironment
        {
            get { return Get("Settings_AutoBackup_Scope_FullEnvironment"); }
        }

        public static string Settings_AutoBackup_IncludeSettings
        {
            get { return Get("Settings_AutoBackup_IncludeSettings"); }
        }

        public static string Settings_AutoBackup_ProfileBlurb
        {
            get { return Get("Settings_AutoBackup_ProfileBlurb"); }
        }

        // Touch keypad
        public static string Settings_TouchKeypad_Title
        {
            get { return Get("Settings_TouchKeypad_Title"); }
        }

        public static string Settings_TouchKeypad_Subtitle
        {
            get { return Get("Settings_TouchKeypad_Subtitle"); }
        }

        public static string Settings_TouchKeypad_Enabled
        {
            get { return Get("Settings_TouchKeypad_Enabled"); }
        }

        public static string Settings_TouchKeypad_AutoDetect
        {
            get { return Get("Settings_TouchKeypad_AutoDetect"); }
        }

        public static string TouchKeypad_Clear
        {
            get { return Get("TouchKeypad_Clear"); }
        }

        public static string TouchKeypad_Done
        {
            get { return Get("TouchKeypad_Done"); }
        }

        // Recovery wizard
        public static string Recovery_WizardTitle
        {
            get { return Get("Recovery_WizardTitle"); }
        }

        public static string Recovery_CompanyLineFormat
        {
            get { return Get("Recovery_CompanyLineFormat"); }
        }

        public static string Recovery_StepFormat
        {
            get { return Get("Recovery_StepFormat"); }
        }

        public static string Recovery_StatusStep1
        {
            get { return Get("Recovery_StatusStep1"); }
        }

        public static string Recovery_LocalBackupLabel
        {
            get { return Get("Recovery_LocalBackupLabel"); }
        }

        public static string Recovery_PasscodeLabel
        {
            get { return Get("Recovery_PasscodeLabel"); }
        }

        public static string Recovery_BrowseBackup
        {
            get { return Get("Recovery_BrowseBackup"); }
        }

        public static string Recovery_ButtonDetectIssues
        {
            get { return Get("Recovery_ButtonDetectIssues"); }
        }

        public static string Recovery_ButtonAutoRepair
        {
            get { return Get("Recovery_ButtonAutoRepair"); }
        }

        public static string Recovery_ButtonRestoreLocal
        {
            get { return Get("Recovery_ButtonRestoreLocal"); }
        }

        public static string Recovery_ButtonCloudFallback
        {
            get { return Get("Recovery_ButtonCloudFallback"); }
        }

        public static string Recovery_ButtonOpenUnifiedHub
        {
            get { return Get("Recovery_ButtonOpenUnifiedHub"); }
        }

        public static string Recovery_ButtonRestartApp
        {
            get { return Get("Recovery_ButtonRestartApp"); }
        }

        public static string Recovery_IssuesGroupHeader
        {
            get { return Get("Recovery_IssuesGroupHeader"); }
        }

        public static string Recovery_ColumnCheck
        {
            get { return Get("Recovery_ColumnCheck"); }
        }

        public static string Recovery_ColumnSeverity
        {
            get { return Get("Recovery_ColumnSeverity"); }
        }

        public static string Recovery_ColumnDetails
        {
            get { return Get("Recovery_ColumnDetails"); }
        }

        public static string Recovery_TryUnifiedHubHint
        {
            get { return Get("Recovery_TryUnifiedHubHint"); }
        }

        public static string Recovery_TryingCloudFallback
        {
            get { return Get("Recovery_TryingCloudFallback"); }
        }

        public static string Recovery_StatusDetectingCorruption
        {
            get { return Get("Recovery_StatusDetectingCorruption"); }
        }

        public static string Recovery_StatusCriticalFound
        {
            get { return Get("Recovery_StatusCriticalFound"); }
        }

        public static string Recovery_StatusNoCriticalFound
        {
            get { return Get("Recovery_StatusNoCriticalFound"); }
        }

        public static string Recovery_StatusAttemptingAutoRepair
        {
            get { return Get("Recovery_StatusAttemptingAutoRepair"); }
        }

        public static string Recovery_StatusAutoRepairCompletedFormat
        {
            get { return Get("Recovery_StatusAutoRepairCompletedFormat"); }
        }

        public static string Recovery_StatusAutoRepairFailedFormat
        {
            get { return Get("Recovery_StatusAutoRepairFailedFormat"); }
        }

        public static string Recovery_StatusChooseBackupFileFirst
        {
            get { return Get("Recovery_StatusChooseBackupFileFirst"); }
        }

        public static string Recovery_StatusValidatingLocalRestore
        {
            get { return Get("Recovery_StatusValidatingLocalRestore"); }
        }

        public static string Recovery_StatusLocalRestoreRebuildSuffix
        {
            get { return Get("Recovery_StatusLocalRestoreRebuildSuffix"); }
        }

        public static string Recovery_StatusCloudBackupDisabled
        {
            get { return Get("Recovery_StatusCloudBackupDisabled"); }
        }

        public static string Recovery_StatusNoCloudBackup
        {
            get { return Get("Recovery_StatusNoCloudBackup"); }
        }

        public static string Recovery_StatusDownloadingCloudFormat
        {
            get { return Get("Recovery_StatusDownloadingCloudFormat"); }
        }

        public static string Recovery_StatusCloudFallbackFailedFormat
        {
            get { return Get("Recovery_StatusCloudFallbackFailedFormat"); }
        }

        public static string DataCenter_BackupRestoreHubIntro
        {
            get { return Get("DataCenter_BackupRestoreHubIntro"); }
        }

        public static string DataCenter_OpenBackupRestoreHub
        {
            get { return Get("DataCenter_OpenBackupRestoreHub"); }
        }

        public static string MainMenu_ComplianceOverview
        {
            get { return Get("MainMenu_ComplianceOverview"); }
        }

        public static string ComplianceOverview_FilterRiskLabel
        {
            get { return Get("ComplianceOverview_FilterRiskLabel"); }
        }

        public static string ComplianceOverview_FilterScoreLabel
        {
            get { return Get("ComplianceOverview_FilterScoreLabel"); }
        }

        public static string ComplianceOverview_FilterOverdueLabel
        {
            get { return Get("ComplianceOverview_FilterOverdueLabel"); }
        }

        public static string ComplianceOverview_FilterAlertsLabel
        {
            get { return Get("ComplianceOverview_FilterAlertsLabel"); }
        }

        public static string ComplianceOverview_FilterSortLabel
        {
            get { return Get("ComplianceOverview_FilterSortLabel"); }
        }

        public static string ComplianceOverview_Refresh
        {
            get { return Get("ComplianceOverview_Refresh"); }
        }

        public static string ComplianceOverview_FiltersToolbarTitle
        {
            get { return Get("ComplianceOverview_FiltersToolbarTitle"); }
        }

        public static string ComplianceOverview_EmptyState
        {
            get { return Get("ComplianceOverview_EmptyState"); }
        }

        public static string ComplianceOverview_CardScorePrefix
        {
            get { return Get("ComplianceOverview_CardScorePrefix"); }
        }

        public static string ComplianceOverview_MetricUpcoming
        {
            get { return Get("ComplianceOverview_MetricUpcoming"); }
        }

        public static string ComplianceOverview_MetricOverdue
        {
            get { return Get("ComplianceOverview_MetricOverdue"); }
        }

        public static string ComplianceOverview_MetricAlerts
        {
            get { return Get("ComplianceOverview_MetricAlerts"); }
        }

        public static string ComplianceOverview_MetricNextDue
        {
            get { return Get("ComplianceOverview_MetricNextDue"); }
        }

        public static string ComplianceOverview_ActionOpen
        {
            get { return Get("ComplianceOverview_ActionOpen"); }
        }

        public static string ComplianceOverview_ActionReport
        {
            get { return Get("ComplianceOverview_ActionReport"); }
        }

        public static string ComplianceOverview_ActionLiabilities
        {
            get { return Get("ComplianceOverview_ActionLiabilities"); }
        }

        public static string ComplianceOverview_ActionAlerts
        {
            get { return Get("ComplianceOverview_ActionAlerts"); }
        }

        public static string ComplianceOverview_TrendTooltip
        {
            get { return Get("ComplianceOverview_TrendTooltip"); }
        }

        public static string ComplianceOverview_StatusLoadedFormat
        {
            get { return Get("ComplianceOverview_StatusLoadedFormat"); }
        }

        public static string ComplianceOverview_StatusErrorFormat
        {
            get { return Get("ComplianceOverview_StatusErrorFormat"); }
        }

        public static string ComplianceOverview_Value_All
        {
            get { return Get("ComplianceOverview_Value_All"); }
        }

        public static string ComplianceOverview_Value_Yes
        {
            get { return Get("ComplianceOverview_Value_Yes"); }
        }

        public static string ComplianceOverview_Value_No
        {
            get { return Get("ComplianceOverview_Value_No"); }
        }

        public static string ComplianceOverview_RiskLow
        {
            get { return Get("ComplianceOverview_RiskLow"); }
        }

        public static string ComplianceOverview_RiskMedium
        {
            get { return Get("ComplianceOverview_RiskMedium"); }
        }

        public static string ComplianceOverview_RiskHigh
        {
            get { return Get("ComplianceOverview_RiskHigh"); }
        }

        public static string ComplianceOverview_RiskCritical
        {
            get { return Get("ComplianceOverview_RiskCritical"); }
        }

        public static string ComplianceOverview_SortScore
        {
            get { return Get("ComplianceOverview_SortScore"); }
        }

        public static string ComplianceOverview_SortRiskLevel
        {
            get { return Get("ComplianceOverview_SortRiskLevel"); }
        }

        public static string ComplianceOverview_SortOverdueItems
        {
            get { return Get("ComplianceOverview_SortOverdueItems"); }
        }

        public static string ComplianceOverview_SortNextDueDate
        {
            get { return Get("ComplianceOverview_SortNextDueDate"); }
        }

        public static string ComplianceOverview_Yes
        {
            get { return Get("ComplianceOverview_Yes"); }
        }

        public static string ComplianceOverview_No
        {
            get { return Get("ComplianceOverview_No"); }
        }

        // Client Console
        public static string ClientConsole_Title
        {
            get { return Get("ClientConsole_Title"); }
        }

        public static string ClientConsole_Subtitle
        {
            get { return Get("ClientConsole_Subtitle"); }
        }

        public static string ClientConsole_RoleLabel
        {
            get { return Get("ClientConsole_RoleLabel"); }
        }

        public static string ClientConsole_Refresh
        {
            get { return Get("ClientConsole_Refresh"); }
        }

        public static string ClientConsole_KpiTotalCompanies
        {
            get { return Get("ClientConsole_KpiTotalCompanies"); }
        }

        public static string ClientConsole_KpiFullyCompliant
        {
            get { return Get("ClientConsole_KpiFullyCompliant"); }
        }

        public static string ClientConsole_KpiCompaniesWithAlerts
        {
            get { return Get("ClientConsole_KpiCompaniesWithAlerts"); }
        }

        public static string ClientConsole_KpiFilingsPending
        {
            get { return Get("ClientConsole_KpiFilingsPending"); }
        }

        public static string ClientConsole_KpiPaymentsDue
        {
            get { return Get("ClientConsole_KpiPaymentsDue"); }
        }

        public static string ClientConsole_BulkRunPayroll
        {
            get { return Get("ClientConsole_BulkRunPayroll"); }
        }

        public static string ClientConsole_BulkFile941
        {
            get { return Get("ClientConsole_BulkFile941"); }
        }

        public static string ClientConsole_BulkFileW2W3
        {
            get { return Get("ClientConsole_BulkFileW2W3"); }
        }

        public static string ClientConsole_BulkFile1099
        {
            get { return Get("ClientConsole_BulkFile1099"); }
        }

        public static string ClientConsole_BulkSendReminders
        {
            get { return Get("ClientConsole_BulkSendReminders"); }
        }

        public static string ClientConsole_BulkApprovePayments
        {
            get { return Get("ClientConsole_BulkApprovePayments"); }
        }

        public static string ClientConsole_BulkActionsToolbarTitle
        {
            get { return Get("ClientConsole_BulkActionsToolbarTitle"); }
        }

        public static string ClientConsole_BulkActionsToolbarHint
        {
            get { return Get("ClientConsole_BulkActionsToolbarHint"); }
        }

        public static string ClientConsole_AccessControlTitle
        {
            get { return Get("ClientConsole_AccessControlTitle"); }
        }

        public static string ClientConsole_AccessCurrentRoleFormat
        {
            get { return Get("ClientConsole_AccessCurrentRoleFormat"); }
        }

        public static string ClientConsole_AccessBulkActionsFormat
        {
            get { return Get("ClientConsole_AccessBulkActionsFormat"); }
        }

        public static string ClientConsole_AccessSwitchFormat
        {
            get { return Get("ClientConsole_AccessSwitchFormat"); }
        }

        public static string ClientConsole_AccessReadOnlyFormat
        {
            get { return Get("ClientConsole_AccessReadOnlyFormat"); }
        }

        public static string ClientConsole_SelectLabel
        {
            get { return Get("ClientConsole_SelectLabel"); }
        }

        public static string ClientConsole_HeaderCompanyName
        {
            get { return Get("ClientConsole_HeaderCompanyName"); }
        }

        public static string ClientConsole_HeaderEin
        {
            get { return Get("ClientConsole_HeaderEin"); }
        }

        public static string ClientConsole_HeaderPayrollFrequency
        {
            get { return Get("ClientConsole_HeaderPayrollFrequency"); }
        }

        public static string ClientConsole_HeaderNextPayrollDate
        {
            get { return Get("ClientConsole_HeaderNextPayrollDate"); }
        }

        public static string ClientConsole_HeaderEFileStatus
        {
            get { return Get("ClientConsole_HeaderEFileStatus"); }
        }

        public static string ClientConsole_HeaderPaymentStatus
        {
            get { return Get("ClientConsole_HeaderPaymentStatus"); }
        }

        public static string ClientConsole_HeaderComplianceScore
        {
            get { return Get("ClientConsole_HeaderComplianceScore"); }
        }

        public static string ClientConsole_HeaderAlerts
        {
            get { return Get("ClientConsole_HeaderAlerts"); }
        }

        public static string ClientConsole_OpenCompany
        {
            get { return Get("ClientConsole_OpenCompany"); }
        }

        public static string ClientConsole_YearEndTitle
        {
            get { return Get("ClientConsole_YearEndTitle"); }
        }

        public static string ClientConsole_YearEndCompanyFormat
        {
            get { return Get("ClientConsole_YearEndCompanyFormat"); }
        }

        public static string ClientConsole_YearEndW2Format
        {
            get { return Get("ClientConsole_YearEndW2Format"); }
        }

        public static string ClientConsole_YearEnd1099Format
        {
            get { return Get("ClientConsole_YearEnd1099Format"); }
        }

        public static string ClientConsole_YearEndMissingSsnFormat
        {
            get { return Get("ClientConsole_YearEndMissingSsnFormat"); }
        }

        public static string ClientConsole_YearEndMissingTinFormat
        {
            get { return Get("ClientConsole_YearEndMissingTinFormat"); }
        }

        public static string ClientConsole_YearEndMissingAddressFormat
        {
            get { return Get("ClientConsole_YearEndMissingAddressFormat"); }
        }

        public static string ClientConsole_YearEndMissingWageFormat
        {
            get { return Get("ClientConsole_YearEndMissingWageFormat"); }
        }

        public static string ClientConsole_YearEndMissingSignatureFormat
        {
            get { return Get("ClientConsole_YearEndMissingSignatureFormat"); }
        }

        public static string ClientConsole_BulkLogTitle
        {
            get { return Get("ClientConsole_BulkLogTitle"); }
        }

        public static string ClientConsole_StatusLoading
        {
            get { return Get("ClientConsole_StatusLoading"); }
        }

        public static string ClientConsole_StatusLoadedFormat
        {
            get { return Get("ClientConsole_StatusLoadedFormat"); }
        }

        public static string ClientConsole_StatusErrorFormat
        {
            get { return Get("ClientConsole_StatusErrorFormat"); }
        }

        public static string ClientConsole_StatusCannotSwitchRole
        {
            get { return Get("ClientConsole_StatusCannotSwitchRole"); }
        }

        public static string ClientConsole_StatusBulkRoleRequired
        {
            get { return Get("ClientConsole_StatusBulkRoleRequired"); }
        }

        public static string ClientConsole_StatusSelectCompanyFirst
        {
            get { return Get("ClientConsole_StatusSelectCompanyFirst"); }
        }

        public static string ClientConsole_StatusBulkStubFormat
        {
            get { return Get("ClientConsole_StatusBulkStubFormat"); }
        }

        public static string ClientConsole_EmptyCompanies
        {
            get { return Get("ClientConsole_EmptyCompanies"); }
        }

        public static string ClientConsole_RoleOwner
        {
            get { return Get("ClientConsole_RoleOwner"); }
        }

        public static string ClientConsole_RoleAdmin
        {
            get { return Get("ClientConsole_RoleAdmin"); }
        }

        public static string ClientConsole_RoleManager
        {
            get { return Get("ClientConsole_RoleManager"); }
        }

        public static string ClientConsole_RoleAccountant
        {
            get { return Get("ClientConsole_RoleAccountant"); }
        }

        public static string ClientConsole_RoleStaff
        {
            get { return Get("ClientConsole_RoleStaff"); }
        }

        public static string ClientConsole_RoleReviewer
        {
            get { return Get("ClientConsole_RoleReviewer"); }
        }

        public static string ClientConsole_RoleClient
        {
            get { return Get("ClientConsole_RoleClient"); }
        }

        // Login screen
        public static string Login_SecureTitle
        {
            get { return Get("Login_SecureTitle"); }
        }

        public static string Login_SecureSubtitle
        {
            get { return Get("Login_SecureSubtitle"); }
        }

        public static string Login_WhyTitle
        {
            get { return Get("Login_WhyTitle"); }
        }

        public static string Login_WhyBody
        {
            get { return Get("Login_WhyBody"); }
        }

        public static string Login_SignInTitle
        {
            get { return Get("Login_SignInTitle"); }
        }

        public static string Login_SignInSubtitle
        {
            get { return Get("Login_SignInSubtitle"); }
        }

        public static string Login_ModeTitle
        {
            get { return Get("Login_ModeTitle"); }
        }

        public static string Login_ModePasscode
        {
            get { return Get("Login_ModePasscode"); }
        }

        public static string Login_ModeOtp
        {
            get { return Get("Login_ModeOtp"); }
        }

        public static string Login_Username
        {
            get { return Get("Login_Username"); }
        }

        public static string Login_StoreId
        {
            get { return Get("Login_StoreId"); }
        }

        public static string Login_Phone
        {
            get { return Get("Login_Phone"); }
        }

        public static string Login_PhoneOptional
        {
            get { return Get("Login_PhoneOptional"); }
        }

        public static string Login_Passcode
        {
            get { return Get("Login_Passcode"); }
        }

        public static string Login_OtpCode
        {
            get { return Get("Login_OtpCode"); }
        }

        public static string Login_OtpCodeHint
        {
            get { return Get("Login_OtpCodeHint"); }
        }

        public static string Login_ModePasscodeHint
        {
            get { return Get("Login_ModePasscodeHint"); }
        }

        public static string Login_ModeOtpHint
        {
            get { return Get("Login_ModeOtpHint"); }
        }

        public static string Login_ModeOtpNoPasscodeNote
        {
            get { return Get("Login_ModeOtpNoPasscodeNote"); }
        }

        public static string Login_ForgotPasscode
        {
            get { return Get("Login_ForgotPasscode"); }
        }

        public static string Login_ForgotPasscodeHint
        {
            get { return Get("Login_ForgotPasscodeHint"); }
        }

        // Local passcode setup
        public static string PasscodeSetup_BannerTitle
        {
            get { return Get("PasscodeSetup_BannerTitle"); }
        }

        public static string PasscodeSetup_BannerBody
        {
            get { return Get("PasscodeSetup_BannerBody"); }
        }

        public static string PasscodeSetup_BannerSetButton
        {
            get { return Get("PasscodeSetup_BannerSetButton"); }
        }

        public static string PasscodeSetup_BannerNotNow
        {
            get { return Get("PasscodeSetup_BannerNotNow"); }
        }

        public static string PasscodeSetup_BannerDontAsk
        {
            get { return Get("PasscodeSetup_BannerDontAsk"); }
        }

        public static string PasscodeSetup_DialogTitle
        {
            get { return Get("PasscodeSetup_DialogTitle"); }
        }

        public static string PasscodeSetup_NewLabel
        {
            get { return Get("PasscodeSetup_NewLabel"); }
        }

        public static string PasscodeSetup_ConfirmLabel
        {
            get { return Get("PasscodeSetup_ConfirmLabel"); }
        }

        public static string PasscodeSetup_DigitsHint
        {
            get { return Get("PasscodeSetup_DigitsHint"); }
        }

        public static string PasscodeSetup_SaveButton
        {
            get { return Get("PasscodeSetup_SaveButton"); }
        }

        public static string PasscodeSetup_CancelButton
        {
            get { return Get("PasscodeSetup_CancelButton"); }
        }

        public static string PasscodeSetup_Status_InvalidFormat
        {
            get { return Get("PasscodeSetup_Status_InvalidFormat"); }
        }

        public static string PasscodeSetup_Status_Mismatch
        {
            get { return Get("PasscodeSetup_Status_Mismatch"); }
        }

        public static string PasscodeSetup_Status_Saving
        {
            get { return Get("PasscodeSetup_Status_Saving"); }
        }

        public static string PasscodeSetup_Status_Saved
        {
            get { return Get("PasscodeSetup_Status_Saved"); }
        }

        public static string PasscodeSetup_Status_FailedFormat
        {
            get { return Get("PasscodeSetup_Status_FailedFormat"); }
        }

        public static string PasscodeSetup_Status_NoToken
        {
            get { return Get("PasscodeSetup_Status_NoToken"); }
        }

        public static string Settings_ChangePasscode
        {
            get { return Get("Settings_ChangePasscode"); }
        }

        public static string Settings_ChangePasscodeHint
        {
            get { return Get("Settings_ChangePasscodeHint"); }
        }

        public static string Settings_ManageDevices
        {
            get { return Get("Settings_ManageDevices"); }
        }

        public static string Settings_ManageDevicesHint
        {
            get { return Get("Settings_ManageDevicesHint"); }
        }

        public static string DeviceRegistration_Error_LimitReached
        {
            get { return Get("DeviceRegistration_Error_LimitReached"); }
        }

        public static string DeviceRegistration_Error_RestartRegistration
        {
            get { return Get("DeviceRegistration_Error_RestartRegistration"); }
        }

        public static string DeviceRegistration_Error_SubscriptionBlocked
        {
            get { return Get("DeviceRegistration_Error_SubscriptionBlocked"); }
        }

        public static string DeviceRegistration_Error_NotAuthorized
        {
            get { return Get("DeviceRegistration_Error_NotAuthorized"); }
        }

        public static string ManageDevices_Title
        {
            get { return Get("ManageDevices_Title"); }
        }

        public static string ManageDevices_Subtitle
        {
            get { return Get("ManageDevices_Subtitle"); }
        }

        public static string ManageDevices_UsageLabel
        {
            get { return Get("ManageDevices_UsageLabel"); }
        }

        public static string ManageDevices_UsageUnlimited
        {
            get { return Get("ManageDevices_UsageUnlimited"); }
        }

        public static string ManageDevices_ColumnName
        {
            get { return Get("ManageDevices_ColumnName"); }
        }

        public static string ManageDevices_ColumnStatus
        {
            get { return Get("ManageDevices_ColumnStatus"); }
        }

        public static string ManageDevices_ColumnLastSeen
        {
            get { return Get("ManageDevices_ColumnLastSeen"); }
        }

        public static string ManageDevices_ColumnActions
        {
            get { return Get("ManageDevices_ColumnActions"); }
        }

        public static string ManageDevices_ThisDevice
        {
            get { return Get("ManageDevices_ThisDevice"); }
        }

        public static string ManageDevices_StatusActive
        {
            get { return Get("ManageDevices_StatusActive"); }
        }

        public static string ManageDevices_StatusRevoked
        {
            get { return Get("ManageDevices_StatusRevoked"); }
        }

        public static string ManageDevices_StatusBlocked
        {
            get { return Get("ManageDevices_StatusBlocked"); }
        }

        public static string ManageDevices_Deactivate
        {
            get { return Get("ManageDevices_Deactivate"); }
        }

        public static string ManageDevices_Rename
        {
            get { return Get("ManageDevices_Rename"); }
        }

        public static string ManageDevices_Refresh
        {
            get { return Get("ManageDevices_Refresh"); }
        }

        public static string ManageDevices_LoadingStatus
        {
            get { return Get("ManageDevices_LoadingStatus"); }
        }

        public static string ManageDevices_EmptyStatus
        {
            get { return Get("ManageDevices_EmptyStatus"); }
        }

        public static string ManageDevices_EmptyButInUseStatus
        {
            get { return Get("ManageDevices_EmptyButInUseStatus"); }
        }

        public static string ManageDevices_StoreLabel
        {
            get { return Get("ManageDevices_StoreLabel"); }
        }

        public static string ManageDevices_ConfirmDeactivateTitle
        {
            get { return Get("ManageDevices_ConfirmDeactivateTitle"); }
        }

        public static string ManageDevices_ConfirmDeactivateBody
        {
            get { return Get("ManageDevices_ConfirmDeactivateBody"); }
        }

        public static string ManageDevices_ConfirmDeactivateSelfBody
        {
            get { return Get("ManageDevices_ConfirmDeactivateSelfBody"); }
        }

        public static string ManageDevices_RenamePrompt
        {
            get { return Get("ManageDevices_RenamePrompt"); }
        }

        public static string ManageDevices_Error_LoadFailed
        {
            get { return Get("ManageDevices_Error_LoadFailed"); }
        }

        public static string ManageDevices_Error_NoToken
        {
            get { return Get("ManageDevices_Error_NoToken"); }
        }
    }
}
