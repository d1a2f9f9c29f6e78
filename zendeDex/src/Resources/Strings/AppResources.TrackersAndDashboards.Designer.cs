#pragma warning disable CS8618

namespace zendeDex.Resources.Strings
{
    public static partial class AppResources
    {
        public static string CheckPrinting_HorizontalOffset { get => Get("CheckPrinting_HorizontalOffset")!; }

        public static string CheckPrinting_VerticalOffset { get => Get("CheckPrinting_VerticalOffset")!; }

        public static string CheckPrinting_ApplyText { get => Get("CheckPrinting_ApplyText")!; }

        public static string CheckPrinting_HideField { get => Get("CheckPrinting_HideField")!; }

        public static string CheckPrinting_ShowAllFields { get => Get("CheckPrinting_ShowAllFields")!; }

        public static string CheckPrinting_ColPrinted { get => Get("CheckPrinting_ColPrinted")!; }

        public static string CheckPrinting_ColReprinted { get => Get("CheckPrinting_ColReprinted")!; }

        public static string CheckPrinting_RegisterSearchHint { get => Get("CheckPrinting_RegisterSearchHint")!; }

        public static string CheckPrinting_ClearSearch { get => Get("CheckPrinting_ClearSearch")!; }

        public static string CheckPrinting_PrintQueueSummaryFormat { get => Get("CheckPrinting_PrintQueueSummaryFormat")!; }

        public static string CheckPrinting_HistorySummaryFormat { get => Get("CheckPrinting_HistorySummaryFormat")!; }

        public static string CheckPrinting_JumpToQueue { get => Get("CheckPrinting_JumpToQueue")!; }

        public static string CheckPrinting_JumpToQueueToolTip { get => Get("CheckPrinting_JumpToQueueToolTip")!; }

        public static string CheckPrinting_CheckRegister { get => Get("CheckPrinting_CheckRegister")!; }

        public static string CheckPrinting_StubHistory { get => Get("CheckPrinting_StubHistory")!; }

        public static string CheckPrinting_PrintPaychecks { get => Get("CheckPrinting_PrintPaychecks")!; }

        public static string CheckPrinting_PrintPayStubs { get => Get("CheckPrinting_PrintPayStubs")!; }

        public static string CheckPrinting_Hide { get => Get("CheckPrinting_Hide")!; }

        public static string PricingOptimization_Title { get => Get("PricingOptimization_Title")!; }

        public static string PricingOptimization_Subtitle { get => Get("PricingOptimization_Subtitle")!; }

        public static string PricingOptimization_Filters { get => Get("PricingOptimization_Filters")!; }

        public static string PricingOptimization_Start { get => Get("PricingOptimization_Start")!; }

        public static string PricingOptimization_End { get => Get("PricingOptimization_End")!; }

        public static string PricingOptimization_Store { get => Get("PricingOptimization_Store")!; }

        public static string PricingOptimization_Category { get => Get("PricingOptimization_Category")!; }

        public static string PricingOptimization_CostLayer { get => Get("PricingOptimization_CostLayer")!; }

        public static string PricingOptimization_RunOptimization { get => Get("PricingOptimization_RunOptimization")!; }

        public static string TaxPaymentCenter_Title { get => Get("TaxPaymentCenter_Title")!; }

        public static string TaxPaymentCenter_EmployerFormat { get => Get("TaxPaymentCenter_EmployerFormat")!; }

        public static string TaxPaymentCenter_AutoPayEnabled { get => Get("TaxPaymentCenter_AutoPayEnabled")!; }

        public static string TaxPaymentCenter_SaveAutoPay { get => Get("TaxPaymentCenter_SaveAutoPay")!; }

        public static string TaxPaymentCenter_GenerateSchedule { get => Get("TaxPaymentCenter_GenerateSchedule")!; }

        public static string TaxPaymentCenter_RunAutoPayNow { get => Get("TaxPaymentCenter_RunAutoPayNow")!; }

        public static string TaxAutoPay_ConfirmRun { get => Get("TaxAutoPay_ConfirmRun")!; }

