/*
 * Gives typed access to display strings. Each static property passes Get a key that matches its
 * own name character for character, and returns whatever Get yields. Every property is
 * expression-bodied, so the lookup runs again on each read: the class stores no value, and callers
 * always get Get's current answer. The properties fall into blocks by key prefix, one block per
 * screen or feature area. No property depends on another, so they can be read in any order.
 */
namespace zendeDex.Resources.Strings;

public static partial class AppResources
{
    /// <summary>
    /// The compiler never checks a key literal against its property name, so the two must be edited
    /// together. A property renamed without its key still fetches the old entry. A mistyped key
    /// compiles cleanly and only shows up when Get is asked for it.
    /// CollectionsAutomation_RunHistory and AccountingIntegrity_RunHistory are two separate keys,
    /// so they can carry different text even though their suffixes match.
    /// </summary>
    public static string CollectionsAutomation_ColDueBy => Get("CollectionsAutomation_ColDueBy");
    public static string CollectionsAutomation_RunHistory => Get("CollectionsAutomation_RunHistory");
    public static string CollectionsAutomation_ColRunAtUtc => Get("CollectionsAutomation_ColRunAtUtc");
    public static string CollectionsAutomation_ColRole => Get("CollectionsAutomation_ColRole");
    public static string CollectionsAutomation_ColItems => Get("CollectionsAutomation_ColItems");
    public static string CollectionsAutomation_ColTotalAmount => Get("CollectionsAutomation_ColTotalAmount");
    public static string CollectionsAutomation_ColNotes => Get("CollectionsAutomation_ColNotes");

    /// <summary>
    /// Each AuditTrail property reads only its own key, and the shared prefix does not link them.
    /// Renaming or removing one entry in the string source affects only the property whose literal
    /// names it. The other AuditTrail properties still resolve as before.
    /// </summary>
    public static string AuditTrail_Title => Get("AuditTrail_Title");
    public static string AuditTrail_Subtitle => Get("AuditTrail_Subtitle");
    public static string AuditTrail_TotalChanges => Get("AuditTrail_TotalChanges");
    public static string AuditTrail_HighRiskChanges => Get("AuditTrail_HighRiskChanges");
    public static string AuditTrail_TopUser => Get("AuditTrail_TopUser");
    public static string AuditTrail_TopModule => Get("AuditTrail_TopModule");
    public static string AuditTrail_UnusualFlags => Get("AuditTrail_UnusualFlags");
    public static string AuditTrail_ColUser => Get("AuditTrail_ColUser");
    public static string AuditTrail_ColRisk => Get("AuditTrail_ColRisk");
    public static string AuditTrail_ColDeviceIp => Get("AuditTrail_ColDeviceIp");
    public static string AuditTrail_LogTable => Get("AuditTrail_LogTable");

    /// <summary>
    /// These seven properties are single lookups with no fallback text in this class. What a reader
    /// sees when a key is absent depends entirely on Get.
    /// </summary>
    public static string FinancialAdvisor_Title => Get("FinancialAdvisor_Title");
    public static string FinancialAdvisor_Subtitle => Get("FinancialAdvisor_Subtitle");
    public static string FinancialAdvisor_Summary => Get("FinancialAdvisor_Summary");
    public static string FinancialAdvisor_Alerts => Get("FinancialAdvisor_Alerts");
    public static string FinancialAdvisor_Recommendations => Get("FinancialAdvisor_Recommendations");
    public static string FinancialAdvisor_Predictions => Get("FinancialAdvisor_Predictions");
    public static string FinancialAdvisor_StorePerformance => Get("FinancialAdvisor_StorePerformance");

