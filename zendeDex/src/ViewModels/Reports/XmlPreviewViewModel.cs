/*
 * Shows a block of XML with a title and lets the user save it. The save dialog opens in a given
 * folder with a suggested file name, and the chosen path goes to the e-file service, which writes
 * the content. Closing is left to the callback the host supplies.
 */
using System.IO;
using System.Windows.Input;
using zendeDex.Services;

namespace zendeDex.ViewModels.Reports;

public class XmlPreviewViewModel : ViewModelBase
{
    private readonly IEFileService _eFileService;
    private readonly string _defaultDirectory;
    private readonly string _defaultFileName;

    public XmlPreviewViewModel(
        string xmlContent,
        string title,
        IEFileService eFileService,
        string defaultDirectory,
        string defaultFileName,
        Action closeWindow)
    {
        XmlContent = xmlContent;
        Title = title;
        _eFileService = eFileService;
        _defaultDirectory = defaultDirectory;
        _defaultFileName = defaultFileName;

        SaveXmlCommand = new AsyncRelayCommand(SaveXmlAsync);
        CloseCommand = new RelayCommand(closeWindow);
    }

    public string Title { get; }
    public string XmlContent { get; }

    public ICommand SaveXmlCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task SaveXmlAsync()
    {
        try
        {
            // Creating the folder first lets the dialog open there even if nothing has been saved
            // to it yet; an existing folder is left as it is.
            Directory.CreateDirectory(_defaultDirectory);
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = _defaultDirectory,
                FileName = ReportOutputPaths.SanitizeFileName(_defaultFileName),
                DefaultExt = ".xml",
                Filter = "XML (*.xml)|*.xml|All files (*.*)|*.*"
            };

            // Cancelling returns without writing anything.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            await _eFileService.SaveXmlToDiskAsync(XmlContent, dialog.FileName);
            System.Windows.MessageBox.Show("XML saved successfully.", Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Failed to save XML: {ex.Message}", Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
