/*
 * Runs one company's year-end filing for a given year, step by step. It checks that payroll rows
 * exist for the year, then renders the W-2, W-3, 1099-NEC, 1099-MISC and 1096 PDFs from overlay
 * specs. It writes the EFW2, FIRE and IRIS electronic files, copies each Copy B into portal
 * folders and logs each copy in the portal's SQLite access log. It then refreshes the compliance
 * score, reminder alerts and calendar, and builds a package. One YearEndJob carries the run's
 * status, errors, document paths and marker strings throughout, and is saved to the app database
 * as it moves through Pending, Running and Completed or Failed. While the run is in progress, an
 * in-memory map lets status reads see the live job.
 */
using zendeDex.EFile;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services.Compliance;
using zendeDex.Services.EFW2;
using zendeDex.Services.Calendar;
using zendeDex.Services.Portal;
using zendeDex.Services.Reminders;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.YearEnd;

/// <summary>
/// The run order is fixed, and any exception from a step stops every step after it, so a failed run
/// keeps only the outputs that earlier steps added to the job.
/// </summary>
public sealed class YearEndAutomationService : IYearEndAutomationService
{
    private readonly IDbContextFactory<AppDbContext> _appContextFactory;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    private readonly IVendor1099DataService _vendorService;
    private readonly IYearEndSummaryService _yearEndSummaryService;
    private readonly IYearEnd1099SummaryService _yearEnd1099SummaryService;
    private readonly IFIREGeneratorService _fireGeneratorService;
    private readonly IIRISGeneratorService _irisGeneratorService;
    private readonly Efw2GeneratorService _efw2GeneratorService;
    private readonly IFormOverlayService _overlayService;
    private readonly IPdfExportService _pdfExportService;
    private readonly IPortalManagementService _portalManagementService;
    private readonly IComplianceScoringService _complianceScoringService;
    private readonly IReminderEngineService _reminderEngineService;
    private readonly IComplianceCalendarBuilder _calendarBuilder;
    private readonly ICalendarExportService _calendarExportService;
    private readonly IYearEndPackageBuilder _packageBuilder;
    /// <summary>
    /// Maps JobId to the same YearEndJob instance that the run is mutating, so a status read during
    /// a run sees its lists grow. An entry exists only between the start of a run and its final
    /// save, on both the success and the failure path.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, YearEndJob> _runningJobs = new();

    public YearEndAutomationService(
        IDbContextFactory<AppDbContext> appContextFactory,
        ICompanyDbContextFactory companyDbFactory,
        ICompanyService companyService,
        IEmployeeService employeeService,
        IVendor1099DataService vendorService,
        IYearEndSummaryService yearEndSummaryService,
        IYearEnd1099SummaryService yearEnd1099SummaryService,
        IFIREGeneratorService fireGeneratorService,
        IIRISGeneratorService irisGeneratorService,
        Efw2GeneratorService efw2GeneratorService,
        IFormOverlayService overlayService,
        IPdfExportService pdfExportService,
        IPortalManagementService portalManagementService,
        IComplianceScoringService complianceScoringService,
        IReminderEngineService reminderEngineService,
        IComplianceCalendarBuilder calendarBuilder,
        ICalendarExportService calendarExportService,
        IYearEndPackageBuilder packageBuilder)
    {
        _appContextFactory = appContextFactory;
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
        _employeeService = employeeService;
        _vendorService = vendorService;
        _yearEndSummaryService = yearEndSummaryService;
        _yearEnd1099SummaryService = yearEnd1099SummaryService;
        _fireGeneratorService = fireGeneratorService;
        _irisGeneratorService = irisGeneratorService;
        _efw2GeneratorService = efw2GeneratorService;
        _overlayService = overlayService;
        _pdfExportService = pdfExportService;
        _portalManagementService = portalManagementService;
        _complianceScoringService = complianceScoringService;
        _reminderEngineService = reminderEngineService;
        _calendarBuilder = calendarBuilder;
        _calendarExportService = calendarExportService;
        _packageBuilder = packageBuilder;
    }