    /// <summary>
    /// This is the largest block. AccountingIntegrity_Warnings and AccountingIntegrity_ColWarning
    /// are distinct keys, so changing one string leaves the other unchanged. Locked, LockedPeriods
    /// and LockedBy are also three separate lookups rather than one text reused.
    /// </summary>
    public static string AccountingIntegrity_Title => Get("AccountingIntegrity_Title");
    public static string AccountingIntegrity_Subtitle => Get("AccountingIntegrity_Subtitle");
    public static string AccountingIntegrity_LockedPeriods => Get("AccountingIntegrity_LockedPeriods");
    public static string AccountingIntegrity_CriticalIssues => Get("AccountingIntegrity_CriticalIssues");
    public static string AccountingIntegrity_Warnings => Get("AccountingIntegrity_Warnings");
    public static string AccountingIntegrity_LastRun => Get("AccountingIntegrity_LastRun");
    public static string AccountingIntegrity_PeriodLockManager => Get("AccountingIntegrity_PeriodLockManager");
    public static string AccountingIntegrity_Reason => Get("AccountingIntegrity_Reason");
    public static string AccountingIntegrity_LockedBy => Get("AccountingIntegrity_LockedBy");
    public static string AccountingIntegrity_AddLock => Get("AccountingIntegrity_AddLock");
    public static string AccountingIntegrity_Locked => Get("AccountingIntegrity_Locked");
    public static string AccountingIntegrity_By => Get("AccountingIntegrity_By");
    public static string AccountingIntegrity_Action => Get("AccountingIntegrity_Action");
    public static string AccountingIntegrity_Unlock => Get("AccountingIntegrity_Unlock");
    public static string AccountingIntegrity_ScanAutoRepair => Get("AccountingIntegrity_ScanAutoRepair");
    public static string AccountingIntegrity_ScanStart => Get("AccountingIntegrity_ScanStart");
    public static string AccountingIntegrity_ScanEnd => Get("AccountingIntegrity_ScanEnd");
    public static string AccountingIntegrity_RunIntegrityScan => Get("AccountingIntegrity_RunIntegrityScan");
    public static string AccountingIntegrity_RunReadinessGate => Get("AccountingIntegrity_RunReadinessGate");
    public static string AccountingIntegrity_ApplyAutoRepairs => Get("AccountingIntegrity_ApplyAutoRepairs");
    /// <summary>
    /// The properties whose names end in Format return the raw text from Get, and no formatting is
    /// applied in this class. Any placeholders in that text are filled at the call site. If a
    /// caller passes the text to string.Format, a placeholder index beyond the supplied arguments
    /// throws FormatException. So the stored text and the arguments each caller passes must agree
    /// on placeholder count.
    /// </summary>
    public static string AccountingIntegrity_GateStatusFormat => Get("AccountingIntegrity_GateStatusFormat");
    public static string AccountingIntegrity_ReadinessScoreFormat => Get("AccountingIntegrity_ReadinessScoreFormat");
    public static string AccountingIntegrity_BlockerFormat => Get("AccountingIntegrity_BlockerFormat");
    public static string AccountingIntegrity_NextFormat => Get("AccountingIntegrity_NextFormat");
    public static string AccountingIntegrity_ColSeverity => Get("AccountingIntegrity_ColSeverity");
    public static string AccountingIntegrity_ColCode => Get("AccountingIntegrity_ColCode");
    public static string AccountingIntegrity_ColModule => Get("AccountingIntegrity_ColModule");
    public static string AccountingIntegrity_ColMessage => Get("AccountingIntegrity_ColMessage");
    public static string AccountingIntegrity_ColEntity => Get("AccountingIntegrity_ColEntity");
    public static string AccountingIntegrity_RunHistory => Get("AccountingIntegrity_RunHistory");
    public static string AccountingIntegrity_ColCritical => Get("AccountingIntegrity_ColCritical");
    public static string AccountingIntegrity_ColWarning => Get("AccountingIntegrity_ColWarning");
    public static string AccountingIntegrity_ColInfo => Get("AccountingIntegrity_ColInfo");
    public static string AccountingIntegrity_ColFixed => Get("AccountingIntegrity_ColFixed");
    public static string AccountingIntegrity_ColTriggeredBy => Get("AccountingIntegrity_ColTriggeredBy");