        public static string TaxAutoPay_MissingEftpsCredentials { get => Get("TaxAutoPay_MissingEftpsCredentials")!; }

        public static string TaxAutoPay_MissingStateCredentials { get => Get("TaxAutoPay_MissingStateCredentials")!; }

        public static string TaxAutoPay_NoDueItems { get => Get("TaxAutoPay_NoDueItems")!; }

        public static string TaxAutoPay_NoDueAfterSchedule { get => Get("TaxAutoPay_NoDueAfterSchedule")!; }

        public static string TaxAutoPay_RunSummary { get => Get("TaxAutoPay_RunSummary")!; }

        public static string TaxAutoPay_GuidedStepPrefix { get => Get("TaxAutoPay_GuidedStepPrefix")!; }

        public static string TaxPaymentCenter_UpcomingPayments { get => Get("TaxPaymentCenter_UpcomingPayments")!; }

        public static string TaxPaymentCenter_ScheduledPayments { get => Get("TaxPaymentCenter_ScheduledPayments")!; }

        public static string TaxPaymentCenter_CompletedPayments { get => Get("TaxPaymentCenter_CompletedPayments")!; }

        public static string TaxPaymentCenter_FailedPayments { get => Get("TaxPaymentCenter_FailedPayments")!; }

        public static string TaxPaymentCenter_ColEmployer { get => Get("TaxPaymentCenter_ColEmployer")!; }

        public static string TaxPaymentCenter_ColTaxType { get => Get("TaxPaymentCenter_ColTaxType")!; }

        public static string TaxPaymentCenter_ColAmount { get => Get("TaxPaymentCenter_ColAmount")!; }

        public static string TaxPaymentCenter_ColDueDate { get => Get("TaxPaymentCenter_ColDueDate")!; }

        public static string TaxPaymentCenter_ColConfirmation { get => Get("TaxPaymentCenter_ColConfirmation")!; }

        public static string TaxPaymentCenter_ColActions { get => Get("TaxPaymentCenter_ColActions")!; }

        public static string TaxPaymentCenter_ColRetry { get => Get("TaxPaymentCenter_ColRetry")!; }

        public static string TaxPaymentCenter_RetryPayment { get => Get("TaxPaymentCenter_RetryPayment")!; }

        public static string TaxPaymentCenter_Poll { get => Get("TaxPaymentCenter_Poll")!; }

        public static string BillTracker_Title { get => Get("BillTracker_Title")!; }

        public static string BillTracker_CompanyFormat { get => Get("BillTracker_CompanyFormat")!; }

        public static string BillTracker_AddBill { get => Get("BillTracker_AddBill")!; }

        public static string BillTracker_Recurring { get => Get("BillTracker_Recurring")!; }

        public static string BillTracker_Categories { get => Get("BillTracker_Categories")!; }

        public static string BillTracker_Vendors { get => Get("BillTracker_Vendors")!; }

        public static string ExpenseTracker_Title { get => Get("ExpenseTracker_Title")!; }

        public static string ExpenseTracker_CompanyFormat { get => Get("ExpenseTracker_CompanyFormat")!; }

        public static string ExpenseTracker_AddExpense { get => Get("ExpenseTracker_AddExpense")!; }

        public static string ExpenseTracker_Categories { get => Get("ExpenseTracker_Categories")!; }

        public static string ExpenseTracker_Vendors { get => Get("ExpenseTracker_Vendors")!; }

        public static string ExpenseTracker_SimpleMode { get => Get("ExpenseTracker_SimpleMode")!; }

        public static string ExpenseTracker_IncludePayrollAuto { get => Get("ExpenseTracker_IncludePayrollAuto")!; }

        public static string ExpenseTracker_IncludePayrollAutoTooltip { get => Get("ExpenseTracker_IncludePayrollAutoTooltip")!; }

        public static string ExpenseTracker_FinanceAutoPayroll { get => Get("ExpenseTracker_FinanceAutoPayroll")!; }

        public static string ExpenseTracker_AccountingBasis { get => Get("ExpenseTracker_AccountingBasis")!; }

