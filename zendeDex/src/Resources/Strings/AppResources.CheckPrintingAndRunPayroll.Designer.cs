namespace zendeDex.Resources.Strings;

public static partial class AppResources
{
	public static string RunPayroll_ColGarnish => Get("RunPayroll_ColGarnish");

	public static string RunPayroll_ColFederalTax => Get("RunPayroll_ColFederalTax");

	public static string RunPayroll_ColFederalComputed => Get("RunPayroll_ColFederalComputed");

	public static string RunPayroll_ColFederalCarrySlice => Get("RunPayroll_ColFederalCarrySlice");

	public static string RunPayroll_FederalCarryforwardOutstandingFormat => Get("RunPayroll_FederalCarryforwardOutstandingFormat");

	public static string RunPayroll_FederalCarryforwardDetailFormat => Get("RunPayroll_FederalCarryforwardDetailFormat");

	public static string RunPayroll_ColStateTax => Get("RunPayroll_ColStateTax");

	public static string RunPayroll_ColLocalTax => Get("RunPayroll_ColLocalTax");

	public static string RunPayroll_ColSocialSecurityTax => Get("RunPayroll_ColSocialSecurityTax");

	public static string RunPayroll_ColMedicare => Get("RunPayroll_ColMedicare");

	public static string RunPayroll_ColTaxSplit => Get("RunPayroll_ColTaxSplit");

	public static string RunPayroll_ColDisposable => Get("RunPayroll_ColDisposable");

	public static string RunPayroll_ColGrossDeltaPercent => Get("RunPayroll_ColGrossDeltaPercent");

	public static string RunPayroll_ColNetDeltaPercent => Get("RunPayroll_ColNetDeltaPercent");

	public static string RunPayroll_ColHoursDeltaPercent => Get("RunPayroll_ColHoursDeltaPercent");

	public static string RunPayroll_ColDirectDeposit => Get("RunPayroll_ColDirectDeposit");

	public static string RunPayroll_NoActiveEmployees => Get("RunPayroll_NoActiveEmployees");

	public static string RunPayroll_LoadingEmployees => Get("RunPayroll_LoadingEmployees");

	public static string RunPayroll_EmployeesLoadFailed => Get("RunPayroll_EmployeesLoadFailed");

	public static string RunPayroll_EmployeesReadyFormat => Get("RunPayroll_EmployeesReadyFormat");

	public static string RunPayroll_ReloadEmployees => Get("RunPayroll_ReloadEmployees");

	public static string RunPayroll_W4Method2020OrLater => Get("RunPayroll_W4Method2020OrLater");

	public static string RunPayroll_W4Method2019OrEarlier => Get("RunPayroll_W4Method2019OrEarlier");

	public static string RunPayroll_NoEmployeeSelected => Get("RunPayroll_NoEmployeeSelected");

	public static string RunPayroll_PayrollInputs => Get("RunPayroll_PayrollInputs");

	public static string RunPayroll_RegularHours => Get("RunPayroll_RegularHours");

	public static string RunPayroll_OvertimeHours => Get("RunPayroll_OvertimeHours");

	public static string RunPayroll_PtoHours => Get("RunPayroll_PtoHours");

	public static string RunPayroll_SickHours => Get("RunPayroll_SickHours");

	public static string RunPayroll_HolidayHours => Get("RunPayroll_HolidayHours");

	public static string RunPayroll_PieceWork => Get("RunPayroll_PieceWork");

	public static string RunPayroll_Bonus => Get("RunPayroll_Bonus");

	public static string RunPayroll_Commission => Get("RunPayroll_Commission");

	public static string RunPayroll_TipCash => Get("RunPayroll_TipCash");

	public static string RunPayroll_TipCheck => Get("RunPayroll_TipCheck");

	public static string RunPayroll_TipsTotal => Get("RunPayroll_TipsTotal");

	public static string RunPayroll_AdditionalDeductions => Get("RunPayroll_AdditionalDeductions");

	public static string RunPayroll_LivePayrollSummary => Get("RunPayroll_LivePayrollSummary");

	public static string RunPayroll_ViewChange => Get("RunPayroll_ViewChange");

	public static string RunPayroll_ViewChangeThisEmployee => Get("RunPayroll_ViewChangeThisEmployee");

	public static string RunPayroll_ViewChangeAllEmployees => Get("RunPayroll_ViewChangeAllEmployees");

