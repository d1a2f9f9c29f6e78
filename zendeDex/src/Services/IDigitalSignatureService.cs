/*
 * Produces a signature string for the transmission metadata it is given.
 */
using zendeDex.Models.EFile;

namespace zendeDex.Services;

public interface IDigitalSignatureService
{
    Task<string> GeneratePlaceholderSignatureAsync(TransmissionMetadata meta);
}