    /// <summary>
    /// FormCommon_GenerateEFileXml is a different key from EFileGeneration_GenerateXml,
    /// EFileDashboard_RegenerateXml and EFileErrorPanel_RegenerateXml. Each can therefore hold its
    /// own wording, and editing the shared FormCommon entry does not change the other three.
    /// </summary>
    public static string FormCommon_OfficialFormPreview => Get("FormCommon_OfficialFormPreview");
    public static string FormCommon_GenerateEFileXml => Get("FormCommon_GenerateEFileXml");
    public static string FormCommon_GenerateTransmissionPackage => Get("FormCommon_GenerateTransmissionPackage");
    public static string FormCommon_SubmitTransmission => Get("FormCommon_SubmitTransmission");
    public static string FormCommon_CalibrateOverlay => Get("FormCommon_CalibrateOverlay");

    /// <summary>
    /// These properties only return label text; none of them computes or stores a wage, tax or
    /// employee figure. Form941_TotalWages and Nc3_TotalWages are separate keys, as are
    /// Form941_Quarter and EFileGeneration_Quarter. A wording change to one must be repeated on the
    /// other if both are meant to match.
    /// </summary>
    public static string Form941_Quarter => Get("Form941_Quarter");
    public static string Form941_InternalTitle => Get("Form941_InternalTitle");
    public static string Form941_Disclaimer => Get("Form941_Disclaimer");
    public static string Form941_QuarterYear => Get("Form941_QuarterYear");
    public static string Form941_NumberOfEmployees => Get("Form941_NumberOfEmployees");
    public static string Form941_Part5PayPeriodDate => Get("Form941_Part5PayPeriodDate");
    public static string Form941_TotalWages => Get("Form941_TotalWages");
    public static string Form941_TotalWagesBox1Note => Get("Form941_TotalWagesBox1Note");
    public static string Form941_Part2AccrualSectionTitle => Get("Form941_Part2AccrualSectionTitle");
    public static string Form941_AccrualColumnPeriod => Get("Form941_AccrualColumnPeriod");
    public static string Form941_AccrualColumnCombined => Get("Form941_AccrualColumnCombined");
    public static string Form941_AccrualColumnFederal => Get("Form941_AccrualColumnFederal");
    public static string Form941_AccrualColumn941Fica => Get("Form941_AccrualColumn941Fica");
    public static string Form941_FederalWithholding => Get("Form941_FederalWithholding");
    public static string Form941_SocialSecurityWages => Get("Form941_SocialSecurityWages");
    public static string Form941_SocialSecurityTax => Get("Form941_SocialSecurityTax");
    public static string Form941_MedicareWages => Get("Form941_MedicareWages");
    public static string Form941_MedicareTax => Get("Form941_MedicareTax");
    public static string Form941_Adjustments => Get("Form941_Adjustments");
    public static string Form941_TotalTaxLiabilityInternal => Get("Form941_TotalTaxLiabilityInternal");

    /// <summary>
    /// Names such as Form940_FutaTaxRate and Form940_CreditReduction identify label keys only. This
    /// class holds no rate or amount, and returns just the string Get finds for each key.
    /// </summary>
    public static string Form940_InternalTitle => Get("Form940_InternalTitle");
    public static string Form940_Disclaimer => Get("Form940_Disclaimer");
    public static string Form940_TotalFutaWages => Get("Form940_TotalFutaWages");
    public static string Form940_FutaTaxRate => Get("Form940_FutaTaxRate");
    public static string Form940_FutaTax => Get("Form940_FutaTax");
    public static string Form940_CreditReduction => Get("Form940_CreditReduction");
    public static string Form940_TotalDueInternal => Get("Form940_TotalDueInternal");

