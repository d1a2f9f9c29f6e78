/*
 * Holds the read-only content for a transmission preview window: the envelope and payload XML as
 * given, the metadata rendered as indented JSON for display, and the ZIP path.
 */
using System.Text.Json;
using System.Windows.Input;
using zendeDex.Models.EFile;

namespace zendeDex.ViewModels.Reports;

public class TransmissionPreviewViewModel : ViewModelBase
{
    public TransmissionPreviewViewModel(
        string title,
        string envelopeXml,
        string payloadXml,
        TransmissionMetadata metadata,
        string zipFilePath,
        Action closeWindow)
    {
        Title = title;
        EnvelopeXml = envelopeXml;
        PayloadXml = payloadXml;
        // Serialized once here, so later changes to the metadata object do not show up in the
        // preview.
        MetadataJson = JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true });
        ZipFilePath = zipFilePath;
        CloseCommand = new RelayCommand(closeWindow);
    }

    public string Title { get; }
    public string EnvelopeXml { get; }
    public string PayloadXml { get; }
    public string MetadataJson { get; }
    public string ZipFilePath { get; }
    public ICommand CloseCommand { get; }
}
