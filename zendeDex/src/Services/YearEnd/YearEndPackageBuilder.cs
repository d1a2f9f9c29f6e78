/*
 * Builds a year-end package in the given directory and returns the zip's path. A summary PDF
 * listing the supplied document and electronic-file paths is exported first through the injected
 * PDF service. The zip is then created fresh, holding the existing documents, electronic files and
 * summary, each under its own folder. The summary must be written before the archive opens so it
 * can be added.
 */
using System.IO.Compression;

namespace zendeDex.Services.YearEnd;

public sealed class YearEndPackageBuilder : IYearEndPackageBuilder
{
    private readonly IPdfExportService _pdfExportService;

    public YearEndPackageBuilder(IPdfExportService pdfExportService)
    {
        _pdfExportService = pdfExportService;
    }

    public async Task<string> BuildPackageAsync(
        string packageDirectory,
        string companyName,
        int year,
        IReadOnlyList<string> documentPaths,
        IReadOnlyList<string> filePaths,
        CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(packageDirectory);

        var summaryPath = Path.Combine(packageDirectory, $"YearEndSummary_{year}.pdf");
        await BuildSummaryPdfAsync(summaryPath, companyName, year, documentPaths, filePaths, cancellationToken);

        var zipPath = Path.Combine(packageDirectory, $"EmployerYearEndPackage_{year}.zip");
        // ZipFile.Open in Create mode opens with FileMode.CreateNew, so an existing package would
        // throw unless it is removed first.
        if (File.Exists(zipPath))
        {
            File.Delete(zipPath);
        }

        // The using declaration disposes the archive when the method exits, which writes out the
        // zip's contents.
        using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
        AddFiles(zip, documentPaths, "Documents");
        AddFiles(zip, filePaths, "ElectronicFiles");
        // The summary is added only if the export actually produced the file.
        if (File.Exists(summaryPath))
        {
            zip.CreateEntryFromFile(summaryPath, Path.Combine("Summary", Path.GetFileName(summaryPath)));
        }

        return zipPath;
    }

    private async Task BuildSummaryPdfAsync(
        string targetPath,
        string companyName,
        int year,
        IReadOnlyList<string> documentPaths,
        IReadOnlyList<string> filePaths,
        CancellationToken cancellationToken)
    {
        var lines = new List<string>
        {
            $"Company: {companyName}",
            $"Generated: {DateTime.Now:g}",
            string.Empty,
            $"Documents: {documentPaths.Count}"
        };

        // Each section names at most 40 files, while the count shows the full total: 55 documents
        // print "Documents: 55" and 40 names.
        lines.AddRange(documentPaths.Take(40).Select(doc => "- " + Path.GetFileName(doc)));
        lines.Add(string.Empty);
        lines.Add($"Electronic files: {filePaths.Count}");
        lines.AddRange(filePaths.Take(40).Select(file => "- " + Path.GetFileName(file)));

        var spec = new PdfTextDocumentSpec
        {
            Title = $"zendeDex Year-End Summary ({year})",
            Lines = lines
        };

        await _pdfExportService.ExportReportAsync(spec, targetPath, cancellationToken);
    }

    private static void AddFiles(ZipArchive archive, IReadOnlyList<string> paths, string rootFolder)
    {
        // Paths that don't exist are skipped without error.
        foreach (var path in paths.Where(File.Exists))
        {
            // Entries keep only the file name, so two paths with the same name produce two entries
            // with the same name.
            archive.CreateEntryFromFile(path, Path.Combine(rootFolder, Path.GetFileName(path)));
        }
    }
}
