/*
 * Contract for building Irs MeF and Nc envelopes around payload XML, making a signature
 * placeholder, and packaging envelope and payload under a file name.
 */
using zendeDex.Models.EFile;

namespace zendeDex.Services;

public interface ITransmissionService
{
    Task<string> BuildIrsMeFEnvelopeAsync(string payloadXml, TransmissionMetadata meta);
    Task<string> BuildNcEnvelopeAsync(string payloadXml, TransmissionMetadata meta);
    Task<string> GenerateDigitalSignaturePlaceholderAsync(TransmissionMetadata meta);
    Task<string> PackageAsZipAsync(string envelopeXml, string payloadXml, string fileName);
}
