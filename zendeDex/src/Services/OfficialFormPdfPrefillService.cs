using PdfSharp.Pdf.IO;

namespace zendeDex.Services;

/// <summary>
/// Fills a blank official PDF with report values and saves the copy under the local app-data
/// folder (zendeDex/OfficialForms/Filled). Form 941 is the one form with a full government field
/// map (<see cref="IrsForm941AcroFormFiller"/>); other keys are not prefilled.
/// </summary>
public sealed class OfficialFormPdfPrefillService : IOfficialFormPdfPrefillService
{
    private readonly IFormFieldMapService _formFieldMapService;

    public OfficialFormPdfPrefillService(IFormFieldMapService formFieldMapService)
    {
        _formFieldMapService = formFieldMapService;
    }

    public async Task<string?> TryPrefillAndGetFileUriAsync(
        string blankPdfFullPath,
        string formFieldMapKey,
        IReadOnlyDictionary<string, string> values,
        CancellationToken cancellationToken = default)
    {
        if (!string.Equals(formFieldMapKey, "Form941", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrWhiteSpace(blankPdfFullPath)
            || !File.Exists(blankPdfFullPath))
        {
            return null;
        }

        try
        {
            var bytes = await File.ReadAllBytesAsync(blankPdfFullPath, cancellationToken);
            using var input = new MemoryStream(bytes);
            using var doc = PdfReader.Open(input, PdfDocumentOpenMode.Modify);
            if (!IrsForm941AcroFormFiller.TryFill(doc, values))
                return null;

            var folder = Path.Combine(OfficialGovernmentFormPdfService.LocalDirectory, "Filled");
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, $"{formFieldMapKey}_{DateTime.UtcNow:yyyyMMddHHmmssfff}.pdf");
            doc.Save(target);
            return new Uri(target).AbsoluteUri;
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or PdfReaderException)
        {
            return null;
        }
    }
}
