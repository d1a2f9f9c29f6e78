namespace zendeDex.Resources.Strings {
    
    
    /// <summary>
    ///   Provides strongly-typed resource access for the app.
    /// </summary>
    public static partial class AppResources {
        
        public static string IncomeTracker_ColPaymentMethod {
            get {
                return Get("IncomeTracker_ColPaymentMethod");
            }
        }
        
        public static string IncomeTracker_ApplyFilters {
            get {
                return Get("IncomeTracker_ApplyFilters");
            }
        }
        
        public static string IncomeTracker_SegmentPrefixCategory {
            get {
                return Get("IncomeTracker_SegmentPrefixCategory");
            }
        }
        
        public static string IncomeTracker_SegmentPrefixStore {
            get {
                return Get("IncomeTracker_SegmentPrefixStore");
            }
        }
        
        public static string IncomeTracker_SegmentPrefixPayment {
            get {
                return Get("IncomeTracker_SegmentPrefixPayment");
            }
        }
        
        public static string IncomeTracker_StatusLoading {
            get {
                return Get("IncomeTracker_StatusLoading");
            }
        }
        
        public static string IncomeTracker_StatusCalculating {
            get {
                return Get("IncomeTracker_StatusCalculating");
            }
        }
        
        public static string IncomeTracker_StatusUpdatedAtFormat {
            get {
                return Get("IncomeTracker_StatusUpdatedAtFormat");
            }
        }
        
        public static string IncomeTracker_StatusFailedFormat {
            get {
                return Get("IncomeTracker_StatusFailedFormat");
            }
        }
        
        public static string IncomeTracker_NetHealthHealthy {
            get {
                return Get("IncomeTracker_NetHealthHealthy");
            }
        }
        
        public static string IncomeTracker_NetHealthWatch {
            get {
                return Get("IncomeTracker_NetHealthWatch");
            }
        }
        
        public static string IncomeTracker_NetHealthRisk {
            get {
                return Get("IncomeTracker_NetHealthRisk");
            }
        }
        
        public static string IncomeTracker_DrillDownTitle {
            get {
                return Get("IncomeTracker_DrillDownTitle");
            }
        }
        
        public static string IncomeTracker_TabIncome {
            get {
                return Get("IncomeTracker_TabIncome");
            }
        }
        
        public static string IncomeTracker_TabNet {
            get {
                return Get("IncomeTracker_TabNet");
            }
        }
        
        public static string IncomeTracker_NetTabHelp {
            get {
                return Get("IncomeTracker_NetTabHelp");
            }
        }
        
        public static string IncomeTracker_IncomeCompareLineFormat {
            get {
                return Get("IncomeTracker_IncomeCompareLineFormat");
            }
        }
        
        public static string IncomeTracker_DrillTitleAllLines {
            get {
                return Get("IncomeTracker_DrillTitleAllLines");
            }
        }
        
        public static string IncomeTracker_DrillTitleDay {
            get {
                return Get("IncomeTracker_DrillTitleDay");
            }
        }
        
        public static string IncomeTracker_DrillTitleCardTotal {
            get {
                return Get("IncomeTracker_DrillTitleCardTotal");
            }
        }
        
        public static string IncomeTracker_DrillTitleCardAverage {
            get {
                return Get("IncomeTracker_DrillTitleCardAverage");
            }
        }
        
        public static string IncomeTracker_DrillTitleCardPeak {
            get {
                return Get("IncomeTracker_DrillTitleCardPeak");
            }
        }
        
        public static string IncomeTracker_DrillTitleCardGrowth {
            get {
                return Get("IncomeTracker_DrillTitleCardGrowth");
            }
        }
        
        public static string IncomeTracker_DrillTitleCardProjected {
            get {
                return Get("IncomeTracker_DrillTitleCardProjected");
            }
        }
        
        public static string IncomeTracker_DrillTitleTrendPoint {
            get {
                return Get("IncomeTracker_DrillTitleTrendPoint");
            }
        }
        
        public static string IncomeTracker_BreakdownRowClickHint {
            get {
                return Get("IncomeTracker_BreakdownRowClickHint");
            }
        }
        
        public static string AddIncome_Title {
            get {
                return Get("AddIncome_Title");
            }
        }
        
        public static string AddIncome_Date {
            get {
                return Get("AddIncome_Date");
            }
        }
        
        public static string AddIncome_Amount {
            get {
                return Get("AddIncome_Amount");
            }
        }
        
        public static string AddIncome_IncomeType {
            get {
                return Get("AddIncome_IncomeType");
            }
        }
        
        public static string AddIncome_StoreLocation {
            get {
                return Get("AddIncome_StoreLocation");
            }
        }
        
        public static string AddIncome_PaymentMethod {
            get {
                return Get("AddIncome_PaymentMethod");
            }
        }
        
        public static string AddIncome_Notes {
            get {
                return Get("AddIncome_Notes");
            }
        }
        
        public static string AddIncome_SaveIncome {
            get {
                return Get("AddIncome_SaveIncome");
            }
        }
        
        public static string AddIncome_DefaultIncomeType {
            get {
                return Get("AddIncome_DefaultIncomeType");
            }
        }
        
        public static string AddIncome_DefaultStoreMain {
            get {
                return Get("AddIncome_DefaultStoreMain");
            }
        }
        
        public static string AddIncome_DefaultPaymentCard {
            get {
                return Get("AddIncome_DefaultPaymentCard");
            }
        }
        
        public static string AddIncome_PaymentCash {
            get {
                return Get("AddIncome_PaymentCash");
            }
        }
        
        public static string AddIncome_PaymentAch {
            get {
                return Get("AddIncome_PaymentAch");
            }
        }
        
        public static string AddIncome_PaymentBankTransfer {
            get {
                return Get("AddIncome_PaymentBankTransfer");
            }
        }
        
        public static string AddIncome_PaymentCheck {
            get {
                return Get("AddIncome_PaymentCheck");
            }
        }
        
        public static string AddIncome_PaymentGiftCard {
            get {
                return Get("AddIncome_PaymentGiftCard");
            }
        }
        
        public static string AddIncome_StatusReady {
            get {
                return Get("AddIncome_StatusReady");
            }
        }
        
        public static string AddIncome_StatusAmountRequired {
            get {
                return Get("AddIncome_StatusAmountRequired");
            }
        }
        
        public static string AddIncome_StatusIncomeTypeRequired {
            get {
                return Get("AddIncome_StatusIncomeTypeRequired");
            }
        }
        
        public static string AddIncome_StatusSaving {
            get {
                return Get("AddIncome_StatusSaving");
            }
        }
        
        public static string AddIncome_StatusSaved {
            get {
                return Get("AddIncome_StatusSaved");
            }
        }
        
        public static string AddIncome_StatusSaveFailedFormat {
            get {
                return Get("AddIncome_StatusSaveFailedFormat");
            }
        }
        
        public static string AddIncome_StatusLoadFailedFormat {
            get {
                return Get("AddIncome_StatusLoadFailedFormat");
            }
        }
        
        public static string AddIncome_DefaultCategoryGeneral {
            get {
                return Get("AddIncome_DefaultCategoryGeneral");
            }
        }
        
        public static string AddIncome_DefaultDescriptionManualEntry {
            get {
                return Get("AddIncome_DefaultDescriptionManualEntry");
            }
        }
        
        public static string AddIncome_UnknownDatabaseError {
            get {
                return Get("AddIncome_UnknownDatabaseError");
            }
        }
        
        public static string IncomeDetail_ColDate {
            get {
                return Get("IncomeDetail_ColDate");
            }
        }
        
        public static string IncomeDetail_ColStore {
            get {
                return Get("IncomeDetail_ColStore");
            }
        }
        
        public static string IncomeDetail_ColCategory {
            get {
                return Get("IncomeDetail_ColCategory");
            }
        }
        
        public static string IncomeDetail_ColPaymentMethod {
            get {
                return Get("IncomeDetail_ColPaymentMethod");
            }
        }
        
        public static string IncomeDetail_ColReference {
            get {
                return Get("IncomeDetail_ColReference");
            }
        }
        
        public static string IncomeDetail_ColDescription {
            get {
                return Get("IncomeDetail_ColDescription");
            }
        }
        
        public static string IncomeDetail_ColAmount {
            get {
                return Get("IncomeDetail_ColAmount");
            }
        }
        
        public static string IncomeDetail_StatusReady {
            get {
                return Get("IncomeDetail_StatusReady");
            }
        }
        
        public static string IncomeDetail_FilterSummaryFormat {
            get {
                return Get("IncomeDetail_FilterSummaryFormat");
            }
        }
        
        public static string IncomeDetail_StatusCsvExportedFormat {
            get {
                return Get("IncomeDetail_StatusCsvExportedFormat");
            }
        }
        
        public static string IncomeDetail_StatusExcelExportedFormat {
            get {
                return Get("IncomeDetail_StatusExcelExportedFormat");
            }
        }
        
        public static string IncomeDetail_StatusPdfExportedFormat {
            get {
                return Get("IncomeDetail_StatusPdfExportedFormat");
            }
        }
        
        public static string IncomeDetail_PdfTitle {
            get {
                return Get("IncomeDetail_PdfTitle");
            }
        }
        
        public static string IncomeTypeManager_Title {
            get {
                return Get("IncomeTypeManager_Title");
            }
        }
        
        public static string IncomeTypeManager_AddType {
            get {
                return Get("IncomeTypeManager_AddType");
            }
        }
        
        public static string IncomeTypeManager_ColIncomeType {
            get {
                return Get("IncomeTypeManager_ColIncomeType");
            }
        }
        
        public static string IncomeTypeManager_ColDefaultCategory {
            get {
                return Get("IncomeTypeManager_ColDefaultCategory");
            }
        }
        
        public static string IncomeTypeManager_ColDefaultStore {
            get {
                return Get("IncomeTypeManager_ColDefaultStore");
            }
        }
        
        public static string IncomeTypeManager_DeleteSelected {
            get {
                return Get("IncomeTypeManager_DeleteSelected");
            }
        }
        
        public static string IncomeTypeManager_SaveAll {
            get {
                return Get("IncomeTypeManager_SaveAll");
            }
        }
        
        public static string IncomeTypeManager_DefaultCategoryGeneral {
            get {
                return Get("IncomeTypeManager_DefaultCategoryGeneral");
            }
        }
        
        public static string IncomeTypeManager_DefaultStoreMain {
            get {
                return Get("IncomeTypeManager_DefaultStoreMain");
            }
        }
        
        public static string IncomeTypeManager_StatusReady {
            get {
                return Get("IncomeTypeManager_StatusReady");
            }
        }
        
        public static string IncomeTypeManager_StatusLoadFailedFormat {
            get {
                return Get("IncomeTypeManager_StatusLoadFailedFormat");
            }
        }
        
        public static string IncomeTypeManager_StatusAdded {
            get {
                return Get("IncomeTypeManager_StatusAdded");
            }
        }
        
        public static string IncomeTypeManager_StatusSaved {
            get {
                return Get("IncomeTypeManager_StatusSaved");
            }
        }
        
        public static string IncomeTypeManager_StatusDeleted {
            get {
                return Get("IncomeTypeManager_StatusDeleted");
            }
        }
        
        public static string NetIncomeDashboard_Title {
            get {
                return Get("NetIncomeDashboard_Title");
            }
        }
        
        public static string NetIncomeDashboard_CompanyFormat {
            get {
                return Get("NetIncomeDashboard_CompanyFormat");
            }
        }
        
        public static string NetIncomeDashboard_OpenDetail {
            get {
                return Get("NetIncomeDashboard_OpenDetail");
            }
        }
        
        public static string NetIncomeDashboard_SimpleMode {
            get {
                return Get("NetIncomeDashboard_SimpleMode");
            }
        }
        
        public static string NetIncomeDashboard_Filters {
            get {
                return Get("NetIncomeDashboard_Filters");
            }
        }
        
        public static string NetIncomeDashboard_ToggleFilters {
            get {
                return Get("NetIncomeDashboard_ToggleFilters");
            }
        }
        
        public static string NetIncomeDashboard_StartDate {
            get {
                return Get("NetIncomeDashboard_StartDate");
            }
        }
        
        public static string NetIncomeDashboard_EndDate {
            get {
                return Get("NetIncomeDashboard_EndDate");
            }
        }
        
        public static string NetIncomeDashboard_Store {
            get {
                return Get("NetIncomeDashboard_Store");
            }
        }
        
        public static string NetIncomeDashboard_Category {
            get {
                return Get("NetIncomeDashboard_Category");
            }
        }
        
        public static string NetIncomeDashboard_Vendor {
            get {
                return Get("NetIncomeDashboard_Vendor");
            }
        }
        
        public static string NetIncomeDashboard_PaymentMethod {
            get {
                return Get("NetIncomeDashboard_PaymentMethod");
            }
        }
        
        public static string NetIncomeDashboard_TotalIncome {
            get {
                return Get("NetIncomeDashboard_TotalIncome");
            }
        }
        
        public static string NetIncomeDashboard_TotalExpenses {
            get {
                return Get("NetIncomeDashboard_TotalExpenses");
            }
        }
        
        public static string NetIncomeDashboard_TotalBillsDue {
            get {
                return Get("NetIncomeDashboard_TotalBillsDue");
            }
        }
        
        public static string NetIncomeDashboard_NetIncome {
            get {
                return Get("NetIncomeDashboard_NetIncome");
            }
        }
        
        public static string NetIncomeDashboard_NetMargin {
            get {
                return Get("NetIncomeDashboard_NetMargin");
            }
        }
        
        public static string NetIncomeDashboard_NetIncomeOverTime {
            get {
                return Get("NetIncomeDashboard_NetIncomeOverTime");
            }
        }
        
        public static string NetIncomeDashboard_IncomeVsExpenses {
            get {
                return Get("NetIncomeDashboard_IncomeVsExpenses");
            }
        }
        
        public static string NetIncomeDashboard_SegmentPrefixSummary {
            get {
                return Get("NetIncomeDashboard_SegmentPrefixSummary");
            }
        }
        
        public static string NetIncomeDashboard_BillsDueTimeline {
            get {
                return Get("NetIncomeDashboard_BillsDueTimeline");
            }
        }
        
        public static string NetIncomeDashboard_CategoryContribution {
            get {
                return Get("NetIncomeDashboard_CategoryContribution");
            }
        }
        
        public static string NetIncomeDashboard_SegmentPrefixCategory {
            get {
                return Get("NetIncomeDashboard_SegmentPrefixCategory");
            }
        }
        
        public static string NetIncomeDashboard_FinancialSummary {
            get {
                return Get("NetIncomeDashboard_FinancialSummary");
            }
        }
        
        public static string NetIncomeDashboard_ColCategory {
            get {
                return Get("NetIncomeDashboard_ColCategory");
            }
        }
        
        public static string NetIncomeDashboard_ColIncome {
            get {
                return Get("NetIncomeDashboard_ColIncome");
            }
        }
        
        public static string NetIncomeDashboard_ColExpenses {
            get {
                return Get("NetIncomeDashboard_ColExpenses");
            }
        }
        
        public static string NetIncomeDashboard_ColBills {
            get {
                return Get("NetIncomeDashboard_ColBills");
            }
        }
        
        public static string NetIncomeDashboard_ColNetAmount {
            get {
                return Get("NetIncomeDashboard_ColNetAmount");
            }
        }
        
        public static string NetIncomeDashboard_ColNetMargin {
            get {
                return Get("NetIncomeDashboard_ColNetMargin");
            }
        }
        
        public static string NetIncomeDashboard_ApplyFilters {
            get {
                return Get("NetIncomeDashboard_ApplyFilters");
            }
        }
        
        public static string NetIncomeDashboard_StatusLoading {
            get {
                return Get("NetIncomeDashboard_StatusLoading");
            }
        }
        
        public static string NetIncomeDashboard_StatusCalculating {
            get {
                return Get("NetIncomeDashboard_StatusCalculating");
            }
        }
        
        public static string NetIncomeDashboard_StatusUpdatedAtFormat {
            get {
                return Get("NetIncomeDashboard_StatusUpdatedAtFormat");
            }
        }
        
        public static string NetIncomeDashboard_StatusFailedFormat {
            get {
                return Get("NetIncomeDashboard_StatusFailedFormat");
            }
        }
        
        public static string NetIncomeDashboard_IncomeVsExpensesIncomeLabel {
            get {
                return Get("NetIncomeDashboard_IncomeVsExpensesIncomeLabel");
            }
        }
        
        public static string NetIncomeDashboard_IncomeVsExpensesExpensesLabel {
            get {
                return Get("NetIncomeDashboard_IncomeVsExpensesExpensesLabel");
            }
        }
        
        public static string NetIncomeDetail_Title {
            get {
                return Get("NetIncomeDetail_Title");
            }
        }
        
        public static string NetIncomeDetail_IncomeRowsFormat {
            get {
                return Get("NetIncomeDetail_IncomeRowsFormat");
            }
        }
        
        public static string NetIncomeDetail_ExpenseRowsFormat {
            get {
                return Get("NetIncomeDetail_ExpenseRowsFormat");
            }
        }
        
        public static string NetIncomeDetail_BillRowsFormat {
            get {
                return Get("NetIncomeDetail_BillRowsFormat");
            }
        }
        
        public static string NetIncomeDetail_ColCategory {
            get {
                return Get("NetIncomeDetail_ColCategory");
            }
        }
        
        public static string NetIncomeDetail_ColIncome {
            get {
                return Get("NetIncomeDetail_ColIncome");
            }
        }
        
        public static string NetIncomeDetail_ColExpenses {
            get {
                return Get("NetIncomeDetail_ColExpenses");
            }
        }
        
        public static string NetIncomeDetail_ColBills {
            get {
                return Get("NetIncomeDetail_ColBills");
            }
        }
        
        public static string NetIncomeDetail_ColNet {
            get {
                return Get("NetIncomeDetail_ColNet");
            }
        }
        
        public static string NetIncomeDetail_ColMargin {
            get {
                return Get("NetIncomeDetail_ColMargin");
            }
        }
        
        public static string NetIncomeDetail_ColStore {
            get {
                return Get("NetIncomeDetail_ColStore");
            }
        }
        
        public static string NetIncomeDetail_StatusReady {
            get {
                return Get("NetIncomeDetail_StatusReady");
            }
        }
        
        public static string NetIncomeDetail_StatusCsvExportedFormat {
            get {
                return Get("NetIncomeDetail_StatusCsvExportedFormat");
            }
        }
        
        public static string NetIncomeDetail_StatusExcelExportedFormat {
            get {
                return Get("NetIncomeDetail_StatusExcelExportedFormat");
            }
        }
        
        public static string NetIncomeDetail_StatusPdfExportedFormat {
            get {
                return Get("NetIncomeDetail_StatusPdfExportedFormat");
            }
        }
        
        public static string Avatar_ChooseFileTitle {
            get {
                return Get("Avatar_ChooseFileTitle");
            }
        }
        
        public static string Avatar_ImageFileFilter {
            get {
                return Get("Avatar_ImageFileFilter");
            }
        }
        
        public static string Avatar_StatusUpdated {
            get {
                return Get("Avatar_StatusUpdated");
            }
        }
        
        public static string Avatar_StatusRemoved {
            get {
                return Get("Avatar_StatusRemoved");
            }
        }
        
        public static string Avatar_FileErrorFormat {
            get {
                return Get("Avatar_FileErrorFormat");
            }
        }
        
        public static string Avatar_CameraErrorFormat {
            get {
                return Get("Avatar_CameraErrorFormat");
            }
        }
        
        public static string Avatar_TooltipChooseFile {
            get {
                return Get("Avatar_TooltipChooseFile");
            }
        }
        
        public static string Avatar_TooltipTakePhoto {
            get {
                return Get("Avatar_TooltipTakePhoto");
            }
        }
        
        public static string Avatar_TooltipRemove {
            get {
                return Get("Avatar_TooltipRemove");
            }
        }
        
        public static string Avatar_CameraStarting {
            get {
                return Get("Avatar_CameraStarting");
            }
        }
        
        public static string Avatar_CameraCaptureButton {
            get {
                return Get("Avatar_CameraCaptureButton");
            }
        }
        
        public static string Avatar_CameraHint {
            get {
                return Get("Avatar_CameraHint");
            }
        }
        
        public static string Avatar_CameraNoImageDetail {
            get {
                return Get("Avatar_CameraNoImageDetail");
            }
        }
        
        public static string Avatar_CameraTroubleshootExpanderHeader {
            get {
                return Get("Avatar_CameraTroubleshootExpanderHeader");
            }
        }
        
        public static string Avatar_CameraPrivacyTip {
            get {
                return Get("Avatar_CameraPrivacyTip");
            }
        }
        
        public static string Avatar_OpenCameraPrivacySettings {
            get {
                return Get("Avatar_OpenCameraPrivacySettings");
            }
        }
        
        public static string Avatar_CameraPrivacyOfferOpenSettings {
            get {
                return Get("Avatar_CameraPrivacyOfferOpenSettings");
            }
        }
        
        public static string ReportsHome_WorkersCompSetup {
            get {
                return Get("ReportsHome_WorkersCompSetup");
            }
        }
        
        public static string WorkersCompSetup_WindowTitle {
            get {
                return Get("WorkersCompSetup_WindowTitle");
            }
        }
        
        public static string WorkersCompSetup_Heading {
            get {
                return Get("WorkersCompSetup_Heading");
            }
        }
        
        public static string WorkersCompSetup_Disclaimer {
            get {
                return Get("WorkersCompSetup_Disclaimer");
            }
        }
        
        public static string WorkersCompSetup_ExportSection {
            get {
                return Get("WorkersCompSetup_ExportSection");
            }
        }
        
        public static string WorkersCompSetup_From {
            get {
                return Get("WorkersCompSetup_From");
            }
        }
        
        public static string WorkersCompSetup_To {
            get {
                return Get("WorkersCompSetup_To");
            }
        }
        
        public static string WorkersCompSetup_ExportCsv {
            get {
                return Get("WorkersCompSetup_ExportCsv");
            }
        }
        
        public static string WorkersCompSetup_ColState {
            get {
                return Get("WorkersCompSetup_ColState");
            }
        }
        
        public static string WorkersCompSetup_ColClass {
            get {
                return Get("WorkersCompSetup_ColClass");
            }
        }
        
        public static string WorkersCompSetup_ColDescription {
            get {
                return Get("WorkersCompSetup_ColDescription");
            }
        }
        
        public static string WorkersCompSetup_ColRate {
            get {
                return Get("WorkersCompSetup_ColRate");
            }
        }
        
        public static string WorkersCompSetup_ColActive {
            get {
                return Get("WorkersCompSetup_ColActive");
            }
        }
        
        public static string WorkersCompSetup_EditSection {
            get {
                return Get("WorkersCompSetup_EditSection");
            }
        }
        
        public static string WorkersCompSetup_State {
            get {
                return Get("WorkersCompSetup_State");
            }
        }
        
        public static string WorkersCompSetup_ClassCode {
            get {
                return Get("WorkersCompSetup_ClassCode");
            }
        }
        
        public static string WorkersCompSetup_Description {
            get {
                return Get("WorkersCompSetup_Description");
            }
        }
        
        public static string WorkersCompSetup_RatePerHundred {
            get {
                return Get("WorkersCompSetup_RatePerHundred");
            }
        }
        
        public static string WorkersCompSetup_Active {
            get {
                return Get("WorkersCompSetup_Active");
            }
        }
        
        public static string WorkersCompSetup_New {
            get {
                return Get("WorkersCompSetup_New");
            }
        }
        
        public static string WorkersCompSetup_StatusSaved {
            get {
                return Get("WorkersCompSetup_StatusSaved");
            }
        }
        
        public static string WorkersCompSetup_StatusDeleted {
            get {
                return Get("WorkersCompSetup_StatusDeleted");
            }
        }
        
        public static string WorkersCompSetup_StatusNoExportRows {
            get {
                return Get("WorkersCompSetup_StatusNoExportRows");
            }
        }
        
        public static string WorkersCompSetup_StatusExported {
            get {
                return Get("WorkersCompSetup_StatusExported");
            }
        }
        
        public static string WorkersCompSetup_ExportErrorTitle {
            get {
                return Get("WorkersCompSetup_ExportErrorTitle");
            }
        }
        
        public static string RunPayroll_ColWorkersComp {
            get {
                return Get("RunPayroll_ColWorkersComp");
            }
        }
        
        public static string EmployeeCard_WorkersCompClass {
            get {
                return Get("EmployeeCard_WorkersCompClass");
            }
        }
        
        public static string EmployeeCard_WorkersCompNotAssigned {
            get {
                return Get("EmployeeCard_WorkersCompNotAssigned");
            }
        }
        
        public static string EmployeeCard_WorkersCompEmployerPolicy {
            get {
                return Get("EmployeeCard_WorkersCompEmployerPolicy");
            }
        }
        
        public static string EmployeeCard_WorkersCompPolicyNotSet {
            get {
                return Get("EmployeeCard_WorkersCompPolicyNotSet");
            }
        }
        
        public static string EmployeeCard_WorkersCompCertificateId {
            get {
                return Get("EmployeeCard_WorkersCompCertificateId");
            }
        }
        
        public static string EmployeeCard_Retirement401kSectionTitle {
            get {
                return Get("EmployeeCard_Retirement401kSectionTitle");
            }
        }
        
        public static string EmployeeCard_Retirement401kSectionHint {
            get {
                return Get("EmployeeCard_Retirement401kSectionHint");
            }
        }
        
        public static string EmployeeCard_OpenBenefitPlanSetup {
            get {
                return Get("EmployeeCard_OpenBenefitPlanSetup");
            }
        }
        
        public static string EmployeeCard_OpenEmployeeBenefits {
            get {
                return Get("EmployeeCard_OpenEmployeeBenefits");
            }
        }
        
        public static string EmployeeCard_Retirement401kNoPlansDefined {
            get {
                return Get("EmployeeCard_Retirement401kNoPlansDefined");
            }
        }
        
        public static string EmployeeCard_Retirement401kNotEnrolled {
            get {
                return Get("EmployeeCard_Retirement401kNotEnrolled");
            }
        }
        
        public static string EmployeeCard_Retirement401kLineFormat {
            get {
                return Get("EmployeeCard_Retirement401kLineFormat");
            }
        }
        
        public static string EmployeeCard_Retirement401kBucketTraditional {
            get {
                return Get("EmployeeCard_Retirement401kBucketTraditional");
            }
        }
        
        public static string EmployeeCard_Retirement401kBucketRoth {
            get {
                return Get("EmployeeCard_Retirement401kBucketRoth");
            }
        }
        
        public static string EmployeeCard_Retirement401kDeferralPercent {
            get {
                return Get("EmployeeCard_Retirement401kDeferralPercent");
            }
        }
        
        public static string EmployeeCard_Retirement401kDeferralFixed {
            get {
                return Get("EmployeeCard_Retirement401kDeferralFixed");
            }
        }
        
        public static string EmployeeCard_Retirement401kDeferralNone {
            get {
                return Get("EmployeeCard_Retirement401kDeferralNone");
            }
        }
        
        public static string EmployeeCard_Retirement401kStatusActive {
            get {
                return Get("EmployeeCard_Retirement401kStatusActive");
            }
        }
        
        public static string EmployeeCard_Retirement401kStatusPaused {
            get {
                return Get("EmployeeCard_Retirement401kStatusPaused");
            }
        }
        
        public static string EmployeeCard_Retirement401kLoadError {
            get {
                return Get("EmployeeCard_Retirement401kLoadError");
            }
        }
        
        public static string BenefitPlanSetup_RetirementPlanHint {
            get {
                return Get("BenefitPlanSetup_RetirementPlanHint");
            }
        }
        
        public static string ProviderAdmin_PlatformNotice {
            get {
                return Get("ProviderAdmin_PlatformNotice");
            }
        }
        
        public static string ProviderAdmin_ReadinessCheck {
            get {
                return Get("ProviderAdmin_ReadinessCheck");
            }
        }
        
        public static string ProviderAdmin_RunOnboarding {
            get {
                return Get("ProviderAdmin_RunOnboarding");
            }
        }
        
        public static string ProviderAdmin_Refresh {
            get {
                return Get("ProviderAdmin_Refresh");
            }
        }
        
        public static string ProviderAdmin_CredentialsHeader {
            get {
                return Get("ProviderAdmin_CredentialsHeader");
            }
        }
        
        public static string ProviderAdmin_DwollaKey {
            get {
                return Get("ProviderAdmin_DwollaKey");
            }
        }
        
        public static string ProviderAdmin_DwollaSecret {
            get {
                return Get("ProviderAdmin_DwollaSecret");
            }
        }
        
        public static string ProviderAdmin_EmployerFundingSource {
            get {
                return Get("ProviderAdmin_EmployerFundingSource");
            }
        }
        
        public static string ProviderAdmin_SettlementFundingSource {
            get {
                return Get("ProviderAdmin_SettlementFundingSource");
            }
        }
        
        public static string ProviderAdmin_SaveCredentials {
            get {
                return Get("ProviderAdmin_SaveCredentials");
            }
        }
        
        public static string ProviderAdmin_CredentialsSaved {
            get {
                return Get("ProviderAdmin_CredentialsSaved");
            }
        }
        
        public static string ProviderAdmin_CredentialsSaveFailed {
            get {
                return Get("ProviderAdmin_CredentialsSaveFailed");
            }
        }
        
        public static string ProviderAdmin_ReadinessReady {
            get {
                return Get("ProviderAdmin_ReadinessReady");
            }
        }
        
        public static string ProviderAdmin_ReadinessBlocked {
            get {
                return Get("ProviderAdmin_ReadinessBlocked");
            }
        }
        
        public static string ProviderAdmin_ReadinessComplete {
            get {
                return Get("ProviderAdmin_ReadinessComplete");
            }
        }
        
        public static string ProviderAdmin_ReadinessFailed {
            get {
                return Get("ProviderAdmin_ReadinessFailed");
            }
        }
        
        public static string ProviderAdmin_OnboardingReady {
            get {
                return Get("ProviderAdmin_OnboardingReady");
            }
        }
        
        public static string ProviderAdmin_OnboardingIssues {
            get {
                return Get("ProviderAdmin_OnboardingIssues");
            }
        }
        
        public static string ProviderAdmin_OnboardingFailed {
            get {
                return Get("ProviderAdmin_OnboardingFailed");
            }
        }
        
        public static string ProviderAdmin_Refreshed {
            get {
                return Get("ProviderAdmin_Refreshed");
            }
        }
        
        public static string ProviderAdmin_RefreshFailed {
            get {
                return Get("ProviderAdmin_RefreshFailed");
            }
        }
        
        public static string ProviderAdmin_AchProvider {
            get {
                return Get("ProviderAdmin_AchProvider");
            }
        }
        
        public static string ProviderAdmin_TabFilings {
            get {
                return Get("ProviderAdmin_TabFilings");
            }
        }
        
        public static string ProviderAdmin_TabAch {
            get {
                return Get("ProviderAdmin_TabAch");
            }
        }
        
        public static string ProviderAdmin_TabAlerts {
            get {
                return Get("ProviderAdmin_TabAlerts");
            }
        }
        
        public static string ProviderAdmin_TabAudit {
            get {
                return Get("ProviderAdmin_TabAudit");
            }
        }
        
        public static string ProviderAdmin_ColForm {
            get {
                return Get("ProviderAdmin_ColForm");
            }
        }
        
        public static string ProviderAdmin_ColStatus {
            get {
                return Get("ProviderAdmin_ColStatus");
            }
        }
        
        public static string ProviderAdmin_ColJurisdiction {
            get {
                return Get("ProviderAdmin_ColJurisdiction");
            }
        }
        
        public static string ProviderAdmin_ColReceipt {
            get {
                return Get("ProviderAdmin_ColReceipt");
            }
        }
        
        public static string ProviderAdmin_ColDirection {
            get {
                return Get("ProviderAdmin_ColDirection");
            }
        }
        
        public static string ProviderAdmin_ColAmount {
            get {
                return Get("ProviderAdmin_ColAmount");
            }
        }
        
        public static string ProviderAdmin_ColProviderId {
            get {
                return Get("ProviderAdmin_ColProviderId");
            }
        }
        
        public static string ProviderAdmin_ColReturnCode {
            get {
                return Get("ProviderAdmin_ColReturnCode");
            }
        }
        
        public static string ProviderAdmin_ColCategory {
            get {
                return Get("ProviderAdmin_ColCategory");
            }
        }
        
        public static string ProviderAdmin_ColSeverity {
            get {
                return Get("ProviderAdmin_ColSeverity");
            }
        }
        
        public static string ProviderAdmin_ColCode {
            get {
                return Get("ProviderAdmin_ColCode");
            }
        }
        
        public static string ProviderAdmin_ColMessage {
            get {
                return Get("ProviderAdmin_ColMessage");
            }
        }
        
        public static string ProviderAdmin_ColEvent {
            get {
                return Get("ProviderAdmin_ColEvent");
            }
        }
        
        public static string ProviderAdmin_ColEntity {
            get {
                return Get("ProviderAdmin_ColEntity");
            }
        }
        
        public static string ProviderAdmin_ColOccurred {
            get {
                return Get("ProviderAdmin_ColOccurred");
            }
        }
        
        public static string ProviderAdmin_ColDetail {
            get {
                return Get("ProviderAdmin_ColDetail");
            }
        }
        
        public static string ProviderAdmin_TabPayrollAch {
            get {
                return Get("ProviderAdmin_TabPayrollAch");
            }
        }
        
        public static string ProviderAdmin_PayrollBatchLabel {
            get {
                return Get("ProviderAdmin_PayrollBatchLabel");
            }
        }
        
        public static string ProviderAdmin_RefreshBatches {
            get {
                return Get("ProviderAdmin_RefreshBatches");
            }
        }
        
        public static string ProviderAdmin_LoadPreview {
            get {
                return Get("ProviderAdmin_LoadPreview");
            }
        }
    }
}
