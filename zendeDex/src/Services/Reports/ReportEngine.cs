/*
 * Turns a report key into a ReportDataTable of string cells for a given company and filter.
 * GetDefinitions supplies the catalog of keys, and GenerateAsync dispatches on those keys.
 * Data-backed keys fetch typed rows from the injected ReportDataService and flatten them through
 * the reflection-based ToTable. Several keys return only a one-row guidance message, and the
 * migration key reads captured startup diagnostics rather than the data service. Every generated
 * table, including the fallback for an unrecognized key, is stamped with the requested key before
 * it is returned.
 */
using System.Reflection;
using System.Linq;

namespace zendeDex.Services.Reports;

/// <summary>
/// Apart from the injected service, it keeps no state between calls, and all of its helpers are
/// static. Two calls with the same key, company and filter therefore differ only if the underlying
/// data differs.
/// </summary>
public sealed class ReportEngine
{
    /// <summary>
    /// This is the only source of rows for the data-backed reports. The engine reformats what the
    /// service returns but never caches those rows or writes them back.
    /// </summary>
    private readonly ReportDataService _dataService;

    /// <summary>
    /// The service is not checked for null here. A null service surfaces only when GenerateAsync
    /// reaches a data-backed key, because the message and migration keys never touch it.
    /// </summary>
    public ReportEngine(ReportDataService dataService)
    {
        _dataService = dataService;
    }