    /// <summary>
    /// Nc5_PeriodMonthly and Nc5_PeriodQuarterly are two independent lookups, and each read fetches
    /// its text afresh. Nc5_TotalNcWithholding and Nc3_TotalNcWithholding share a suffix but are
    /// distinct keys, so text for one form can differ from the other.
    /// </summary>
    public static string Nc5_PeriodType => Get("Nc5_PeriodType");
    public static string Nc5_PeriodMonthly => Get("Nc5_PeriodMonthly");
    public static string Nc5_PeriodQuarterly => Get("Nc5_PeriodQuarterly");
    public static string Nc5_EmptyState => Get("Nc5_EmptyState");
    public static string Nc5_ReportActions => Get("Nc5_ReportActions");
    public static string Nc5_FilingActions => Get("Nc5_FilingActions");
    public static string Nc5_Month => Get("Nc5_Month");
    public static string Nc5_InternalTitle => Get("Nc5_InternalTitle");
    public static string Nc5_Disclaimer => Get("Nc5_Disclaimer");
    public static string Nc5_TotalNcWithholding => Get("Nc5_TotalNcWithholding");

    /// <summary>
    /// The Nc3 block mirrors parts of the Nc5 and Form941 blocks by suffix (InternalTitle,
    /// Disclaimer, TotalWages). Every one of these is its own key, not a reference to the matching
    /// entry under another prefix.
    /// </summary>
    public static string Nc3_InternalTitle => Get("Nc3_InternalTitle");
    public static string Nc3_Disclaimer => Get("Nc3_Disclaimer");
    public static string Nc3_TotalNcWithholding => Get("Nc3_TotalNcWithholding");
    public static string Nc3_TotalWages => Get("Nc3_TotalWages");
    public static string Nc3_EmployeesWithPay => Get("Nc3_EmployeesWithPay");

    /// <summary>
    /// There is one title key per form, distinguished by suffix. This class has no mapping from a
    /// form type to its title, so code choosing a title has to name the specific property.
    /// </summary>
    public static string FormPreview_Title941 => Get("FormPreview_Title941");
    public static string FormPreview_Title940 => Get("FormPreview_Title940");
    public static string FormPreview_TitleNc5 => Get("FormPreview_TitleNc5");
    public static string FormPreview_TitleNc3 => Get("FormPreview_TitleNc3");
    public static string FormPreview_OfficialSourceTab => Get("FormPreview_OfficialSourceTab");
    public static string FormPreview_FilledOverlayTab => Get("FormPreview_FilledOverlayTab");
    public static string FormPreview_PrintOfficialPdf => Get("FormPreview_PrintOfficialPdf");

    /// <summary>
    /// Both XmlPreview properties are plain single-key lookups with nothing shared between them.
    /// </summary>
    public static string XmlPreview_Title => Get("XmlPreview_Title");
    public static string XmlPreview_SaveXml => Get("XmlPreview_SaveXml");

    /// <summary>
    /// TransmissionPreview_ZipFormat ends in Format like the AccountingIntegrity and EmployeeList
    /// format keys, so the same agreement between placeholders and caller arguments applies to it.
    /// TransmissionPreview_EnvelopeXml is separate from EFileDashboard_ViewEnvelope and
    /// EFileOutbox_ViewEnvelopeDetails.
    /// </summary>
    public static string TransmissionPreview_Title => Get("TransmissionPreview_Title");
    public static string TransmissionPreview_EnvelopeXml => Get("TransmissionPreview_EnvelopeXml");
    public static string TransmissionPreview_PayloadXml => Get("TransmissionPreview_PayloadXml");
    public static string TransmissionPreview_Metadata => Get("TransmissionPreview_Metadata");
    public static string TransmissionPreview_ZipFormat => Get("TransmissionPreview_ZipFormat");

    /// <summary>
    /// SubmissionWindow_SaveAck and SubmissionWindow_SaveZip are separate keys, so the two save
    /// actions can be labelled differently without affecting each other.
    /// </summary>
    public static string SubmissionWindow_Title => Get("SubmissionWindow_Title");
    public static string SubmissionWindow_ZipFile => Get("SubmissionWindow_ZipFile");
    public static string SubmissionWindow_Browse => Get("SubmissionWindow_Browse");
    public static string SubmissionWindow_Target => Get("SubmissionWindow_Target");
    public static string SubmissionWindow_Submit => Get("SubmissionWindow_Submit");
    public static string SubmissionWindow_SaveAck => Get("SubmissionWindow_SaveAck");
    public static string SubmissionWindow_SaveZip => Get("SubmissionWindow_SaveZip");