        public static string ExpenseTracker_SplitEmployerTaxRemittance { get => Get("ExpenseTracker_SplitEmployerTaxRemittance")!; }

        public static string ExpenseTracker_SplitEmployerTaxRemittanceTooltip { get => Get("ExpenseTracker_SplitEmployerTaxRemittanceTooltip")!; }

        public static string ExpenseTracker_AllocateLaborByStore { get => Get("ExpenseTracker_AllocateLaborByStore")!; }

        public static string ExpenseTracker_AllocateLaborByStoreTooltip { get => Get("ExpenseTracker_AllocateLaborByStoreTooltip")!; }

        public static string ExecutiveDashboard_Title { get => Get("ExecutiveDashboard_Title")!; }

        public static string ExecutiveDashboard_Subtitle { get => Get("ExecutiveDashboard_Subtitle")!; }

        public static string ExecutiveDashboard_SimpleMode { get => Get("ExecutiveDashboard_SimpleMode")!; }

        public static string ExecutiveDashboard_Filters { get => Get("ExecutiveDashboard_Filters")!; }

        public static string ExecutiveDashboard_IncludeUnpaidBills { get => Get("ExecutiveDashboard_IncludeUnpaidBills")!; }

        public static string ExecutiveDashboard_ApplyFilters { get => Get("ExecutiveDashboard_ApplyFilters")!; }

        public static string PricingOptimization_CurrentPrice { get => Get("PricingOptimization_CurrentPrice")!; }

        public static string PricingOptimization_RecommendedPrice { get => Get("PricingOptimization_RecommendedPrice")!; }

        public static string PricingOptimization_ExpectedMargin { get => Get("PricingOptimization_ExpectedMargin")!; }

        public static string PricingOptimization_RevenueImpact { get => Get("PricingOptimization_RevenueImpact")!; }

        public static string PricingOptimization_DemandScore { get => Get("PricingOptimization_DemandScore")!; }

        public static string PricingOptimization_ElasticityScore { get => Get("PricingOptimization_ElasticityScore")!; }

        public static string PricingOptimization_WhatIfSimulator { get => Get("PricingOptimization_WhatIfSimulator")!; }

        public static string PricingOptimization_ProposedPrice { get => Get("PricingOptimization_ProposedPrice")!; }

        public static string PricingOptimization_HorizonMonths { get => Get("PricingOptimization_HorizonMonths")!; }

        public static string PricingOptimization_RunWhatIf { get => Get("PricingOptimization_RunWhatIf")!; }

        public static string PricingOptimization_RevenueDelta { get => Get("PricingOptimization_RevenueDelta")!; }

        public static string PricingOptimization_Margin { get => Get("PricingOptimization_Margin")!; }

        public static string PricingOptimization_StockoutRisk { get => Get("PricingOptimization_StockoutRisk")!; }

        public static string PricingOptimization_ProductServiceRecommendations { get => Get("PricingOptimization_ProductServiceRecommendations")!; }

        public static string PricingOptimization_ColProductService { get => Get("PricingOptimization_ColProductService")!; }

        public static string PricingOptimization_ColRecommended { get => Get("PricingOptimization_ColRecommended")!; }

        public static string PricingOptimization_ColEffectiveCost { get => Get("PricingOptimization_ColEffectiveCost")!; }

        public static string PricingOptimization_ColCostDeltaPercent { get => Get("PricingOptimization_ColCostDeltaPercent")!; }

        public static string PricingOptimization_ColMarginPercent { get => Get("PricingOptimization_ColMarginPercent")!; }

        public static string PricingOptimization_ColDemand { get => Get("PricingOptimization_ColDemand")!; }

        public static string PricingOptimization_ColInventory { get => Get("PricingOptimization_ColInventory")!; }

        public static string PricingOptimization_ColStockAdjustmentPercent { get => Get("PricingOptimization_ColStockAdjustmentPercent")!; }

        public static string PricingOptimization_ColApplyPrice { get => Get("PricingOptimization_ColApplyPrice")!; }

        public static string PricingOptimization_ColViewDetails { get => Get("PricingOptimization_ColViewDetails")!; }

        public static string PricingOptimization_Details { get => Get("PricingOptimization_Details")!; }

