using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Ui;
using System.IO;
using Microsoft.Win32;

namespace zendeDex.ViewModels.YearEnd;

/// <summary>
/// Shows the generated IRIS 1099 XML for one company and year and lets the user save it as an XML
/// file.
/// </summary>
public sealed class IRISPreviewViewModel : ViewModelBase
{
    private readonly Company _company;
    private readonly int _year;
    private readonly string _irisXml;

    public IRISPreviewViewModel(Company company, int year, string irisXml, Action closeWindow)
    {
        _company = company;
        _year = year;
        _irisXml = irisXml;
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CloseCommand = new RelayCommand(closeWindow);
    }

    public string ContentText => _irisXml;
    public ICommand SaveCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task SaveAsync()
    {
        var defaultDir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, _year);
        // The folder is created first so the dialog can open inside it; CreateDirectory does
        // nothing when the folder already exists.
        Directory.CreateDirectory(defaultDir);
        var dialog = new SaveFileDialog
        {
            InitialDirectory = defaultDir,
            FileName = $"IRIS_{_year}.xml",
            DefaultExt = ".xml",
            Filter = "XML (*.xml)|*.xml|All files (*.*)|*.*"
        };

        // ShowDialog returns a nullable bool, so both a cancel (false) and a dialog closed without
        // a choice (null) leave without writing anything.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // A failed write is reported in a dialog instead of being thrown, and the success
            // message only appears once the write has finished.
            await File.WriteAllTextAsync(dialog.FileName, _irisXml);
            await UiDialogHelper.ShowInfoAsync("IRIS Preview", "IRIS XML saved.").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("IRIS Preview", "Failed to save: " + ex.Message).ConfigureAwait(true);
        }
    }
}