	public static string RunPayroll_ComparedToLastPayroll => Get("RunPayroll_ComparedToLastPayroll");

	public static string RunPayroll_DeltaAnomalyLegendFormat => Get("RunPayroll_DeltaAnomalyLegendFormat");

	public static string RunPayroll_QuarterlyChangeTitle => Get("RunPayroll_QuarterlyChangeTitle");

	public static string RunPayroll_QuarterlyChangeWindowTitleThisEmployee => Get("RunPayroll_QuarterlyChangeWindowTitleThisEmployee");

	public static string RunPayroll_QuarterlyChangeWindowTitleAllEmployees => Get("RunPayroll_QuarterlyChangeWindowTitleAllEmployees");

	public static string RunPayroll_QuarterlyChangeClose => Get("RunPayroll_QuarterlyChangeClose");

	public static string RunPayroll_QuarterlyChangeTooltipFormat => Get("RunPayroll_QuarterlyChangeTooltipFormat");

	public static string RunPayroll_TopChangesTitle => Get("RunPayroll_TopChangesTitle");

	public static string RunPayroll_TopChangesHint => Get("RunPayroll_TopChangesHint");

	public static string RunPayroll_TopChangesNoData => Get("RunPayroll_TopChangesNoData");

	public static string RunPayroll_TopChangeIncreaseLabel => Get("RunPayroll_TopChangeIncreaseLabel");

	public static string RunPayroll_TopChangeDecreaseLabel => Get("RunPayroll_TopChangeDecreaseLabel");

	public static string RunPayroll_JumpToEmployee => Get("RunPayroll_JumpToEmployee");

	public static string RunPayroll_QuarterlyMetricLabel => Get("RunPayroll_QuarterlyMetricLabel");

	public static string RunPayroll_QuarterlyMetricGross => Get("RunPayroll_QuarterlyMetricGross");

	public static string RunPayroll_QuarterlyMetricNet => Get("RunPayroll_QuarterlyMetricNet");

	public static string RunPayroll_QuarterlyMetricHours => Get("RunPayroll_QuarterlyMetricHours");

	public static string RunPayroll_QuarterlyChangeNoData => Get("RunPayroll_QuarterlyChangeNoData");

	public static string RunPayroll_QuarterlyChangeSummaryFormat => Get("RunPayroll_QuarterlyChangeSummaryFormat");

	public static string RunPayroll_QuarterlyChangeNoEmployee => Get("RunPayroll_QuarterlyChangeNoEmployee");

	public static string RunPayroll_QuarterlyChangeFirstPeriod => Get("RunPayroll_QuarterlyChangeFirstPeriod");

	public static string RunPayroll_QuarterlyChangeDraftLabelFormat => Get("RunPayroll_QuarterlyChangeDraftLabelFormat");

	public static string RunPayroll_GrossDeltaBadgeFormat => Get("RunPayroll_GrossDeltaBadgeFormat");

	public static string RunPayroll_NetDeltaBadgeFormat => Get("RunPayroll_NetDeltaBadgeFormat");

	public static string RunPayroll_HoursDeltaBadgeFormat => Get("RunPayroll_HoursDeltaBadgeFormat");

	public static string RunPayroll_ChangeBadgeNew => Get("RunPayroll_ChangeBadgeNew");

	public static string RunPayroll_DeferredTaxBalance => Get("RunPayroll_DeferredTaxBalance");

	public static string RunPayroll_EmployerTaxFormat => Get("RunPayroll_EmployerTaxFormat");

	public static string RunPayroll_EmployeeTaxFormat => Get("RunPayroll_EmployeeTaxFormat");

	public static string RunPayroll_GrossFormat => Get("RunPayroll_GrossFormat");

	public static string RunPayroll_TaxesFormat => Get("RunPayroll_TaxesFormat");

	public static string RunPayroll_NetFormat => Get("RunPayroll_NetFormat");

	public static string RunPayroll_FederalOutstandingFormat => Get("RunPayroll_FederalOutstandingFormat");

	public static string RunPayroll_StateOutstandingFormat => Get("RunPayroll_StateOutstandingFormat");

	public static string RunPayroll_CatchUpFederalFormat => Get("RunPayroll_CatchUpFederalFormat");

	public static string RunPayroll_CatchUpStateFormat => Get("RunPayroll_CatchUpStateFormat");

