/*
 * Exposes the company card, company unlock and company placeholder UI text as read-only static
 * string properties of AppResources. Every property has the same shape: it passes its own
 * identifier, produced by nameof, to Get and returns whatever Get gives back. The property name
 * therefore also serves as the lookup key. No property stores a value or depends on another, and
 * the code needs no particular order of calls. The text itself comes entirely from Get; this code
 * fixes only which key each property asks for.
 */
namespace zendeDex.Resources.Strings;

/// <summary>
/// Centralized UI strings.
/// </summary>
public static partial class AppResources
{
    /// <summary>
    /// nameof is resolved at compile time to the bare identifier, so this call passes the literal
    /// string "CompanyCard_SalonManagementStaffApiKey" to Get. The property is expression-bodied,
    /// so Get runs again on every read. Nothing is cached here, so two reads can return different
    /// text if Get's answer changes between them.
    /// </summary>
    public static string CompanyCard_SalonManagementStaffApiKey => Get(nameof(CompanyCard_SalonManagementStaffApiKey));
    /// <summary>
    /// Hint strings sit beside their labels but have their own keys. The two keys differ only in
    /// the trailing "Hint", so each is looked up on its own, and neither falls back to the other in
    /// this code.
    /// </summary>
    public static string CompanyCard_SalonManagementStaffApiKeyHint => Get(nameof(CompanyCard_SalonManagementStaffApiKeyHint));
    /// <summary>
    /// Declaration order has no meaning at runtime. Each key is fixed by the member's own name, so
    /// moving a line to another group changes neither the key requested nor the text returned.
    /// </summary>
    public static string CompanyCard_OwnerSectionTitle => Get(nameof(CompanyCard_OwnerSectionTitle));
    /// <summary>
    /// These owner properties return text from Get for a key and nothing more. None of them reads
    /// or writes any company or owner record, so editing one cannot alter stored data.
    /// </summary>
    public static string CompanyCard_OwnerPrincipalName => Get(nameof(CompanyCard_OwnerPrincipalName));
    public static string CompanyCard_OwnerPrincipalTitle => Get(nameof(CompanyCard_OwnerPrincipalTitle));
    public static string CompanyCard_OwnerPrincipalEmail => Get(nameof(CompanyCard_OwnerPrincipalEmail));
    public static string CompanyCard_OwnerPrincipalPhone => Get(nameof(CompanyCard_OwnerPrincipalPhone));
    public static string CompanyCard_OwnerPrincipalHomeAddress => Get(nameof(CompanyCard_OwnerPrincipalHomeAddress));
    public static string CompanyCard_OwnerPrincipalDateOfBirth => Get(nameof(CompanyCard_OwnerPrincipalDateOfBirth));
    public static string CompanyCard_OwnerPrincipalSsn => Get(nameof(CompanyCard_OwnerPrincipalSsn));
    public static string CompanyCard_ActiveCompany => Get(nameof(CompanyCard_ActiveCompany));
    /// <summary>
    /// Renaming a property also renames its key, because nameof follows the identifier. After
    /// renaming CompanyCard_RequirePasscodeOnOpen, Get would be asked for the new name, and text
    /// stored under the old name would no longer be requested.
    /// </summary>
    public static string CompanyCard_RequirePasscodeOnOpen => Get(nameof(CompanyCard_RequirePasscodeOnOpen));
    public static string CompanyCard_SetNewPasscode => Get(nameof(CompanyCard_SetNewPasscode));
    /// <summary>
    /// The Tab prefix is just part of the identifier. Nothing here groups or orders tabs, and Get
    /// receives "CompanyCard_TabTaxRegistration" as one plain string.
    /// </summary>
    public static string CompanyCard_TabTaxRegistration => Get(nameof(CompanyCard_TabTaxRegistration));
    public static string CompanyCard_TaxRegistrationTitle => Get(nameof(CompanyCard_TaxRegistrationTitle));
    public static string CompanyCard_TaxRegistrationSubtitle => Get(nameof(CompanyCard_TaxRegistrationSubtitle));
    public static string CompanyCard_FederalEin => Get(nameof(CompanyCard_FederalEin));
    public static string CompanyCard_StateWithholdingAccount => Get(nameof(CompanyCard_StateWithholdingAccount));
    public static string CompanyCard_StateWithholdingNoAccountPrompt => Get(nameof(CompanyCard_StateWithholdingNoAccountPrompt));
    public static string CompanyCard_StateWithholdingGetAccountLink => Get(nameof(CompanyCard_StateWithholdingGetAccountLink));
    /// <summary>
    /// The Format suffix is part of the key and has no other effect here. The property returns
    /// Get's text as is and substitutes no arguments, so whether the text holds placeholders, and
    /// how many, depends only on the stored string.
    /// </summary>
    public static string CompanyCard_StateWithholdingRegistrationPortalHintFormat => Get(nameof(CompanyCard_StateWithholdingRegistrationPortalHintFormat));
    public static string CompanyCard_StateWithholdingNoAccountRequiredFormat => Get(nameof(CompanyCard_StateWithholdingNoAccountRequiredFormat));
    public static string CompanyCard_StateWithholdingRegistrationOpenedFormat => Get(nameof(CompanyCard_StateWithholdingRegistrationOpenedFormat));
    public static string CompanyCard_StateWithholdingRegistrationOpenFailedFormat => Get(nameof(CompanyCard_StateWithholdingRegistrationOpenFailedFormat));
    public static string CompanyCard_SutaRegistrationPortalHintFormat => Get(nameof(CompanyCard_SutaRegistrationPortalHintFormat));
    public static string CompanyCard_SutaRegistrationOpenedFormat => Get(nameof(CompanyCard_SutaRegistrationOpenedFormat));
    public static string CompanyCard_SutaRegistrationOpenFailedFormat => Get(nameof(CompanyCard_SutaRegistrationOpenFailedFormat));
    /// <summary>
    /// The member is referenced inside AppResources, but nameof yields only the simple name. The
    /// key is therefore "CompanyCard_EinRegistrationHint", not
    /// "AppResources.CompanyCard_EinRegistrationHint".
    /// </summary>
    public static string CompanyCard_EinRegistrationHint => Get(nameof(CompanyCard_EinRegistrationHint));
    public static string CompanyCard_EinNoAccountPrompt => Get(nameof(CompanyCard_EinNoAccountPrompt));
    public static string CompanyCard_EinLabel => Get(nameof(CompanyCard_EinLabel));
    public static string CompanyCard_EinGetAccountLink => Get(nameof(CompanyCard_EinGetAccountLink));
    /// <summary>
    /// C# forbids two members of one class with the same name, so every key this class passes to
    /// Get is distinct. Adding a property whose name already exists fails to compile rather than
    /// silently sharing a key.
    /// </summary>
    public static string CompanyCard_EinRegistrationOpened => Get(nameof(CompanyCard_EinRegistrationOpened));
    public static string CompanyCard_EinRegistrationOpenFailedFormat => Get(nameof(CompanyCard_EinRegistrationOpenFailedFormat));
    public static string CompanyCard_SutaAccount => Get(nameof(CompanyCard_SutaAccount));
    public static string CompanyCard_SutaState => Get(nameof(CompanyCard_SutaState));
    public static string CompanyCard_SutaRate => Get(nameof(CompanyCard_SutaRate));
    public static string CompanyCard_AddressMailingHint => Get(nameof(CompanyCard_AddressMailingHint));
    public static string CompanyCard_EftpsEnrollmentPrompt => Get(nameof(CompanyCard_EftpsEnrollmentPrompt));
    public static string CompanyCard_EftpsGetEnrollmentLink => Get(nameof(CompanyCard_EftpsGetEnrollmentLink));
    public static string CompanyCard_EftpsEnrollmentHint => Get(nameof(CompanyCard_EftpsEnrollmentHint));
    public static string CompanyCard_EftpsEnrollmentOpened => Get(nameof(CompanyCard_EftpsEnrollmentOpened));
    public static string CompanyCard_EftpsEnrollmentOpenFailedFormat => Get(nameof(CompanyCard_EftpsEnrollmentOpenFailedFormat));
    public static string CompanyCard_OriginatingDfiHint => Get(nameof(CompanyCard_OriginatingDfiHint));
    public static string CompanyCard_SutaNoAccountPrompt => Get(nameof(CompanyCard_SutaNoAccountPrompt));
    public static string CompanyCard_SutaRateHint => Get(nameof(CompanyCard_SutaRateHint));
    public static string CompanyCard_SutaGetRateLink => Get(nameof(CompanyCard_SutaGetRateLink));
    /// <summary>
    /// Identifiers with a second underscore keep it in the key. nameof returns
    /// "CompanyCard_TaxSetupChecklist_Ein" whole, and the code does not split or trim any segment
    /// before calling Get.
    /// </summary>
    public static string CompanyCard_TaxSetupChecklistTitle => Get(nameof(CompanyCard_TaxSetupChecklistTitle));
    public static string CompanyCard_TaxSetupChecklistSubtitle => Get(nameof(CompanyCard_TaxSetupChecklistSubtitle));
    public static string CompanyCard_TaxSetupChecklist_Ein => Get(nameof(CompanyCard_TaxSetupChecklist_Ein));
    public static string CompanyCard_TaxSetupChecklist_Address => Get(nameof(CompanyCard_TaxSetupChecklist_Address));
    public static string CompanyCard_TaxSetupChecklist_Bank => Get(nameof(CompanyCard_TaxSetupChecklist_Bank));
    public static string CompanyCard_TaxSetupChecklist_StateWh => Get(nameof(CompanyCard_TaxSetupChecklist_StateWh));
    public static string CompanyCard_TaxSetupChecklist_Suta => Get(nameof(CompanyCard_TaxSetupChecklist_Suta));
    /// <summary>
    /// Each checklist entry has its own property. Adding a new entry means adding a property here
    /// whose name matches the key its text is stored under.
    /// </summary>
    public static string CompanyCard_TaxSetupChecklist_Needed => Get(nameof(CompanyCard_TaxSetupChecklist_Needed));
    public static string CompanyCard_WorkersCompInsuranceTitle => Get(nameof(CompanyCard_WorkersCompInsuranceTitle));
    public static string CompanyCard_WorkersCompInsuranceSubtitle => Get(nameof(CompanyCard_WorkersCompInsuranceSubtitle));
    public static string CompanyCard_WorkersCompCarrierHint => Get(nameof(CompanyCard_WorkersCompCarrierHint));
    public static string CompanyCard_WorkersCompClassCodesPrompt => Get(nameof(CompanyCard_WorkersCompClassCodesPrompt));
    public static string CompanyCard_WorkersCompClassCodesLink => Get(nameof(CompanyCard_WorkersCompClassCodesLink));
    public static string CompanyCard_WorkersCompCarrier => Get(nameof(CompanyCard_WorkersCompCarrier));
    public static string CompanyCard_WorkersCompPolicyNumber => Get(nameof(CompanyCard_WorkersCompPolicyNumber));
    public static string CompanyCard_WorkersCompEffectiveDate => Get(nameof(CompanyCard_WorkersCompEffectiveDate));
    public static string CompanyCard_WorkersCompExpirationDate => Get(nameof(CompanyCard_WorkersCompExpirationDate));
    public static string CompanyCard_WorkersCompSubscriberId => Get(nameof(CompanyCard_WorkersCompSubscriberId));
    /// <summary>
    /// Each option of a choice gets a separate property. Monthly under deposit frequency and
    /// Monthly under filing frequency are requested as "CompanyCard_DepositFrequencyMonthly" and
    /// "CompanyCard_FilingFrequencyMonthly", so they can come back with different text.
    /// </summary>
    public static string CompanyCard_DepositFrequency => Get(nameof(CompanyCard_DepositFrequency));
    public static string CompanyCard_DepositFrequencyMonthly => Get(nameof(CompanyCard_DepositFrequencyMonthly));
    public static string CompanyCard_DepositFrequencySemiweekly => Get(nameof(CompanyCard_DepositFrequencySemiweekly));
    public static string CompanyCard_FilingFrequency => Get(nameof(CompanyCard_FilingFrequency));
    public static string CompanyCard_FilingFrequencyMonthly => Get(nameof(CompanyCard_FilingFrequencyMonthly));
    public static string CompanyCard_FilingFrequencyQuarterly => Get(nameof(CompanyCard_FilingFrequencyQuarterly));
    public static string CompanyCard_FilingFrequencyAnnual => Get(nameof(CompanyCard_FilingFrequencyAnnual));
    public static string CompanyCard_FirstPayrollDate => Get(nameof(CompanyCard_FirstPayrollDate));
    public static string CompanyCard_FirstPayrollYear => Get(nameof(CompanyCard_FirstPayrollYear));
    public static string CompanyCard_TaxFieldBuilderTitle => Get(nameof(CompanyCard_TaxFieldBuilderTitle));
    public static string CompanyCard_ResetToRecommendedDefaults => Get(nameof(CompanyCard_ResetToRecommendedDefaults));
    public static string CompanyCard_AvailableTaxFields => Get(nameof(CompanyCard_AvailableTaxFields));
    /// <summary>
    /// Short names still carry the CompanyCard_ prefix in their key. Add and Remove are looked up
    /// as "CompanyCard_Add" and "CompanyCard_Remove", kept apart from any similarly worded text
    /// under other prefixes.
    /// </summary>
    public static string CompanyCard_Add => Get(nameof(CompanyCard_Add));
    public static string CompanyCard_Remove => Get(nameof(CompanyCard_Remove));
    public static string CompanyCard_EnabledForThisCompany => Get(nameof(CompanyCard_EnabledForThisCompany));
    public static string CompanyCard_MoveUp => Get(nameof(CompanyCard_MoveUp));
    public static string CompanyCard_MoveDown => Get(nameof(CompanyCard_MoveDown));
    /// <summary>
    /// Each property is static and needs no instance, so it can be read before any page or company
    /// object exists. Its result depends only on what Get returns at the moment of the read.
    /// </summary>
    public static string CompanyCard_TabPayrollSettings => Get(nameof(CompanyCard_TabPayrollSettings));
    public static string CompanyCard_PayrollSettingsTitle => Get(nameof(CompanyCard_PayrollSettingsTitle));
    public static string CompanyCard_PayrollSettingsSubtitle => Get(nameof(CompanyCard_PayrollSettingsSubtitle));
    public static string CompanyCard_PaySchedule => Get(nameof(CompanyCard_PaySchedule));
    public static string CompanyCard_PayScheduleWeekly => Get(nameof(CompanyCard_PayScheduleWeekly));
    public static string CompanyCard_PayScheduleBiweekly => Get(nameof(CompanyCard_PayScheduleBiweekly));
    public static string CompanyCard_PayScheduleSemiMonthly => Get(nameof(CompanyCard_PayScheduleSemiMonthly));
    public static string CompanyCard_PayScheduleMonthly => Get(nameof(CompanyCard_PayScheduleMonthly));
    public static string CompanyCard_DefaultPayType => Get(nameof(CompanyCard_DefaultPayType));
    public static string CompanyCard_DefaultOvertimeRules => Get(nameof(CompanyCard_DefaultOvertimeRules));
    public static string CompanyCard_PtoAccrualMethod => Get(nameof(CompanyCard_PtoAccrualMethod));
    public static string CompanyCard_SickAccrualMethod => Get(nameof(CompanyCard_SickAccrualMethod));
    public static string CompanyCard_RequirePayrollApprovalBeforeFinalize => Get(nameof(CompanyCard_RequirePayrollApprovalBeforeFinalize));
    /// <summary>
    /// These properties supply only display text for the direct deposit fields. No check or rule on
    /// the originator values themselves is applied in this code.
    /// </summary>
    public static string CompanyCard_DirectDepositOriginatorSetup => Get(nameof(CompanyCard_DirectDepositOriginatorSetup));
    public static string CompanyCard_DirectDepositEnabled => Get(nameof(CompanyCard_DirectDepositEnabled));
    public static string CompanyCard_OriginatingDfi => Get(nameof(CompanyCard_OriginatingDfi));
    public static string CompanyCard_CompanyIdentification => Get(nameof(CompanyCard_CompanyIdentification));
    public static string CompanyCard_CompanyEntryDescription => Get(nameof(CompanyCard_CompanyEntryDescription));
    public static string CompanyCard_DiscretionaryData => Get(nameof(CompanyCard_DiscretionaryData));
    public static string CompanyCard_PayrollEarningFieldBuilder => Get(nameof(CompanyCard_PayrollEarningFieldBuilder));
    public static string CompanyCard_AvailablePayrollFields => Get(nameof(CompanyCard_AvailablePayrollFields));
    public static string CompanyCard_EnabledPayrollFields => Get(nameof(CompanyCard_EnabledPayrollFields));
    public static string CompanyCard_TabBanking => Get(nameof(CompanyCard_TabBanking));
    public static string CompanyCard_BankingTitle => Get(nameof(CompanyCard_BankingTitle));
    public static string CompanyCard_BankingSubtitle => Get(nameof(CompanyCard_BankingSubtitle));
    public static string CompanyCard_BankName => Get(nameof(CompanyCard_BankName));
    public static string CompanyCard_RoutingNumber => Get(nameof(CompanyCard_RoutingNumber));
    public static string CompanyCard_AccountNumber => Get(nameof(CompanyCard_AccountNumber));
    public static string CompanyCard_AccountType => Get(nameof(CompanyCard_AccountType));
    public static string CompanyCard_AccountTypeChecking => Get(nameof(CompanyCard_AccountTypeChecking));
    public static string CompanyCard_AccountTypeSavings => Get(nameof(CompanyCard_AccountTypeSavings));
    public static string CompanyCard_UsedForPayroll => Get(nameof(CompanyCard_UsedForPayroll));
    public static string CompanyCard_UsedForTaxPayments => Get(nameof(CompanyCard_UsedForTaxPayments));
    /// <summary>
    /// A key named StoresCommaSeparated still just returns text. No splitting on commas happens in
    /// this property.
    /// </summary>
    public static string CompanyCard_TabMultiStore => Get(nameof(CompanyCard_TabMultiStore));
    public static string CompanyCard_MultiStoreTitle => Get(nameof(CompanyCard_MultiStoreTitle));
    public static string CompanyCard_MultiStoreSubtitle => Get(nameof(CompanyCard_MultiStoreSubtitle));
    public static string CompanyCard_StoresCommaSeparated => Get(nameof(CompanyCard_StoresCommaSeparated));
    public static string CompanyCard_DefaultStore => Get(nameof(CompanyCard_DefaultStore));
    /// <summary>
    /// Likewise, this key only returns text from Get. The code neither parses nor builds JSON.
    /// </summary>
    public static string CompanyCard_TimeTrackingSettingsJson => Get(nameof(CompanyCard_TimeTrackingSettingsJson));
    public static string CompanyCard_PortalEnabled => Get(nameof(CompanyCard_PortalEnabled));
    public static string CompanyCard_PortalCompanyId => Get(nameof(CompanyCard_PortalCompanyId));
    public static string CompanyCard_TabDocuments => Get(nameof(CompanyCard_TabDocuments));
    public static string CompanyCard_DocumentsTitle => Get(nameof(CompanyCard_DocumentsTitle));
    public static string CompanyCard_DocumentsSubtitle => Get(nameof(CompanyCard_DocumentsSubtitle));
    public static string CompanyCard_UploadDocument => Get(nameof(CompanyCard_UploadDocument));
    public static string CompanyCard_OpenSelected => Get(nameof(CompanyCard_OpenSelected));
    /// <summary>
    /// Each document grid column header has its own key, four in all from type to uploader. A grid
    /// that takes its headers from here needs a new property alongside these for each added column.
    /// </summary>
    public static string CompanyCard_DocTypeHeader => Get(nameof(CompanyCard_DocTypeHeader));
    public static string CompanyCard_DocFileHeader => Get(nameof(CompanyCard_DocFileHeader));
    public static string CompanyCard_DocUploadedHeader => Get(nameof(CompanyCard_DocUploadedHeader));
    public static string CompanyCard_DocByHeader => Get(nameof(CompanyCard_DocByHeader));
    public static string CompanyCard_TabAuditLog => Get(nameof(CompanyCard_TabAuditLog));
    public static string CompanyCard_AuditLogTitle => Get(nameof(CompanyCard_AuditLogTitle));
    public static string CompanyCard_AuditLogSubtitle => Get(nameof(CompanyCard_AuditLogSubtitle));
    /// <summary>
    /// The audit grid headers follow the same one-key-per-column pattern, with four keys covering
    /// timestamp, action, changed-by and details.
    /// </summary>
    public static string CompanyCard_AuditTimestampHeader => Get(nameof(CompanyCard_AuditTimestampHeader));
    public static string CompanyCard_AuditActionHeader => Get(nameof(CompanyCard_AuditActionHeader));
    public static string CompanyCard_AuditChangedByHeader => Get(nameof(CompanyCard_AuditChangedByHeader));
    public static string CompanyCard_AuditDetailsHeader => Get(nameof(CompanyCard_AuditDetailsHeader));
    public static string CompanyCard_PageTitle => Get(nameof(CompanyCard_PageTitle));
    public static string CompanyCard_NewCompanyCardTitle => Get(nameof(CompanyCard_NewCompanyCardTitle));
    public static string CompanyCard_NewCompany => Get(nameof(CompanyCard_NewCompany));
    public static string CompanyCard_SaveCompany => Get(nameof(CompanyCard_SaveCompany));
    public static string CompanyCard_NewCompanySidebarHint => Get(nameof(CompanyCard_NewCompanySidebarHint));
    /// <summary>
    /// Locked and unlocked wording comes from two independent keys. This code does not choose
    /// between them based on any passcode state.
    /// </summary>
    public static string CompanyCard_PasscodeLocked => Get(nameof(CompanyCard_PasscodeLocked));
    public static string CompanyCard_PasscodeUnlocked => Get(nameof(CompanyCard_PasscodeUnlocked));
    public static string CompanyCard_LockIndicatorLocked => Get(nameof(CompanyCard_LockIndicatorLocked));
    public static string CompanyCard_LockIndicatorFree => Get(nameof(CompanyCard_LockIndicatorFree));
    public static string CompanyCard_StatusRecordLocked => Get(nameof(CompanyCard_StatusRecordLocked));
    public static string CompanyCard_StatusLegalNameRequired => Get(nameof(CompanyCard_StatusLegalNameRequired));
    /// <summary>
    /// Status text ending in Format is returned raw. If it is later passed to string.Format with
    /// fewer arguments than its highest placeholder index needs, string.Format throws a
    /// FormatException at that call, not in this property.
    /// </summary>
    public static string CompanyCard_StatusLoadFailedFormat => Get(nameof(CompanyCard_StatusLoadFailedFormat));
    public static string CompanyCard_StatusEinRequired => Get(nameof(CompanyCard_StatusEinRequired));
    public static string CompanyCard_StatusOwnerPrincipalSsnInvalid => Get(nameof(CompanyCard_StatusOwnerPrincipalSsnInvalid));
    public static string CompanyCard_StatusOwnerPrincipalDobFuture => Get(nameof(CompanyCard_StatusOwnerPrincipalDobFuture));
    public static string CompanyCard_StatusOwnerPrincipalDobUnreasonable => Get(nameof(CompanyCard_StatusOwnerPrincipalDobUnreasonable));
    public static string CompanyCard_StatusCompanyDataFileMissingFormat => Get(nameof(CompanyCard_StatusCompanyDataFileMissingFormat));
    public static string CompanyCard_StatusOpenedCompanyDataFileLocation => Get(nameof(CompanyCard_StatusOpenedCompanyDataFileLocation));
    public static string CompanyCard_StatusOpenedCompanyBackupsFolder => Get(nameof(CompanyCard_StatusOpenedCompanyBackupsFolder));
    public static string CompanyCard_StatusOpenedBackupCenter => Get(nameof(CompanyCard_StatusOpenedBackupCenter));
    public static string CompanyCard_StatusOpenedRestoreWizard => Get(nameof(CompanyCard_StatusOpenedRestoreWizard));
    public static string CompanyCard_StatusOpenPathFailedFormat => Get(nameof(CompanyCard_StatusOpenPathFailedFormat));
    /// <summary>
    /// The backup freshness wording is split into a plain key and a Format key. Each is requested
    /// independently, and no date or time value is read or inserted here.
    /// </summary>
    public static string CompanyCard_BackupFreshnessNever => Get(nameof(CompanyCard_BackupFreshnessNever));
    public static string CompanyCard_BackupFreshnessLastBackupFormat => Get(nameof(CompanyCard_BackupFreshnessLastBackupFormat));
    public static string CompanyCard_StatusSaved => Get(nameof(CompanyCard_StatusSaved));
    public static string CompanyCard_StatusArchived => Get(nameof(CompanyCard_StatusArchived));
    public static string CompanyCard_DeleteConfirmFormat => Get(nameof(CompanyCard_DeleteConfirmFormat));
    public static string CompanyCard_DeleteTitle => Get(nameof(CompanyCard_DeleteTitle));
    public static string CompanyCard_StatusPasscodeResetFormat => Get(nameof(CompanyCard_StatusPasscodeResetFormat));
    public static string CompanyCard_PasscodeResetTitle => Get(nameof(CompanyCard_PasscodeResetTitle));
    public static string CompanyCard_PasscodeResetMessageFormat => Get(nameof(CompanyCard_PasscodeResetMessageFormat));
    public static string CompanyCard_UploadCompanyDocument => Get(nameof(CompanyCard_UploadCompanyDocument));
    public static string CompanyCard_UploadCompanyDocumentFilter => Get(nameof(CompanyCard_UploadCompanyDocumentFilter));
    public static string CompanyCard_UploadSignatureTitle => Get(nameof(CompanyCard_UploadSignatureTitle));
    public static string CompanyCard_UploadSignatureFilter => Get(nameof(CompanyCard_UploadSignatureFilter));
    public static string CompanyCard_StatusDocumentUploadedFormat => Get(nameof(CompanyCard_StatusDocumentUploadedFormat));
    public static string CompanyCard_StatusSignatureAttached => Get(nameof(CompanyCard_StatusSignatureAttached));
    public static string CompanyCard_StatusSignatureLoadFailedFormat => Get(nameof(CompanyCard_StatusSignatureLoadFailedFormat));
    public static string CompanyCard_StatusSignatureRemoved => Get(nameof(CompanyCard_StatusSignatureRemoved));
    /// <summary>
    /// The lock banner text is returned without any editor name filled in. Only the stored string
    /// determines how many values it expects.
    /// </summary>
    public static string CompanyCard_LockBannerEditedByFormat => Get(nameof(CompanyCard_LockBannerEditedByFormat));
    public static string CompanyCard_StatusRecommendedDefaultsApplied => Get(nameof(CompanyCard_StatusRecommendedDefaultsApplied));

