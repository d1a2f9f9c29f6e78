using zendeDex.Services.Finance;

namespace zendeDex.Services.Income;

/// <summary>
/// Income exports (CSV, Excel XML, PDF) under Documents/zendeDex/Exports; the files are
/// written by the finance exporter, one column per public property of the row type.
/// </summary>
public sealed class IncomeExportService
{
    private readonly NetIncomeExportService _exporter = new();

    public Task<string> ExportCsvAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default) =>
        _exporter.ExportCsvAsync(rows, baseFileName, ct);

    public Task<string> ExportExcelAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default) =>
        _exporter.ExportExcelAsync(rows, baseFileName, ct);

    public Task<string> ExportPdfAsync<T>(IReadOnlyList<T> rows, string baseFileName, string title, CancellationToken ct = default) =>
        _exporter.ExportPdfAsync(rows, baseFileName, title, ct);
}