	public static string RunPayroll_DeferredFederalAddedFormat => Get("RunPayroll_DeferredFederalAddedFormat");

	public static string RunPayroll_DeferredStateAddedFormat => Get("RunPayroll_DeferredStateAddedFormat");

	public static string RunPayroll_TotalGrossFormat => Get("RunPayroll_TotalGrossFormat");

	public static string RunPayroll_TotalTaxesFormat => Get("RunPayroll_TotalTaxesFormat");

	public static string RunPayroll_TotalNetFormat => Get("RunPayroll_TotalNetFormat");

	public static string RunPayroll_DeferredFederalCurrentFormat => Get("RunPayroll_DeferredFederalCurrentFormat");

	public static string RunPayroll_DeferredStateCurrentFormat => Get("RunPayroll_DeferredStateCurrentFormat");

	public static string RunPayroll_DeferredFederalProjectedFormat => Get("RunPayroll_DeferredFederalProjectedFormat");

	public static string RunPayroll_DeferredStateProjectedFormat => Get("RunPayroll_DeferredStateProjectedFormat");

	public static string RunPayroll_StateWithholdingNoticeTitle => Get("RunPayroll_StateWithholdingNoticeTitle");

	public static string RunPayroll_StateDeferredCountFormat => Get("RunPayroll_StateDeferredCountFormat");

	public static string RunPayroll_StateFallbackCountFormat => Get("RunPayroll_StateFallbackCountFormat");

	public static string RunPayroll_DeferredSocialSecurityCurrentFormat => Get("RunPayroll_DeferredSocialSecurityCurrentFormat");

	public static string RunPayroll_DeferredMedicareCurrentFormat => Get("RunPayroll_DeferredMedicareCurrentFormat");

	public static string RunPayroll_DeferredSocialSecurityProjectedFormat => Get("RunPayroll_DeferredSocialSecurityProjectedFormat");

	public static string RunPayroll_DeferredMedicareProjectedFormat => Get("RunPayroll_DeferredMedicareProjectedFormat");

	public static string RunPayroll_SocialSecurityOutstandingFormat => Get("RunPayroll_SocialSecurityOutstandingFormat");

	public static string RunPayroll_MedicareOutstandingFormat => Get("RunPayroll_MedicareOutstandingFormat");

	public static string RunPayroll_CatchUpSocialSecurityFormat => Get("RunPayroll_CatchUpSocialSecurityFormat");

	public static string RunPayroll_CatchUpMedicareFormat => Get("RunPayroll_CatchUpMedicareFormat");

	public static string CheckPrinting_Title => Get("CheckPrinting_Title");

	public static string CheckPrinting_Template => Get("CheckPrinting_Template");

	public static string CheckPrinting_ThreeUpPreprintLayout => Get("CheckPrinting_ThreeUpPreprintLayout");

	public static string CheckPrinting_ThreeUpPreprintLayout_ToolTip => Get("CheckPrinting_ThreeUpPreprintLayout_ToolTip");

	public static string CheckPrinting_Printer => Get("CheckPrinting_Printer");

	public static string CheckPrinting_Paper => Get("CheckPrinting_Paper");

	public static string CheckPrinting_StartNumber => Get("CheckPrinting_StartNumber");

	public static string CheckPrinting_StartNumberToolTip => Get("CheckPrinting_StartNumberToolTip");

	public static string CheckPrinting_ApplyStartNumbers => Get("CheckPrinting_ApplyStartNumbers");

	public static string CheckPrinting_AppliedStartNumbersFormat => Get("CheckPrinting_AppliedStartNumbersFormat");

	public static string CheckPrinting_ManualNumber => Get("CheckPrinting_ManualNumber");

	public static string CheckPrinting_ManualNumberToolTip => Get("CheckPrinting_ManualNumberToolTip");

	public static string CheckPrinting_AppliedManualNumberFormat => Get("CheckPrinting_AppliedManualNumberFormat");

	public static string CheckPrinting_ApplyToSelected => Get("CheckPrinting_ApplyToSelected");

	public static string CheckPrinting_SelectAllChecks => Get("CheckPrinting_SelectAllChecks");

	public static string CheckPrinting_SelectAllPaystubs => Get("CheckPrinting_SelectAllPaystubs");

	public static string CheckPrinting_SelectAllPrintTargets => Get("CheckPrinting_SelectAllPrintTargets");