    /// <summary>
    /// The five PayType properties are not tied to any enum or list in this class. Adding a pay
    /// type therefore means adding both a property here and an entry for its key in whatever source
    /// Get reads. AddEmployee_Ssn and AddEmployee_SsnTooltip are likewise separate entries.
    /// </summary>
    public static string AddEmployee_FullNameRequired => Get("AddEmployee_FullNameRequired");
    public static string AddEmployee_Ssn => Get("AddEmployee_Ssn");
    public static string AddEmployee_SsnTooltip => Get("AddEmployee_SsnTooltip");
    public static string AddEmployee_AddressStreet => Get("AddEmployee_AddressStreet");
    public static string AddEmployee_City => Get("AddEmployee_City");
    public static string AddEmployee_State => Get("AddEmployee_State");
    public static string AddEmployee_Zip => Get("AddEmployee_Zip");
    public static string AddEmployee_Phone => Get("AddEmployee_Phone");
    public static string AddEmployee_Email => Get("AddEmployee_Email");
    public static string AddEmployee_PayType => Get("AddEmployee_PayType");
    public static string AddEmployee_PayTypeHourly => Get("AddEmployee_PayTypeHourly");
    public static string AddEmployee_PayTypeSalary => Get("AddEmployee_PayTypeSalary");
    public static string AddEmployee_PayTypeCommission => Get("AddEmployee_PayTypeCommission");
    public static string AddEmployee_PayTypeHybrid => Get("AddEmployee_PayTypeHybrid");
    public static string AddEmployee_PayTypePieceWork => Get("AddEmployee_PayTypePieceWork");
    public static string AddEmployee_HourlyRate => Get("AddEmployee_HourlyRate");
    public static string AddEmployee_SalaryPerPayPeriod => Get("AddEmployee_SalaryPerPayPeriod");
    public static string AddEmployee_PayFrequency => Get("AddEmployee_PayFrequency");
    public static string AddEmployee_FederalWithholdingPercent => Get("AddEmployee_FederalWithholdingPercent");
    public static string AddEmployee_ReadinessCheck => Get("AddEmployee_ReadinessCheck");

    /// <summary>
    /// Six properties here end in Format: StoreFormat, FrequencyFormat, LastPaycheckFormat,
    /// LastNetFormat, YtdGrossFormat and YtdNetFormat. Each returns unformatted text, so the values
    /// that go into it come from the caller. EmployeeList_EmptyState and Nc5_EmptyState are
    /// distinct keys.
    /// </summary>
    public static string EmployeeList_Title => Get("EmployeeList_Title");
    public static string EmployeeList_Subtitle => Get("EmployeeList_Subtitle");
    public static string EmployeeList_Search => Get("EmployeeList_Search");
    public static string EmployeeList_SearchTooltip => Get("EmployeeList_SearchTooltip");
    public static string EmployeeList_SelectedFormat => Get("EmployeeList_SelectedFormat");
    public static string EmployeeList_AddEmployee => Get("EmployeeList_AddEmployee");
    public static string EmployeeList_RunPayroll => Get("EmployeeList_RunPayroll");
    public static string EmployeeList_PayrollCalendar => Get("EmployeeList_PayrollCalendar");
    public static string EmployeeList_ViewPaychecks => Get("EmployeeList_ViewPaychecks");
    public static string EmployeeList_MoreActions => Get("EmployeeList_MoreActions");
    public static string EmployeeList_OpenEmployeeCard => Get("EmployeeList_OpenEmployeeCard");
    public static string EmployeeList_SchedulePayroll => Get("EmployeeList_SchedulePayroll");
    public static string EmployeeList_RunSelectedPayroll => Get("EmployeeList_RunSelectedPayroll");
    public static string EmployeeList_DeleteEmployee => Get("EmployeeList_DeleteEmployee");
    public static string EmployeeList_Select => Get("EmployeeList_Select");
    public static string EmployeeList_StoreFormat => Get("EmployeeList_StoreFormat");
    public static string EmployeeList_FrequencyFormat => Get("EmployeeList_FrequencyFormat");
    public static string EmployeeList_LastPaycheckFormat => Get("EmployeeList_LastPaycheckFormat");
    public static string EmployeeList_LastNetFormat => Get("EmployeeList_LastNetFormat");
    public static string EmployeeList_YtdGrossFormat => Get("EmployeeList_YtdGrossFormat");
    public static string EmployeeList_YtdNetFormat => Get("EmployeeList_YtdNetFormat");
    public static string EmployeeList_EmptyState => Get("EmployeeList_EmptyState");