    // ----- Audit log event labels -----
    public static string CompanyCard_AuditActionCompanyCardSaved => Get(nameof(CompanyCard_AuditActionCompanyCardSaved));
    /// <summary>
    /// Each audit event here has an Action key and a Details key built from the same event name.
    /// Only the document-upload Details key ends in Format, and the only link between an Action key
    /// and its Details key is their shared naming.
    /// </summary>
    public static string CompanyCard_AuditDetailsCompanyCardSaved => Get(nameof(CompanyCard_AuditDetailsCompanyCardSaved));
    public static string CompanyCard_AuditActionCompanyArchived => Get(nameof(CompanyCard_AuditActionCompanyArchived));
    public static string CompanyCard_AuditDetailsCompanyArchived => Get(nameof(CompanyCard_AuditDetailsCompanyArchived));
    public static string CompanyCard_AuditActionPasscodeReset => Get(nameof(CompanyCard_AuditActionPasscodeReset));
    public static string CompanyCard_AuditDetailsPasscodeReset => Get(nameof(CompanyCard_AuditDetailsPasscodeReset));
    public static string CompanyCard_AuditActionDocumentUploaded => Get(nameof(CompanyCard_AuditActionDocumentUploaded));
    public static string CompanyCard_AuditDetailsDocumentUploadedFormat => Get(nameof(CompanyCard_AuditDetailsDocumentUploadedFormat));