	public static string CheckPrinting_SelectAllPrintTargetsToolTip => Get("CheckPrinting_SelectAllPrintTargetsToolTip");

	public static string CheckPrinting_SelectAllPrintTargetsDone => Get("CheckPrinting_SelectAllPrintTargetsDone");

	public static string CheckPrinting_ApplyGridSelection => Get("CheckPrinting_ApplyGridSelection");

	public static string CheckPrinting_ApplyGridSelectionToolTip => Get("CheckPrinting_ApplyGridSelectionToolTip");

	public static string CheckPrinting_ApplySelectionNone => Get("CheckPrinting_ApplySelectionNone");

	public static string CheckPrinting_ApplySelectionDoneFormat => Get("CheckPrinting_ApplySelectionDoneFormat");

	public static string CheckPrinting_Clear => Get("CheckPrinting_Clear");

	public static string CheckPrinting_ColPrintCheck => Get("CheckPrinting_ColPrintCheck");

	public static string CheckPrinting_ColPrintStub => Get("CheckPrinting_ColPrintStub");

	public static string CheckPrinting_ColCheckNumber => Get("CheckPrinting_ColCheckNumber");

	public static string CheckPrinting_ColEmployee => Get("CheckPrinting_ColEmployee");

	public static string CheckPrinting_ColDirectDeposit => Get("CheckPrinting_ColDirectDeposit");

	public static string CheckPrinting_ColVoid => Get("CheckPrinting_ColVoid");

	public static string CheckPrinting_StubCustomization => Get("CheckPrinting_StubCustomization");

	public static string CheckPrinting_Hours => Get("CheckPrinting_Hours");

	public static string CheckPrinting_Rate => Get("CheckPrinting_Rate");

	public static string CheckPrinting_PayStubProfile => Get("CheckPrinting_PayStubProfile");

	public static string CheckPrinting_PayStubProfileEmployeeCopy => Get("CheckPrinting_PayStubProfileEmployeeCopy");

	public static string CheckPrinting_PayStubProfileAccountingCopy => Get("CheckPrinting_PayStubProfileAccountingCopy");

	public static string CheckPrinting_LockPayStubProfileAcrossRuns => Get("CheckPrinting_LockPayStubProfileAcrossRuns");

	public static string CheckPrinting_SetAsDefaultProfile => Get("CheckPrinting_SetAsDefaultProfile");

	public static string CheckPrinting_ProfileDefaultSaved => Get("CheckPrinting_ProfileDefaultSaved");

	public static string CheckPrinting_ProfileDefaultLockedSaved => Get("CheckPrinting_ProfileDefaultLockedSaved");

	public static string CheckPrinting_ProfileLockedBadge => Get("CheckPrinting_ProfileLockedBadge");

	public static string CheckPrinting_PayStubLayout => Get("CheckPrinting_PayStubLayout");

	public static string CheckPrinting_PayStubLayoutSingle => Get("CheckPrinting_PayStubLayoutSingle");

	public static string CheckPrinting_PayStubLayoutThreePerPage => Get("CheckPrinting_PayStubLayoutThreePerPage");

	public static string CheckPrinting_EmployerDetails => Get("CheckPrinting_EmployerDetails");

	public static string CheckPrinting_WithholdingBreakdown => Get("CheckPrinting_WithholdingBreakdown");

	public static string CheckPrinting_EmployerTaxEstimates => Get("CheckPrinting_EmployerTaxEstimates");

	public static string CheckPrinting_ShowPoweredByLabel => Get("CheckPrinting_ShowPoweredByLabel");

	public static string CheckPrinting_ShowCheckNumber => Get("CheckPrinting_ShowCheckNumber");

	public static string CheckPrinting_PayStubFontScaleLabel => Get("CheckPrinting_PayStubFontScaleLabel");

	public static string CheckPrinting_EmployerMessageLabel => Get("CheckPrinting_EmployerMessageLabel");

	public static string CheckPrinting_Deductions => Get("CheckPrinting_Deductions");

	public static string CheckPrinting_Ytd => Get("CheckPrinting_Ytd");

	public static string CheckPrinting_CheckBottomText => Get("CheckPrinting_CheckBottomText");

	public static string CheckPrinting_PrefillPayPeriodOnBottom => Get("CheckPrinting_PrefillPayPeriodOnBottom");

	public static string CheckPrinting_Settings => Get("CheckPrinting_Settings");