    /// <summary>
    /// Returns the job whether the run succeeds or fails; step failures, cancellation included,
    /// come back as a Failed job rather than an exception. An unknown company is different: it
    /// throws to the caller before any job is created or saved.
    /// </summary>
    public async Task<YearEndJob> RunYearEndAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken) ?? throw new InvalidOperationException("Company not found.");
        var job = new YearEndJob
        {
            JobId = Guid.NewGuid(),
            CompanyId = companyId,
            Year = year,
            Status = YearEndJobStatus.Pending,
            StartedAt = DateTime.UtcNow,
            CompletedAt = null
        };
        // The job is registered before the first save, so it can be read by id even if that save
        // fails; the catch block removes it again.
        _runningJobs[job.JobId] = job;

        try
        {
            // The first save inserts the row, because SaveJobAsync finds no existing row, so
            // Pending is briefly persisted; the second save updates the same row to Running.
            await SaveJobAsync(job, cancellationToken);
            job.Status = YearEndJobStatus.Running;
            await SaveJobAsync(job, cancellationToken);

            // Runs before the output folder is created, so a year with no paychecks fails without
            // creating a folder or any files.
            await ValidatePayrollDataAsync(companyId, year, job, cancellationToken);

            var outputDir = YearEndOutputPaths.GetDefaultYearEndDirectory(company.Name, year);
            Directory.CreateDirectory(outputDir);

            // The W-2 models are built once and reused for the PDFs and the portal copies, so both
            // come from the same data.
            var w2Models = await _yearEndSummaryService.GenerateAllW2sAsync(companyId, year, cancellationToken);
            await GenerateW2PdfsAsync(company, year, w2Models, outputDir, job, cancellationToken);

            var w3Model = await _yearEndSummaryService.GenerateW3Async(companyId, year, cancellationToken);
            await GenerateW3PdfAsync(year, w3Model, outputDir, job, cancellationToken);

            var necModels = await _yearEnd1099SummaryService.GenerateAll1099NecAsync(companyId, year, cancellationToken);
            var miscModels = await _yearEnd1099SummaryService.GenerateAll1099MiscAsync(companyId, year, cancellationToken);
            await Generate1099PdfsAsync(year, necModels, miscModels, outputDir, job, cancellationToken);

            var form1096 = await _yearEnd1099SummaryService.Generate1096Async(companyId, year, cancellationToken);
            await Generate1096PdfAsync(year, form1096, outputDir, job, cancellationToken);

            await GenerateElectronicFilesAsync(companyId, year, outputDir, job, cancellationToken);
            await UploadPortalDocumentsAsync(companyId, company, year, w2Models, necModels, miscModels, outputDir, job, cancellationToken);
            await UpdateComplianceAndReminderAndCalendarAsync(companyId, year, outputDir, job, cancellationToken);

            // The package builder is given the job's lists as they stand at this point.
            // GeneratedFiles also holds non-path marker strings such as "Validation:",
            // "PortalUpload:" and "ComplianceScore:" entries. The package path is added only
            // afterwards.
            var packagePath = await _packageBuilder.BuildPackageAsync(outputDir, company.Name, year, job.GeneratedDocuments, job.GeneratedFiles, cancellationToken);
            job.GeneratedFiles.Add(packagePath);

            job.Status = YearEndJobStatus.Completed;
            job.CompletedAt = DateTime.UtcNow;
            await SaveJobAsync(job, cancellationToken);
            // The job is removed only after the Completed row is saved, so a status read falls
            // back to the database only once the database holds the final state.
            _runningJobs.TryRemove(job.JobId, out _);
            return job;
        }
        catch (Exception ex)
        {
            // Only the exception message is kept. Documents and files added before the failure
            // stay in the job's lists.
            job.Errors.Add(ex.Message);
            job.Status = YearEndJobStatus.Failed;
            job.CompletedAt = DateTime.UtcNow;
            try
            {
                // Uses no cancellation token, so a cancelled run can still record its Failed
                // state.
                await SaveJobAsync(job, CancellationToken.None);
            }
            finally
            {
                // Runs even if the save throws; in that case the save's exception then reaches the
                // caller instead of the job being returned.
                _runningJobs.TryRemove(job.JobId, out _);
            }
            return job;
        }
    }

    /// <summary>
    /// Checks running jobs first, then the database, and throws if the id is in neither.
    /// </summary>
    public async Task<YearEndJob> GetJobStatusAsync(Guid jobId, CancellationToken cancellationToken = default)
    {
        if (_runningJobs.TryGetValue(jobId, out var running)) return running;
        await using var context = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        return await context.YearEndJobs.AsNoTracking().FirstOrDefaultAsync(x => x.JobId == jobId, cancellationToken)
            ?? throw new InvalidOperationException("Year-end job not found.");
    }

    /// <summary>
    /// Reads only persisted rows, newest StartedAt first. A running job appears here with whatever
    /// state its last save wrote.
    /// </summary>
    public async Task<IReadOnlyList<YearEndJob>> GetCompanyJobsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var context = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        return await context.YearEndJobs.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.StartedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Counts paychecks in the company's own database whose PayDate falls in the given year. For 52
    /// paychecks it records the marker "Validation: payroll rows for 2024 = 52" in GeneratedFiles,
    /// not a file path.
    /// </summary>
    private async Task ValidatePayrollDataAsync(Guid companyId, int year, YearEndJob job, CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var count = await db.Paychecks.AsNoTracking().CountAsync(p => p.PayDate.Year == year, cancellationToken);
        if (count == 0) throw new InvalidOperationException($"No payroll data found for {year}.");
        job.GeneratedFiles.Add($"Validation: payroll rows for {year} = {count}");
    }

    private async Task GenerateW2PdfsAsync(Company company, int year, IReadOnlyList<W2Model> models, string outputDir, YearEndJob job, CancellationToken cancellationToken)
    {
        // The set ignores case, so "Ann Lee" followed by "ann lee" gives "Ann_Lee" and then
        // "ann_lee_2": the second Add fails and n goes from 1 to 2.
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var model in models)
        {
            // Spaces become underscores before sanitizing, so "Ann Lee" becomes part of
            // "W2_Ann_Lee_2024_CopyB.pdf"; a repeated name gets a numeric suffix so each employee
            // keeps its own files.
            var baseName = ReportOutputPaths.SanitizeFileName(model.EmployeeName.Replace(' ', '_'));
            var safeName = baseName;
            var n = 1;
            while (!usedNames.Add(safeName)) { safeName = $"{baseName}_{++n}"; }
            // Five copies per employee, so 3 employees give 15 PDFs. The unsuffixed file names
            // here must match the Copy B path rebuilt in UploadPortalDocumentsAsync, which matches
            // employees by name.
            foreach (var copy in new[] { "A", "B", "C", "2", "D" })
            {
                // Each copy letter gets its own overlay spec from the same model, and one PDF is
                // exported per copy.
                var spec = _overlayService.BuildW2Overlay(model, copy);
                var path = Path.Combine(outputDir, $"W2_{safeName}_{year}_Copy{copy}.pdf");
                await _pdfExportService.ExportOverlayAsync(spec, path, cancellationToken);
                job.GeneratedDocuments.Add(path);
            }
        }
    }

    /// <summary>
    /// The W-3 is one summary form per run, written as a single PDF with no copy letter.
    /// </summary>
    private async Task GenerateW3PdfAsync(int year, W3Model model, string outputDir, YearEndJob job, CancellationToken cancellationToken)
    {
        var spec = _overlayService.BuildW3Overlay(model);
        var path = Path.Combine(outputDir, $"W3_{year}.pdf");
        await _pdfExportService.ExportOverlayAsync(spec, path, cancellationToken);
        job.GeneratedDocuments.Add(path);
    }

    /// <summary>
    /// Each vendor gets four copies (A, B, C, 2), with no Copy D. For example, 2 NEC vendors and 1
    /// MISC vendor give 12 PDFs. File names come from the vendor name and copy letter only, without
    /// the duplicate-name suffix used for W-2s.
    /// </summary>
    private async Task Generate1099PdfsAsync(int year, IReadOnlyList<NEC1099Model> nec, IReadOnlyList<MISC1099Model> misc, string outputDir, YearEndJob job, CancellationToken cancellationToken)
    {
        foreach (var model in nec)
        {
            foreach (var copy in new[] { "A", "B", "C", "2" })
            {
                var spec = _overlayService.Build1099NecOverlay(model, copy);
                var safeName = ReportOutputPaths.SanitizeFileName(model.VendorName.Replace(' ', '_'));
                var path = Path.Combine(outputDir, $"1099NEC_{safeName}_{year}_Copy{copy}.pdf");
                await _pdfExportService.ExportOverlayAsync(spec, path, cancellationToken);
                job.GeneratedDocuments.Add(path);
            }
        }

        foreach (var model in misc)
        {
            foreach (var copy in new[] { "A", "B", "C", "2" })
            {
                var spec = _overlayService.Build1099MiscOverlay(model, copy);
                var safeName = ReportOutputPaths.SanitizeFileName(model.VendorName.Replace(' ', '_'));
                var path = Path.Combine(outputDir, $"1099MISC_{safeName}_{year}_Copy{copy}.pdf");
                await _pdfExportService.ExportOverlayAsync(spec, path, cancellationToken);
                job.GeneratedDocuments.Add(path);
            }
        }
    }

    /// <summary>
    /// The 1096 is a single transmittal PDF per run, named by year only.
    /// </summary>
    private async Task Generate1096PdfAsync(int year, Form1096Model model, string outputDir, YearEndJob job, CancellationToken cancellationToken)
    {
        var spec = _overlayService.Build1096Overlay(model);
        var path = Path.Combine(outputDir, $"1096_{year}.pdf");
        await _pdfExportService.ExportOverlayAsync(spec, path, cancellationToken);
        job.GeneratedDocuments.Add(path);
    }

    private async Task GenerateElectronicFilesAsync(Guid companyId, int year, string outputDir, YearEndJob job, CancellationToken cancellationToken)
    {
        // The EFW2 file is the SSA file of the EFW2 screen's generator, which writes it into the
        // same year-end folder; its validation errors end the run.
        var efw2 = await _efw2GeneratorService.GenerateAsync(companyId, year, testMode: false, generateCorrectedW2C: false, cancellationToken);
        // All validation errors are joined with spaces into one message, so the catch in
        // RunYearEndAsync stores them as a single Errors entry.
        if (efw2.ValidationErrors.Count > 0) throw new InvalidOperationException(string.Join(" ", efw2.ValidationErrors));
        var efw2Path = Path.Combine(outputDir, $"EFW2_{year}.txt");
        // Moving with overwrite replaces an EFW2 file left in the folder by an earlier run for the
        // same year.
        File.Move(efw2.FilePath, efw2Path, overwrite: true);
        job.GeneratedFiles.Add(efw2Path);

        // The FIRE and IRIS generators return whole file contents as strings, which are written as
        // text with the default encoding of File.WriteAllTextAsync.
        var fire = await _fireGeneratorService.GenerateFIREAsync(companyId, year, cancellationToken);
        var firePath = Path.Combine(outputDir, $"FIRE_{year}.txt");
        await File.WriteAllTextAsync(firePath, fire, cancellationToken);
        job.GeneratedFiles.Add(firePath);

        var iris = await _irisGeneratorService.GenerateIRISAsync(companyId, year, cancellationToken);
        var irisPath = Path.Combine(outputDir, $"IRIS_{year}.xml");
        await File.WriteAllTextAsync(irisPath, iris, cancellationToken);
        job.GeneratedFiles.Add(irisPath);
    }

    private async Task UploadPortalDocumentsAsync(Guid companyId, Company company, int year, IReadOnlyList<W2Model> w2s, IReadOnlyList<NEC1099Model> nec, IReadOnlyList<MISC1099Model> misc, string outputDir, YearEndJob job, CancellationToken cancellationToken)
    {
        var employees = await _employeeService.GetAllAsync(companyId, cancellationToken);
        var vendors = await _vendorService.GetVendorsAsync(companyId, cancellationToken);
        // Portal copies go under the user's Documents folder, keyed by the company id in "N"
        // format (32 hex digits, no hyphens) and the invariant-culture year. This is a tree
        // separate from the year-end output folder.
        var baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "YearEnd", companyId.ToString("N"), year.ToString(System.Globalization.CultureInfo.InvariantCulture));
        var w2PortalDir = Path.Combine(baseDir, "W2");
        var x1099PortalDir = Path.Combine(baseDir, "1099");
        Directory.CreateDirectory(w2PortalDir);
        Directory.CreateDirectory(x1099PortalDir);

        foreach (var model in w2s)
        {
            // Employees are matched by full name, ignoring case. An employee who is not found, has
            // no portal user, or has no Copy B file is skipped without an error.
            var employee = employees.FirstOrDefault(e => string.Equals(e.FullName, model.EmployeeName, StringComparison.OrdinalIgnoreCase));
            if (employee?.PortalUserId == null) continue;
            // The source path is rebuilt from the name without the duplicate suffix that
            // GenerateW2PdfsAsync may add, so it names the first employee's Copy B for a repeated
            // name.
            var source = Path.Combine(outputDir, $"W2_{ReportOutputPaths.SanitizeFileName(model.EmployeeName.Replace(' ', '_'))}_{year}_CopyB.pdf");
            if (!File.Exists(source)) continue;
            // The target is named by employee id rather than name, so a rerun for the same year
            // overwrites the earlier portal copy.
            var target = Path.Combine(w2PortalDir, $"W2_{employee.Id:N}_{year}.pdf");
            File.Copy(source, target, overwrite: true);
            await LogPortalUploadAsync(employee.PortalUserId, "W2", year, cancellationToken);
            job.GeneratedFiles.Add("PortalUpload:" + target);
        }

        foreach (var model in nec)
        {
            // Vendors are matched by id, but the source file is still found by the sanitized
            // vendor name, as in Generate1099PdfsAsync.
            var vendor = vendors.FirstOrDefault(v => v.Id == model.VendorId);
            if (vendor?.PortalUserId == null) continue;
            var source = Path.Combine(outputDir, $"1099NEC_{ReportOutputPaths.SanitizeFileName(model.VendorName.Replace(' ', '_'))}_{year}_CopyB.pdf");
            if (!File.Exists(source)) continue;
            var target = Path.Combine(x1099PortalDir, $"1099NEC_{vendor.Id:N}_{year}.pdf");
            File.Copy(source, target, overwrite: true);
            // NEC and MISC uploads are both logged with the document type "1099", so the access
            // log does not tell the two forms apart.
            await LogPortalUploadAsync(vendor.PortalUserId, "1099", year, cancellationToken);
            job.GeneratedFiles.Add("PortalUpload:" + target);
        }

        foreach (var model in misc)
        {
            var vendor = vendors.FirstOrDefault(v => v.Id == model.VendorId);
            if (vendor?.PortalUserId == null) continue;
            var source = Path.Combine(outputDir, $"1099MISC_{ReportOutputPaths.SanitizeFileName(model.VendorName.Replace(' ', '_'))}_{year}_CopyB.pdf");
            if (!File.Exists(source)) continue;
            var target = Path.Combine(x1099PortalDir, $"1099MISC_{vendor.Id:N}_{year}.pdf");
            File.Copy(source, target, overwrite: true);
            await LogPortalUploadAsync(vendor.PortalUserId, "1099", year, cancellationToken);
            job.GeneratedFiles.Add("PortalUpload:" + target);
        }

        // The portal URL marker is added once per run, even when no document was copied.
        job.GeneratedFiles.Add("PortalUrl:" + _portalManagementService.GetPortalUrl());
    }

    private async Task UpdateComplianceAndReminderAndCalendarAsync(Guid companyId, int year, string outputDir, YearEndJob job, CancellationToken cancellationToken)
    {
        // The score and alerts use today's local date, not the filing year, so they reflect the
        // day the run happens.
        var score = await _complianceScoringService.CalculateComplianceScoreAsync(companyId, DateTime.Today, cancellationToken);
        job.GeneratedFiles.Add($"ComplianceScore:{score.Score}:{score.RiskLevel}");

        var alerts = await _reminderEngineService.GenerateAlertsAsync(companyId, DateTime.Today, cancellationToken);
        // Alerts are saved before they are counted, so the "ReminderAlerts:" marker gives the
        // count that was passed to SaveAlertsAsync.
        await _reminderEngineService.SaveAlertsAsync(alerts, cancellationToken);
        job.GeneratedFiles.Add($"ReminderAlerts:{alerts.Count}");

        // Unlike the score and alerts, the calendar is built for the filing year and written as an
        // .ics file in the output folder, which the package builder then receives.
        var events = await _calendarBuilder.BuildCalendarAsync(companyId, year, cancellationToken);
        var ics = await _calendarExportService.GenerateIcsAsync(events);
        var calendarPath = Path.Combine(outputDir, $"ComplianceCalendar_{year}.ics");
        await File.WriteAllTextAsync(calendarPath, ics, cancellationToken);
        job.GeneratedFiles.Add(calendarPath);
    }

    /// <summary>
    /// Opens a fresh connection to the portal database file for each logged upload and inserts one
    /// row through a parameterized command. The timestamp is UTC in round-trip "O" format, and the
    /// IP and user-agent columns get fixed strings that mark rows written by this service.
    /// </summary>
    private async Task LogPortalUploadAsync(string portalUserId, string docType, int year, CancellationToken cancellationToken)
    {
        await using var conn = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={Services.Portal.PortalPathHelper.GetPortalDatabaseFilePath()}");
        await conn.OpenAsync(cancellationToken);
        await using var cmd = conn.CreateCommand();
        cmd.CommandText =
        """
        INSERT INTO PortalAccessLog (Id, PortalUserId, DocumentType, DocumentYear, Timestamp, IPAddress, UserAgent)
        VALUES ($id, $userId, $docType, $year, $timestamp, $ip, $ua);
        """;
        cmd.Parameters.AddWithValue("$id", Guid.NewGuid().ToString());
        cmd.Parameters.AddWithValue("$userId", portalUserId);
        cmd.Parameters.AddWithValue("$docType", docType);
        cmd.Parameters.AddWithValue("$year", year);
        cmd.Parameters.AddWithValue("$timestamp", DateTime.UtcNow.ToString("O"));
        cmd.Parameters.AddWithValue("$ip", "WPF_UPLOAD");
        cmd.Parameters.AddWithValue("$ua", "zendeDex-YearEndAutomation");
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Creates a fresh context on every call. The first call adds the live job object itself. Later
    /// calls load the stored row and copy each field, and copy the lists with ToList so the stored
    /// entity never shares list instances with the running job.
    /// </summary>
    private async Task SaveJobAsync(YearEndJob job, CancellationToken cancellationToken)
    {
        await using var context = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        var existing = await context.YearEndJobs.FirstOrDefaultAsync(x => x.JobId == job.JobId, cancellationToken);
        if (existing == null) context.YearEndJobs.Add(job);
        else
        {
            existing.Status = job.Status;
            existing.StartedAt = job.StartedAt;
            existing.CompletedAt = job.CompletedAt;
            existing.Errors = job.Errors.ToList();
            existing.GeneratedDocuments = job.GeneratedDocuments.ToList();
            existing.GeneratedFiles = job.GeneratedFiles.ToList();
            existing.CompanyId = job.CompanyId;
            existing.Year = job.Year;
        }
        await context.SaveChangesAsync(cancellationToken);
    }
}
