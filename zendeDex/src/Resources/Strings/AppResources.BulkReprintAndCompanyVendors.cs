/*
 * Exposes named text entries as static, read-only string properties of the partial static class
 * AppResources, and each one gets its value by passing its own name to Get. nameof turns each
 * identifier into a compile-time constant string, so the key matches the property name character
 * for character: ReportCenter_Preset requests "ReportCenter_Preset". No property stores anything,
 * so there is no shared state and no required call order in this code. Callers read the properties
 * directly, as AppResources.CompanyVendors_Save, and get whatever string Get returns for that key
 * at the moment of the read.
 */
namespace zendeDex.Resources.Strings;

public static partial class AppResources
{
    /// <summary>
    /// The property is expression-bodied, with no setter and no backing field, so each read runs
    /// Get(nameof(ReportCenter_Preset)) again. A caller that keeps the returned string keeps that
    /// value, while its next read asks Get afresh. The class is static, so there is no instance to
    /// create; access is through the class name alone.
    /// </summary>
    public static string ReportCenter_Preset => Get(nameof(ReportCenter_Preset));
    public static string ReportCenter_GenerateReport => Get(nameof(ReportCenter_GenerateReport));
    /// <summary>
    /// The key is the whole identifier, prefix included: this line sends
    /// "ReportCenter_ShortcutsPayrollDocuments". Nothing in this class treats the text before the
    /// underscore as a separate group. The prefix is only characters in the key string, and the
    /// grouping by prefix is a naming habit with no effect on behavior.
    /// </summary>
    public static string ReportCenter_ShortcutsPayrollDocuments => Get(nameof(ReportCenter_ShortcutsPayrollDocuments));
    public static string ReportCenter_OpenPayrollBulkReprint => Get(nameof(ReportCenter_OpenPayrollBulkReprint));
    /// <summary>
    /// Renaming a property with a refactoring tool also changes its key, because nameof follows the
    /// identifier. Renaming PayrollBulkReprint_Title to PayrollBulkReprint_Heading would make Get
    /// receive "PayrollBulkReprint_Heading", so the old key would no longer be requested from here.
    /// </summary>
    public static string PayrollBulkReprint_Title => Get(nameof(PayrollBulkReprint_Title));
    public static string PayrollBulkReprint_Subtitle => Get(nameof(PayrollBulkReprint_Subtitle));
    /// <summary>
    /// C# rejects two members of one class that share a name, even when they are declared in
    /// different partial declarations. As a result, no two properties in AppResources can send the
    /// same key through nameof.
    /// </summary>
    public static string PayrollBulkReprint_IncludeVoids => Get(nameof(PayrollBulkReprint_IncludeVoids));
    public static string PayrollBulkReprint_SearchHint => Get(nameof(PayrollBulkReprint_SearchHint));
    public static string PayrollBulkReprint_ClearSearch => Get(nameof(PayrollBulkReprint_ClearSearch));
    /// <summary>
    /// PrintAllStubs and PrintAllChecks differ only at the end of their names, but they are
    /// entirely separate keys. Get receives the full string in each case, and this class shares no
    /// text between them.
    /// </summary>
    public static string PayrollBulkReprint_PrintAllStubs => Get(nameof(PayrollBulkReprint_PrintAllStubs));
    public static string PayrollBulkReprint_PrintAllChecks => Get(nameof(PayrollBulkReprint_PrintAllChecks));
    public static string PayrollBulkReprint_ExportStubsFolder => Get(nameof(PayrollBulkReprint_ExportStubsFolder));
    public static string PayrollBulkReprint_CheckNumber => Get(nameof(PayrollBulkReprint_CheckNumber));
    public static string PayrollBulkReprint_DirectDeposit => Get(nameof(PayrollBulkReprint_DirectDeposit));
    public static string PayrollBulkReprint_RelationColumn => Get(nameof(PayrollBulkReprint_RelationColumn));
    /// <summary>
    /// PrintCapHint and the other names ending in Hint work exactly like the rest. The suffix is
    /// part of the key and changes nothing about how the value is fetched.
    /// </summary>
    public static string PayrollBulkReprint_PrintCapHint => Get(nameof(PayrollBulkReprint_PrintCapHint));
    public static string PayrollBulkReprint_Loading => Get(nameof(PayrollBulkReprint_Loading));
    /// <summary>
    /// Like every entry here, this property takes no arguments. Any value a caller shows beside or
    /// inside this text has to be joined to it by the caller, not by the property.
    /// </summary>
    public static string PayrollBulkReprint_LoadedCount => Get(nameof(PayrollBulkReprint_LoadedCount));
    public static string PayrollBulkReprint_LoadFailed => Get(nameof(PayrollBulkReprint_LoadFailed));
    /// <summary>
    /// The three Summary entries (Empty, All, Filtered) are independent lookups. This class does
    /// not choose among them, so picking which one to read is up to the code that uses them.
    /// </summary>
    public static string PayrollBulkReprint_SummaryEmpty => Get(nameof(PayrollBulkReprint_SummaryEmpty));
    public static string PayrollBulkReprint_SummaryAll => Get(nameof(PayrollBulkReprint_SummaryAll));
    public static string PayrollBulkReprint_SummaryFiltered => Get(nameof(PayrollBulkReprint_SummaryFiltered));
    public static string PayrollBulkReprint_UnknownEmployee => Get(nameof(PayrollBulkReprint_UnknownEmployee));
    /// <summary>
    /// The five Rel entries, from RelVoidedCorrection down to RelOriginal, each send their own full
    /// name. Their order in the source has no effect: a static class's member order does not change
    /// what any property returns.
    /// </summary>
    public static string PayrollBulkReprint_RelVoidedCorrection => Get(nameof(PayrollBulkReprint_RelVoidedCorrection));
    public static string PayrollBulkReprint_RelReplacementCorrection => Get(nameof(PayrollBulkReprint_RelReplacementCorrection));
    public static string PayrollBulkReprint_RelOriginalReplaced => Get(nameof(PayrollBulkReprint_RelOriginalReplaced));
    public static string PayrollBulkReprint_RelVoidedOriginal => Get(nameof(PayrollBulkReprint_RelVoidedOriginal));
    public static string PayrollBulkReprint_RelOriginal => Get(nameof(PayrollBulkReprint_RelOriginal));
    public static string PayrollBulkReprint_TooManyForPrint => Get(nameof(PayrollBulkReprint_TooManyForPrint));
    public static string PayrollBulkReprint_TooManyForExport => Get(nameof(PayrollBulkReprint_TooManyForExport));
    /// <summary>
    /// CompanyMissing and NoStubsBuilt are plain lookups like their neighbours. Whether or when
    /// they are shown depends wholly on the code that reads them, not on anything here.
    /// </summary>
    public static string PayrollBulkReprint_CompanyMissing => Get(nameof(PayrollBulkReprint_CompanyMissing));
    public static string PayrollBulkReprint_NoStubsBuilt => Get(nameof(PayrollBulkReprint_NoStubsBuilt));
    public static string PayrollBulkReprint_PrintJobPayStubs => Get(nameof(PayrollBulkReprint_PrintJobPayStubs));
    public static string PayrollBulkReprint_PrintJobPaychecks => Get(nameof(PayrollBulkReprint_PrintJobPaychecks));
    public static string PayrollBulkReprint_PrintedStubs => Get(nameof(PayrollBulkReprint_PrintedStubs));
    public static string PayrollBulkReprint_PrintedChecks => Get(nameof(PayrollBulkReprint_PrintedChecks));
    public static string PayrollBulkReprint_AllDirectDeposit => Get(nameof(PayrollBulkReprint_AllDirectDeposit));
    public static string PayrollBulkReprint_NoChecksToPrint => Get(nameof(PayrollBulkReprint_NoChecksToPrint));
    public static string PayrollBulkReprint_SkippedDirectDeposit => Get(nameof(PayrollBulkReprint_SkippedDirectDeposit));
    public static string PayrollBulkReprint_SelectFolderTitle => Get(nameof(PayrollBulkReprint_SelectFolderTitle));
    public static string PayrollBulkReprint_ExportedCount => Get(nameof(PayrollBulkReprint_ExportedCount));
    public static string PayrollBulkReprint_PrintOptionsHeading => Get(nameof(PayrollBulkReprint_PrintOptionsHeading));
    public static string PayrollBulkReprint_CheckStockLabel => Get(nameof(PayrollBulkReprint_CheckStockLabel));
    /// <summary>
    /// The four CheckTemplate entries (CompanyDefault, ThreeUp, OneCheckTwoStub, Custom) are only
    /// text lookups. This code ties no template choice or other value to them.
    /// </summary>
    public static string PayrollBulkReprint_CheckTemplateCompanyDefault => Get(nameof(PayrollBulkReprint_CheckTemplateCompanyDefault));
    public static string PayrollBulkReprint_CheckTemplateThreeUp => Get(nameof(PayrollBulkReprint_CheckTemplateThreeUp));
    public static string PayrollBulkReprint_CheckTemplateOneCheckTwoStub => Get(nameof(PayrollBulkReprint_CheckTemplateOneCheckTwoStub));
    public static string PayrollBulkReprint_CheckTemplateCustom => Get(nameof(PayrollBulkReprint_CheckTemplateCustom));
    public static string PayrollBulkReprint_PreprintThreeUp => Get(nameof(PayrollBulkReprint_PreprintThreeUp));
    /// <summary>
    /// nameof keeps the identifier's exact casing, so this key ends in "ToolTip" with a capital T,
    /// while CompanyVendors_SearchTooltip further down ends in "Tooltip". A lookup that tells case
    /// apart would treat those two endings differently, so a new entry's casing decides the exact
    /// key Get receives.
    /// </summary>
    public static string PayrollBulkReprint_PreprintThreeUpToolTip => Get(nameof(PayrollBulkReprint_PreprintThreeUpToolTip));
    public static string PayrollBulkReprint_PackThreeChecks => Get(nameof(PayrollBulkReprint_PackThreeChecks));
    public static string PayrollBulkReprint_PackThreeChecksToolTip => Get(nameof(PayrollBulkReprint_PackThreeChecksToolTip));
    public static string PayrollBulkReprint_PayStubPagesLabel => Get(nameof(PayrollBulkReprint_PayStubPagesLabel));
    public static string PayrollBulkReprint_PrintOptionsHint => Get(nameof(PayrollBulkReprint_PrintOptionsHint));
    /// <summary>
    /// Format at the end of a name does not make the property format anything. It returns only what
    /// Get yields for "PayrollBulkReprint_CheckPageLabelFormat", so filling any placeholders that
    /// text might hold is the caller's job.
    /// </summary>
    public static string PayrollBulkReprint_CheckPageLabelFormat => Get(nameof(PayrollBulkReprint_CheckPageLabelFormat));
    public static string PayrollBulkReprint_StubBatchPageLabel => Get(nameof(PayrollBulkReprint_StubBatchPageLabel));
    public static string PayrollBulkReprint_PrintJobPayStubsThreePerPage => Get(nameof(PayrollBulkReprint_PrintJobPayStubsThreePerPage));
    public static string PayrollBulkReprint_OpenCheckPrintingSetup => Get(nameof(PayrollBulkReprint_OpenCheckPrintingSetup));
    public static string PayrollBulkReprint_OpenCheckPrintingSetupToolTip => Get(nameof(PayrollBulkReprint_OpenCheckPrintingSetupToolTip));
    public static string PayrollBulkReprint_NoSampleChecksForSetup => Get(nameof(PayrollBulkReprint_NoSampleChecksForSetup));
    /// <summary>
    /// CompanyDetail_ entries appear here and again after the CompanyVendors_ run. Splitting them
    /// into two runs has no effect on the result, so a new entry can go in either place.
    /// </summary>
    public static string CompanyDetail_ExitCompany => Get(nameof(CompanyDetail_ExitCompany));
    public static string CompanyDetail_OpenCompanyFile => Get(nameof(CompanyDetail_OpenCompanyFile));
    /// <summary>
    /// CompanyDetail_EinFormat and CompanyDetail_EinNull are two unrelated lookups. The same holds
    /// for the State pair below, and this class never picks one of a pair over the other.
    /// </summary>
    public static string CompanyDetail_EinFormat => Get(nameof(CompanyDetail_EinFormat));
    public static string CompanyDetail_EinNull => Get(nameof(CompanyDetail_EinNull));
    public static string CompanyDetail_StateFormat => Get(nameof(CompanyDetail_StateFormat));
    public static string CompanyDetail_StateNull => Get(nameof(CompanyDetail_StateNull));
    public static string CompanyDetail_GroupWorkspace => Get(nameof(CompanyDetail_GroupWorkspace));
    public static string CompanyDetail_Home => Get(nameof(CompanyDetail_Home));
    public static string CompanyDetail_Employee => Get(nameof(CompanyDetail_Employee));
    public static string CompanyDetail_VendorsContractors => Get(nameof(CompanyDetail_VendorsContractors));
    public static string CompanyVendors_AddNewSection => Get(nameof(CompanyVendors_AddNewSection));
    public static string CompanyVendors_AddPayment => Get(nameof(CompanyVendors_AddPayment));
    public static string CompanyVendors_AddPaymentSection => Get(nameof(CompanyVendors_AddPaymentSection));
    public static string CompanyVendors_AddVendor => Get(nameof(CompanyVendors_AddVendor));
    /// <summary>
    /// The four Box entries (Nec, Other, Rent, Royalty) send their full names, for example
    /// "CompanyVendors_BoxRent". Nothing here links them to amounts or data of any kind.
    /// </summary>
    public static string CompanyVendors_BoxNec => Get(nameof(CompanyVendors_BoxNec));
    public static string CompanyVendors_BoxOther => Get(nameof(CompanyVendors_BoxOther));
    public static string CompanyVendors_BoxRent => Get(nameof(CompanyVendors_BoxRent));
    public static string CompanyVendors_BoxRoyalty => Get(nameof(CompanyVendors_BoxRoyalty));
    public static string CompanyVendors_ColAddress => Get(nameof(CompanyVendors_ColAddress));
    public static string CompanyVendors_ColName => Get(nameof(CompanyVendors_ColName));
    public static string CompanyVendors_ColPayDate => Get(nameof(CompanyVendors_ColPayDate));
    public static string CompanyVendors_ColStateId => Get(nameof(CompanyVendors_ColStateId));
    public static string CompanyVendors_ColTin => Get(nameof(CompanyVendors_ColTin));
    /// <summary>
    /// ShowTin and HideTin are separate keys. Switching between the two texts is up to whatever
    /// reads them, since neither property knows any current state.
    /// </summary>
    public static string CompanyVendors_ShowTin => Get(nameof(CompanyVendors_ShowTin));
    public static string CompanyVendors_HideTin => Get(nameof(CompanyVendors_HideTin));
    public static string CompanyVendors_Delete => Get(nameof(CompanyVendors_Delete));
    public static string CompanyVendors_DeletePaymentConfirm => Get(nameof(CompanyVendors_DeletePaymentConfirm));
    public static string CompanyVendors_DeleteVendorConfirm => Get(nameof(CompanyVendors_DeleteVendorConfirm));
    public static string CompanyVendors_DetailSection => Get(nameof(CompanyVendors_DetailSection));
    public static string CompanyVendors_Email => Get(nameof(CompanyVendors_Email));
    public static string CompanyVendors_FedWithholding => Get(nameof(CompanyVendors_FedWithholding));
    public static string CompanyVendors_IsContractor => Get(nameof(CompanyVendors_IsContractor));
    public static string CompanyVendors_ListHeader => Get(nameof(CompanyVendors_ListHeader));
    public static string CompanyVendors_NewNotes => Get(nameof(CompanyVendors_NewNotes));
    public static string CompanyVendors_Notes => Get(nameof(CompanyVendors_Notes));
    public static string CompanyVendors_OpenYearEnd => Get(nameof(CompanyVendors_OpenYearEnd));
    public static string CompanyVendors_PaymentsHelp => Get(nameof(CompanyVendors_PaymentsHelp));
    /// <summary>
    /// PaymentNeedsIncomeBox is a text lookup only. No check on a payment happens in this property.
    /// </summary>
    public static string CompanyVendors_PaymentNeedsIncomeBox => Get(nameof(CompanyVendors_PaymentNeedsIncomeBox));
    public static string CompanyVendors_PaymentsSection => Get(nameof(CompanyVendors_PaymentsSection));
    public static string CompanyVendors_Phone => Get(nameof(CompanyVendors_Phone));
    public static string CompanyVendors_Refresh => Get(nameof(CompanyVendors_Refresh));
    public static string CompanyVendors_Remove => Get(nameof(CompanyVendors_Remove));
    public static string CompanyVendors_Save => Get(nameof(CompanyVendors_Save));
    public static string CompanyVendors_SelectPrompt => Get(nameof(CompanyVendors_SelectPrompt));
    public static string CompanyVendors_StateTax => Get(nameof(CompanyVendors_StateTax));
    public static string CompanyVendors_StateWages => Get(nameof(CompanyVendors_StateWages));
    public static string CompanyVendors_StatusAdded => Get(nameof(CompanyVendors_StatusAdded));
    public static string CompanyVendors_StatusDeleted => Get(nameof(CompanyVendors_StatusDeleted));
    /// <summary>
    /// StatusFailedFormat, like the other Format entries, takes no arguments. It hands back the
    /// string from Get unchanged, and nothing here supplies the failure detail.
    /// </summary>
    public static string CompanyVendors_StatusFailedFormat => Get(nameof(CompanyVendors_StatusFailedFormat));
    public static string CompanyVendors_StatusLoading => Get(nameof(CompanyVendors_StatusLoading));
    public static string CompanyVendors_StatusPaymentAdded => Get(nameof(CompanyVendors_StatusPaymentAdded));
    public static string CompanyVendors_StatusPaymentRemoved => Get(nameof(CompanyVendors_StatusPaymentRemoved));
    public static string CompanyVendors_StatusReady => Get(nameof(CompanyVendors_StatusReady));
    public static string CompanyVendors_StatusSaved => Get(nameof(CompanyVendors_StatusSaved));
    public static string CompanyVendors_Subtitle => Get(nameof(CompanyVendors_Subtitle));
    public static string CompanyVendors_Title => Get(nameof(CompanyVendors_Title));
    /// <summary>
    /// CompanyVendors_Search is a prefix of CompanyVendors_SearchTooltip on the next line, but
    /// nameof gives each full identifier. Get therefore receives "CompanyVendors_Search" and
    /// "CompanyVendors_SearchTooltip" as two distinct keys, with no prefix matching done here.
    /// </summary>
    public static string CompanyVendors_Search => Get(nameof(CompanyVendors_Search));
    public static string CompanyVendors_SearchTooltip => Get(nameof(CompanyVendors_SearchTooltip));
    public static string CompanyVendors_ExpanderAddNew => Get(nameof(CompanyVendors_ExpanderAddNew));
    /// <summary>
    /// EmptyState and EmptyNoVendors are two distinct keys. This class has no rule for which one
    /// applies when a list is empty; the caller makes that choice.
    /// </summary>
    public static string CompanyVendors_EmptyState => Get(nameof(CompanyVendors_EmptyState));
    public static string CompanyVendors_EmptyNoVendors => Get(nameof(CompanyVendors_EmptyNoVendors));
    public static string CompanyVendors_BadgeContractorCard => Get(nameof(CompanyVendors_BadgeContractorCard));
    public static string CompanyVendors_BadgeVendorCard => Get(nameof(CompanyVendors_BadgeVendorCard));
    public static string CompanyVendors_ListColType => Get(nameof(CompanyVendors_ListColType));
    /// <summary>
    /// This is the start of the second CompanyDetail_ run. These keys are requested exactly as
    /// spelled, so "CompanyDetail_ReportCenter" and "CompanyDetail_ReportCenterQuickCombo" are
    /// separate lookups, even though one name begins with the other.
    /// </summary>
    public static string CompanyDetail_ReportCenter => Get(nameof(CompanyDetail_ReportCenter));
    public static string CompanyDetail_ReportCenterQuickCombo => Get(nameof(CompanyDetail_ReportCenterQuickCombo));
    public static string CompanyDetail_GroupAccounting => Get(nameof(CompanyDetail_GroupAccounting));
    public static string CompanyDetail_IncomeTracker => Get(nameof(CompanyDetail_IncomeTracker));
    public static string CompanyDetail_ExpenseTracker => Get(nameof(CompanyDetail_ExpenseTracker));
    public static string CompanyDetail_Bills => Get(nameof(CompanyDetail_Bills));
    public static string CompanyDetail_NetIncomeDashboard => Get(nameof(CompanyDetail_NetIncomeDashboard));
    public static string CompanyDetail_AccountsReceivable => Get(nameof(CompanyDetail_AccountsReceivable));
    public static string CompanyDetail_GroupPayrollCompliance => Get(nameof(CompanyDetail_GroupPayrollCompliance));
    public static string CompanyDetail_TaxReports => Get(nameof(CompanyDetail_TaxReports));
    /// <summary>
    /// Sends "CompanyDetail_EFileSetup" with capital E and F exactly as written in the identifier.
    /// Changing only the casing of the name would change the key.
    /// </summary>
    public static string CompanyDetail_EFileSetup => Get(nameof(CompanyDetail_EFileSetup));
    public static string CompanyDetail_PayrollCalendar => Get(nameof(CompanyDetail_PayrollCalendar));
    public static string CompanyDetail_PayrollLiabilities => Get(nameof(CompanyDetail_PayrollLiabilities));
    public static string CompanyDetail_Alerts => Get(nameof(CompanyDetail_Alerts));
    public static string CompanyDetail_ComplianceReport => Get(nameof(CompanyDetail_ComplianceReport));
    public static string CompanyDetail_YearEndForms => Get(nameof(CompanyDetail_YearEndForms));
    public static string CompanyDetail_GroupOperations => Get(nameof(CompanyDetail_GroupOperations));
    public static string CompanyDetail_PortalManagement => Get(nameof(CompanyDetail_PortalManagement));
    public static string CompanyDetail_UserManagement => Get(nameof(CompanyDetail_UserManagement));
    /// <summary>
    /// Sends "CompanyDetail_AskAI", keeping the two capital letters at the end. The key is the
    /// identifier and nothing else.
    /// </summary>
    public static string CompanyDetail_AskAI => Get(nameof(CompanyDetail_AskAI));
    public static string CompanyDetail_CompanyFallback => Get(nameof(CompanyDetail_CompanyFallback));
    public static string CompanyDetail_MenuPinnedOpen => Get(nameof(CompanyDetail_MenuPinnedOpen));
    public static string CompanyDetail_ShowCompanyMenu => Get(nameof(CompanyDetail_ShowCompanyMenu));
    public static string CompanyDetail_HideCompanyMenu => Get(nameof(CompanyDetail_HideCompanyMenu));
    public static string CompanyDetail_EmployeeFallback => Get(nameof(CompanyDetail_EmployeeFallback));
    public static string CompanyDetail_RoleUpdatedTitle => Get(nameof(CompanyDetail_RoleUpdatedTitle));
    public static string CompanyDetail_RoleUpdatedMessage => Get(nameof(CompanyDetail_RoleUpdatedMessage));
    /// <summary>
    /// The fourteen Subscription entries, from Pending through ActionNeededDetail, all behave the
    /// same way here. Three carry a Format suffix and ActionNeededDetail does not; that difference
    /// changes only the key string, not how the property works.
    /// </summary>
    public static string CompanyDetail_SubscriptionPending => Get(nameof(CompanyDetail_SubscriptionPending));
    public static string CompanyDetail_SubscriptionChecking => Get(nameof(CompanyDetail_SubscriptionChecking));
    public static string CompanyDetail_SubscriptionUnknown => Get(nameof(CompanyDetail_SubscriptionUnknown));
    public static string CompanyDetail_SubscriptionUnavailable => Get(nameof(CompanyDetail_SubscriptionUnavailable));
    public static string CompanyDetail_SubscriptionSetup => Get(nameof(CompanyDetail_SubscriptionSetup));
    public static string CompanyDetail_SubscriptionOnboardingIncomplete => Get(nameof(CompanyDetail_SubscriptionOnboardingIncomplete));
    public static string CompanyDetail_SubscriptionOffline => Get(nameof(CompanyDetail_SubscriptionOffline));
    /// <summary>
    /// CompanyDetail_SubscriptionOfflineDetailFormat and CompanyDetail_SubscriptionOffline on the
    /// previous line are separate keys. Reading one never reads the other.
    /// </summary>
    public static string CompanyDetail_SubscriptionOfflineDetailFormat => Get(nameof(CompanyDetail_SubscriptionOfflineDetailFormat));
    public static string CompanyDetail_SubscriptionActive => Get(nameof(CompanyDetail_SubscriptionActive));
    public static string CompanyDetail_SubscriptionActiveDetailFormat => Get(nameof(CompanyDetail_SubscriptionActiveDetailFormat));
    public static string CompanyDetail_SubscriptionTrial => Get(nameof(CompanyDetail_SubscriptionTrial));
    public static string CompanyDetail_SubscriptionTrialDetailFormat => Get(nameof(CompanyDetail_SubscriptionTrialDetailFormat));
    public static string CompanyDetail_SubscriptionActionNeeded => Get(nameof(CompanyDetail_SubscriptionActionNeeded));
    public static string CompanyDetail_SubscriptionActionNeededDetail => Get(nameof(CompanyDetail_SubscriptionActionNeededDetail));
    public static string CompanyDetail_AccessRestrictedTitle => Get(nameof(CompanyDetail_AccessRestrictedTitle));
    /// <summary>
    /// PayrollCalendar_ entries follow the same pattern: each read calls Get with the property's
    /// own name, for example "PayrollCalendar_Title". No result is cached between reads.
    /// </summary>
    public static string PayrollCalendar_Title => Get(nameof(PayrollCalendar_Title));
    public static string PayrollCalendar_Subtitle => Get(nameof(PayrollCalendar_Subtitle));
    public static string PayrollCalendar_Month => Get(nameof(PayrollCalendar_Month));
    public static string PayrollCalendar_Week => Get(nameof(PayrollCalendar_Week));
    public static string PayrollCalendar_Prev => Get(nameof(PayrollCalendar_Prev));
    public static string PayrollCalendar_Next => Get(nameof(PayrollCalendar_Next));
    public static string PayrollCalendar_Today => Get(nameof(PayrollCalendar_Today));
    /// <summary>
    /// The seven day entries send "PayrollCalendar_DaySun" through "PayrollCalendar_DaySat". Their
    /// Sunday-first order in the source has no effect on what is returned and says nothing about
    /// the order any caller shows them in.
    /// </summary>
    public static string PayrollCalendar_DaySun => Get(nameof(PayrollCalendar_DaySun));
    public static string PayrollCalendar_DayMon => Get(nameof(PayrollCalendar_DayMon));
    public static string PayrollCalendar_DayTue => Get(nameof(PayrollCalendar_DayTue));
    public static string PayrollCalendar_DayWed => Get(nameof(PayrollCalendar_DayWed));
    public static string PayrollCalendar_DayThu => Get(nameof(PayrollCalendar_DayThu));
    public static string PayrollCalendar_DayFri => Get(nameof(PayrollCalendar_DayFri));
    public static string PayrollCalendar_DaySat => Get(nameof(PayrollCalendar_DaySat));
    /// <summary>
    /// DetailHeaderFormat and the three Format entries after it return only Get's text for their
    /// keys. Any dates, counts or amounts a caller shows with them come from outside this class.
    /// </summary>
    public static string PayrollCalendar_DetailHeaderFormat => Get(nameof(PayrollCalendar_DetailHeaderFormat));
    public static string PayrollCalendar_PayrollBatchesFormat => Get(nameof(PayrollCalendar_PayrollBatchesFormat));
    public static string PayrollCalendar_LiabilityItemsFormat => Get(nameof(PayrollCalendar_LiabilityItemsFormat));
    public static string PayrollCalendar_OutstandingLiabilityFormat => Get(nameof(PayrollCalendar_OutstandingLiabilityFormat));
    public static string PayrollCalendar_PayrollDetails => Get(nameof(PayrollCalendar_PayrollDetails));
    public static string PayrollCalendar_TaxLiabilities => Get(nameof(PayrollCalendar_TaxLiabilities));
    public static string PayrollCalendar_ColJurisdiction => Get(nameof(PayrollCalendar_ColJurisdiction));
    public static string PayrollCalendar_ColDueDate => Get(nameof(PayrollCalendar_ColDueDate));
    public static string PayrollCalendar_ColOutstanding => Get(nameof(PayrollCalendar_ColOutstanding));
    /// <summary>
    /// ContinueDraft, ClickHint and ShowOnly are plain lookups. The property names decide the keys,
    /// and the keys are all this code decides.
    /// </summary>
    public static string PayrollCalendar_ContinueDraft => Get(nameof(PayrollCalendar_ContinueDraft));
    public static string PayrollCalendar_ClickHint => Get(nameof(PayrollCalendar_ClickHint));
    public static string PayrollCalendar_ShowOnly => Get(nameof(PayrollCalendar_ShowOnly));
    public static string PayrollCalendar_SavedDraft => Get(nameof(PayrollCalendar_SavedDraft));
    public static string PayrollCalendar_Finalized => Get(nameof(PayrollCalendar_Finalized));
    public static string PayrollCalendar_LiabilityDue => Get(nameof(PayrollCalendar_LiabilityDue));
    public static string PayrollCalendar_Overdue => Get(nameof(PayrollCalendar_Overdue));
    /// <summary>
    /// PaycheckHistory_ entries start here. The same rule applies to them: the key equals the
    /// identifier, so "PaycheckHistory_BackToEmployees" is what Get receives for this property.
    /// </summary>
    public static string PaycheckHistory_BackToEmployees => Get(nameof(PaycheckHistory_BackToEmployees));
    public static string PaycheckHistory_TitlePrefix => Get(nameof(PaycheckHistory_TitlePrefix));
    public static string PaycheckHistory_TaxNote => Get(nameof(PaycheckHistory_TaxNote));
    public static string PaycheckHistory_StatusPosted => Get(nameof(PaycheckHistory_StatusPosted));
    public static string PaycheckHistory_StatusCorrection => Get(nameof(PaycheckHistory_StatusCorrection));
    public static string PaycheckHistory_StatusVoid => Get(nameof(PaycheckHistory_StatusVoid));
    public static string PaycheckHistory_StatusDraft => Get(nameof(PaycheckHistory_StatusDraft));
    public static string PaycheckHistory_EmptyState => Get(nameof(PaycheckHistory_EmptyState));
    /// <summary>
    /// TruncatedSummary, FullListSummary and the summary entries below are independent. This class
    /// keeps no count or limit, so no cap value is set or enforced in these properties.
    /// </summary>
    public static string PaycheckHistory_TruncatedSummary => Get(nameof(PaycheckHistory_TruncatedSummary));
    public static string PaycheckHistory_FullListSummary => Get(nameof(PaycheckHistory_FullListSummary));
    public static string PaycheckHistory_ShowAllPaychecks => Get(nameof(PaycheckHistory_ShowAllPaychecks));
    public static string PaycheckHistory_ShowFewerPaychecks => Get(nameof(PaycheckHistory_ShowFewerPaychecks));
    public static string PaycheckHistory_SearchHint => Get(nameof(PaycheckHistory_SearchHint));
    public static string PaycheckHistory_SearchSummary => Get(nameof(PaycheckHistory_SearchSummary));
    public static string PaycheckHistory_NoSearchMatches => Get(nameof(PaycheckHistory_NoSearchMatches));
    public static string PaycheckHistory_ClearFilters => Get(nameof(PaycheckHistory_ClearFilters));
    public static string PaycheckHistory_PayDateFrom => Get(nameof(PaycheckHistory_PayDateFrom));
    public static string PaycheckHistory_PayDateTo => Get(nameof(PaycheckHistory_PayDateTo));
    public static string PaycheckHistory_DateFilterSummary => Get(nameof(PaycheckHistory_DateFilterSummary));
    public static string PaycheckHistory_ShowingAllSummary => Get(nameof(PaycheckHistory_ShowingAllSummary));
    /// <summary>
    /// ShowingAllCappedSummary and DisplayCapNotice hold no cap figure of their own. Any limit
    /// shown with them has to come from the code that reads the text.
    /// </summary>
    public static string PaycheckHistory_ShowingAllCappedSummary => Get(nameof(PaycheckHistory_ShowingAllCappedSummary));
    public static string PaycheckHistory_DisplayCapNotice => Get(nameof(PaycheckHistory_DisplayCapNotice));
    public static string PaycheckHistory_TooltipPosted => Get(nameof(PaycheckHistory_TooltipPosted));
    public static string PaycheckHistory_TooltipDraft => Get(nameof(PaycheckHistory_TooltipDraft));
    public static string PaycheckHistory_TooltipCorrection => Get(nameof(PaycheckHistory_TooltipCorrection));
    public static string PaycheckHistory_TooltipVoid => Get(nameof(PaycheckHistory_TooltipVoid));
    /// <summary>
    /// ViewPayStub and ViewPaycheck differ in spelling and in casing inside the name ("PayStub"
    /// against "Paycheck"). nameof keeps each exactly, so a new entry must copy the intended
    /// spelling.
    /// </summary>
    public static string PaycheckHistory_ViewPayStub => Get(nameof(PaycheckHistory_ViewPayStub));
    public static string PaycheckHistory_ViewPaycheck => Get(nameof(PaycheckHistory_ViewPaycheck));
    public static string PaycheckHistory_NeedToPrintCheck => Get(nameof(PaycheckHistory_NeedToPrintCheck));
    public static string PaycheckHistory_NeedToPrintCheckToolTip => Get(nameof(PaycheckHistory_NeedToPrintCheckToolTip));
    public static string PaycheckHistory_PrintPaperCheckTitle => Get(nameof(PaycheckHistory_PrintPaperCheckTitle));
    /// <summary>
    /// Void, RevertVoid, CreateCorrection and DeleteDraft are text lookups only. Reading them
    /// performs none of those actions.
    /// </summary>
    public static string PaycheckHistory_Void => Get(nameof(PaycheckHistory_Void));
    public static string PaycheckHistory_RevertVoid => Get(nameof(PaycheckHistory_RevertVoid));
    public static string PaycheckHistory_CreateCorrection => Get(nameof(PaycheckHistory_CreateCorrection));
    public static string PaycheckHistory_DeleteDraft => Get(nameof(PaycheckHistory_DeleteDraft));
    /// <summary>
    /// ReportViewer_ entries follow the same shape. Each one, such as "ReportViewer_Subtitle", is
    /// requested by its exact identifier on every read.
    /// </summary>
    public static string ReportViewer_Subtitle => Get(nameof(ReportViewer_Subtitle));
    public static string ReportViewer_FinalizationRiskTrendInsight => Get(nameof(ReportViewer_FinalizationRiskTrendInsight));
    public static string ReportViewer_BackToReportCenter => Get(nameof(ReportViewer_BackToReportCenter));
    public static string ReportViewer_Search => Get(nameof(ReportViewer_Search));
    public static string ReportViewer_Sort => Get(nameof(ReportViewer_Sort));
    public static string ReportViewer_Desc => Get(nameof(ReportViewer_Desc));
    public static string ReportViewer_Group => Get(nameof(ReportViewer_Group));
    public static string ReportViewer_ChartBy => Get(nameof(ReportViewer_ChartBy));
    /// <summary>
    /// This is the last entry. A new one needs only another property of the same shape, because
    /// nameof makes its key equal its identifier with nothing else to register in this code.
    /// </summary>
    public static string ReportViewer_Value => Get(nameof(ReportViewer_Value));
}
