/*
 * Exports a company's compliance calendar for one year as an .ics file. The builder supplies that
 * year's events and the subscription preview URL, ApplyFilters narrows the events by the selected
 * jurisdiction and event type, and the export service turns what is left into ICS text. The user
 * picks the target path in a save dialog. All three export commands share ExportWithFlavorAsync
 * and are disabled while IsBusy is true. The flavor changes only the status text and whether a
 * Google import hint is shown, not the file contents.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Services.Calendar;

using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace zendeDex.ViewModels.Calendar;

public sealed class ExportCalendarViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly IComplianceCalendarBuilder _calendarBuilder;
    private readonly ICalendarExportService _calendarExportService;

    private bool _isBusy;
    /// <summary>
    /// The year defaults to the current year, which is the second entry in Years.
    /// </summary>
    private int _selectedYear = DateTime.Today.Year;
    private string _selectedJurisdiction = "All";
    private string _selectedEventType = "All";
    private string _statusMessage = string.Empty;
    private string _subscriptionPreviewUrl = string.Empty;

    public ExportCalendarViewModel(
        Guid companyId,
        string companyName,
        IComplianceCalendarBuilder calendarBuilder,
        ICalendarExportService calendarExportService,
        Action closeWindow)
    {
        _companyId = companyId;
        _companyName = companyName;
        _calendarBuilder = calendarBuilder;
        _calendarExportService = calendarExportService;

        // Offers next year, this year and the two years before it, newest first.
        Years = new ObservableCollection<int>
        {
            DateTime.Today.Year + 1,
            DateTime.Today.Year,
            DateTime.Today.Year - 1,
            DateTime.Today.Year - 2
        };

        Jurisdictions = new ObservableCollection<string>
        {
            "All",
            "Federal",
            "NC",
            "SC",
            "VA"
        };

        EventTypes = new ObservableCollection<string>
        {
            "All",
            "Deposits",
            "Filings"
        };

        // Every export command has the same can-execute check, so starting one export disables all
        // three until IsBusy returns to false.
        ExportIcalCommand = new AsyncRelayCommand(ExportIcalAsync, _ => !IsBusy);
        ExportOutlookCommand = new AsyncRelayCommand(() => ExportWithFlavorAsync("Outlook"), _ => !IsBusy);
        ExportGoogleCommand = new AsyncRelayCommand(() => ExportWithFlavorAsync("Google"), _ => !IsBusy);
        CloseCommand = new RelayCommand(closeWindow);

        // The URL is computed once here from the company id and does not change when the year or
        // filters change.
        SubscriptionPreviewUrl = _calendarBuilder.GetSubscriptionUrl(_companyId);
    }

    public ObservableCollection<int> Years { get; }
    public ObservableCollection<string> Jurisdictions { get; }
    public ObservableCollection<string> EventTypes { get; }

    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value);
    }

    public string SelectedJurisdiction
    {
        get => _selectedJurisdiction;
        set => SetProperty(ref _selectedJurisdiction, value);
    }

    public string SelectedEventType
    {
        get => _selectedEventType;
        set => SetProperty(ref _selectedEventType, value);
    }

    public string SubscriptionPreviewUrl
    {
        get => _subscriptionPreviewUrl;
        private set => SetProperty(ref _subscriptionPreviewUrl, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                // Without this, WPF would not re-evaluate the commands' !IsBusy checks, and the
                // buttons would keep their old enabled state.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand ExportIcalCommand { get; }
    public ICommand ExportOutlookCommand { get; }
    public ICommand ExportGoogleCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task ExportIcalAsync()
    {
        await ExportWithFlavorAsync("iCal");
    }

    private async Task ExportWithFlavorAsync(string flavor)
    {
        IsBusy = true;
        // Clears the previous result. If the user cancels the save dialog, the message stays
        // empty.
        StatusMessage = string.Empty;
        try
        {
            var events = await _calendarBuilder.BuildCalendarAsync(_companyId, SelectedYear);
            var filtered = ApplyFilters(events);
            // An empty result returns before the dialog opens. The finally block still resets
            // IsBusy.
            if (filtered.Count == 0)
            {
                StatusMessage = "No calendar events match the selected filters.";
                return;
            }

            var ics = await _calendarExportService.GenerateIcsAsync(filtered);
            var initialDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "zendeDex",
                "CalendarExports");
            // Ensures the dialog's starting folder exists. A failure here is caught below and
            // reported as an export failure.
            Directory.CreateDirectory(initialDir);

            var dialog = new SaveFileDialog
            {
                InitialDirectory = initialDir,
                FileName = $"{_companyName}_Compliance_{SelectedYear}.ics",
                DefaultExt = ".ics",
                Filter = "iCalendar (*.ics)|*.ics|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog() == true)
            {
                await File.WriteAllTextAsync(dialog.FileName, ics);
                StatusMessage = $"{flavor} calendar export saved.";

                // The written file is the same for every flavor. Google only adds an informational
                // hint about importing it.
                if (flavor == "Google")
                {
                    System.Windows.MessageBox.Show(
                        "ICS saved. Import this file in Google Calendar (Settings > Import & export).",
                        "Google Calendar",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Information);
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from building, generating, creating the folder or writing is shown to
            // the user rather than thrown.
            StatusMessage = "Export failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private System.Collections.Generic.List<zendeDex.Models.Calendar.ComplianceCalendarEvent> ApplyFilters(
        System.Collections.Generic.List<zendeDex.Models.Calendar.ComplianceCalendarEvent> source)
    {
        // The filters are chained lazily and run once by ToList at the end.
        var filtered = source.AsEnumerable();

        // "Federal" also matches events whose jurisdiction is stored as "FED". Other jurisdictions
        // need a case-insensitive exact match, so "nc" matches "NC".
        if (SelectedJurisdiction == "Federal")
        {
            filtered = filtered.Where(e =>
                string.Equals(e.Jurisdiction, "FED", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(e.Jurisdiction, "Federal", StringComparison.OrdinalIgnoreCase));
        }
        else if (SelectedJurisdiction != "All")
        {
            filtered = filtered.Where(e =>
                string.Equals(e.Jurisdiction, SelectedJurisdiction, StringComparison.OrdinalIgnoreCase));
        }

        // Type is inferred from text. For "Deposits", an event whose title contains "Deposit" is
        // kept even if its LiabilityType has no "withholding". "All" applies no type filter.
        if (SelectedEventType == "Deposits")
        {
            filtered = filtered.Where(e =>
                e.Title.Contains("deposit", StringComparison.OrdinalIgnoreCase) ||
                e.LiabilityType.Contains("withholding", StringComparison.OrdinalIgnoreCase));
        }
        else if (SelectedEventType == "Filings")
        {
            filtered = filtered.Where(e =>
                e.Title.Contains("filing", StringComparison.OrdinalIgnoreCase) ||
                e.LiabilityType.Contains("YearEnd", StringComparison.OrdinalIgnoreCase));
        }

        return filtered.ToList();
    }
}
