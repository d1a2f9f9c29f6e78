/*
 * Provides string values as static read-only properties of the partial AppResources class. Each
 * property passes its own identifier, obtained through nameof, to a Get method declared elsewhere
 * in the class and returns what Get yields. No state is held in this file, and every getter calls
 * Get again on each read. The property name is therefore also the lookup key, which ties each
 * member to an entry under that exact name.
 */
namespace zendeDex.Resources.Strings;

public static partial class AppResources
{
	/// <summary>
	/// Trace: reading PayStateTax_OpenPortalFailed makes nameof produce the literal
	/// "PayStateTax_OpenPortalFailed" at compile time, and Get is called with it. If the property
	/// is renamed, the key changes with it, and an entry stored under the old name is no longer
	/// reached through this member.
	/// </summary>
	public static string PayStateTax_OpenPortalFailed => Get(nameof(PayStateTax_OpenPortalFailed));
	public static string PayStateTax_RecordedRealPayment => Get(nameof(PayStateTax_RecordedRealPayment));
	public static string PayStateTax_RecordFailed => Get(nameof(PayStateTax_RecordFailed));
	public static string PayStateTax_CopiedPaymentDetails => Get(nameof(PayStateTax_CopiedPaymentDetails));
	public static string PayStateTax_ClipboardHeader => Get(nameof(PayStateTax_ClipboardHeader));
	/// <summary>
	/// nameof is checked by the compiler, so a key here can only name a property that exists.
	/// Nothing in this file checks that Get has an entry for that key, so a missing entry shows up
	/// only through whatever Get does at run time.
	/// </summary>
	public static string PostPayrollLiability_RunAutoPay => Get(nameof(PostPayrollLiability_RunAutoPay));
	public static string PostPayrollLiability_AutoPayHint => Get(nameof(PostPayrollLiability_AutoPayHint));
	/// <summary>
	/// The PayTax_ prefix is not the same as PayStateTax_ above. The prefix is part of the key, so
	/// an entry written with a shortened or merged prefix would be a different key from this one.
	/// </summary>
	public static string PayTax_EftpsTabRecordHeading => Get(nameof(PayTax_EftpsTabRecordHeading));
	public static string PayTax_GuidedAutoPayEftpsStep => Get(nameof(PayTax_GuidedAutoPayEftpsStep));
	public static string PayTax_ScheduleElectronicHint => Get(nameof(PayTax_ScheduleElectronicHint));
	public static string PayTax_ScheduleOwnerCheckButton => Get(nameof(PayTax_ScheduleOwnerCheckButton));
	/// <summary>
	/// Member names must be unique across every part of the partial AppResources class. Adding a
	/// property here with a name already declared in another part is a compile error rather than a
	/// silent second key.
	/// </summary>
	public static string CheckPrintingWindow_Title => Get(nameof(CheckPrintingWindow_Title));
	/// <summary>
	/// Declaration order has no effect on lookup, because each getter passes only its own name.
	/// Moving or regrouping these lines changes nothing at run time.
	/// </summary>
	public static string FilingDetail_FilingXml => Get(nameof(FilingDetail_FilingXml));
	public static string FilingDetail_EnvelopeAck => Get(nameof(FilingDetail_EnvelopeAck));
	public static string FilingDetail_ErrorsCorrectionOptions => Get(nameof(FilingDetail_ErrorsCorrectionOptions));
	/// <summary>
	/// Each PayStubViewer_ entry is read on its own. Building a stub that shows every line calls
	/// Get once per property read, and a caller that reads the same property in a loop calls Get
	/// again on every pass.
	/// </summary>
	public static string PayStubViewer_Employee => Get(nameof(PayStubViewer_Employee));
	public static string PayStubViewer_PayDate => Get(nameof(PayStubViewer_PayDate));
	public static string PayStubViewer_Earnings => Get(nameof(PayStubViewer_Earnings));
	/// <summary>
	/// Names ending in Format are plain strings like the rest, and any placeholders live in the
	/// value Get returns. For example, a value containing {0} and {1} passed to string.Format needs
	/// at least two arguments, or string.Format throws FormatException.
	/// </summary>
	public static string PayStubViewer_GrossFormat => Get(nameof(PayStubViewer_GrossFormat));
	public static string PayStubViewer_PieceWorkFormat => Get(nameof(PayStubViewer_PieceWorkFormat));
	public static string PayStubViewer_TipCashFormat => Get(nameof(PayStubViewer_TipCashFormat));
	public static string PayStubViewer_TipCheckFormat => Get(nameof(PayStubViewer_TipCheckFormat));
	public static string PayStubViewer_TipsTotalFormat => Get(nameof(PayStubViewer_TipsTotalFormat));
	public static string PayStubViewer_RegularHoursFormat => Get(nameof(PayStubViewer_RegularHoursFormat));
	public static string PayStubViewer_OtHoursFormat => Get(nameof(PayStubViewer_OtHoursFormat));
	public static string PayStubViewer_TaxesDeductions => Get(nameof(PayStubViewer_TaxesDeductions));
	/// <summary>
	/// The federal, state, local, Social Security and Medicare lines are five separate keys.
	/// Changing the wording or placeholders of one leaves the others as they were.
	/// </summary>
	public static string PayStubViewer_FederalFormat => Get(nameof(PayStubViewer_FederalFormat));
	public static string PayStubViewer_StateFormat => Get(nameof(PayStubViewer_StateFormat));
	public static string PayStubViewer_LocalFormat => Get(nameof(PayStubViewer_LocalFormat));
	public static string PayStubViewer_SocialSecurityFormat => Get(nameof(PayStubViewer_SocialSecurityFormat));
	public static string PayStubViewer_MedicareFormat => Get(nameof(PayStubViewer_MedicareFormat));
	public static string PayStubViewer_BenefitsPreTaxFormat => Get(nameof(PayStubViewer_BenefitsPreTaxFormat));
	public static string PayStubViewer_BenefitsPostTaxFormat => Get(nameof(PayStubViewer_BenefitsPostTaxFormat));
	public static string PayStubViewer_EmployerBenefitsInfoFormat => Get(nameof(PayStubViewer_EmployerBenefitsInfoFormat));
	public static string PayStubViewer_GarnishmentsFormat => Get(nameof(PayStubViewer_GarnishmentsFormat));
	public static string PayStubViewer_OtherFormat => Get(nameof(PayStubViewer_OtherFormat));
	public static string PayStubViewer_NetFormat => Get(nameof(PayStubViewer_NetFormat));
	/// <summary>
	/// The Ytd variants are separate keys from their per-period counterparts, for example
	/// PayStubViewer_YtdGrossFormat versus PayStubViewer_GrossFormat. Editing one value does not
	/// change the other, and their placeholder counts may differ.
	/// </summary>
	public static string PayStubViewer_YtdGrossFormat => Get(nameof(PayStubViewer_YtdGrossFormat));
	public static string PayStubViewer_YtdFederalFormat => Get(nameof(PayStubViewer_YtdFederalFormat));
	public static string PayStubViewer_YtdStateFormat => Get(nameof(PayStubViewer_YtdStateFormat));
	public static string PayStubViewer_YtdSsFormat => Get(nameof(PayStubViewer_YtdSsFormat));
	public static string PayStubViewer_YtdMedicareFormat => Get(nameof(PayStubViewer_YtdMedicareFormat));
	public static string PayStubViewer_YtdBenefitsEmpFormat => Get(nameof(PayStubViewer_YtdBenefitsEmpFormat));
	public static string PayStubViewer_YtdBenefitsErFormat => Get(nameof(PayStubViewer_YtdBenefitsErFormat));
	public static string PayStubViewer_YtdGarnishmentsFormat => Get(nameof(PayStubViewer_YtdGarnishmentsFormat));
	public static string PayStubViewer_YtdNetFormat => Get(nameof(PayStubViewer_YtdNetFormat));
	/// <summary>
	/// PayStubViewer_LumpTaxesFormat sits beside the itemized tax keys, but nothing here links
	/// them. Which of them a stub shows is decided by the code that reads these properties.
	/// </summary>
	public static string PayStubViewer_LumpTaxesFormat => Get(nameof(PayStubViewer_LumpTaxesFormat));
	public static string PayStubViewer_EmployerFicaFormat => Get(nameof(PayStubViewer_EmployerFicaFormat));
	public static string PayStubViewer_EmployerSutaFormat => Get(nameof(PayStubViewer_EmployerSutaFormat));
	public static string PayStubViewer_RateInfo => Get(nameof(PayStubViewer_RateInfo));
	public static string PayStubViewer_CheckNumberFormat => Get(nameof(PayStubViewer_CheckNumberFormat));
	/// <summary>
	/// PayStub_, PayStubViewer_ and PayStubWindow_ are three different prefixes. Because the key is
	/// the exact identifier, these never share an entry even where the rest of the name matches.
	/// </summary>
	public static string PayStub_PoweredByLabel => Get(nameof(PayStub_PoweredByLabel));
	/// <summary>
	/// This title key and the two after it follow a Name_Title shape, but that shape is only a
	/// naming habit. Get receives the full identifier, and nothing here splits it at the
	/// underscore.
	/// </summary>
	public static string PayrollCorrectionsWindow_Title => Get(nameof(PayrollCorrectionsWindow_Title));
	public static string SupplementalPayrollWindow_Title => Get(nameof(SupplementalPayrollWindow_Title));
	public static string StateFilingHistoryWindow_Title => Get(nameof(StateFilingHistoryWindow_Title));
	public static string ComplianceWidget_Title => Get(nameof(ComplianceWidget_Title));
	/// <summary>
	/// ComplianceWidget_RiskFormat and ComplianceWidget_TrendFormat return raw text. Any number
	/// formatting of the values placed into them is left to the caller, not done by these
	/// properties.
	/// </summary>
	public static string ComplianceWidget_RiskFormat => Get(nameof(ComplianceWidget_RiskFormat));
	public static string ComplianceWidget_TrendFormat => Get(nameof(ComplianceWidget_TrendFormat));
	public static string ComplianceWidget_ViewFullReport => Get(nameof(ComplianceWidget_ViewFullReport));
	/// <summary>
	/// Names such as YearEnd_1099NecPreviewTitle are valid identifiers because they begin with a
	/// letter, so a digit after the underscore is allowed. nameof returns them unchanged, digits
	/// included, as the key.
	/// </summary>
	public static string YearEnd_Form1096PreviewTitle => Get(nameof(YearEnd_Form1096PreviewTitle));
	public static string YearEnd_W3PreviewTitle => Get(nameof(YearEnd_W3PreviewTitle));
	public static string YearEnd_W2PreviewTitle => Get(nameof(YearEnd_W2PreviewTitle));
	public static string YearEnd_1099NecPreviewTitle => Get(nameof(YearEnd_1099NecPreviewTitle));
	public static string YearEnd_1099MiscPreviewTitle => Get(nameof(YearEnd_1099MiscPreviewTitle));
	public static string YearEnd_FirePreviewTitle => Get(nameof(YearEnd_FirePreviewTitle));
	public static string YearEnd_FirePreviewSubtitle => Get(nameof(YearEnd_FirePreviewSubtitle));
	public static string YearEnd_IrisPreviewTitle => Get(nameof(YearEnd_IrisPreviewTitle));
	public static string YearEnd_IrisPreviewSubtitle => Get(nameof(YearEnd_IrisPreviewSubtitle));
	/// <summary>
	/// YearEnd_SaveToDisk is a plain label key that only returns text. It does not write anything
	/// to disk itself.
	/// </summary>
	public static string YearEnd_SaveToDisk => Get(nameof(YearEnd_SaveToDisk));
	/// <summary>
	/// PayStubViewerWindow_Title, PaycheckViewerWindow_Title and PayStubWindow_Title are three
	/// distinct keys. Text edited under one of them is not picked up by code that reads another.
	/// </summary>
	public static string PayStubViewerWindow_Title => Get(nameof(PayStubViewerWindow_Title));
	public static string PaycheckViewerWindow_Title => Get(nameof(PaycheckViewerWindow_Title));
	/// <summary>
	/// PaycheckViewer_SubtitleFormat is the only Format key in this small group. A caller passing
	/// it to string.Format must supply as many arguments as its value's placeholders need.
	/// </summary>
	public static string PaycheckViewer_SubtitleFormat => Get(nameof(PaycheckViewer_SubtitleFormat));
	public static string PaycheckViewer_DirectDepositNotice => Get(nameof(PaycheckViewer_DirectDepositNotice));
	public static string PayStubWindow_Title => Get(nameof(PayStubWindow_Title));
	/// <summary>
	/// RunPayroll_ keys are split into two ranges here, with the RunPayrollSimple_ block between
	/// them. Grouping does not matter to Get, but a search for every RunPayroll_ key has to cover
	/// both ranges.
	/// </summary>
	public static string RunPayroll_Title => Get(nameof(RunPayroll_Title));
	public static string RunPayroll_Subtitle => Get(nameof(RunPayroll_Subtitle));
	public static string RunPayroll_IncludedSummaryFormat => Get(nameof(RunPayroll_IncludedSummaryFormat));
	public static string RunPayroll_IncludeInRun => Get(nameof(RunPayroll_IncludeInRun));
	public static string RunPayroll_WorkflowStatusTitle => Get(nameof(RunPayroll_WorkflowStatusTitle));
	public static string RunPayroll_WorkflowLoadEmployees => Get(nameof(RunPayroll_WorkflowLoadEmployees));
	public static string RunPayroll_WorkflowFinalized => Get(nameof(RunPayroll_WorkflowFinalized));
	public static string RunPayroll_WorkflowReviewed => Get(nameof(RunPayroll_WorkflowReviewed));
	public static string RunPayroll_WorkflowNotReviewed => Get(nameof(RunPayroll_WorkflowNotReviewed));
	public static string RunPayroll_WorkflowApproved => Get(nameof(RunPayroll_WorkflowApproved));
	public static string RunPayroll_WorkflowNotApproved => Get(nameof(RunPayroll_WorkflowNotApproved));
	/// <summary>
	/// RunPayroll_WorkflowDraftFormat is the one Format key among the workflow entries. The paired
	/// Reviewed/NotReviewed and Approved/NotApproved keys are plain texts, and choosing between
	/// each pair is left to the caller.
	/// </summary>
	public static string RunPayroll_WorkflowDraftFormat => Get(nameof(RunPayroll_WorkflowDraftFormat));
	public static string RunPayroll_ExpanderCompliance => Get(nameof(RunPayroll_ExpanderCompliance));
	public static string RunPayroll_ExpanderApproval => Get(nameof(RunPayroll_ExpanderApproval));
	public static string RunPayroll_ExpanderCopilot => Get(nameof(RunPayroll_ExpanderCopilot));
	public static string RunPayroll_ExpanderDraftTools => Get(nameof(RunPayroll_ExpanderDraftTools));
	public static string RunPayroll_ExpanderPostPayroll => Get(nameof(RunPayroll_ExpanderPostPayroll));
	/// <summary>
	/// RunPayrollSimple_ begins with RunPayroll but is its own prefix. RunPayrollSimple_Title never
	/// matches RunPayroll_Title, because Get receives the whole name.
	/// </summary>
	public static string RunPayrollSimple_Title => Get(nameof(RunPayrollSimple_Title));
	public static string RunPayrollSimple_ModeSimple => Get(nameof(RunPayrollSimple_ModeSimple));
	public static string RunPayrollSimple_ModeAdvanced => Get(nameof(RunPayrollSimple_ModeAdvanced));
	/// <summary>
	/// RunPayrollSimple_StepFormat is a single shared key, and below it come five Title/Hint pairs
	/// for Period, Review, Approve, Pay and Taxes. Every step reads the same StepFormat value,
	/// while its title and hint come from its own pair.
	/// </summary>
	public static string RunPayrollSimple_StepFormat => Get(nameof(RunPayrollSimple_StepFormat));
	public static string RunPayrollSimple_StepPeriodTitle => Get(nameof(RunPayrollSimple_StepPeriodTitle));
	public static string RunPayrollSimple_StepPeriodHint => Get(nameof(RunPayrollSimple_StepPeriodHint));
	public static string RunPayrollSimple_StepReviewTitle => Get(nameof(RunPayrollSimple_StepReviewTitle));
	public static string RunPayrollSimple_StepReviewHint => Get(nameof(RunPayrollSimple_StepReviewHint));
	public static string RunPayrollSimple_StepApproveTitle => Get(nameof(RunPayrollSimple_StepApproveTitle));
	public static string RunPayrollSimple_StepApproveHint => Get(nameof(RunPayrollSimple_StepApproveHint));
	public static string RunPayrollSimple_StepPayTitle => Get(nameof(RunPayrollSimple_StepPayTitle));
	public static string RunPayrollSimple_StepPayHint => Get(nameof(RunPayrollSimple_StepPayHint));
	public static string RunPayrollSimple_StepTaxesTitle => Get(nameof(RunPayrollSimple_StepTaxesTitle));
	public static string RunPayrollSimple_StepTaxesHint => Get(nameof(RunPayrollSimple_StepTaxesHint));
	public static string RunPayrollSimple_Next => Get(nameof(RunPayrollSimple_Next));
	public static string RunPayrollSimple_Back => Get(nameof(RunPayrollSimple_Back));
	public static string RunPayrollSimple_Recalculate => Get(nameof(RunPayrollSimple_Recalculate));
	public static string RunPayrollSimple_EditHoursHint => Get(nameof(RunPayrollSimple_EditHoursHint));
	public static string RunPayrollSimple_OpenAdvancedEdit => Get(nameof(RunPayrollSimple_OpenAdvancedEdit));
	public static string RunPayrollSimple_ReadinessTitle => Get(nameof(RunPayrollSimple_ReadinessTitle));
	public static string RunPayrollSimple_FixTheseFirst => Get(nameof(RunPayrollSimple_FixTheseFirst));
	/// <summary>
	/// BlockerStepFormat and WarningStepFormat are separate keys. Blockers and warnings can be
	/// worded and filled differently, and neither value falls back on the other.
	/// </summary>
	public static string RunPayrollSimple_BlockerStepFormat => Get(nameof(RunPayrollSimple_BlockerStepFormat));
	public static string RunPayrollSimple_WarningsTitle => Get(nameof(RunPayrollSimple_WarningsTitle));
	public static string RunPayrollSimple_WarningStepFormat => Get(nameof(RunPayrollSimple_WarningStepFormat));
	public static string RunPayrollSimple_AllChecksPassed => Get(nameof(RunPayrollSimple_AllChecksPassed));
	public static string RunPayrollSimple_ApproveRequired => Get(nameof(RunPayrollSimple_ApproveRequired));
	public static string RunPayrollSimple_PayEmployeesButton => Get(nameof(RunPayrollSimple_PayEmployeesButton));
	public static string RunPayrollSimple_PayStepBody => Get(nameof(RunPayrollSimple_PayStepBody));
	public static string RunPayrollSimple_PayCompleteHint => Get(nameof(RunPayrollSimple_PayCompleteHint));
	public static string RunPayrollSimple_TaxesCompleteTitle => Get(nameof(RunPayrollSimple_TaxesCompleteTitle));
	public static string RunPayrollSimple_TaxesCompleteBody => Get(nameof(RunPayrollSimple_TaxesCompleteBody));
	public static string RunPayrollSimple_OpenLiabilities => Get(nameof(RunPayrollSimple_OpenLiabilities));
	public static string RunPayrollSimple_SummaryFormat => Get(nameof(RunPayrollSimple_SummaryFormat));
	public static string RunPayrollSimple_PeriodSummaryFormat => Get(nameof(RunPayrollSimple_PeriodSummaryFormat));
	public static string RunPayrollSimple_ReviewFailed => Get(nameof(RunPayrollSimple_ReviewFailed));
	public static string RunPayrollSimple_ApproveFailed => Get(nameof(RunPayrollSimple_ApproveFailed));
	/// <summary>
	/// There are five AutoFillHint keys: four named for pay frequencies, plus
	/// RunPayroll_AutoFillHintDefault. Picking one is the caller's job, and the Default key is just
	/// another entry rather than a fallback applied in this file.
	/// </summary>
	public static string RunPayroll_AutoFillHintWeekly => Get(nameof(RunPayroll_AutoFillHintWeekly));
	public static string RunPayroll_AutoFillHintBiweekly => Get(nameof(RunPayroll_AutoFillHintBiweekly));
	public static string RunPayroll_AutoFillHintSemiMonthly => Get(nameof(RunPayroll_AutoFillHintSemiMonthly));
	public static string RunPayroll_AutoFillHintMonthly => Get(nameof(RunPayroll_AutoFillHintMonthly));
	public static string RunPayroll_AutoFillHintDefault => Get(nameof(RunPayroll_AutoFillHintDefault));
	public static string RunPayroll_PayPeriodStart => Get(nameof(RunPayroll_PayPeriodStart));
	public static string RunPayroll_PayPeriodEnd => Get(nameof(RunPayroll_PayPeriodEnd));
	public static string RunPayroll_PayDate => Get(nameof(RunPayroll_PayDate));
	public static string RunPayroll_PreflightTitle => Get(nameof(RunPayroll_PreflightTitle));
	public static string RunPayroll_RunPreflight => Get(nameof(RunPayroll_RunPreflight));
	/// <summary>
	/// The duplicate-bypass dialog keys (Title, Header, Subtitle, Confirm) are four independent
	/// reads. A dialog built from all of them calls Get four times, once per property.
	/// </summary>
	public static string RunPayroll_DuplicateBypassButton => Get(nameof(RunPayroll_DuplicateBypassButton));
	public static string RunPayroll_DuplicateBypassDialog_Title => Get(nameof(RunPayroll_DuplicateBypassDialog_Title));
	public static string RunPayroll_DuplicateBypassDialog_Header => Get(nameof(RunPayroll_DuplicateBypassDialog_Header));
	public static string RunPayroll_DuplicateBypassDialog_Subtitle => Get(nameof(RunPayroll_DuplicateBypassDialog_Subtitle));
	public static string RunPayroll_DuplicateBypassDialog_Confirm => Get(nameof(RunPayroll_DuplicateBypassDialog_Confirm));
	public static string RunPayroll_DuplicateBypassActiveWarning => Get(nameof(RunPayroll_DuplicateBypassActiveWarning));
	public static string RunPayroll_ReadinessGateTitle => Get(nameof(RunPayroll_ReadinessGateTitle));
	public static string RunPayroll_RunGate => Get(nameof(RunPayroll_RunGate));
	public static string RunPayroll_ExportCertificate => Get(nameof(RunPayroll_ExportCertificate));
	public static string RunPayroll_OpenCompliancePack => Get(nameof(RunPayroll_OpenCompliancePack));
	/// <summary>
	/// The compliance pack keys include paired action and confirmation texts, such as CopySummary
	/// and SummaryCopied. These are different keys, so renaming one of them does not rename its
	/// partner.
	/// </summary>
	public static string RunPayroll_CompliancePackViewerTitle => Get(nameof(RunPayroll_CompliancePackViewerTitle));
	public static string RunPayroll_CompliancePackOpenFolder => Get(nameof(RunPayroll_CompliancePackOpenFolder));
	public static string RunPayroll_CompliancePackCopySummary => Get(nameof(RunPayroll_CompliancePackCopySummary));
	public static string RunPayroll_CompliancePackCopyPathValue => Get(nameof(RunPayroll_CompliancePackCopyPathValue));
	public static string RunPayroll_CompliancePackSummaryCopied => Get(nameof(RunPayroll_CompliancePackSummaryCopied));
	public static string RunPayroll_CompliancePackPathValueCopied => Get(nameof(RunPayroll_CompliancePackPathValueCopied));
	/// <summary>
	/// The eight CompliancePackField keys run from here through
	/// RunPayroll_CompliancePackFieldSupportBundle. Each returns a label only, and the field values
	/// shown beside them come from elsewhere.
	/// </summary>
	public static string RunPayroll_CompliancePackFieldFile => Get(nameof(RunPayroll_CompliancePackFieldFile));
	public static string RunPayroll_CompliancePackFieldGenerated => Get(nameof(RunPayroll_CompliancePackFieldGenerated));
	public static string RunPayroll_CompliancePackFieldCompany => Get(nameof(RunPayroll_CompliancePackFieldCompany));
	public static string RunPayroll_CompliancePackFieldWindow => Get(nameof(RunPayroll_CompliancePackFieldWindow));
	public static string RunPayroll_CompliancePackFieldReadiness => Get(nameof(RunPayroll_CompliancePackFieldReadiness));
	public static string RunPayroll_CompliancePackFieldTotals => Get(nameof(RunPayroll_CompliancePackFieldTotals));
	public static string RunPayroll_CompliancePackFieldRows => Get(nameof(RunPayroll_CompliancePackFieldRows));
	public static string RunPayroll_CompliancePackFieldSupportBundle => Get(nameof(RunPayroll_CompliancePackFieldSupportBundle));
	public static string RunPayroll_CompliancePackRawJson => Get(nameof(RunPayroll_CompliancePackRawJson));
	public static string RunPayroll_Blockers => Get(nameof(RunPayroll_Blockers));
	public static string RunPayroll_Recommendations => Get(nameof(RunPayroll_Recommendations));
	public static string RunPayroll_ApprovalPeriodLock => Get(nameof(RunPayroll_ApprovalPeriodLock));
	public static string RunPayroll_MarkReviewed => Get(nameof(RunPayroll_MarkReviewed));
	public static string RunPayroll_ApproveBatch => Get(nameof(RunPayroll_ApproveBatch));
	public static string RunPayroll_LockPeriod => Get(nameof(RunPayroll_LockPeriod));
	public static string RunPayroll_CopilotTitle => Get(nameof(RunPayroll_CopilotTitle));
	public static string RunPayroll_ApplyPlaybook => Get(nameof(RunPayroll_ApplyPlaybook));
	public static string RunPayroll_AutoRecommend => Get(nameof(RunPayroll_AutoRecommend));
	public static string RunPayroll_RunCopilot => Get(nameof(RunPayroll_RunCopilot));
	public static string RunPayroll_OneClickGenerate => Get(nameof(RunPayroll_OneClickGenerate));
	public static string RunPayroll_Prompt => Get(nameof(RunPayroll_Prompt));
	/// <summary>
	/// The five Col keys (Scenario, Gross, Taxes, Net, NetDelta) supply header text only. They
	/// carry no binding or number format, so what each column holds is set by the code that uses
	/// them.
	/// </summary>
	public static string RunPayroll_ColScenario => Get(nameof(RunPayroll_ColScenario));
	public static string RunPayroll_ColGross => Get(nameof(RunPayroll_ColGross));
	public static string RunPayroll_ColTaxes => Get(nameof(RunPayroll_ColTaxes));
	public static string RunPayroll_ColNet => Get(nameof(RunPayroll_ColNet));
	public static string RunPayroll_ColNetDelta => Get(nameof(RunPayroll_ColNetDelta));
	public static string RunPayroll_ImportTimesheets => Get(nameof(RunPayroll_ImportTimesheets));
	/// <summary>
	/// RunPayroll_ImportSalonManagement is followed by eleven RunPayroll_SalonImport_ keys. If
	/// RunPayroll_SalonImport_FileFilter is used as a file dialog filter, its value must follow
	/// that dialog's filter syntax, and this property returns the text without checking it.
	/// </summary>
	public static string RunPayroll_ImportSalonManagement => Get(nameof(RunPayroll_ImportSalonManagement));
	public static string RunPayroll_SalonImport_CompanyMissing => Get(nameof(RunPayroll_SalonImport_CompanyMissing));
	public static string RunPayroll_SalonImport_Cancelled => Get(nameof(RunPayroll_SalonImport_Cancelled));
	public static string RunPayroll_SalonImport_CancelledNoConnection => Get(nameof(RunPayroll_SalonImport_CancelledNoConnection));
	public static string RunPayroll_SalonImport_FileFilter => Get(nameof(RunPayroll_SalonImport_FileFilter));
	public static string RunPayroll_SalonImport_FileTitle => Get(nameof(RunPayroll_SalonImport_FileTitle));
	public static string RunPayroll_SalonImport_ReadFailed => Get(nameof(RunPayroll_SalonImport_ReadFailed));
	public static string RunPayroll_SalonImport_EmptyPayload => Get(nameof(RunPayroll_SalonImport_EmptyPayload));
	public static string RunPayroll_SalonImport_UnmatchedLine => Get(nameof(RunPayroll_SalonImport_UnmatchedLine));
	public static string RunPayroll_SalonImport_UnmatchedMore => Get(nameof(RunPayroll_SalonImport_UnmatchedMore));
	public static string RunPayroll_SalonImport_UnmatchedPrompt => Get(nameof(RunPayroll_SalonImport_UnmatchedPrompt));
	public static string RunPayroll_SalonImport_UnmatchedTitle => Get(nameof(RunPayroll_SalonImport_UnmatchedTitle));
	public static string RunPayroll_RecalculateBatch => Get(nameof(RunPayroll_RecalculateBatch));
	public static string RunPayroll_OpenProcessPrinting => Get(nameof(RunPayroll_OpenProcessPrinting));
	public static string RunPayroll_GenerateNacha => Get(nameof(RunPayroll_GenerateNacha));
	public static string RunPayroll_UploadNacha => Get(nameof(RunPayroll_UploadNacha));
	public static string RunPayroll_Supplemental => Get(nameof(RunPayroll_Supplemental));
	public static string RunPayroll_Corrections => Get(nameof(RunPayroll_Corrections));
	public static string RunPayroll_RequestLock => Get(nameof(RunPayroll_RequestLock));
	public static string RunPayroll_CopilotAutofill => Get(nameof(RunPayroll_CopilotAutofill));
	/// <summary>
	/// The three draft message Format keys (InProgress, Continued, StartOver) are independent of
	/// one another. Each may take a different number of arguments, so each call site must match its
	/// own value.
	/// </summary>
	public static string RunPayroll_DraftInProgressTitle => Get(nameof(RunPayroll_DraftInProgressTitle));
	public static string RunPayroll_DraftInProgressMessageFormat => Get(nameof(RunPayroll_DraftInProgressMessageFormat));
	public static string RunPayroll_DraftContinuedMessageFormat => Get(nameof(RunPayroll_DraftContinuedMessageFormat));
	public static string RunPayroll_DraftStartOverMessageFormat => Get(nameof(RunPayroll_DraftStartOverMessageFormat));
	public static string RunPayroll_SavedForLaterHintFormat => Get(nameof(RunPayroll_SavedForLaterHintFormat));
	public static string RunPayroll_DraftInProgressBanner => Get(nameof(RunPayroll_DraftInProgressBanner));
	public static string RunPayroll_SaveForLater => Get(nameof(RunPayroll_SaveForLater));
	public static string RunPayroll_FinalizeBatch => Get(nameof(RunPayroll_FinalizeBatch));
	/// <summary>
	/// The nine RunPayroll_Preflight message keys from here down are separate from
	/// RunPayroll_PreflightTitle above. These properties only supply wording, and the checks that
	/// decide when each message appears are not made here.
	/// </summary>
	public static string RunPayroll_PreflightCompanyEinMissing => Get(nameof(RunPayroll_PreflightCompanyEinMissing));
	public static string RunPayroll_PreflightCompanyEinInvalid => Get(nameof(RunPayroll_PreflightCompanyEinInvalid));
	public static string RunPayroll_PreflightCompanyAddressMissing => Get(nameof(RunPayroll_PreflightCompanyAddressMissing));
	public static string RunPayroll_PreflightCompanyNcWithholdingIdMissing => Get(nameof(RunPayroll_PreflightCompanyNcWithholdingIdMissing));
	public static string RunPayroll_PreflightCompanyNcSutaIdMissing => Get(nameof(RunPayroll_PreflightCompanyNcSutaIdMissing));
	public static string RunPayroll_PreflightProductionTaxReminder => Get(nameof(RunPayroll_PreflightProductionTaxReminder));
	public static string RunPayroll_PreflightDdNachaRequired => Get(nameof(RunPayroll_PreflightDdNachaRequired));
	public static string RunPayroll_PreflightNachaOriginatingDfiMissing => Get(nameof(RunPayroll_PreflightNachaOriginatingDfiMissing));
	public static string RunPayroll_PreflightEftpsCredentialsMissing => Get(nameof(RunPayroll_PreflightEftpsCredentialsMissing));
	/// <summary>
	/// ReportCenter_ keys run to the end of the class. Short names such as ReportCenter_Employee
	/// differ from PayStubViewer_Employee only by prefix, and that is enough for them to be
	/// separate entries.
	/// </summary>
	public static string ReportCenter_Title => Get(nameof(ReportCenter_Title));
	public static string ReportCenter_Subtitle => Get(nameof(ReportCenter_Subtitle));
	public static string ReportCenter_ShortcutsSectionTitle => Get(nameof(ReportCenter_ShortcutsSectionTitle));
	public static string ReportCenter_ShortcutsBanking => Get(nameof(ReportCenter_ShortcutsBanking));
	public static string ReportCenter_ShortcutsSecurity => Get(nameof(ReportCenter_ShortcutsSecurity));
	public static string ReportCenter_ShortcutsPayrollFinalize => Get(nameof(ReportCenter_ShortcutsPayrollFinalize));
	public static string ReportCenter_OpenBankReconciliation => Get(nameof(ReportCenter_OpenBankReconciliation));
	public static string ReportCenter_OpenBankFeedSyncOps => Get(nameof(ReportCenter_OpenBankFeedSyncOps));
	public static string ReportCenter_OpenAuthorizationPolicyAudit => Get(nameof(ReportCenter_OpenAuthorizationPolicyAudit));
	public static string ReportCenter_OpenFinalizationGateCertificates => Get(nameof(ReportCenter_OpenFinalizationGateCertificates));
	public static string ReportCenter_OpenFinalizationRiskTrend => Get(nameof(ReportCenter_OpenFinalizationRiskTrend));
	public static string ReportCenter_Start => Get(nameof(ReportCenter_Start));
	public static string ReportCenter_End => Get(nameof(ReportCenter_End));
	public static string ReportCenter_Store => Get(nameof(ReportCenter_Store));
	public static string ReportCenter_Employee => Get(nameof(ReportCenter_Employee));
	public static string ReportCenter_Department => Get(nameof(ReportCenter_Department));
	public static string ReportCenter_ReportSetup => Get(nameof(ReportCenter_ReportSetup));
	/// <summary>
	/// ReportCenter_MaskSensitive, like every property here, returns text only, and nothing in this
	/// file masks any data. A new key follows the same one-line pattern and needs an entry under
	/// its exact name for Get to find.
	/// </summary>
	public static string ReportCenter_MaskSensitive => Get(nameof(ReportCenter_MaskSensitive));
}