    /// <summary>
    /// EFileDashboard_RegenerateXml and EFileDashboard_ResubmitCorrectedReturn have counterparts
    /// under the EFileErrorPanel prefix. Those counterparts are independent keys, so a wording
    /// change made in one place is not carried to the other.
    /// </summary>
    public static string EFileDashboard_Title => Get("EFileDashboard_Title");
    public static string EFileDashboard_ColFormType => Get("EFileDashboard_ColFormType");
    public static string EFileDashboard_ColEmployer => Get("EFileDashboard_ColEmployer");
    public static string EFileDashboard_ColJurisdiction => Get("EFileDashboard_ColJurisdiction");
    public static string EFileDashboard_ColSubmittedUtc => Get("EFileDashboard_ColSubmittedUtc");
    public static string EFileDashboard_ColAcknowledgedUtc => Get("EFileDashboard_ColAcknowledgedUtc");
    public static string EFileDashboard_PollAck => Get("EFileDashboard_PollAck");
    public static string EFileDashboard_ViewEnvelope => Get("EFileDashboard_ViewEnvelope");
    public static string EFileDashboard_ViewPayloadXml => Get("EFileDashboard_ViewPayloadXml");
    public static string EFileDashboard_ViewAcknowledgment => Get("EFileDashboard_ViewAcknowledgment");
    public static string EFileDashboard_ViewAnalytics => Get("EFileDashboard_ViewAnalytics");
    public static string EFileDashboard_ErrorPanel => Get("EFileDashboard_ErrorPanel");
    public static string EFileDashboard_RegenerateXml => Get("EFileDashboard_RegenerateXml");
    public static string EFileDashboard_ResubmitCorrectedReturn => Get("EFileDashboard_ResubmitCorrectedReturn");
    public static string EFileDashboard_RetrySubmission => Get("EFileDashboard_RetrySubmission");