        public static string PricingOptimization_PriceImpactForecast { get => Get("PricingOptimization_PriceImpactForecast")!; }

        public static string PricingOptimization_RevenuePrefix { get => Get("PricingOptimization_RevenuePrefix")!; }

        public static string PricingOptimization_MarginPrefix { get => Get("PricingOptimization_MarginPrefix")!; }

        public static string PricingOptimization_DemandSeasonalityCurves { get => Get("PricingOptimization_DemandSeasonalityCurves")!; }

        public static string PricingOptimization_CategoryLevelInsights { get => Get("PricingOptimization_CategoryLevelInsights")!; }

        public static string PricingOptimization_ColUnderpriced { get => Get("PricingOptimization_ColUnderpriced")!; }

        public static string PricingOptimization_ColOverpriced { get => Get("PricingOptimization_ColOverpriced")!; }

        public static string PricingOptimization_ColHighMarginOpportunities { get => Get("PricingOptimization_ColHighMarginOpportunities")!; }

        public static string PricingOptimization_ColLowMarginRisks { get => Get("PricingOptimization_ColLowMarginRisks")!; }

        public static string PricingOptimization_ColSeasonalAdjustment { get => Get("PricingOptimization_ColSeasonalAdjustment")!; }

        public static string PricingOptimization_StoreLevelPricingInsights { get => Get("PricingOptimization_StoreLevelPricingInsights")!; }

        public static string PricingOptimization_ColAvgCurrent { get => Get("PricingOptimization_ColAvgCurrent")!; }

        public static string PricingOptimization_ColAvgRecommended { get => Get("PricingOptimization_ColAvgRecommended")!; }

        public static string PricingOptimization_ColProfitImpactPercent { get => Get("PricingOptimization_ColProfitImpactPercent")!; }

        public static string BillTracker_Filters { get => Get("BillTracker_Filters")!; }

        public static string BillTracker_ToggleFilters { get => Get("BillTracker_ToggleFilters")!; }

        public static string BillTracker_StartDate { get => Get("BillTracker_StartDate")!; }

        public static string BillTracker_EndDate { get => Get("BillTracker_EndDate")!; }

        public static string BillTracker_Category { get => Get("BillTracker_Category")!; }

        public static string BillTracker_Vendor { get => Get("BillTracker_Vendor")!; }

        public static string BillTracker_Status { get => Get("BillTracker_Status")!; }

        public static string BillTracker_Store { get => Get("BillTracker_Store")!; }

        public static string BillTracker_TotalBillsDue { get => Get("BillTracker_TotalBillsDue")!; }

        public static string BillTracker_OverdueBills { get => Get("BillTracker_OverdueBills")!; }

        public static string BillTracker_DueThisWeek { get => Get("BillTracker_DueThisWeek")!; }

        public static string BillTracker_LargestUpcomingBill { get => Get("BillTracker_LargestUpcomingBill")!; }

        public static string BillTracker_OutstandingBalance { get => Get("BillTracker_OutstandingBalance")!; }

        public static string BillTracker_BillsByCategory { get => Get("BillTracker_BillsByCategory")!; }

        public static string BillTracker_BillsByVendor { get => Get("BillTracker_BillsByVendor")!; }

        public static string BillTracker_BillsByDueDateTimeline { get => Get("BillTracker_BillsByDueDateTimeline")!; }

        public static string BillTracker_PaidVsUnpaid { get => Get("BillTracker_PaidVsUnpaid")!; }

        public static string BillTracker_BillLedger { get => Get("BillTracker_BillLedger")!; }

        public static string BillTracker_ColDueDate { get => Get("BillTracker_ColDueDate")!; }

        public static string BillTracker_ColDescription { get => Get("BillTracker_ColDescription")!; }

        public static string BillTracker_ColAmount { get => Get("BillTracker_ColAmount")!; }

        public static string BillTracker_ColAmountPaid { get => Get("BillTracker_ColAmountPaid")!; }

        public static string BillTracker_ColBalance { get => Get("BillTracker_ColBalance")!; }

