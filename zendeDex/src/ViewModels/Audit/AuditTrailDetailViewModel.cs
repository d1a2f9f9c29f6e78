/*
 * Backs a detail overlay for one audit entry. It shows the entry's field changes and raw old/new
 * JSON next to the record's full history, oldest first. Three export commands hand that history to
 * the export service, open the returned file with the shell and report the path. Closing is
 * delegated to the callback the owner supplies, which lets the owner drop the overlay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models.Audit;
using zendeDex.Services.Audit;

namespace zendeDex.ViewModels.Audit;

public sealed class AuditTrailDetailViewModel : ViewModelBase
{
    private readonly string _companyName;
    private readonly AuditTrailExportService _exportService;
    private readonly Action _close;

    private string _statusMessage = "Ready";

    public AuditTrailDetailViewModel(
        string companyName,
        AuditEntry selected,
        IReadOnlyList<AuditEntry> timeline,
        AuditTrailExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _exportService = exportService;
        _close = close;

        Selected = selected;
        // Sorted ascending by TimestampUtc into a fresh collection, so exports and display follow
        // chronological order whatever order the caller passed.
        Timeline = new ObservableCollection<AuditEntry>(timeline.OrderBy(x => x.TimestampUtc));
        FieldChanges = new ObservableCollection<AuditFieldChange>(selected.FieldChanges);

        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public AuditEntry Selected { get; }
    public ObservableCollection<AuditEntry> Timeline { get; }
    public ObservableCollection<AuditFieldChange> FieldChanges { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string OldValuesJson => Selected.OldValuesJson;
    public string NewValuesJson => Selected.NewValuesJson;

    public ICommand CloseCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportExcelCommand { get; }
    public ICommand ExportPdfCommand { get; }

    /// <summary>
    /// Exports the whole timeline, not only the selected entry; ToList snapshots it before the
    /// await.
    /// </summary>
    private async Task ExportCsvAsync()
    {
        var path = await _exportService.ExportCsvAsync(Timeline.ToList(), "AuditTrail_Detail").ConfigureAwait(true);
        // Open runs before the status update, so if starting the file throws, the exception leaves
        // the status at its previous text.
        Open(path);
        StatusMessage = $"CSV exported: {path}";
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService.ExportExcelAsync(Timeline.ToList(), "AuditTrail_Detail").ConfigureAwait(true);
        Open(path);
        StatusMessage = $"Excel exported: {path}";
    }

    private async Task ExportPdfAsync()
    {
        var path = await _exportService.ExportPdfAsync(_companyName, Timeline.ToList(), "AuditTrail_Detail").ConfigureAwait(true);
        Open(path);
        StatusMessage = $"PDF exported: {path}";
    }

    /// <summary>
    /// A null or whitespace path is skipped silently; otherwise UseShellExecute makes the OS open
    /// the file with its associated application instead of treating it as an executable.
    /// </summary>
    private static void Open(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        _ = Process.Start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }
}
