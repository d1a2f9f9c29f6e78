/*
 * Exposes report, payroll and finance screen labels as read-only static string properties, each a
 * one-line lookup that hands a fixed key string to Get and returns whatever Get yields. The class
 * is partial, so these members share the AppResources type name with its other parts, and callers
 * reach every label through AppResources whichever part declares it. Keys are grouped by a screen
 * prefix such as ReportViewer_, PayrollCorrections_ or CollectionsAutomation_, and each key
 * literal here is spelled exactly like its property name. Nothing is stored: every read of a
 * property runs Get again.
 */
namespace zendeDex.Resources.Strings;

public static partial class AppResources
{
    /// <summary>
    /// These are expression-bodied getters, not initialized fields, so no text is captured when the
    /// class is first used. Reading ReportViewer_PageSize twice makes two Get calls, and the caller
    /// sees whatever Get returns at the moment of each read.
    /// </summary>
    public static string ReportViewer_PageSize => Get("ReportViewer_PageSize");
    public static string ReportViewer_PrintPreview => Get("ReportViewer_PrintPreview");
    /// <summary>
    /// The key is a plain string literal, so renaming the property leaves the lookup key unchanged,
    /// while editing only the literal makes the property read a different resource entry. Keep the
    /// literal matched to the resource entry name whenever either side changes.
    /// </summary>
    public static string ReportViewer_OpenSelectedCorrection => Get("ReportViewer_OpenSelectedCorrection");
    public static string ReportViewer_OpenAllCorrections => Get("ReportViewer_OpenAllCorrections");
    /// <summary>
    /// FieldsPrivacy and MaskSensitive return caption text only. Neither property reads or changes
    /// any masking or privacy setting, so whatever acts on that choice is outside these getters.
    /// </summary>
    public static string ReportViewer_FieldsPrivacy => Get("ReportViewer_FieldsPrivacy");
    public static string ReportViewer_MaskSensitive => Get("ReportViewer_MaskSensitive");
    public static string ReportViewer_SelectAllFields => Get("ReportViewer_SelectAllFields");
    /// <summary>
    /// ReportViewer_Preset and Common_Preset further down pass different keys, so their texts are
    /// independent. Editing one resource entry leaves the other label as it was, even if both
    /// currently read the same.
    /// </summary>
    public static string ReportViewer_Preset => Get("ReportViewer_Preset");
    public static string ReportViewer_PresetNameTooltip => Get("ReportViewer_PresetNameTooltip");
    public static string ReportViewer_SavePreset => Get("ReportViewer_SavePreset");
    /// <summary>
    /// The grouping and chart captions return text only. GroupColumn and CountColumn hold no column
    /// data or counts, so renaming a grouped field elsewhere does not change these headers.
    /// </summary>
    public static string ReportViewer_GroupingSummary => Get("ReportViewer_GroupingSummary");
    public static string ReportViewer_GroupColumn => Get("ReportViewer_GroupColumn");
    public static string ReportViewer_CountColumn => Get("ReportViewer_CountColumn");
    public static string ReportViewer_ChartVisual => Get("ReportViewer_ChartVisual");
    /// <summary>
    /// PayrollSchedule_ starts a second screen group. The prefix is only part of the key string, so
    /// Get receives one flat name such as "PayrollSchedule_Title" and no group structure.
    /// </summary>
    public static string PayrollSchedule_Title => Get("PayrollSchedule_Title");
    public static string PayrollSchedule_Subtitle => Get("PayrollSchedule_Subtitle");
    public static string PayrollSchedule_PaySchedule => Get("PayrollSchedule_PaySchedule");
    public static string PayrollSchedule_FirstPayrollDate => Get("PayrollSchedule_FirstPayrollDate");
    /// <summary>
    /// SchedulePayroll and UnschedulePayroll are separate keys with separate texts. Neither
    /// property looks at any schedule state, so the caller decides which caption to show.
    /// </summary>
    public static string PayrollSchedule_SchedulePayroll => Get("PayrollSchedule_SchedulePayroll");
    public static string PayrollSchedule_UnschedulePayroll => Get("PayrollSchedule_UnschedulePayroll");
    public static string PayrollSchedule_NextEstimatedRun => Get("PayrollSchedule_NextEstimatedRun");
    public static string PayrollSchedule_SaveSchedule => Get("PayrollSchedule_SaveSchedule");
    /// <summary>
    /// The SupplementalPayroll_ keys are distinct from the PayrollCorrections_ keys below, even
    /// where the wording may match. SupplementalPayroll_Employee and PayrollCorrections_Employee
    /// resolve independently.
    /// </summary>
    public static string SupplementalPayroll_Title => Get("SupplementalPayroll_Title");
    public static string SupplementalPayroll_Employee => Get("SupplementalPayroll_Employee");
    public static string SupplementalPayroll_TaxMethod => Get("SupplementalPayroll_TaxMethod");
    public static string SupplementalPayroll_DirectDeposit => Get("SupplementalPayroll_DirectDeposit");
    /// <summary>
    /// Bonus, Commission and RetroPay are three separate captions. The properties hold no pay-type
    /// values, so any list of pay types shown to the user is built elsewhere from these texts.
    /// </summary>
    public static string SupplementalPayroll_Bonus => Get("SupplementalPayroll_Bonus");
    public static string SupplementalPayroll_Commission => Get("SupplementalPayroll_Commission");
    public static string SupplementalPayroll_RetroPay => Get("SupplementalPayroll_RetroPay");
    /// <summary>
    /// The retro calculation captions (RetroCalculation, OldRate, NewRate, RetroFrom, RetroTo,
    /// CalculateRetro) carry no rates, dates or arithmetic. They only supply the words around
    /// inputs and actions handled elsewhere.
    /// </summary>
    public static string SupplementalPayroll_RetroCalculation => Get("SupplementalPayroll_RetroCalculation");
    public static string SupplementalPayroll_OldRate => Get("SupplementalPayroll_OldRate");
    public static string SupplementalPayroll_NewRate => Get("SupplementalPayroll_NewRate");
    public static string SupplementalPayroll_RetroFrom => Get("SupplementalPayroll_RetroFrom");
    public static string SupplementalPayroll_RetroTo => Get("SupplementalPayroll_RetroTo");
    public static string SupplementalPayroll_CalculateRetro => Get("SupplementalPayroll_CalculateRetro");
    public static string SupplementalPayroll_PreviewTaxes => Get("SupplementalPayroll_PreviewTaxes");
    /// <summary>
    /// The three PreviewFormat properties return the raw text just as Get gives it, and so do
    /// TaxImpactFormat, NetDeltaFormat, CompanyFormat, SubtotalFormat and SectionNetFormat further
    /// down. Nothing here fills in placeholders, so a caller that formats the text must pass
    /// arguments that match what the resource text expects.
    /// </summary>
    public static string SupplementalPayroll_GrossPreviewFormat => Get("SupplementalPayroll_GrossPreviewFormat");
    public static string SupplementalPayroll_TaxPreviewFormat => Get("SupplementalPayroll_TaxPreviewFormat");
    public static string SupplementalPayroll_NetPreviewFormat => Get("SupplementalPayroll_NetPreviewFormat");
    public static string SupplementalPayroll_IssueSupplementalCheck => Get("SupplementalPayroll_IssueSupplementalCheck");
    /// <summary>
    /// PayrollCorrections_ begins the largest payroll group, with 28 keys running from Title to
    /// DatePasscodeDialog_Confirm. Each key reads its own entry, so rewording one caption leaves
    /// the rest unchanged.
    /// </summary>
    public static string PayrollCorrections_Title => Get("PayrollCorrections_Title");
    public static string PayrollCorrections_Employee => Get("PayrollCorrections_Employee");
    public static string PayrollCorrections_OriginalPayroll => Get("PayrollCorrections_OriginalPayroll");
    public static string PayrollCorrections_CorrectionType => Get("PayrollCorrections_CorrectionType");
    public static string PayrollCorrections_Description => Get("PayrollCorrections_Description");
    /// <summary>
    /// The six Delta keys, RegularHoursDelta through CommissionDelta, label change amounts. No
    /// amount, sign or unit is computed or attached here, so any plus or minus display comes from
    /// the caller or the resource text.
    /// </summary>
    public static string PayrollCorrections_RegularHoursDelta => Get("PayrollCorrections_RegularHoursDelta");
    public static string PayrollCorrections_OtHoursDelta => Get("PayrollCorrections_OtHoursDelta");
    public static string PayrollCorrections_PtoHoursDelta => Get("PayrollCorrections_PtoHoursDelta");
    public static string PayrollCorrections_SickHoursDelta => Get("PayrollCorrections_SickHoursDelta");
    public static string PayrollCorrections_BonusDelta => Get("PayrollCorrections_BonusDelta");
    public static string PayrollCorrections_CommissionDelta => Get("PayrollCorrections_CommissionDelta");
    /// <summary>
    /// PreviewTaxImpact, PreviewCorrectedPayStub and ReverseOriginalBatch are action captions only.
    /// Reading them starts no preview or reversal.
    /// </summary>
    public static string PayrollCorrections_PreviewTaxImpact => Get("PayrollCorrections_PreviewTaxImpact");
    public static string PayrollCorrections_PreviewCorrectedPayStub => Get("PayrollCorrections_PreviewCorrectedPayStub");
    public static string PayrollCorrections_ReverseOriginalBatch => Get("PayrollCorrections_ReverseOriginalBatch");
    public static string PayrollCorrections_TaxImpactFormat => Get("PayrollCorrections_TaxImpactFormat");
    public static string PayrollCorrections_NetDeltaFormat => Get("PayrollCorrections_NetDeltaFormat");
    public static string PayrollCorrections_FinalizeCorrection => Get("PayrollCorrections_FinalizeCorrection");
    /// <summary>
    /// The date-correction captions run from the section title through ApplyDateCorrection.
    /// ApplyDateToEntireBatch is only text, and whether a correction reaches the whole batch is not
    /// decided by this property.
    /// </summary>
    public static string PayrollCorrections_DateCorrectionSectionTitle => Get("PayrollCorrections_DateCorrectionSectionTitle");
    public static string PayrollCorrections_DateCorrectionHint => Get("PayrollCorrections_DateCorrectionHint");
    public static string PayrollCorrections_CorrectedPeriodStart => Get("PayrollCorrections_CorrectedPeriodStart");
    public static string PayrollCorrections_CorrectedPeriodEnd => Get("PayrollCorrections_CorrectedPeriodEnd");
    public static string PayrollCorrections_CorrectedPayDate => Get("PayrollCorrections_CorrectedPayDate");
    public static string PayrollCorrections_ApplyDateToEntireBatch => Get("PayrollCorrections_ApplyDateToEntireBatch");
    public static string PayrollCorrections_ApplyDateCorrection => Get("PayrollCorrections_ApplyDateCorrection");
    /// <summary>
    /// The four DatePasscodeDialog keys use a longer, two-part prefix, but Get still receives the
    /// full literal. Shortening the prefix in one property and not in the resource entry points
    /// that property at a different entry.
    /// </summary>
    public static string PayrollCorrections_DatePasscodeDialog_Title => Get("PayrollCorrections_DatePasscodeDialog_Title");
    public static string PayrollCorrections_DatePasscodeDialog_Header => Get("PayrollCorrections_DatePasscodeDialog_Header");
    public static string PayrollCorrections_DatePasscodeDialog_Subtitle => Get("PayrollCorrections_DatePasscodeDialog_Subtitle");
    public static string PayrollCorrections_DatePasscodeDialog_Confirm => Get("PayrollCorrections_DatePasscodeDialog_Confirm");
    /// <summary>
    /// ReportsHome_CompanyFormat is the only key ending in Format within the ReportsHome_ group.
    /// Its text is returned unformatted, like the other format keys.
    /// </summary>
    public static string ReportsHome_CompanyFormat => Get("ReportsHome_CompanyFormat");
    public static string ReportsHome_SubtitleTax => Get("ReportsHome_SubtitleTax");
    public static string ReportsHome_SubtitleGeneral => Get("ReportsHome_SubtitleGeneral");
    /// <summary>
    /// The combined header title and subtitle are separate from the tax and general subtitles
    /// above. A screen can read either pair without one changing the other.
    /// </summary>
    public static string ReportsHome_HeaderCombinedTitle => Get("ReportsHome_HeaderCombinedTitle");
    public static string ReportsHome_HeaderCombinedSubtitle => Get("ReportsHome_HeaderCombinedSubtitle");
    public static string ReportsHome_TaxCardHeading => Get("ReportsHome_TaxCardHeading");
    public static string ReportsHome_GeneralCardHeading => Get("ReportsHome_GeneralCardHeading");
    /// <summary>
    /// The section headings are six ReportsHome_TaxSection_ keys (FormPreviews through StateMore)
    /// and two ReportsHome_GeneralSection_ keys (Workforce and Reports). They name sections by text
    /// only; which links sit under each heading is not set here.
    /// </summary>
    public static string ReportsHome_TaxSection_FormPreviews => Get("ReportsHome_TaxSection_FormPreviews");
    public static string ReportsHome_TaxSection_Payments => Get("ReportsHome_TaxSection_Payments");
    public static string ReportsHome_TaxSection_ReportLibrary => Get("ReportsHome_TaxSection_ReportLibrary");
    public static string ReportsHome_TaxSection_ReturnXml => Get("ReportsHome_TaxSection_ReturnXml");
    public static string ReportsHome_TaxSection_EFileCompliance => Get("ReportsHome_TaxSection_EFileCompliance");
    public static string ReportsHome_TaxSection_StateMore => Get("ReportsHome_TaxSection_StateMore");
    public static string ReportsHome_GeneralSection_Workforce => Get("ReportsHome_GeneralSection_Workforce");
    public static string ReportsHome_GeneralSection_Reports => Get("ReportsHome_GeneralSection_Reports");
    public static string ReportsHome_Form941 => Get("ReportsHome_Form941");
    public static string ReportsHome_Form940 => Get("ReportsHome_Form940");
    public static string ReportsHome_PaymentHistory => Get("ReportsHome_PaymentHistory");
    public static string ReportsHome_TaxPaymentCenter => Get("ReportsHome_TaxPaymentCenter");
    public static string ReportsHome_ReportCenter => Get("ReportsHome_ReportCenter");
    /// <summary>
    /// The four Generate…Xml keys are button captions. Reading them produces no XML; they only
    /// return the label text.
    /// </summary>
    public static string ReportsHome_Generate941Xml => Get("ReportsHome_Generate941Xml");
    public static string ReportsHome_Generate940Xml => Get("ReportsHome_Generate940Xml");
    public static string ReportsHome_GenerateNc5Xml => Get("ReportsHome_GenerateNc5Xml");
    public static string ReportsHome_GenerateNc3Xml => Get("ReportsHome_GenerateNc3Xml");
    public static string ReportsHome_TransmissionOutbox => Get("ReportsHome_TransmissionOutbox");
    public static string ReportsHome_EFileDashboard => Get("ReportsHome_EFileDashboard");
    public static string ReportsHome_EFileAnalytics => Get("ReportsHome_EFileAnalytics");
    public static string ReportsHome_ProductionEFileCenter => Get("ReportsHome_ProductionEFileCenter");
    public static string ReportsHome_ProviderAdminCenter => Get("ReportsHome_ProviderAdminCenter");
    public static string ReportsHome_ComplianceCenter => Get("ReportsHome_ComplianceCenter");
    public static string ReportsHome_More => Get("ReportsHome_More");
    public static string ReportsHome_Nc5 => Get("ReportsHome_Nc5");
    public static string ReportsHome_Nc3 => Get("ReportsHome_Nc3");
    public static string ReportsHome_Submissions => Get("ReportsHome_Submissions");
    public static string ReportsHome_SubmitStateFiling => Get("ReportsHome_SubmitStateFiling");
    public static string ReportsHome_FilingHistory => Get("ReportsHome_FilingHistory");
    /// <summary>
    /// The workforce-area captions, from TimesheetView to EmployeeBenefits, are separate keys.
    /// Adding a new home-screen link needs its own property and resource entry, because nothing
    /// here lists or enumerates these labels.
    /// </summary>
    public static string ReportsHome_TimesheetView => Get("ReportsHome_TimesheetView");
    public static string ReportsHome_ExportCalendar => Get("ReportsHome_ExportCalendar");
    public static string ReportsHome_LaborAnalytics => Get("ReportsHome_LaborAnalytics");
    public static string ReportsHome_ClockInOut => Get("ReportsHome_ClockInOut");
    public static string ReportsHome_TimesheetApproval => Get("ReportsHome_TimesheetApproval");
    public static string ReportsHome_AccountMapping => Get("ReportsHome_AccountMapping");
    public static string ReportsHome_PayrollExport => Get("ReportsHome_PayrollExport");
    public static string ReportsHome_GarnishmentSetup => Get("ReportsHome_GarnishmentSetup");
    public static string ReportsHome_GarnishmentRemittance => Get("ReportsHome_GarnishmentRemittance");
    public static string ReportsHome_BenefitPlans => Get("ReportsHome_BenefitPlans");
    public static string ReportsHome_EmployeeBenefits => Get("ReportsHome_EmployeeBenefits");
    /// <summary>
    /// EmptyStateHint is returned like any other label. Whether it shows is decided by whatever
    /// reads it, not by this getter.
    /// </summary>
    public static string ReportsHome_EmptyStateHint => Get("ReportsHome_EmptyStateHint");
    /// <summary>
    /// The Common_ keys carry no screen prefix, so more than one screen can read the same property.
    /// Changing one of these resource texts changes every place that reads that property.
    /// </summary>
    public static string Common_Filters => Get("Common_Filters");
    public static string Common_Preset => Get("Common_Preset");
    public static string Common_ApplyFilters => Get("Common_ApplyFilters");
    public static string Common_ViewAll => Get("Common_ViewAll");
    public static string Common_View => Get("Common_View");
    /// <summary>
    /// ProfitLoss_ holds captions for totals, charts and breakdown tables. The properties carry no
    /// figures: NetProfit and NetMarginPercent are labels, and no profit or margin is calculated
    /// here.
    /// </summary>
    public static string ProfitLoss_Title => Get("ProfitLoss_Title");
    public static string ProfitLoss_Subtitle => Get("ProfitLoss_Subtitle");
    public static string ProfitLoss_CategoryType => Get("ProfitLoss_CategoryType");
    public static string ProfitLoss_Vendor => Get("ProfitLoss_Vendor");
    public static string ProfitLoss_PaymentMethod => Get("ProfitLoss_PaymentMethod");
    public static string ProfitLoss_IncludeUnpaidBills => Get("ProfitLoss_IncludeUnpaidBills");
    public static string ProfitLoss_TotalIncome => Get("ProfitLoss_TotalIncome");
    public static string ProfitLoss_TotalExpenses => Get("ProfitLoss_TotalExpenses");
    public static string ProfitLoss_TotalBills => Get("ProfitLoss_TotalBills");
    public static string ProfitLoss_NetProfit => Get("ProfitLoss_NetProfit");
    public static string ProfitLoss_NetMarginPercent => Get("ProfitLoss_NetMarginPercent");
    public static string ProfitLoss_NetIncomeOverTime => Get("ProfitLoss_NetIncomeOverTime");
    public static string ProfitLoss_IncomeVsExpenses => Get("ProfitLoss_IncomeVsExpenses");
    public static string ProfitLoss_BillsDueTimeline => Get("ProfitLoss_BillsDueTimeline");
    public static string ProfitLoss_CategoryContribution => Get("ProfitLoss_CategoryContribution");
    public static string ProfitLoss_Statement => Get("ProfitLoss_Statement");
    /// <summary>
    /// The Col properties are table header captions. ProfitLoss_ColCategory, Cashflow_Category and
    /// ARAging_Customer use different keys, so a header rename in one report does not spread to
    /// another.
    /// </summary>
    public static string ProfitLoss_ColCategory => Get("ProfitLoss_ColCategory");
    public static string ProfitLoss_ColAmount => Get("ProfitLoss_ColAmount");
    public static string ProfitLoss_ColSource => Get("ProfitLoss_ColSource");
    /// <summary>
    /// ProfitLoss_SubtotalFormat is returned raw, so the caller supplies the subtotal values. If
    /// the resource text gains or loses a placeholder, the caller's argument list has to change to
    /// match.
    /// </summary>
    public static string ProfitLoss_SubtotalFormat => Get("ProfitLoss_SubtotalFormat");
    public static string ProfitLoss_StoreBreakdown => Get("ProfitLoss_StoreBreakdown");
    public static string ProfitLoss_ColIncome => Get("ProfitLoss_ColIncome");
    public static string ProfitLoss_ColExpenses => Get("ProfitLoss_ColExpenses");
    public static string ProfitLoss_ColBills => Get("ProfitLoss_ColBills");
    public static string ProfitLoss_VendorBreakdown => Get("ProfitLoss_VendorBreakdown");
    public static string ProfitLoss_ColTotalCost => Get("ProfitLoss_ColTotalCost");
    /// <summary>
    /// Cashflow_ labels cover net operating, investing and financing, plus total and ending
    /// balance. No totals are added here, and the relation between these figures is handled by
    /// whatever fills the values.
    /// </summary>
    public static string Cashflow_Title => Get("Cashflow_Title");
    public static string Cashflow_Subtitle => Get("Cashflow_Subtitle");
    public static string Cashflow_Category => Get("Cashflow_Category");
    public static string Cashflow_NetOperating => Get("Cashflow_NetOperating");
    public static string Cashflow_NetInvesting => Get("Cashflow_NetInvesting");
    public static string Cashflow_NetFinancing => Get("Cashflow_NetFinancing");
    public static string Cashflow_TotalNetCashflow => Get("Cashflow_TotalNetCashflow");
    public static string Cashflow_EndingCashBalance => Get("Cashflow_EndingCashBalance");
    public static string Cashflow_ActivityMix => Get("Cashflow_ActivityMix");
    public static string Cashflow_DrillDown => Get("Cashflow_DrillDown");
    public static string Cashflow_RunningBalanceTrend => Get("Cashflow_RunningBalanceTrend");
    public static string Cashflow_Statement => Get("Cashflow_Statement");
    public static string Cashflow_ColLineItem => Get("Cashflow_ColLineItem");
    public static string Cashflow_ColCashIn => Get("Cashflow_ColCashIn");
    public static string Cashflow_ColCashOut => Get("Cashflow_ColCashOut");
    /// <summary>
    /// Cashflow_SectionNetFormat is the format key for this group and is returned raw like the
    /// others. Cashflow_ViewDetails and CashflowDetail_Title below are separate keys, so the link
    /// text and the detail screen title can differ.
    /// </summary>
    public static string Cashflow_SectionNetFormat => Get("Cashflow_SectionNetFormat");
    public static string Cashflow_ViewDetails => Get("Cashflow_ViewDetails");
    /// <summary>
    /// ARAging_ labels customer receivables. Its bucket and summary keys are separate from the
    /// matching APAging_ keys below, so the AR and AP screens can word the same idea differently.
    /// </summary>
    public static string ARAging_Title => Get("ARAging_Title");
    public static string ARAging_Subtitle => Get("ARAging_Subtitle");
    public static string ARAging_Customer => Get("ARAging_Customer");
    public static string ARAging_BucketBalance => Get("ARAging_BucketBalance");
    public static string ARAging_BucketSummary => Get("ARAging_BucketSummary");
    public static string ARAging_ColBucket => Get("ARAging_ColBucket");
    public static string ARAging_ColInvoices => Get("ARAging_ColInvoices");
    public static string ARAging_ColTotal => Get("ARAging_ColTotal");
    public static string ARAging_ByCustomer => Get("ARAging_ByCustomer");
    /// <summary>
    /// The four bucket column headers name their ranges only in the key and resource text. This
    /// code holds no bucket limits, so the labels stay as written whatever bucketing rule fills the
    /// columns.
    /// </summary>
    public static string ARAging_ColCurrent0To30 => Get("ARAging_ColCurrent0To30");
    public static string ARAging_Col31To60 => Get("ARAging_Col31To60");
    public static string ARAging_Col61To90 => Get("ARAging_Col61To90");
    public static string ARAging_Col90Plus => Get("ARAging_Col90Plus");
    public static string ARAging_ColLastPayment => Get("ARAging_ColLastPayment");
    public static string ARAging_ColDrillDown => Get("ARAging_ColDrillDown");
    /// <summary>
    /// APAging_ mirrors parts of ARAging_ with its own keys, such as BucketBalance and
    /// BucketSummary. It adds summary captions (TotalOutstanding through AverageDaysOutstanding)
    /// that carry no computed values.
    /// </summary>
    public static string APAging_Title => Get("APAging_Title");
    public static string APAging_Subtitle => Get("APAging_Subtitle");
    public static string APAging_TotalOutstanding => Get("APAging_TotalOutstanding");
    public static string APAging_TotalOverdue => Get("APAging_TotalOverdue");
    public static string APAging_LargestVendorBalance => Get("APAging_LargestVendorBalance");
    public static string APAging_BillsOver90Days => Get("APAging_BillsOver90Days");
    public static string APAging_AverageDaysOutstanding => Get("APAging_AverageDaysOutstanding");
    public static string APAging_BucketBalance => Get("APAging_BucketBalance");
    public static string APAging_BucketSummary => Get("APAging_BucketSummary");
    public static string APAging_ViewAllBills => Get("APAging_ViewAllBills");
    public static string APAging_ColBills => Get("APAging_ColBills");
    public static string APAging_ColTotalBalance => Get("APAging_ColTotalBalance");
    public static string APAging_Current => Get("APAging_Current");
    public static string APAging_ByVendor => Get("APAging_ByVendor");
    /// <summary>
    /// The detail-screen keys use their own prefixes (CashflowDetail_, ProfitLossDetail_,
    /// APAgingDetail_), so a detail title can differ from its parent report title even for the same
    /// report.
    /// </summary>
    public static string CashflowDetail_Title => Get("CashflowDetail_Title");
    public static string CashflowDetail_ColSection => Get("CashflowDetail_ColSection");
    public static string CashflowDetail_CategoryBreakdown => Get("CashflowDetail_CategoryBreakdown");
    public static string ProfitLossDetail_Title => Get("ProfitLossDetail_Title");
    public static string APAgingDetail_Title => Get("APAgingDetail_Title");
    public static string APAgingDetail_ColDueDate => Get("APAgingDetail_ColDueDate");
    public static string APAgingDetail_ColDays => Get("APAgingDetail_ColDays");
    public static string APAgingDetail_ColPaid => Get("APAgingDetail_ColPaid");
    public static string APAgingDetail_ColBalance => Get("APAgingDetail_ColBalance");
    public static string APAgingDetail_PaymentHistory => Get("APAgingDetail_PaymentHistory");
    public static string APAgingDetail_VendorHistory => Get("APAgingDetail_VendorHistory");
    /// <summary>
    /// SubmissionHistory_ supplies action and column captions for a submission list. ColAccepted
    /// and ColZip are header text only and hold no status or file path.
    /// </summary>
    public static string SubmissionHistory_ViewAck => Get("SubmissionHistory_ViewAck");
    public static string SubmissionHistory_OpenZipFolder => Get("SubmissionHistory_OpenZipFolder");
    public static string SubmissionHistory_ColTimestamp => Get("SubmissionHistory_ColTimestamp");
    public static string SubmissionHistory_ColReturn => Get("SubmissionHistory_ColReturn");
    public static string SubmissionHistory_ColYear => Get("SubmissionHistory_ColYear");
    public static string SubmissionHistory_ColTrackingId => Get("SubmissionHistory_ColTrackingId");
    public static string SubmissionHistory_ColAccepted => Get("SubmissionHistory_ColAccepted");
    public static string SubmissionHistory_ColZip => Get("SubmissionHistory_ColZip");
    /// <summary>
    /// CashflowTimeline_ includes three view-mode captions (DailyLine, WeeklyBar, MonthlyBar).
    /// Which mode is active is not tracked here; these getters only return the words.
    /// </summary>
    public static string CashflowTimeline_Title => Get("CashflowTimeline_Title");
    public static string CashflowTimeline_Subtitle => Get("CashflowTimeline_Subtitle");
    public static string CashflowTimeline_DailyLine => Get("CashflowTimeline_DailyLine");
    public static string CashflowTimeline_WeeklyBar => Get("CashflowTimeline_WeeklyBar");
    public static string CashflowTimeline_MonthlyBar => Get("CashflowTimeline_MonthlyBar");
    public static string CashflowTimeline_CashInVsOut => Get("CashflowTimeline_CashInVsOut");
    public static string CashflowTimeline_RunningCashBalance => Get("CashflowTimeline_RunningCashBalance");
    public static string CashflowTimeline_TimelineDetailDaily => Get("CashflowTimeline_TimelineDetailDaily");
    public static string CashflowTimeline_OpenFullDetail => Get("CashflowTimeline_OpenFullDetail");
    public static string CashflowTimeline_ColExpensesPaid => Get("CashflowTimeline_ColExpensesPaid");
    public static string CashflowTimeline_ColBillsPaid => Get("CashflowTimeline_ColBillsPaid");
    public static string CashflowTimeline_ColNetCash => Get("CashflowTimeline_ColNetCash");
    public static string CashflowTimeline_ColRunningBalance => Get("CashflowTimeline_ColRunningBalance");
    /// <summary>
    /// CollectionsAutomation_ is the last group and pairs AR reminder captions with AP
    /// payment-planning captions. RunArCadence and QueueApBatches are button labels only, so
    /// reading them triggers no run or queue.
    /// </summary>
    public static string CollectionsAutomation_Title => Get("CollectionsAutomation_Title");
    public static string CollectionsAutomation_Subtitle => Get("CollectionsAutomation_Subtitle");
    public static string CollectionsAutomation_TotalArOutstanding => Get("CollectionsAutomation_TotalArOutstanding");
    public static string CollectionsAutomation_TotalApOutstanding => Get("CollectionsAutomation_TotalApOutstanding");
    public static string CollectionsAutomation_PlannerFilters => Get("CollectionsAutomation_PlannerFilters");
    public static string CollectionsAutomation_OperatorRole => Get("CollectionsAutomation_OperatorRole");
    public static string CollectionsAutomation_StartDate => Get("CollectionsAutomation_StartDate");
    public static string CollectionsAutomation_EndDate => Get("CollectionsAutomation_EndDate");
    public static string CollectionsAutomation_AvailableCash => Get("CollectionsAutomation_AvailableCash");
    public static string CollectionsAutomation_RunArCadence => Get("CollectionsAutomation_RunArCadence");
    public static string CollectionsAutomation_QueueApBatches => Get("CollectionsAutomation_QueueApBatches");
    public static string CollectionsAutomation_ArReminderCadenceEscalation => Get("CollectionsAutomation_ArReminderCadenceEscalation");
    public static string CollectionsAutomation_ColCadence => Get("CollectionsAutomation_ColCadence");
    public static string CollectionsAutomation_ColEscalation => Get("CollectionsAutomation_ColEscalation");
    public static string CollectionsAutomation_ColDispute => Get("CollectionsAutomation_ColDispute");
    public static string CollectionsAutomation_ColSuggestedAction => Get("CollectionsAutomation_ColSuggestedAction");
    public static string CollectionsAutomation_ApCashPriorityPlanner => Get("CollectionsAutomation_ApCashPriorityPlanner");
    public static string CollectionsAutomation_ColRisk => Get("CollectionsAutomation_ColRisk");
    public static string CollectionsAutomation_ColPriority => Get("CollectionsAutomation_ColPriority");
    public static string CollectionsAutomation_ColRecommend => Get("CollectionsAutomation_ColRecommend");
    /// <summary>
    /// The heatmap column captions ColOverdue, ColDueSoon and ColOutstanding set no due-date
    /// thresholds. Whatever sorts bills into these columns defines the ranges.
    /// </summary>
    public static string CollectionsAutomation_ApDueDateRiskHeatmap => Get("CollectionsAutomation_ApDueDateRiskHeatmap");
    public static string CollectionsAutomation_ColOverdue => Get("CollectionsAutomation_ColOverdue");
    public static string CollectionsAutomation_ColDueSoon => Get("CollectionsAutomation_ColDueSoon");
    public static string CollectionsAutomation_ColOutstanding => Get("CollectionsAutomation_ColOutstanding");
    public static string CollectionsAutomation_VendorPaymentBatches => Get("CollectionsAutomation_VendorPaymentBatches");
    /// <summary>
    /// ExportDashboardCsv is only the button text and writes no file. ColBillCount and
    /// ColBatchAmount, which follow, are headers for the batch table.
    /// </summary>
    public static string CollectionsAutomation_ExportDashboardCsv => Get("CollectionsAutomation_ExportDashboardCsv");
    public static string CollectionsAutomation_ColBillCount => Get("CollectionsAutomation_ColBillCount");
    public static string CollectionsAutomation_ColBatchAmount => Get("CollectionsAutomation_ColBatchAmount");
}