    /// <summary>
    /// EFileAnalytics_SuccessRatePercent returns label text only; no percentage is computed in this
    /// class. The From and To keys are plain lookups and do not carry or check any date range.
    /// </summary>
    public static string EFileAnalytics_Title => Get("EFileAnalytics_Title");
    public static string EFileAnalytics_From => Get("EFileAnalytics_From");
    public static string EFileAnalytics_To => Get("EFileAnalytics_To");
    public static string EFileAnalytics_Company => Get("EFileAnalytics_Company");
    public static string EFileAnalytics_FormType => Get("EFileAnalytics_FormType");
    public static string EFileAnalytics_Jurisdiction => Get("EFileAnalytics_Jurisdiction");
    public static string EFileAnalytics_GroupBy => Get("EFileAnalytics_GroupBy");
    public static string EFileAnalytics_TotalSubmissions => Get("EFileAnalytics_TotalSubmissions");
    public static string EFileAnalytics_Accepted => Get("EFileAnalytics_Accepted");
    public static string EFileAnalytics_Rejected => Get("EFileAnalytics_Rejected");
    public static string EFileAnalytics_SuccessRatePercent => Get("EFileAnalytics_SuccessRatePercent");
    public static string EFileAnalytics_SubmissionsByFormType => Get("EFileAnalytics_SubmissionsByFormType");
    public static string EFileAnalytics_StatusBreakdown => Get("EFileAnalytics_StatusBreakdown");
    public static string EFileAnalytics_SubmissionsOverTime => Get("EFileAnalytics_SubmissionsOverTime");
    public static string EFileAnalytics_FilteredSubmissions => Get("EFileAnalytics_FilteredSubmissions");
    public static string EFileAnalytics_TopErrorCodes => Get("EFileAnalytics_TopErrorCodes");
    public static string EFileAnalytics_ColEmployer => Get("EFileAnalytics_ColEmployer");
    public static string EFileAnalytics_ErrorSummary => Get("EFileAnalytics_ErrorSummary");
    public static string EFileAnalytics_ColCode => Get("EFileAnalytics_ColCode");
    public static string EFileAnalytics_ColCount => Get("EFileAnalytics_ColCount");
    public static string EFileAnalytics_OpenSubmissionDetail => Get("EFileAnalytics_OpenSubmissionDetail");

    /// <summary>
    /// BankReconciliationDetail_Amount and BankReconciliationDetail_Confidence return label
    /// strings, not values. Any amount or confidence shown beside them has to come from the caller.
    /// </summary>
    public static string BankReconciliationDetail_Title => Get("BankReconciliationDetail_Title");
    public static string BankReconciliationDetail_MatchedTransactions => Get("BankReconciliationDetail_MatchedTransactions");
    public static string BankReconciliationDetail_Amount => Get("BankReconciliationDetail_Amount");
    public static string BankReconciliationDetail_Confidence => Get("BankReconciliationDetail_Confidence");
    public static string BankReconciliationDetail_UnmatchedBank => Get("BankReconciliationDetail_UnmatchedBank");
    public static string BankReconciliationDetail_UnmatchedLedger => Get("BankReconciliationDetail_UnmatchedLedger");
    public static string BankReconciliationDetail_Source => Get("BankReconciliationDetail_Source");

    /// <summary>
    /// The ReconciliationHistory column keys are independent of the BankReconciliationDetail keys
    /// above. Shared wording between the two screens has to be kept in step entry by entry.
    /// </summary>
    public static string ReconciliationHistory_Title => Get("ReconciliationHistory_Title");
    public static string ReconciliationHistory_ColStatement => Get("ReconciliationHistory_ColStatement");
    public static string ReconciliationHistory_ColAccount => Get("ReconciliationHistory_ColAccount");
    public static string ReconciliationHistory_ColStart => Get("ReconciliationHistory_ColStart");
    public static string ReconciliationHistory_ColEnd => Get("ReconciliationHistory_ColEnd");
    public static string ReconciliationHistory_ColDifference => Get("ReconciliationHistory_ColDifference");
    public static string ReconciliationHistory_ColFinalized => Get("ReconciliationHistory_ColFinalized");
    public static string ReconciliationHistory_ColCreated => Get("ReconciliationHistory_ColCreated");
    public static string ReconciliationHistory_OpenSelected => Get("ReconciliationHistory_OpenSelected");
    public static string ReconciliationHistory_ExportSelected => Get("ReconciliationHistory_ExportSelected");

    /// <summary>
    /// EFileGeneration_SchemaValidationErrors and EFileGeneration_ValidationStatus are label
    /// lookups only. This class performs no schema validation and reports no result of its own.
    /// </summary>
    public static string EFileGeneration_Title => Get("EFileGeneration_Title");
    public static string EFileGeneration_Subtitle => Get("EFileGeneration_Subtitle");
    public static string EFileGeneration_FormType => Get("EFileGeneration_FormType");
    public static string EFileGeneration_Quarter => Get("EFileGeneration_Quarter");
    public static string EFileGeneration_GenerateXml => Get("EFileGeneration_GenerateXml");
    public static string EFileGeneration_OpenXml => Get("EFileGeneration_OpenXml");
    public static string EFileGeneration_CreateTransmissionPackage => Get("EFileGeneration_CreateTransmissionPackage");
    public static string EFileGeneration_OutputFilePath => Get("EFileGeneration_OutputFilePath");
    public static string EFileGeneration_ValidationStatus => Get("EFileGeneration_ValidationStatus");
    public static string EFileGeneration_SchemaValidationErrors => Get("EFileGeneration_SchemaValidationErrors");