    // ----- Tax / payroll field catalog display labels -----
    public static string CompanyCard_TaxField_FederalWithholding => Get(nameof(CompanyCard_TaxField_FederalWithholding));
    /// <summary>
    /// TaxField and PayrollField properties share suffixes such as Bonus, Commission, TipCash and
    /// TipCheck. The different middle segment makes the keys distinct, for example
    /// "CompanyCard_TaxField_Bonus" versus "CompanyCard_PayrollField_Bonus", so the two catalogs
    /// can show different text for the same suffix.
    /// </summary>
    public static string CompanyCard_TaxField_StateWithholding => Get(nameof(CompanyCard_TaxField_StateWithholding));
    public static string CompanyCard_TaxField_LocalWithholding => Get(nameof(CompanyCard_TaxField_LocalWithholding));
    public static string CompanyCard_TaxField_SocialSecurity => Get(nameof(CompanyCard_TaxField_SocialSecurity));
    public static string CompanyCard_TaxField_Medicare => Get(nameof(CompanyCard_TaxField_Medicare));
    public static string CompanyCard_TaxField_Futa => Get(nameof(CompanyCard_TaxField_Futa));
    public static string CompanyCard_TaxField_Suta => Get(nameof(CompanyCard_TaxField_Suta));
    public static string CompanyCard_TaxField_Bonus => Get(nameof(CompanyCard_TaxField_Bonus));
    public static string CompanyCard_TaxField_Commission => Get(nameof(CompanyCard_TaxField_Commission));
    public static string CompanyCard_TaxField_TipCash => Get(nameof(CompanyCard_TaxField_TipCash));
    public static string CompanyCard_TaxField_TipCheck => Get(nameof(CompanyCard_TaxField_TipCheck));
    public static string CompanyCard_TaxField_BenefitPreTax => Get(nameof(CompanyCard_TaxField_BenefitPreTax));
    public static string CompanyCard_TaxField_BenefitPostTax => Get(nameof(CompanyCard_TaxField_BenefitPostTax));
    public static string CompanyCard_TaxField_Garnishment => Get(nameof(CompanyCard_TaxField_Garnishment));
    public static string CompanyCard_TaxField_OtherDeductions => Get(nameof(CompanyCard_TaxField_OtherDeductions));
    /// <summary>
    /// The payroll catalog labels run from Overtime through Holiday, nine properties in all. Each
    /// key is independent, so adding or removing one leaves the others' lookups unchanged.
    /// </summary>
    public static string CompanyCard_PayrollField_Overtime => Get(nameof(CompanyCard_PayrollField_Overtime));
    public static string CompanyCard_PayrollField_PieceWork => Get(nameof(CompanyCard_PayrollField_PieceWork));
    public static string CompanyCard_PayrollField_Bonus => Get(nameof(CompanyCard_PayrollField_Bonus));
    public static string CompanyCard_PayrollField_Commission => Get(nameof(CompanyCard_PayrollField_Commission));
    public static string CompanyCard_PayrollField_TipCash => Get(nameof(CompanyCard_PayrollField_TipCash));
    public static string CompanyCard_PayrollField_TipCheck => Get(nameof(CompanyCard_PayrollField_TipCheck));
    public static string CompanyCard_PayrollField_Pto => Get(nameof(CompanyCard_PayrollField_Pto));
    public static string CompanyCard_PayrollField_Sick => Get(nameof(CompanyCard_PayrollField_Sick));
    public static string CompanyCard_PayrollField_Holiday => Get(nameof(CompanyCard_PayrollField_Holiday));