        public static string BillTracker_ColPaymentMethod { get => Get("BillTracker_ColPaymentMethod")!; }

        public static string BillTracker_ColPayBill { get => Get("BillTracker_ColPayBill")!; }

        public static string BillTracker_Pay { get => Get("BillTracker_Pay")!; }

        public static string BillTracker_ColEdit { get => Get("BillTracker_ColEdit")!; }

        public static string BillTracker_Edit { get => Get("BillTracker_Edit")!; }

        public static string BillTracker_ApplyFilters { get => Get("BillTracker_ApplyFilters")!; }

        public static string ExpenseTracker_Filters { get => Get("ExpenseTracker_Filters")!; }

        public static string ExpenseTracker_ToggleFilters { get => Get("ExpenseTracker_ToggleFilters")!; }

        public static string ExpenseTracker_DateRange { get => Get("ExpenseTracker_DateRange")!; }

        public static string ExpenseTracker_StartDate { get => Get("ExpenseTracker_StartDate")!; }

        public static string ExpenseTracker_EndDate { get => Get("ExpenseTracker_EndDate")!; }

        public static string ExpenseTracker_Category { get => Get("ExpenseTracker_Category")!; }

        public static string ExpenseTracker_Vendor { get => Get("ExpenseTracker_Vendor")!; }

        public static string ExpenseTracker_PaymentStore { get => Get("ExpenseTracker_PaymentStore")!; }

        public static string ExpenseTracker_TotalExpenses { get => Get("ExpenseTracker_TotalExpenses")!; }

        public static string ExpenseTracker_MonthlyBurnRate { get => Get("ExpenseTracker_MonthlyBurnRate")!; }

        public static string ExpenseTracker_LargestCategory { get => Get("ExpenseTracker_LargestCategory")!; }

        public static string ExpenseTracker_TopVendor { get => Get("ExpenseTracker_TopVendor")!; }

        public static string ExpenseTracker_NetIncome { get => Get("ExpenseTracker_NetIncome")!; }

        public static string ExpenseTracker_NetProfitSnapshot { get => Get("ExpenseTracker_NetProfitSnapshot")!; }

        public static string ExpenseTracker_ProfitabilityViewSelectedFilters { get => Get("ExpenseTracker_ProfitabilityViewSelectedFilters")!; }

        public static string ExpenseTracker_TotalIncome { get => Get("ExpenseTracker_TotalIncome")!; }

        public static string ExpenseTracker_TotalExpense { get => Get("ExpenseTracker_TotalExpense")!; }

        public static string ExpenseTracker_NetProfit { get => Get("ExpenseTracker_NetProfit")!; }

        public static string ExpenseTracker_NetMargin { get => Get("ExpenseTracker_NetMargin")!; }

        public static string ExpenseTracker_ExpensesOverTime { get => Get("ExpenseTracker_ExpensesOverTime")!; }

        public static string ExpenseTracker_ExpensesByCategory { get => Get("ExpenseTracker_ExpensesByCategory")!; }

        public static string ExpenseTracker_ExpensesByVendor { get => Get("ExpenseTracker_ExpensesByVendor")!; }

        public static string ExpenseTracker_PaymentMethodBreakdown { get => Get("ExpenseTracker_PaymentMethodBreakdown")!; }

        public static string ExpenseTracker_LedgerEntries { get => Get("ExpenseTracker_LedgerEntries")!; }

        public static string ExpenseTracker_ColDate { get => Get("ExpenseTracker_ColDate")!; }

        public static string ExpenseTracker_ColDescription { get => Get("ExpenseTracker_ColDescription")!; }

        public static string ExpenseTracker_ColAmount { get => Get("ExpenseTracker_ColAmount")!; }

        public static string ExpenseTracker_ColPayment { get => Get("ExpenseTracker_ColPayment")!; }

        public static string ExpenseTracker_ColStore { get => Get("ExpenseTracker_ColStore")!; }

        public static string ExpenseTracker_ColRunningBalance { get => Get("ExpenseTracker_ColRunningBalance")!; }

        public static string ExpenseTracker_ApplyFilters { get => Get("ExpenseTracker_ApplyFilters")!; }