    /// <summary>
    /// The EFileOutbox column keys repeat suffixes used by EFileDashboard (ColFormType,
    /// ColEmployer, ColJurisdiction) but stay separate entries. The same applies to
    /// EFileAnalytics_ColEmployer.
    /// </summary>
    public static string EFileOutbox_Title => Get("EFileOutbox_Title");
    public static string EFileOutbox_ColCreated => Get("EFileOutbox_ColCreated");
    public static string EFileOutbox_ColFormType => Get("EFileOutbox_ColFormType");
    public static string EFileOutbox_ColEmployer => Get("EFileOutbox_ColEmployer");
    public static string EFileOutbox_ColJurisdiction => Get("EFileOutbox_ColJurisdiction");
    public static string EFileOutbox_SubmitSelected => Get("EFileOutbox_SubmitSelected");
    public static string EFileOutbox_OpenPackageLocation => Get("EFileOutbox_OpenPackageLocation");
    public static string EFileOutbox_ViewEnvelopeDetails => Get("EFileOutbox_ViewEnvelopeDetails");
    public static string EFileOutbox_OpenEFileDashboard => Get("EFileOutbox_OpenEFileDashboard");

    /// <summary>
    /// EFileErrorPanel_ColCode and EFileErrorPanel_ColMessage are distinct from the same-suffix
    /// keys under EFileAnalytics and AccountingIntegrity. Each panel's column text therefore
    /// resolves on its own.
    /// </summary>
    public static string EFileErrorPanel_Title => Get("EFileErrorPanel_Title");
    public static string EFileErrorPanel_ColCode => Get("EFileErrorPanel_ColCode");
    public static string EFileErrorPanel_ColMessage => Get("EFileErrorPanel_ColMessage");
    public static string EFileErrorPanel_ColField => Get("EFileErrorPanel_ColField");
    public static string EFileErrorPanel_ColSuggestion => Get("EFileErrorPanel_ColSuggestion");
    public static string EFileErrorPanel_GoToCorrectionScreen => Get("EFileErrorPanel_GoToCorrectionScreen");
    public static string EFileErrorPanel_RegenerateXml => Get("EFileErrorPanel_RegenerateXml");
    public static string EFileErrorPanel_ResubmitCorrectedReturn => Get("EFileErrorPanel_ResubmitCorrectedReturn");

    /// <summary>
    /// The endpoint properties return display text by key; this class holds no URL or environment
    /// setting. Test and production texts for each of the three services are separate keys, so each
    /// can be set independently.
    /// </summary>
    public static string CredentialManager_Title => Get("CredentialManager_Title");
    public static string CredentialManager_Environment => Get("CredentialManager_Environment");
    public static string CredentialManager_SaveEnvironment => Get("CredentialManager_SaveEnvironment");
    public static string CredentialManager_IrsTestEndpoint => Get("CredentialManager_IrsTestEndpoint");
    public static string CredentialManager_IrsProductionEndpoint => Get("CredentialManager_IrsProductionEndpoint");
    public static string CredentialManager_SsaTestEndpoint => Get("CredentialManager_SsaTestEndpoint");
    public static string CredentialManager_SsaProductionEndpoint => Get("CredentialManager_SsaProductionEndpoint");
    public static string CredentialManager_NcTestEndpoint => Get("CredentialManager_NcTestEndpoint");
    public static string CredentialManager_NcProductionEndpoint => Get("CredentialManager_NcProductionEndpoint");
}
