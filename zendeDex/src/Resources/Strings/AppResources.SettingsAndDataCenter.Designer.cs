namespace zendeDex.Resources.Strings
{
    public static partial class AppResources
    {
        /// <summary>Company bills subtitle (portal link).</summary>
        public static string CompanyPlaceholder_BillsSubtitle => Get("CompanyPlaceholder_BillsSubtitle");

        /// <summary>Settings page subtitle.</summary>
        public static string Settings_Subtitle => Get("Settings_Subtitle");

        /// <summary>Appearance section title.</summary>
        public static string Settings_Appearance_Title => Get("Settings_Appearance_Title");

        /// <summary>Theme picker label.</summary>
        public static string Settings_Theme_Label => Get("Settings_Theme_Label");

        /// <summary>Theme: light.</summary>
        public static string Settings_Theme_Light => Get("Settings_Theme_Light");

        public static string Settings_Theme_Dark => Get("Settings_Theme_Dark");

        /// <summary>Pay stub print defaults section.</summary>
        public static string Settings_PayStubPrint_Title => Get("Settings_PayStubPrint_Title");

        public static string Settings_PayStubPrint_Subtitle => Get("Settings_PayStubPrint_Subtitle");

        /// <summary>Company label (pay stub heading option).</summary>
        public static string Settings_PayStubPrint_CompanyLabel => Get("Settings_PayStubPrint_CompanyLabel");

        public static string Settings_PayStubPrint_Saved => Get("Settings_PayStubPrint_Saved");

        public static string Settings_PayStubPrint_SaveFailed => Get("Settings_PayStubPrint_SaveFailed");

        /// <summary>One-line hint on check printing.</summary>
        public static string CheckPrinting_PayStubSettingsHint => Get("CheckPrinting_PayStubSettingsHint");

        /// <summary>Print selected button.</summary>
        public static string CheckPrinting_PrintSelected => Get("CheckPrinting_PrintSelected");

        /// <summary>Secondary toolbar item for batch helpers.</summary>
        public static string CheckPrinting_ToolsAndHistory => Get("CheckPrinting_ToolsAndHistory");

        /// <summary>Expander title for form/alignment/design controls.</summary>
        public static string CheckPrinting_DesignAndAlignment => Get("CheckPrinting_DesignAndAlignment");

        public static string CheckPrinting_DesignSectionPaycheck => Get("CheckPrinting_DesignSectionPaycheck");

        public static string CheckPrinting_DesignSectionPayStub => Get("CheckPrinting_DesignSectionPayStub");

        public static string CheckPrinting_CheckFaceFontScaleLabel => Get("CheckPrinting_CheckFaceFontScaleLabel");

        /// <summary>Generic "More…" expander.</summary>
        public static string Common_More => Get("Common_More");

        public static string CheckPrinting_MarkAllStubReprint => Get("CheckPrinting_MarkAllStubReprint");

        public static string CheckPrinting_ClearStubReprintMarks => Get("CheckPrinting_ClearStubReprintMarks");

        // --- SettingsPage (in-app text scale) ---

        /// <summary>In-app text size picker label.</summary>
        public static string Settings_FontSize_Label => Get("Settings_FontSize_Label");

        public static string Settings_FontSize_Small => Get("Settings_FontSize_Small");

        /// <summary>Default text size.</summary>
        public static string Settings_FontSize_Default => Get("Settings_FontSize_Default");

        /// <summary>Large text size.</summary>
        public static string Settings_FontSize_Large => Get("Settings_FontSize_Large");

        /// <summary>Extra-large text size.</summary>
        public static string Settings_FontSize_ExtraLarge => Get("Settings_FontSize_ExtraLarge");

        /// <summary>Settings legal block heading.</summary>
        public static string Settings_Legal_Title => Get("Settings_Legal_Title");

        /// <summary>Settings legal body text.</summary>
        public static string Settings_Legal_Body => Get("Settings_Legal_Body");

        public static string Settings_OpenTermsOfUse => Get("Settings_OpenTermsOfUse");

        public static string Settings_OpenPrivacyPolicy => Get("Settings_OpenPrivacyPolicy");

        /// <summary>Managed filing (Service Bureau relay) section title.</summary>
        public static string Settings_ManagedFiling_Title => Get("Settings_ManagedFiling_Title");

        /// <summary>Managed filing body text.</summary>
        public static string Settings_ManagedFiling_Body => Get("Settings_ManagedFiling_Body");

        /// <summary>Checkbox label for managed relay endpoint.</summary>
        public static string Settings_ManagedFiling_UseRelay => Get("Settings_ManagedFiling_UseRelay");

        /// <summary>Relay API base URL field label.</summary>
        public static string Settings_ManagedFiling_BaseUrlLabel => Get("Settings_ManagedFiling_BaseUrlLabel");

        /// <summary>Relay base URL placeholder hint.</summary>
        public static string Settings_ManagedFiling_BaseUrlHint => Get("Settings_ManagedFiling_BaseUrlHint");

        /// <summary>Relay API key field label.</summary>
        public static string Settings_ManagedFiling_ApiKeyLabel => Get("Settings_ManagedFiling_ApiKeyLabel");

        /// <summary>IRS service bureau identity block title.</summary>
        public static string Settings_ServiceBureauTitle => Get("Settings_ServiceBureauTitle");

        /// <summary>IRS service bureau identity block subtitle.</summary>
        public static string Settings_ServiceBureauBody => Get("Settings_ServiceBureauBody");

        /// <summary>ERO legal name field label.</summary>
        public static string Settings_ServiceBureauEroLegalName => Get("Settings_ServiceBureauEroLegalName");

        /// <summary>ERO Electronic Filer Identification Number field label.</summary>
        public static string Settings_ServiceBureauEroId => Get("Settings_ServiceBureauEroId");

        /// <summary>ERO software provider identifier field label.</summary>
        public static string Settings_ServiceBureauSoftwareId => Get("Settings_ServiceBureauSoftwareId");

        /// <summary>Software identifier field placeholder hint.</summary>
        public static string Settings_ServiceBureauSoftwareIdHint => Get("Settings_ServiceBureauSoftwareIdHint");

        /// <summary>Open e-file payroll guide entry.</summary>
        public static string Settings_OpenEFilePayrollGuide => Get("Settings_OpenEFilePayrollGuide");

        /// <summary>Hint for the e-file payroll guide shortcut.</summary>
        public static string Settings_OpenEFilePayrollGuideHint => Get("Settings_OpenEFilePayrollGuideHint");

        /// <summary>e-file guide back button to Settings.</summary>
        public static string EFilePayrollGuide_BackToSettings => Get("EFilePayrollGuide_BackToSettings");

        /// <summary>Back to company list label.</summary>
        public static string EFilePayrollGuide_BackToCompanyList => Get("EFilePayrollGuide_BackToCompanyList");

        /// <summary>Back to company label.</summary>
        public static string EFilePayrollGuide_BackToCompany => Get("EFilePayrollGuide_BackToCompany");

        /// <summary>Copy guide HTML action.</summary>
        public static string EFilePayrollGuide_CopyHtml => Get("EFilePayrollGuide_CopyHtml");

        /// <summary>Open IRS e-file action.</summary>
        public static string EFilePayrollGuide_OpenIrsEfile => Get("EFilePayrollGuide_OpenIrsEfile");

        /// <summary>Copy guide HTML success.</summary>
        public static string EFilePayrollGuide_CopyHtmlDone => Get("EFilePayrollGuide_CopyHtmlDone");

        /// <summary>Copy guide HTML failure.</summary>
        public static string EFilePayrollGuide_CopyHtmlFailed => Get("EFilePayrollGuide_CopyHtmlFailed");

        /// <summary>Title shown when the transmission ERO identity is not configured.</summary>
        public static string ServiceBureau_TransmissionEroNotConfiguredTitle => Get("ServiceBureau_TransmissionEroNotConfiguredTitle");

        public static string ServiceBureau_TransmissionEroNotConfiguredPrompt => Get("ServiceBureau_TransmissionEroNotConfiguredPrompt");

        /// <summary>Default State picker label.</summary>
        public static string Settings_DefaultState => Get("Settings_DefaultState");

        /// <summary>Auto-update tax tables checkbox.</summary>
        public static string Settings_AutoUpdateTaxTables => Get("Settings_AutoUpdateTaxTables");

        /// <summary>Default dashboards simple mode checkbox.</summary>
        public static string Settings_DefaultDashboardsSimpleMode => Get("Settings_DefaultDashboardsSimpleMode");

        /// <summary>Data location footer (read-only).</summary>
        public static string Settings_DataFolderReadonly => Get("Settings_DataFolderReadonly");

        /// <summary>Read-only access role permission preview.</summary>
        public static string Settings_AccessRolePermissionPreview => Get("Settings_AccessRolePermissionPreview");

        public static string Settings_AccessRolePermissionSubtitle => Get("Settings_AccessRolePermissionSubtitle");

        public static string Settings_PreviewUpdatesHint => Get("Settings_PreviewUpdatesHint");

        public static string Settings_SaveSettings => Get("Settings_SaveSettings");

        public static string Settings_OpenTaxSyncWindow => Get("Settings_OpenTaxSyncWindow");

        public static string Settings_OpenDataMaintenanceCenter => Get("Settings_OpenDataMaintenanceCenter");

        /// <summary>Default state dropdown label for tax tables.</summary>
        public static string Settings_TaxTableDefaultStateLabel => Get("Settings_TaxTableDefaultStateLabel");

        public static string Settings_TaxTableDefaultStateHint => Get("Settings_TaxTableDefaultStateHint");

        /// <summary>Tax Update window: default state is managed from Settings.</summary>
        public static string TaxSync_DefaultStateManagedInSettings => Get("TaxSync_DefaultStateManagedInSettings");

        public static string Settings_RequireDualApprovalTaxImport => Get("Settings_RequireDualApprovalTaxImport");

        public static string Settings_PayrollDeltaAnomalyTitle => Get("Settings_PayrollDeltaAnomalyTitle");

        public static string Settings_PayrollDeltaAnomalyHint => Get("Settings_PayrollDeltaAnomalyHint");

        /// <summary>Cloud Backup & Restore expander title.</summary>
        public static string Settings_CloudBackup_Title => Get("Settings_CloudBackup_Title");

        /// <summary>Cloud backup subtitle.</summary>
        public static string Settings_CloudBackup_Subtitle => Get("Settings_CloudBackup_Subtitle");

        /// <summary>Allow cloud backup opt-in checkbox.</summary>
        public static string Settings_CloudBackup_AllowOptIn => Get("Settings_CloudBackup_AllowOptIn");

        public static string Settings_CloudBackup_OptInDescription => Get("Settings_CloudBackup_OptInDescription");

        public static string Settings_CloudBackup_PortalApiBaseUrl => Get("Settings_CloudBackup_PortalApiBaseUrl");

        /// <summary>Portal API key label.</summary>
        public static string Settings_CloudBackup_ApiKey => Get("Settings_CloudBackup_ApiKey");

        /// <summary>Portal API password label.</summary>
        public static string Settings_CloudBackup_ApiPassword => Get("Settings_CloudBackup_ApiPassword");

        public static string Settings_CloudBackup_Username => Get("Settings_CloudBackup_Username");

        public static string Settings_CloudBackup_StoreId => Get("Settings_CloudBackup_StoreId");

        public static string Settings_CloudBackup_UserPasscode => Get("Settings_CloudBackup_UserPasscode");

        public static string Settings_CloudBackup_RetentionCount => Get("Settings_CloudBackup_RetentionCount");

        /// <summary>e-file credential tool shortcut.</summary>
        public static string Settings_EfileCredentialManager => Get("Settings_EfileCredentialManager");

        public static string Settings_EfileMovedToCompanyHint => Get("Settings_EfileMovedToCompanyHint");

        /// <summary>Ask AI settings section title.</summary>
        public static string Settings_AskAi_Title => Get("Settings_AskAi_Title");

        public static string Settings_AskAi_Body => Get("Settings_AskAi_Body");

        /// <summary>Ask AI API key label.</summary>
        public static string Settings_AskAi_ApiKeyLabel => Get("Settings_AskAi_ApiKeyLabel");

        public static string Settings_AskAi_ModelLabel => Get("Settings_AskAi_ModelLabel");

        public static string Settings_AskAi_ModelHint => Get("Settings_AskAi_ModelHint");

        public static string Settings_AskAi_UrlLabel => Get("Settings_AskAi_UrlLabel");

        public static string Settings_AskAi_UrlHint => Get("Settings_AskAi_UrlHint");

        public static string Settings_AskAi_PosApiUrlLabel => Get("Settings_AskAi_PosApiUrlLabel");

        public static string Settings_AskAi_PosApiUrlHint => Get("Settings_AskAi_PosApiUrlHint");

        // --- DataMaintenanceCenterPage ---

        /// <summary>Data maintenance center window title.</summary>
        public static string DataCenter_WindowTitle => Get("DataCenter_WindowTitle");

        public static string DataCenter_Subtitle => Get("DataCenter_Subtitle");

        /// <summary>Tab: retention and cleanup.</summary>
        public static string DataCenter_TabMaintenance => Get("DataCenter_TabMaintenance");

        /// <summary>Tab: backup and cloud.</summary>
        public static string DataCenter_TabBackupCloud => Get("DataCenter_TabBackupCloud");

        /// <summary>Target company label.</summary>
        public static string DataCenter_TargetCompany => Get("DataCenter_TargetCompany");

        public static string DataCenter_ManualBackupFolder => Get("DataCenter_ManualBackupFolder");

        public static string DataCenter_ManualBackupScopeLabel => Get("DataCenter_ManualBackupScopeLabel");

        public static string DataCenter_ManualBackupScope_CurrentCompany => Get("DataCenter_ManualBackupScope_CurrentCompany");

        public static string DataCenter_ManualBackupScope_FullEnvironment => Get("DataCenter_ManualBackupScope_FullEnvironment");

        public static string DataCenter_LastBackupOutputLabel => Get("DataCenter_LastBackupOutputLabel");

        /// <summary>Open folder containing the last backup artifact.</summary>
        public static string DataCenter_OpenBackupLocationButton => Get("DataCenter_OpenBackupLocationButton");

        public static string DataCenter_BackupMode => Get("DataCenter_BackupMode");

        public static string DataCenter_ModeFastZip => Get("DataCenter_ModeFastZip");

        public static string DataCenter_ModeEncrypted => Get("DataCenter_ModeEncrypted");

        public static string DataCenter_EncryptedBackupPasscode => Get("DataCenter_EncryptedBackupPasscode");

        /// <summary>Section heading for action buttons.</summary>
        public static string DataCenter_Actions => Get("DataCenter_Actions");

        public static string DataCenter_OpenFolder => Get("DataCenter_OpenFolder");

        public static string DataCenter_ManualBackupNow => Get("DataCenter_ManualBackupNow");

        public static string DataCenter_RetentionSettingsDays => Get("DataCenter_RetentionSettingsDays");

        public static string DataCenter_AuditTrailLogs => Get("DataCenter_AuditTrailLogs");

        /// <summary>Employee audit logs label.</summary>
        public static string DataCenter_EmployeeAuditLogs => Get("DataCenter_EmployeeAuditLogs");

        public static string DataCenter_PrintedHistory => Get("DataCenter_PrintedHistory");

        public static string DataCenter_TaxSnapshot => Get("DataCenter_TaxSnapshot");

        public static string DataCenter_TaxRuleset => Get("DataCenter_TaxRuleset");

        public static string DataCenter_RunVacuumAfterCleanup => Get("DataCenter_RunVacuumAfterCleanup");

        public static string DataCenter_BackupBeforeCleanup => Get("DataCenter_BackupBeforeCleanup");

        public static string DataCenter_MaintenanceGuidanceTitle => Get("DataCenter_MaintenanceGuidanceTitle");

        /// <summary>Maintenance guidance step 1.</summary>
        public static string DataCenter_MaintenanceStep1 => Get("DataCenter_MaintenanceStep1");

        public static string DataCenter_MaintenanceStep2 => Get("DataCenter_MaintenanceStep2");

        public static string DataCenter_MaintenanceStep3 => Get("DataCenter_MaintenanceStep3");

        public static string DataCenter_MaintenanceStep4 => Get("DataCenter_MaintenanceStep4");

        public static string DataCenter_MaintenanceStep5 => Get("DataCenter_MaintenanceStep5");

        public static string DataCenter_PreviewCleanup => Get("DataCenter_PreviewCleanup");

        public static string DataCenter_SaveRetentionSettings => Get("DataCenter_SaveRetentionSettings");

        public static string DataCenter_RunOneClickCleanup => Get("DataCenter_RunOneClickCleanup");

        public static string DataCenter_ColTable => Get("DataCenter_ColTable");

        public static string DataCenter_ColRetentionDays => Get("DataCenter_ColRetentionDays");

        public static string DataCenter_ColCutoffUtc => Get("DataCenter_ColCutoffUtc");

        public static string DataCenter_ColRowsToDelete => Get("DataCenter_ColRowsToDelete");

        public static string DataCenter_ColNotes => Get("DataCenter_ColNotes");

        /// <summary>Company context label format.</summary>
        public static string DataCenter_CompanyFormat => Get("DataCenter_CompanyFormat");

        public static string DataCenter_RefreshBackupHistory => Get("DataCenter_RefreshBackupHistory");

        public static string DataCenter_CompanyPasscode => Get("DataCenter_CompanyPasscode");

        public static string DataCenter_CreateBackup => Get("DataCenter_CreateBackup");

        public static string DataCenter_LocalBackupHistory => Get("DataCenter_LocalBackupHistory");

        public static string DataCenter_CloudBackupHistory => Get("DataCenter_CloudBackupHistory");

        public static string DataCenter_DownloadSelected => Get("DataCenter_DownloadSelected");

        public static string DataCenter_ColType => Get("DataCenter_ColType");

        public static string DataCenter_ColSize => Get("DataCenter_ColSize");

        public static string DataCenter_ColCreated => Get("DataCenter_ColCreated");

        public static string DataCenter_ColVersion => Get("DataCenter_ColVersion");

        public static string DataCenter_ColBackupId => Get("DataCenter_ColBackupId");

        /// <summary>Total rows label with count.</summary>
        public static string DataCenter_TotalRowsToDeleteFormat => Get("DataCenter_TotalRowsToDeleteFormat");

        /// <summary>Status when the cleanup preview is ready.</summary>
        public static string DataCenter_StatusPreviewReadyFormat => Get("DataCenter_StatusPreviewReadyFormat");

        /// <summary>Cleanup confirmation message.</summary>
        public static string DataCenter_MessageCleanupConfirmFormat => Get("DataCenter_MessageCleanupConfirmFormat");

        /// <summary>Vacuum action: run.</summary>
        public static string DataCenter_VacuumActionRun => Get("DataCenter_VacuumActionRun");

        public static string DataCenter_VacuumActionSkip => Get("DataCenter_VacuumActionSkip");

        /// <summary>Status line when cleanup completes.</summary>
        public static string DataCenter_StatusCleanupCompleteFormat => Get("DataCenter_StatusCleanupCompleteFormat");

        public static string DataCenter_StatusCleanupFailedFormat => Get("DataCenter_StatusCleanupFailedFormat");

        public static string DataCenter_StatusLoadFailedFormat => Get("DataCenter_StatusLoadFailedFormat");

        public static string DataCenter_StatusManualBackupFailedFormat => Get("DataCenter_StatusManualBackupFailedFormat");

        public static string DataCenter_StatusSettingsSaved => Get("DataCenter_StatusSettingsSaved");

        public static string DataCenter_MessagePasscodeRequired => Get("DataCenter_MessagePasscodeRequired");

        /// <summary>Encrypted backup note before cleanup.</summary>
        public static string DataCenter_EncryptedBackupNotePreCleanup => Get("DataCenter_EncryptedBackupNotePreCleanup");

        /// <summary>Encrypted backup note for manual backup.</summary>
        public static string DataCenter_EncryptedBackupNoteManual => Get("DataCenter_EncryptedBackupNoteManual");

        /// <summary>Encrypted manual backup success banner.</summary>
        public static string DataCenter_StatusEncryptedBackupCreatedFormat => Get("DataCenter_StatusEncryptedBackupCreatedFormat");

        /// <summary>Fast manual backup success banner.</summary>
        public static string DataCenter_StatusManualBackupCreatedFormat => Get("DataCenter_StatusManualBackupCreatedFormat");

        public static string DataCenter_StatusSelectedCompanyMissing => Get("DataCenter_StatusSelectedCompanyMissing");

        // --- TaxUpdatePage ---

        public static string TaxUpdate_Title => Get("TaxUpdate_Title");

        public static string TaxUpdate_Header => Get("TaxUpdate_Header");

        public static string TaxUpdate_Subtitle => Get("TaxUpdate_Subtitle");

        public static string TaxUpdate_CdnBadge => Get("TaxUpdate_CdnBadge");

        public static string TaxUpdate_CurrentLocalVersion => Get("TaxUpdate_CurrentLocalVersion");

        public static string TaxUpdate_CdnVersion => Get("TaxUpdate_CdnVersion");

        public static string TaxUpdate_CheckForUpdates => Get("TaxUpdate_CheckForUpdates");

        public static string TaxUpdate_DownloadUpdate => Get("TaxUpdate_DownloadUpdate");

        public static string TaxUpdate_ApplyUpdate => Get("TaxUpdate_ApplyUpdate");

        public static string TaxUpdate_RollbackToPrevious => Get("TaxUpdate_RollbackToPrevious");

        // --- TaxUpdateSyncPage ---

        /// <summary>Tax sync window title.</summary>
        public static string TaxSync_Title => Get("TaxSync_Title");

        /// <summary>Tax sync window subtitle.</summary>
        public static string TaxSync_Subtitle => Get("TaxSync_Subtitle");

        /// <summary>Jurisdiction picker header.</summary>
        public static string TaxSync_Jurisdiction => Get("TaxSync_Jurisdiction");

        /// <summary>Tax year picker header.</summary>
        public static string TaxSync_TaxYear => Get("TaxSync_TaxYear");

        /// <summary>Primary action for tax table sync.</summary>
        public static string TaxSync_SyncSelectedTaxTable => Get("TaxSync_SyncSelectedTaxTable");

        /// <summary>Load details action.</summary>
        public static string TaxSync_LoadDetails => Get("TaxSync_LoadDetails");

        /// <summary>Stored tax table JSON preview header.</summary>
        public static string TaxSync_StoredJsonPreview => Get("TaxSync_StoredJsonPreview");

        // --- SubscriptionSelectionPage ---

        public static string SubscriptionSelection_Title => Get("SubscriptionSelection_Title");

        public static string SubscriptionSelection_Subtitle => Get("SubscriptionSelection_Subtitle");

        public static string SubscriptionSelection_AnnualBilling => Get("SubscriptionSelection_AnnualBilling");

        public static string SubscriptionSelection_CompanyLimitFormat => Get("SubscriptionSelection_CompanyLimitFormat");

        public static string SubscriptionSelection_EmployeesIncludedFormat => Get("SubscriptionSelection_EmployeesIncludedFormat");

        public static string SubscriptionSelection_AdditionalEmployeePackFormat => Get("SubscriptionSelection_AdditionalEmployeePackFormat");

        // --- BillingPortalPage ---

        public static string BillingPortal_Help => Get("BillingPortal_Help");

        public static string BillingPortal_InAppBrowserReady => Get("BillingPortal_InAppBrowserReady");

        public static string BillingPortal_RuntimeRequired => Get("BillingPortal_RuntimeRequired");

        public static string BillingPortal_RuntimeInstallHint => Get("BillingPortal_RuntimeInstallHint");

        public static string BillingPortal_InstallRuntime => Get("BillingPortal_InstallRuntime");

        public static string BillingPortal_OpenInBrowser => Get("BillingPortal_OpenInBrowser");

        /// <summary>Ask AI chat clear button.</summary>
        public static string AskAiChat_Clear => Get("AskAiChat_Clear");

        public static string AskAiChat_Send => Get("AskAiChat_Send");

        // --- TimelineEventDetailPage ---

        public static string TimelineEventDetail_Title => Get("TimelineEventDetail_Title");

        public static string TimelineEventDetail_SnapshotPreview => Get("TimelineEventDetail_SnapshotPreview");

        public static string TimelineEventDetail_Metadata => Get("TimelineEventDetail_Metadata");

        public static string TimelineEventDetail_AuditTrail => Get("TimelineEventDetail_AuditTrail");

        public static string TimelineEventDetail_OpenSnapshot => Get("TimelineEventDetail_OpenSnapshot");

        public static string TimelineEventDetail_CompareToCurrent => Get("TimelineEventDetail_CompareToCurrent");

        public static string TimelineEventDetail_CompareToPreviousSnapshot => Get("TimelineEventDetail_CompareToPreviousSnapshot");

        public static string TimelineEventDetail_RollbackToSnapshot => Get("TimelineEventDetail_RollbackToSnapshot");

        // --- Payment details (shared) ---

        public static string PaymentDetail_History => Get("PaymentDetail_History");

        // --- PayTaxPage ---

        /// <summary>Pay Taxes page intro.</summary>
        public static string PayTax_IntroBody => Get("PayTax_IntroBody");

        public static string PayTax_RealPaymentHeading => Get("PayTax_RealPaymentHeading");

        public static string PayTax_RealPaymentSteps => Get("PayTax_RealPaymentSteps");

        public static string PayTax_OpenIrsEftps => Get("PayTax_OpenIrsEftps");

        public static string PayTax_CopyDetails => Get("PayTax_CopyDetails");

        public static string PayTax_IrsConfirmationLabel => Get("PayTax_IrsConfirmationLabel");

        public static string PayTax_RecordRealPayment => Get("PayTax_RecordRealPayment");

        public static string PayTax_OpenedEftpsBrowser => Get("PayTax_OpenedEftpsBrowser");

        public static string PayTax_OpenEftpsFailed => Get("PayTax_OpenEftpsFailed");

        public static string PayTax_CopiedPaymentDetails => Get("PayTax_CopiedPaymentDetails");

        public static string PayTax_CopyFailed => Get("PayTax_CopyFailed");

        public static string PayTax_ClipboardHeader => Get("PayTax_ClipboardHeader");

        public static string PayTax_ClipboardPaymentType => Get("PayTax_ClipboardPaymentType");

        public static string PayTax_ClipboardAmount => Get("PayTax_ClipboardAmount");

        public static string PayTax_ClipboardTaxPeriod => Get("PayTax_ClipboardTaxPeriod");

        public static string PayTax_ClipboardPaymentDate => Get("PayTax_ClipboardPaymentDate");

        public static string PayTax_ClipboardCompany => Get("PayTax_ClipboardCompany");

        public static string PayTax_RecordedRealEftps => Get("PayTax_RecordedRealEftps");

        /// <summary>Shown when record fails because the history row is missing.</summary>
        public static string PayTax_HistoryRowMissing => Get("PayTax_HistoryRowMissing");

        public static string PayTax_RecordFailed => Get("PayTax_RecordFailed");

        public static string PayTax_TabPaymentDetails => Get("PayTax_TabPaymentDetails");

        public static string PayTax_TabIrsEftpsInApp => Get("PayTax_TabIrsEftpsInApp");

        public static string PayTax_EftpsInAppNote => Get("PayTax_EftpsInAppNote");

        public static string PayTax_RefreshEftps => Get("PayTax_RefreshEftps");

        public static string PayTax_EftpsInAppReady => Get("PayTax_EftpsInAppReady");

        public static string PayTax_EftpsInAppInitFailed => Get("PayTax_EftpsInAppInitFailed");

        /// <summary>Message when electronic scheduling is blocked.</summary>
        public static string PayTax_ElectronicScheduleBlockedMessage => Get("PayTax_ElectronicScheduleBlockedMessage");

        public static string PayTax_EftpsGuidedQueuedMessage => Get("PayTax_EftpsGuidedQueuedMessage");

        public static string PayTax_StartEftpsPaymentButton => Get("PayTax_StartEftpsPaymentButton");

        // --- PayStateTaxPage ---

        /// <summary>Pay State Taxes page intro above tabs.</summary>
        public static string PayStateTax_IntroBody => Get("PayStateTax_IntroBody");

        public static string PayStateTax_TabPaymentDetails => Get("PayStateTax_TabPaymentDetails");

        public static string PayStateTax_TabStatePortalInApp => Get("PayStateTax_TabStatePortalInApp");

        public static string PayStateTax_RealPaymentHeading => Get("PayStateTax_RealPaymentHeading");

        public static string PayStateTax_RealPaymentSteps => Get("PayStateTax_RealPaymentSteps");

        public static string PayStateTax_PortalConfirmationLabel => Get("PayStateTax_PortalConfirmationLabel");

        public static string PayStateTax_RecordRealPayment => Get("PayStateTax_RecordRealPayment");

        public static string PayStateTax_CopyDetails => Get("PayStateTax_CopyDetails");

        public static string PayStateTax_GuidedQueuedMessage => Get("PayStateTax_GuidedQueuedMessage");

        public static string PayStateTax_StartStatePaymentButton => Get("PayStateTax_StartStatePaymentButton");

        public static string PayStateTax_PortalTabRecordHeading => Get("PayStateTax_PortalTabRecordHeading");

        public static string PayStateTax_GuidedAutoPayPortalStep => Get("PayStateTax_GuidedAutoPayPortalStep");

        /// <summary>Electronic schedule hint.</summary>
        public static string PayStateTax_ScheduleElectronicHint => Get("PayStateTax_ScheduleElectronicHint");

        public static string PayStateTax_ScheduleOwnerCheckButton => Get("PayStateTax_ScheduleOwnerCheckButton");

        public static string PayStateTax_PortalInAppNote => Get("PayStateTax_PortalInAppNote");

        public static string PayStateTax_PortalInAppReady => Get("PayStateTax_PortalInAppReady");

        public static string PayStateTax_PortalInAppInitFailed => Get("PayStateTax_PortalInAppInitFailed");

        public static string PayStateTax_RefreshPortal => Get("PayStateTax_RefreshPortal");
    }
}