        public static string ExpenseTracker_TabExpenses { get => Get("ExpenseTracker_TabExpenses")!; }

        public static string ExpenseTracker_TabNet { get => Get("ExpenseTracker_TabNet")!; }

        public static string ExpenseTracker_NetTabHelp { get => Get("ExpenseTracker_NetTabHelp")!; }

        public static string ExpenseTracker_AverageDailyExpense { get => Get("ExpenseTracker_AverageDailyExpense")!; }

        public static string ExpenseTracker_LedgerRowClickHint { get => Get("ExpenseTracker_LedgerRowClickHint")!; }

        public static string ExecutiveDashboard_Start { get => Get("ExecutiveDashboard_Start")!; }

        public static string ExecutiveDashboard_End { get => Get("ExecutiveDashboard_End")!; }

        public static string ExecutiveDashboard_Store { get => Get("ExecutiveDashboard_Store")!; }

        public static string ExecutiveDashboard_Category { get => Get("ExecutiveDashboard_Category")!; }

        public static string ExecutiveDashboard_Vendor { get => Get("ExecutiveDashboard_Vendor")!; }

        public static string ExecutiveDashboard_Customer { get => Get("ExecutiveDashboard_Customer")!; }

        public static string ExecutiveDashboard_Status { get => Get("ExecutiveDashboard_Status")!; }

        public static string ExecutiveDashboard_NetIncomeTrend { get => Get("ExecutiveDashboard_NetIncomeTrend")!; }

        public static string ExecutiveDashboard_IncomeVsExpenses { get => Get("ExecutiveDashboard_IncomeVsExpenses")!; }

        public static string ExecutiveDashboard_CashflowTimelineDaily { get => Get("ExecutiveDashboard_CashflowTimelineDaily")!; }

        public static string ExecutiveDashboard_BillsDueTimeline { get => Get("ExecutiveDashboard_BillsDueTimeline")!; }

        public static string ExecutiveDashboard_AraAging { get => Get("ExecutiveDashboard_AraAging")!; }

        public static string ExecutiveDashboard_ApAging { get => Get("ExecutiveDashboard_ApAging")!; }

        public static string ExecutiveDashboard_StorePerformance { get => Get("ExecutiveDashboard_StorePerformance")!; }

        public static string ExecutiveDashboard_ColStoreName { get => Get("ExecutiveDashboard_ColStoreName")!; }

        public static string ExecutiveDashboard_ColIncome { get => Get("ExecutiveDashboard_ColIncome")!; }

        public static string ExecutiveDashboard_ColExpenses { get => Get("ExecutiveDashboard_ColExpenses")!; }

        public static string ExecutiveDashboard_ColNetProfit { get => Get("ExecutiveDashboard_ColNetProfit")!; }

        public static string ExecutiveDashboard_ColLaborCostPercent { get => Get("ExecutiveDashboard_ColLaborCostPercent")!; }

        public static string ExecutiveDashboard_ColStoreScore { get => Get("ExecutiveDashboard_ColStoreScore")!; }

        public static string ExecutiveDashboard_ColDetail { get => Get("ExecutiveDashboard_ColDetail")!; }

        public static string ExecutiveDashboard_View { get => Get("ExecutiveDashboard_View")!; }

        public static string ExecutiveDashboard_BudgetVsActualSnapshot { get => Get("ExecutiveDashboard_BudgetVsActualSnapshot")!; }

        public static string ExecutiveDashboard_QuickActions { get => Get("ExecutiveDashboard_QuickActions")!; }

        public static string ExecutiveDashboard_AddIncome { get => Get("ExecutiveDashboard_AddIncome")!; }

        public static string ExecutiveDashboard_AddExpense { get => Get("ExecutiveDashboard_AddExpense")!; }

        public static string ExecutiveDashboard_AddBill { get => Get("ExecutiveDashboard_AddBill")!; }

        public static string ExecutiveDashboard_AddInvoiceAr { get => Get("ExecutiveDashboard_AddInvoiceAr")!; }

        public static string ExecutiveDashboard_PayBillAp { get => Get("ExecutiveDashboard_PayBillAp")!; }

