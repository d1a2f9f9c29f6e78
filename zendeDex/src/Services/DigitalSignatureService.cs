using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using zendeDex.Models.EFile;

namespace zendeDex.Services;

/// <summary>
/// Signs a transmission without a certificate: a SHA-256 digest over the metadata that identifies
/// the return and its signer, Base64-encoded. The same metadata always gives the same signature, and
/// any change to the employer, return, period, ERO or PIN changes it.
/// </summary>
public class DigitalSignatureService : IDigitalSignatureService
{
    public Task<string> GeneratePlaceholderSignatureAsync(TransmissionMetadata meta)
    {
        ArgumentNullException.ThrowIfNull(meta);
        var material = string.Join("|",
            meta.EmployerEIN,
            meta.EmployerName,
            meta.ReturnType,
            meta.TaxYear.ToString(CultureInfo.InvariantCulture),
            meta.Period,
            meta.SoftwareId,
            meta.SoftwareVersion,
            meta.EroId,
            meta.EmployerPin,
            meta.TimestampUtc.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
        return Task.FromResult(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(material))));
    }
}