	public static string CheckPrinting_Preview => Get("CheckPrinting_Preview");

	public static string CheckPrinting_SaveDesign => Get("CheckPrinting_SaveDesign");

	public static string CheckPrinting_RefreshPreview => Get("CheckPrinting_RefreshPreview");

	public static string CheckPrinting_OpenPreviewWindow => Get("CheckPrinting_OpenPreviewWindow");

	public static string CheckPrinting_UploadSignature => Get("CheckPrinting_UploadSignature");

	public static string CheckPrinting_DrawSignature => Get("CheckPrinting_DrawSignature");

	public static string CheckPrinting_SignatureCaptureTitle => Get("CheckPrinting_SignatureCaptureTitle");

	public static string CheckPrinting_SignatureCaptureHint => Get("CheckPrinting_SignatureCaptureHint");

	public static string CheckPrinting_SignatureCaptureClear => Get("CheckPrinting_SignatureCaptureClear");

	public static string CheckPrinting_SignatureCaptureSave => Get("CheckPrinting_SignatureCaptureSave");

	public static string CheckPrinting_SignatureCaptureEmpty => Get("CheckPrinting_SignatureCaptureEmpty");

	public static string CheckPrinting_SignatureCaptureFailed => Get("CheckPrinting_SignatureCaptureFailed");

	public static string CheckPrinting_SignatureUploaded => Get("CheckPrinting_SignatureUploaded");

	public static string CheckPrinting_SignatureCaptured => Get("CheckPrinting_SignatureCaptured");

	public static string CheckPrinting_SignatureRemoved => Get("CheckPrinting_SignatureRemoved");

	public static string CheckPrinting_ClearSignature => Get("CheckPrinting_ClearSignature");

	public static string CheckPrinting_AlignmentTest => Get("CheckPrinting_AlignmentTest");

	public static string CheckPrinting_SaveCalibration => Get("CheckPrinting_SaveCalibration");

	public static string CheckPrinting_SavedCalibrationFormat => Get("CheckPrinting_SavedCalibrationFormat");

	public static string CheckPrinting_SaveCompanyDefault => Get("CheckPrinting_SaveCompanyDefault");

	public static string CheckPrinting_SaveCompanyDefaultToolTip => Get("CheckPrinting_SaveCompanyDefaultToolTip");

	public static string CheckPrinting_CompanyDefaultSaved => Get("CheckPrinting_CompanyDefaultSaved");

	public static string CheckPrinting_ResetTemplatePositions => Get("CheckPrinting_ResetTemplatePositions");

	public static string CheckPrinting_BatchPrintChecks => Get("CheckPrinting_BatchPrintChecks");

	public static string CheckPrinting_Reprint => Get("CheckPrinting_Reprint");

	public static string CheckPrinting_ReprintToolTip => Get("CheckPrinting_ReprintToolTip");

	public static string CheckPrinting_ReprintStub => Get("CheckPrinting_ReprintStub");

	public static string CheckPrinting_ReprintStubToolTip => Get("CheckPrinting_ReprintStubToolTip");

	public static string CheckPrinting_ColReprint => Get("CheckPrinting_ColReprint");

	public static string CheckPrinting_HistoryReprintHint => Get("CheckPrinting_HistoryReprintHint");

	public static string CheckPrinting_SelectAllHistoryReprint => Get("CheckPrinting_SelectAllHistoryReprint");

	public static string CheckPrinting_ClearHistoryReprint => Get("CheckPrinting_ClearHistoryReprint");

	public static string CheckPrinting_SelectAllHistoryReprintDoneFormat => Get("CheckPrinting_SelectAllHistoryReprintDoneFormat");

	public static string CheckPrinting_ClearHistoryReprintMarksDone => Get("CheckPrinting_ClearHistoryReprintMarksDone");

	public static string CheckPrinting_SelectAllStubReprintDoneFormat => Get("CheckPrinting_SelectAllStubReprintDoneFormat");

	public static string CheckPrinting_ClearStubReprintMarksDone => Get("CheckPrinting_ClearStubReprintMarksDone");

	public static string CheckPrinting_ReprintMarkedChecksNone => Get("CheckPrinting_ReprintMarkedChecksNone");

	public static string CheckPrinting_ReprintMarkedChecksConfirm => Get("CheckPrinting_ReprintMarkedChecksConfirm");