        public static string ExecutiveDashboard_RunPayrollFuture { get => Get("ExecutiveDashboard_RunPayrollFuture")!; }

        public static string ExecutiveDashboard_GenerateReports { get => Get("ExecutiveDashboard_GenerateReports")!; }

        public static string IncomeTracker_Title { get => Get("IncomeTracker_Title")!; }

        public static string IncomeTracker_CompanyFormat { get => Get("IncomeTracker_CompanyFormat")!; }

        public static string IncomeTracker_AddIncome { get => Get("IncomeTracker_AddIncome")!; }

        public static string IncomeTracker_IncomeTypes { get => Get("IncomeTracker_IncomeTypes")!; }

        public static string IncomeTracker_SimpleMode { get => Get("IncomeTracker_SimpleMode")!; }

        public static string IncomeTracker_DisablePaycheckFallback { get => Get("IncomeTracker_DisablePaycheckFallback")!; }

        public static string IncomeTracker_DisablePaycheckFallback_ToolTip { get => Get("IncomeTracker_DisablePaycheckFallback_ToolTip")!; }

        public static string IncomeTracker_Filters { get => Get("IncomeTracker_Filters")!; }

        public static string IncomeTracker_ToggleFilters { get => Get("IncomeTracker_ToggleFilters")!; }

        public static string IncomeTracker_DateRange { get => Get("IncomeTracker_DateRange")!; }

        public static string IncomeTracker_StartDate { get => Get("IncomeTracker_StartDate")!; }

        public static string IncomeTracker_EndDate { get => Get("IncomeTracker_EndDate")!; }

        public static string IncomeTracker_Store { get => Get("IncomeTracker_Store")!; }

        public static string IncomeTracker_CategoryPayment { get => Get("IncomeTracker_CategoryPayment")!; }

        public static string IncomeTracker_TotalIncome { get => Get("IncomeTracker_TotalIncome")!; }

        public static string IncomeTracker_AverageDailyIncome { get => Get("IncomeTracker_AverageDailyIncome")!; }

        public static string IncomeTracker_HighestRevenueDay { get => Get("IncomeTracker_HighestRevenueDay")!; }

        public static string IncomeTracker_IncomeGrowth { get => Get("IncomeTracker_IncomeGrowth")!; }

        public static string IncomeTracker_ProjectedMonthEnd { get => Get("IncomeTracker_ProjectedMonthEnd")!; }

        public static string IncomeTracker_NetProfitSnapshot { get => Get("IncomeTracker_NetProfitSnapshot")!; }

        public static string IncomeTracker_IncomeVsExpenseSelectedFilters { get => Get("IncomeTracker_IncomeVsExpenseSelectedFilters")!; }

        public static string IncomeTracker_TotalExpense { get => Get("IncomeTracker_TotalExpense")!; }

        public static string IncomeTracker_NetProfit { get => Get("IncomeTracker_NetProfit")!; }

        public static string IncomeTracker_NetMargin { get => Get("IncomeTracker_NetMargin")!; }

        public static string IncomeTracker_IncomeOverTime { get => Get("IncomeTracker_IncomeOverTime")!; }

        public static string IncomeTracker_IncomeByCategory { get => Get("IncomeTracker_IncomeByCategory")!; }

        public static string IncomeTracker_IncomeByStoreLocation { get => Get("IncomeTracker_IncomeByStoreLocation")!; }

        public static string IncomeTracker_IncomeByPaymentMethod { get => Get("IncomeTracker_IncomeByPaymentMethod")!; }

        public static string IncomeTracker_BreakdownTables { get => Get("IncomeTracker_BreakdownTables")!; }

        public static string IncomeTracker_ColDate { get => Get("IncomeTracker_ColDate")!; }

        public static string IncomeTracker_ColIncome { get => Get("IncomeTracker_ColIncome")!; }

        public static string IncomeTracker_ColCategory { get => Get("IncomeTracker_ColCategory")!; }

        public static string IncomeTracker_ColStore { get => Get("IncomeTracker_ColStore")!; }
    }
}