    /// <summary>
    /// The CompanyUnlock and CompanyPlaceholder groups belong to the same class and follow the same
    /// pattern, so their keys start with those prefixes instead of CompanyCard_. A search of stored
    /// text for CompanyCard_ alone will not find them.
    /// </summary>
    public static string CompanyUnlock_Title => Get(nameof(CompanyUnlock_Title));
    public static string CompanyUnlock_Header => Get(nameof(CompanyUnlock_Header));
    public static string CompanyUnlock_Subtitle => Get(nameof(CompanyUnlock_Subtitle));
    public static string CompanyUnlock_Unlock => Get(nameof(CompanyUnlock_Unlock));
    /// <summary>
    /// The two TooManyAttempts keys differ only in their last word and are looked up independently.
    /// Nothing here counts attempts or decides which message applies.
    /// </summary>
    public static string CompanyUnlock_TooManyAttemptsTryLater => Get(nameof(CompanyUnlock_TooManyAttemptsTryLater));
    public static string CompanyUnlock_TooManyAttemptsLocked => Get(nameof(CompanyUnlock_TooManyAttemptsLocked));
    /// <summary>
    /// This Format key is returned without any attempt count inserted. Any count appears only if a
    /// reader of the property fills in the placeholders itself.
    /// </summary>
    public static string CompanyUnlock_IncorrectAttemptsFormat => Get(nameof(CompanyUnlock_IncorrectAttemptsFormat));
    /// <summary>
    /// This is the only Format key in the placeholder group. Like the others, it returns Get's text
    /// without inserting any value.
    /// </summary>
    public static string CompanyPlaceholder_CompanyFormat => Get(nameof(CompanyPlaceholder_CompanyFormat));
    public static string CompanyPlaceholder_ReportTitle => Get(nameof(CompanyPlaceholder_ReportTitle));
    public static string CompanyPlaceholder_ReportSubtitle => Get(nameof(CompanyPlaceholder_ReportSubtitle));
    public static string CompanyPlaceholder_IncomeTitle => Get(nameof(CompanyPlaceholder_IncomeTitle));
    public static string CompanyPlaceholder_IncomeSubtitle => Get(nameof(CompanyPlaceholder_IncomeSubtitle));
    public static string CompanyPlaceholder_ExpenseTitle => Get(nameof(CompanyPlaceholder_ExpenseTitle));
    public static string CompanyPlaceholder_ExpenseSubtitle => Get(nameof(CompanyPlaceholder_ExpenseSubtitle));
    /// <summary>
    /// As with every other property, each read calls Get with the property's own name. No static
    /// constructor or field here loads strings in advance.
    /// </summary>
    public static string CompanyPlaceholder_BillsTitle => Get(nameof(CompanyPlaceholder_BillsTitle));
}