	public static string CheckPrinting_ReprintMarkedCheckDoneFormat => Get("CheckPrinting_ReprintMarkedCheckDoneFormat");

	public static string CheckPrinting_ReprintMarkedChecksDoneFormat => Get("CheckPrinting_ReprintMarkedChecksDoneFormat");

	public static string CheckPrinting_ReprintMarkedChecksDoneWithSkippedFormat => Get("CheckPrinting_ReprintMarkedChecksDoneWithSkippedFormat");

	public static string CheckPrinting_ReprintMarkedStubsNone => Get("CheckPrinting_ReprintMarkedStubsNone");

	public static string CheckPrinting_ReprintMarkedStubsConfirm => Get("CheckPrinting_ReprintMarkedStubsConfirm");

	public static string CheckPrinting_ReprintMarkedStubDoneFormat => Get("CheckPrinting_ReprintMarkedStubDoneFormat");

	public static string CheckPrinting_ReprintMarkedStubsDoneFormat => Get("CheckPrinting_ReprintMarkedStubsDoneFormat");

	public static string CheckPrinting_ReprintMarkedStubsDoneWithSkippedFormat => Get("CheckPrinting_ReprintMarkedStubsDoneWithSkippedFormat");

	public static string CheckPrinting_ReprintAllChecks => Get("CheckPrinting_ReprintAllChecks");

	public static string CheckPrinting_ReprintAllChecksToolTip => Get("CheckPrinting_ReprintAllChecksToolTip");

	public static string CheckPrinting_ReprintAllStubs => Get("CheckPrinting_ReprintAllStubs");

	public static string CheckPrinting_ReprintAllStubsToolTip => Get("CheckPrinting_ReprintAllStubsToolTip");

	public static string CheckPrinting_ReprintAllChecksNone => Get("CheckPrinting_ReprintAllChecksNone");

	public static string CheckPrinting_ReprintAllChecksConfirm => Get("CheckPrinting_ReprintAllChecksConfirm");

	public static string CheckPrinting_ReprintAllChecksNoneResolved => Get("CheckPrinting_ReprintAllChecksNoneResolved");

	public static string CheckPrinting_ReprintAllChecksDoneFormat => Get("CheckPrinting_ReprintAllChecksDoneFormat");

	public static string CheckPrinting_ReprintAllChecksDoneWithSkippedFormat => Get("CheckPrinting_ReprintAllChecksDoneWithSkippedFormat");

	public static string CheckPrinting_ReprintAllStubsNone => Get("CheckPrinting_ReprintAllStubsNone");

	public static string CheckPrinting_ReprintAllStubsConfirm => Get("CheckPrinting_ReprintAllStubsConfirm");

	public static string CheckPrinting_ReprintAllStubsNoneResolved => Get("CheckPrinting_ReprintAllStubsNoneResolved");

	public static string CheckPrinting_ReprintAllStubsDoneFormat => Get("CheckPrinting_ReprintAllStubsDoneFormat");

	public static string CheckPrinting_ReprintAllStubsDoneWithSkippedFormat => Get("CheckPrinting_ReprintAllStubsDoneWithSkippedFormat");

	public static string CheckPrinting_ReprintAllStubsIntegratedStockInfo => Get("CheckPrinting_ReprintAllStubsIntegratedStockInfo");

	public static string CheckPrinting_PrintSelectedIntegratedStubNoteFormat => Get("CheckPrinting_PrintSelectedIntegratedStubNoteFormat");

	public static string CheckPrinting_Void => Get("CheckPrinting_Void");

	public static string CheckPrinting_RefreshHistory => Get("CheckPrinting_RefreshHistory");

	public static string CheckPrinting_ActionGroupPreview => Get("CheckPrinting_ActionGroupPreview");

	public static string CheckPrinting_ActionGroupLayout => Get("CheckPrinting_ActionGroupLayout");

	public static string CheckPrinting_ActionGroupSignature => Get("CheckPrinting_ActionGroupSignature");

	public static string CheckPrinting_ActionGroupHistory => Get("CheckPrinting_ActionGroupHistory");

	public static string CheckPrinting_DesignHint => Get("CheckPrinting_DesignHint");

	public static string CheckPrinting_LayoutSyncOn => Get("CheckPrinting_LayoutSyncOn");

	public static string CheckPrinting_EnableDesignMode => Get("CheckPrinting_EnableDesignMode");
}