    /// <summary>
    /// Each call returns a new array, so a caller that modifies its copy cannot affect later
    /// callers. The Key values here must match the case labels in GenerateAsync exactly. A key
    /// listed here without a matching label falls through to the "Unknown report" table. Titles are
    /// written out a second time in GenerateAsync, so renaming a report means changing both places.
    /// </summary>
    public IReadOnlyList<ReportDefinition> GetDefinitions()
    {
        // Category only groups entries in this catalog. GenerateAsync never reads it, and it has
        // no effect on how a report is built.
        return new[]
        {
            new ReportDefinition { Key = "payroll-summary", Title = "Payroll Summary Report", Description = "Department-level payroll totals by gross/net/taxes.", Category = ReportCategory.Payroll },
            new ReportDefinition { Key = "payroll-detail", Title = "Payroll Detail Report", Description = "Employee-level check detail for selected range.", Category = ReportCategory.Payroll },
            new ReportDefinition { Key = "employer-taxes", Title = "Employer Taxes Report", Description = "Monthly federal/state employer tax totals.", Category = ReportCategory.Taxes },
            new ReportDefinition { Key = "employee-taxes", Title = "Employee Taxes Report", Description = "Tax withholding breakdown by employee.", Category = ReportCategory.Taxes },
            new ReportDefinition { Key = "ytd-totals", Title = "YTD Totals Report", Description = "YTD gross, net, and taxes by employee.", Category = ReportCategory.Payroll },
            new ReportDefinition { Key = "gl-export", Title = "GL Export Report", Description = "Payroll journal lines for accounting export.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "quarterly-tax-liability", Title = "Quarterly Tax Liability Report", Description = "Quarterly federal/state liability view.", Category = ReportCategory.Taxes },
            new ReportDefinition { Key = "quarterly-wage-summary", Title = "Quarterly Wage Summary", Description = "Quarter-level wages/hours/headcount.", Category = ReportCategory.Taxes },
            new ReportDefinition { Key = "employee-earnings-record", Title = "Employee Earnings Record", Description = "Annualized earning/tip/piece-work record.", Category = ReportCategory.Employees },
            new ReportDefinition { Key = "employer-contribution-summary", Title = "Employer Contribution Summary", Description = "Employer-side tax/benefit contributions.", Category = ReportCategory.Taxes },
            new ReportDefinition { Key = "state-withholding-summary", Title = "State Withholding Summary", Description = "State withholding by period.", Category = ReportCategory.Taxes },
            new ReportDefinition { Key = "futa-suta-summary", Title = "FUTA/SUTA Summary", Description = "FUTA/SUTA taxable wage and tax estimate.", Category = ReportCategory.Taxes },
            new ReportDefinition { Key = "w2-w3-preview", Title = "W-2/W-3 Preview Report", Description = "Preview employee W-2 with W-3 totals.", Category = ReportCategory.YearEnd },
            new ReportDefinition { Key = "summary-1099", Title = "1099 Summary Report", Description = "Vendor 1099-NEC/MISC summary.", Category = ReportCategory.YearEnd },
            new ReportDefinition { Key = "efile-status", Title = "E-File Status Report", Description = "Submission status and acknowledgment tracking.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "payroll-register-by-check-date", Title = "Payroll register (by check date)", Description = "Register-style lines sorted by check date.", Category = ReportCategory.Payroll },
            new ReportDefinition { Key = "multi-store-labor-allocation", Title = "Multi-store labor allocation report", Description = "Labor hours and wage allocation by store.", Category = ReportCategory.Custom },
            new ReportDefinition { Key = "pto-liability", Title = "PTO liability report", Description = "PTO hours and liability by employee.", Category = ReportCategory.Custom },
            new ReportDefinition { Key = "garnishment-summary", Title = "Garnishment summary", Description = "Withholding/remittance by employee and agency.", Category = ReportCategory.Custom },
            new ReportDefinition { Key = "benefits-summary", Title = "Benefits summary", Description = "Employee and employer contribution totals.", Category = ReportCategory.Custom },
            new ReportDefinition { Key = "direct-deposit-batch", Title = "Direct deposit batch report", Description = "Direct-deposit batch view with prenote status.", Category = ReportCategory.Custom },
            new ReportDefinition { Key = "retro-pay-audit", Title = "Retro pay audit report", Description = "Retro pay corrections and deltas.", Category = ReportCategory.Custom },
            new ReportDefinition { Key = "payroll-corrections-audit", Title = "Payroll corrections audit report", Description = "Correction activity and status audit trail.", Category = ReportCategory.Custom },
            new ReportDefinition { Key = "compliance-scoring", Title = "Compliance scoring report", Description = "Historical compliance scoring trend.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "profit-loss-statement", Title = "Profit & Loss Statement", Description = "Full financial performance report combining income, expenses, and bills.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "cashflow-statement", Title = "Cashflow Statement", Description = "Full cash movement report (Operating, Investing, Financing).", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "cashflow-timeline", Title = "Cashflow Timeline", Description = "Daily/Weekly/Monthly cashflow visualization.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "ap-aging-30-60-90", Title = "Accounts Payable Aging (30/60/90)", Description = "Outstanding bills grouped by aging buckets.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "ar-aging-30-60-90", Title = "Accounts Receivable Aging (30/60/90)", Description = "Outstanding invoices grouped by aging buckets.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "executive-owner-dashboard", Title = "Executive Owner Dashboard", Description = "All financial and operational KPIs in one screen.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "ai-financial-advisor", Title = "AI Financial Advisor", Description = "Smart alerts, recommendations, and predictions.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "ai-pricing-optimization", Title = "AI Pricing Optimization", Description = "Smart price recommendations based on demand, margin, and seasonality.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "accounting-close-integrity", Title = "Accounting Close & Integrity", Description = "Lock periods, run integrity checks, and apply safe auto-repairs.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "bank-reconciliation", Title = "Bank Reconciliation", Description = "Match bank statements to ledger entries and reconcile cash accounts.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "bank-feed-sync-ops", Title = "Bank Feed Sync Ops", Description = "Connection health and feed sync run outcomes by provider/account.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "authorization-policy-audit", Title = "Authorization Policy Audit", Description = "Allowed/denied policy checks for privileged operations by role and module.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "payroll-finalization-gate-certificates", Title = "Payroll Finalization Gate Certificates", Description = "Pass certificates with readiness score and signed finalization context for each finalized payroll batch.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "payroll-finalization-risk-trend", Title = "Payroll Finalization Risk Trend", Description = "One row per day: how many batches were ready to finalize vs still needing review, plus the average finalization gate score.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "ar-ap-collections-automation", Title = "AR/AP Collections Automation", Description = "AR reminder cadence/escalation and AP cash-priority batching automation.", Category = ReportCategory.Accounting },
            new ReportDefinition { Key = "migration-startup-diagnostics", Title = "Migration Startup Diagnostics", Description = "Startup migration timing/failure diagnostics for company database hardening.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "payroll-tax-replay-audit", Title = "Payroll Tax Replay Audit", Description = "Deterministic tax replay variance by paycheck using captured ruleset snapshots.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "payroll-tax-explainability", Title = "Payroll Tax Explainability Ledger", Description = "Trace-level explanations of bracket/ruleset effects per paycheck.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "filing-gate-exceptions", Title = "Filing Gate Exceptions", Description = "Actionable variance, rejection, and correction exceptions before production filing.", Category = ReportCategory.Compliance },
            new ReportDefinition { Key = "audit-trail", Title = "Audit Trail", Description = "Full system-wide change log with before/after values.", Category = ReportCategory.Accounting }
        };
    }

    /// <summary>
    /// Only the arm whose label matches reportKey is evaluated, so only that one data-service call
    /// is awaited. The string match is ordinal and case-sensitive: "Payroll-Summary" does not match
    /// "payroll-summary" and returns the unknown-report table. The filter and cancellationToken are
    /// passed only to the data-service calls. The message arms and the migration arm ignore both.
    /// </summary>
    public async Task<ReportDataTable> GenerateAsync(Guid companyId, string reportKey, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // The message arms build a fixed single-column table with one row of guidance text. Their
        // keys are still listed in GetDefinitions, but this method produces no figures for them.
        // The rows in those arms use an OrdinalIgnoreCase dictionary. The fallback row uses the
        // default, case-sensitive comparer, so a lookup on that row must use "Message" spelled
        // exactly.
        var table = reportKey switch
        {
            "payroll-summary" => ToTable("Payroll Summary Report", await _dataService.GetPayrollSummaryAsync(companyId, filter, cancellationToken)),
            "payroll-detail" => BuildPayrollDetailTable(await _dataService.GetPayrollDetailAsync(companyId, filter, cancellationToken)),
            "employer-taxes" => ToTable("Employer Taxes Report", await _dataService.GetEmployerTaxesAsync(companyId, filter, cancellationToken)),
            "employee-taxes" => ToTable("Employee Taxes Report", await _dataService.GetEmployeeTaxesAsync(companyId, filter, cancellationToken)),
            "ytd-totals" => ToTable("YTD Totals Report", await _dataService.GetYtdTotalsAsync(companyId, filter, cancellationToken)),
            "gl-export" => ToTable("GL Export Report", await _dataService.GetGlExportAsync(companyId, filter, cancellationToken)),
            "quarterly-tax-liability" => ToTable("Quarterly Tax Liability Report", await _dataService.GetQuarterlyTaxLiabilityAsync(companyId, filter, cancellationToken)),
            "quarterly-wage-summary" => ToTable("Quarterly Wage Summary", await _dataService.GetQuarterlyWageSummaryAsync(companyId, filter, cancellationToken)),
            "employee-earnings-record" => ToTable("Employee Earnings Record", await _dataService.GetEmployeeEarningsRecordAsync(companyId, filter, cancellationToken)),
            "employer-contribution-summary" => ToTable("Employer Contribution Summary", await _dataService.GetEmployerContributionSummaryAsync(companyId, filter, cancellationToken)),
            "state-withholding-summary" => ToTable("State Withholding Summary", await _dataService.GetStateWithholdingSummaryAsync(companyId, filter, cancellationToken)),
            "futa-suta-summary" => ToTable("FUTA/SUTA Summary", await _dataService.GetFutaSutaSummaryAsync(companyId, filter, cancellationToken)),
            "w2-w3-preview" => ToTable("W-2/W-3 Preview Report", await _dataService.GetW2W3PreviewAsync(companyId, filter, cancellationToken)),
            "summary-1099" => ToTable("1099 Summary Report", await _dataService.GetSummary1099Async(companyId, filter, cancellationToken)),
            "efile-status" => ToTable("E-File Status Report", await _dataService.GetEFileStatusAsync(companyId, filter, cancellationToken)),
            "payroll-register-by-check-date" => ToTable("Payroll register (by check date)", await _dataService.GetPayrollRegisterByCheckDateAsync(companyId, filter, cancellationToken)),
            "multi-store-labor-allocation" => ToTable("Multi-store labor allocation report", await _dataService.GetMultiStoreLaborAllocationAsync(companyId, filter, cancellationToken)),
            "pto-liability" => ToTable("PTO liability report", await _dataService.GetPtoLiabilityAsync(companyId, filter, cancellationToken)),
            "garnishment-summary" => ToTable("Garnishment summary", await _dataService.GetGarnishmentSummaryAsync(companyId, filter, cancellationToken)),
            "benefits-summary" => ToTable("Benefits summary", await _dataService.GetBenefitsSummaryAsync(companyId, filter, cancellationToken)),
            "direct-deposit-batch" => ToTable("Direct deposit batch report", await _dataService.GetDirectDepositBatchAsync(companyId, filter, cancellationToken)),
            "retro-pay-audit" => ToTable("Retro pay audit report", await _dataService.GetRetroPayAuditAsync(companyId, filter, cancellationToken)),
            "payroll-corrections-audit" => ToTable("Payroll corrections audit report", await _dataService.GetPayrollCorrectionsAuditAsync(companyId, filter, cancellationToken)),
            "compliance-scoring" => ToTable("Compliance scoring report", await _dataService.GetComplianceScoringHistoryAsync(companyId, filter, cancellationToken)),
            "profit-loss-statement" => new ReportDataTable
            { 
                ReportTitle = "Profit & Loss Statement", 
                Columns = new[] { "Message" }, 
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Profit & Loss report card to open the advanced P&L dashboard." } } 
            },
            "cashflow-statement" => new ReportDataTable
            { 
                ReportTitle = "Cashflow Statement", 
                Columns = new[] { "Message" }, 
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Cashflow Statement report card to open the advanced cashflow dashboard." } } 
            },
            "cashflow-timeline" => new ReportDataTable
            { 
                ReportTitle = "Cashflow Timeline", 
                Columns = new[] { "Message" }, 
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Cashflow Timeline report card to open the advanced timeline dashboard." } } 
            },
            "ap-aging-30-60-90" => new ReportDataTable
            { 
                ReportTitle = "Accounts Payable Aging (30/60/90)", 
                Columns = new[] { "Message" }, 
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Accounts Payable Aging report card to open the advanced AP aging dashboard." } } 
            },
            "ar-aging-30-60-90" => new ReportDataTable
            { 
                ReportTitle = "Accounts Receivable Aging (30/60/90)", 
                Columns = new[] { "Message" }, 
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Accounts Receivable Aging report card to open the advanced AR aging dashboard." } } 
            },
            "executive-owner-dashboard" => new ReportDataTable
            { 
                ReportTitle = "Executive Owner Dashboard", 
                Columns = new[] { "Message" }, 
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Executive Owner Dashboard report card to open the advanced executive dashboard." } } 
            },
            "ai-financial-advisor" => new ReportDataTable
            { 
                ReportTitle = "AI Financial Advisor", 
                Columns = new[] { "Message" }, 
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the AI Financial Advisor report card to open the advisor dashboard." } } 
            },
            "ai-pricing-optimization" => new ReportDataTable
            {
                ReportTitle = "AI Pricing Optimization",
                Columns = new[] { "Message" },
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the AI Pricing Optimization report card to open the pricing advisor." } }
            },
            "accounting-close-integrity" => new ReportDataTable
            {
                ReportTitle = "Accounting Close & Integrity",
                Columns = new[] { "Message" },
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Accounting Close & Integrity report card to open period locks and integrity controls." } }
            },
            "bank-reconciliation" => new ReportDataTable
            {
                ReportTitle = "Bank Reconciliation",
                Columns = new[] { "Message" },
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Bank Reconciliation report card to open the reconciliation dashboard." } }
            },
            "bank-feed-sync-ops" => ToTable("Bank Feed Sync Ops", await _dataService.GetBankFeedSyncOpsAsync(companyId, filter, cancellationToken)),
            "authorization-policy-audit" => ToTable("Authorization Policy Audit", await _dataService.GetAuthorizationPolicyAuditAsync(companyId, filter, cancellationToken)),
            "payroll-finalization-gate-certificates" => ToTable("Payroll Finalization Gate Certificates", await _dataService.GetPayrollFinalizationGateCertificateAuditForPeriodAsync(companyId, filter, cancellationToken)),
            "payroll-finalization-risk-trend" => ToTable("Payroll Finalization Risk Trend", await _dataService.GetPayrollFinalizationRiskTrendAsync(companyId, filter, cancellationToken)),
            "ar-ap-collections-automation" => new ReportDataTable
            {
                ReportTitle = "AR/AP Collections Automation",
                Columns = new[] { "Message" },
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the AR/AP Collections Automation report card to open automation planning." } }
            },
            "migration-startup-diagnostics" => BuildMigrationDiagnosticsTable(companyId),
            "payroll-tax-replay-audit" => ToTable("Payroll Tax Replay Audit", await _dataService.GetPayrollTaxReplayAuditAsync(companyId, filter, cancellationToken)),
            "payroll-tax-explainability" => ToTable("Payroll Tax Explainability Ledger", await _dataService.GetPayrollTaxExplainabilityAsync(companyId, filter, cancellationToken)),
            "filing-gate-exceptions" => ToTable("Filing Gate Exceptions", await _dataService.GetPayrollFilingGateLogRowsAsync(companyId, filter, cancellationToken)),
            "audit-trail" => new ReportDataTable
            {
                ReportTitle = "Audit Trail",
                Columns = new[] { "Message" },
                Rows = new List<Dictionary<string, string>> { new(StringComparer.OrdinalIgnoreCase) { ["Message"] = "Use the Audit Trail report card to open the full audit dashboard." } }
            },
            _ => new ReportDataTable
            {
                ReportTitle = "Unknown report",
                Columns = new[] { "Message" },
                Rows = new List<Dictionary<string, string>> { new() { ["Message"] = $"Unknown report key '{reportKey}'." } }
            }
        };

        // The key is assigned after the switch so that every arm carries it, and no arm has to set
        // it. BuildPayrollDetailTable returns a new table that copies no key, and this assignment
        // is what supplies it. For an unknown key "foo", the result has ReportTitle "Unknown
        // report" and ReportKey "foo", exactly as passed in.
        table.ReportKey = reportKey;
        return table;
    }

    /// <summary>
    /// Runs synchronously and takes no filter, so it always shows the latest captured report for
    /// the company, whatever the date range. Both of its outcomes use the same title and the same
    /// six columns.
    /// </summary>
    private static ReportDataTable BuildMigrationDiagnosticsTable(Guid companyId)
    {
        // Both the placeholder row and each step row fill all six of these keys. Because of that,
        // every row lines up with Columns, and no consumer sees a missing cell.
        var columns = new[]
        {
            "Step",
            "Succeeded",
            "DurationMs",
            "Message",
            "StartedAtUtc",
            "TotalDurationMs"
        };

        // When no diagnostics have been captured for this company, the method returns one
        // placeholder row instead of an empty table. The user then sees an explanation rather than
        // a blank grid.
        if (!zendeDex.Database.CompanyMigrationDiagnostics.TryGetLatest(companyId, out var report))
        {
            return new ReportDataTable
            {
                ReportTitle = "Migration Startup Diagnostics",
                Columns = columns,
                Rows = new List<Dictionary<string, string>>
                {
                    new(StringComparer.OrdinalIgnoreCase)
                    {
                        // This sentinel row can be told apart from real data by Step "NoData"
                        // together with the empty StartedAtUtc. Both duration columns hold "0"
                        // instead of being left blank.
                        ["Step"] = "NoData",
                        ["Succeeded"] = "False",
                        ["DurationMs"] = "0",
                        ["Message"] = "No migration diagnostics captured yet for this company.",
                        ["StartedAtUtc"] = string.Empty,
                        ["TotalDurationMs"] = "0"
                    }
                }
            };
        }

        // Each captured step becomes one row. The report-level StartedAtUtc and TotalDurationMs
        // are repeated on every row, so a single row carries its full context. StartedAtUtc uses
        // the round-trip "O" format, which keeps the time and any sub-second part, unlike ToTable,
        // which cuts dates down to yyyy-MM-dd. If a captured report has no steps, the result has
        // zero rows; the one-row placeholder appears only when TryGetLatest fails.
        var rows = report.Steps
            .Select(step => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["Step"] = step.Name,
                ["Succeeded"] = step.Succeeded ? "True" : "False",
                ["DurationMs"] = step.DurationMs.ToString(),
                ["Message"] = step.Message,
                ["StartedAtUtc"] = report.StartedAtUtc.ToString("O"),
                ["TotalDurationMs"] = report.TotalDurationMs.ToString()
            })
            .ToList();

        // Only the title, columns and rows are set. Company name, period label and the other
        // header fields keep whatever defaults ReportDataTable gives them.
        return new ReportDataTable
        {
            ReportTitle = "Migration Startup Diagnostics",
            Columns = columns,
            Rows = rows
        };
    }

    /// <summary>
    /// Builds the generic table first, then renames the masked SSN column to a display header.
    /// Column order and cell values are left unchanged. The rename happens only when ToTable
    /// produced an "EmployeeSsnMasked" column, matched case-insensitively. Otherwise the generic
    /// table is returned as it is.
    /// </summary>
    private static ReportDataTable BuildPayrollDetailTable(IReadOnlyList<ReportDataService.PayrollDetailRowDto> rows)
    {
        var table = ToTable("Payroll Detail Report", rows);
        if (!table.Columns.Contains("EmployeeSsnMasked", StringComparer.OrdinalIgnoreCase))
        {
            return table;
        }

        // Renames the column in place, keeping its position. For example, columns [A,
        // EmployeeSsnMasked, B] become [A, Employee SSN (Masked), B]. Every other name passes
        // through untouched.
        var visibleColumns = table.Columns
            .Select(c => string.Equals(c, "EmployeeSsnMasked", StringComparison.OrdinalIgnoreCase) ? "Employee SSN (Masked)" : c)
            .ToList();

        // The rows must be rebuilt, because each row dictionary is keyed by column name. A row
        // still keyed "EmployeeSsnMasked" would not match the new header. Each copy is driven by
        // the original Columns list, so every output row gets exactly one key per column.
        var visibleRows = table.Rows
            .Select(row =>
            {
                var copy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var column in table.Columns)
                {
                    var target = string.Equals(column, "EmployeeSsnMasked", StringComparison.OrdinalIgnoreCase)
                        ? "Employee SSN (Masked)"
                        : column;
                    // If a source row has no entry for a column, the cell becomes an empty string
                    // instead of failing. This keeps every copied row complete.
                    copy[target] = row.TryGetValue(column, out var value) ? value : string.Empty;
                }

                return copy;
            })
            .ToList();

        // Copies the header metadata from the generic table onto the new one. ToTable sets only
        // the title, so the other header fields carry ReportDataTable's defaults. ReportKey is not
        // copied here; GenerateAsync sets it after this returns.
        return new ReportDataTable
        {
            ReportTitle = table.ReportTitle,
            CompanyName = table.CompanyName,
            ReportPeriodLabel = table.ReportPeriodLabel,
            GeneratedAtLocal = table.GeneratedAtLocal,
            ConfidentialityLabel = table.ConfidentialityLabel,
            Columns = visibleColumns,
            Rows = visibleRows
        };
    }

    /// <summary>
    /// Columns come from the public properties of the compile-time type T, not from each row's
    /// runtime type. A property that exists only on a derived class therefore never becomes a
    /// column. The column order is the order GetProperties returns. An empty rows list still yields
    /// the full column list, with zero rows.
    /// </summary>
    private static ReportDataTable ToTable<T>(string title, IReadOnlyList<T> rows)
    {
        // The property list is read once here and reused for every row. That keeps the column list
        // and each row's keys in step and avoids a reflection lookup for each row.
        var props = typeof(T).GetProperties();
        var columns = props.Select(p => p.Name).ToList();
        var table = new ReportDataTable
        {
            ReportTitle = title,
            Columns = columns,
            Rows = rows.Select(row =>
            {
                // Keys are case-insensitive, so callers can look up a cell without matching the
                // exact casing of the property name. A DTO with two properties whose names differ
                // only by case would collide here, and the later one would overwrite the earlier.
                var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in props)
                {
                    // GetValue boxes the value. A nullable DateTime or decimal arrives either as
                    // null or as the plain underlying type, so nullable values get the same
                    // formatting as non-nullable ones.
                    var value = p.GetValue(row);
                    // A null value becomes an empty cell. DateTime keeps only its date part, so a
                    // timestamp at 14:30 shows just the day. Decimal and double use "N2" under the
                    // current culture: 1234.5 becomes "1,234.50" with en-US settings. A float does
                    // not match the double pattern and falls to plain ToString, as do bools,
                    // integers and enums.
                    map[p.Name] = value switch
                    {
                        null => string.Empty,
                        DateTime dt => dt.ToString("yyyy-MM-dd"),
                        decimal d => d.ToString("N2"),
                        double d => d.ToString("N2"),
                        _ => value.ToString() ?? string.Empty
                    };
                }
                // Each row dictionary holds one key per property, so it always matches the Columns
                // list built above.
                return map;
            }).ToList()
        };
        // ReportKey is left unset here. GenerateAsync assigns it for every table that comes
        // through this path.
        return table;
    }
}
