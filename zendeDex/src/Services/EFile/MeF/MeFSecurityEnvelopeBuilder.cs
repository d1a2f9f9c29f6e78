/*
 * Produces the signed SOAP text for one transmission package. The envelope is first assembled with
 * LINQ to XML, with empty digest and signature slots, then reloaded into an XmlDocument so the
 * XML-DSig transforms can canonicalize it. The Body's canonical form is hashed into DigestValue.
 * Only after that is SignedInfo, which contains that digest, canonicalized and signed with the RSA
 * key, so these two steps must stay in this order.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models.EFile.Credentials;

namespace zendeDex.Services.EFile.MeF;

/// <summary>
/// Builds the WS-Security SOAP envelope: a timestamp, the certificate token, an XML signature whose
/// reference digests the body, transmission data, and the payloads as CDATA in the body.
/// </summary>
public sealed class MeFSecurityEnvelopeBuilder
{
    public string BuildSecurityEnvelope(EFileTransmissionPackage package, IrsCredentials credentials)
    {
        // Refusing an empty package here is what lets the submission service read the first return
        // without a further check.
        if (package.Envelope.Returns.Count == 0)
            throw new InvalidOperationException("Transmission package does not contain returns.");

        var created = DateTime.UtcNow;
        // The timestamp window is ten minutes long; the round-trip O format on UTC values ends in
        // Z.
        var expires = created.AddMinutes(10);
        // The digest and the signature are filled in once the envelope is built (see below).
        var payloadConcat = string.Join(Environment.NewLine, package.RawPayloads);

        const string soapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string wsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        const string wsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        const string dsNs = "http://www.w3.org/2000/09/xmldsig#";
        const string mefNs = "urn:us:gov:treasury:irs:ext:mef";

        XNamespace soap = soapNs;
        XNamespace wsse = wsseNs;
        XNamespace wsu = wsuNs;
        XNamespace ds = dsNs;
        XNamespace mef = mefNs;

        // The Reference URI #PayloadBody points at the Body's wsu:Id, so renaming one means
        // renaming the other. A null certificate becomes an empty token rather than an error.
        // Declaring all five prefixes on the root puts them in scope for every element, which the
        // canonicalization below sees through namespace nodes.
        var doc = new XDocument(
            new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soapenv", soapNs),
                new XAttribute(XNamespace.Xmlns + "wsse", wsseNs),
                new XAttribute(XNamespace.Xmlns + "wsu", wsuNs),
                new XAttribute(XNamespace.Xmlns + "ds", dsNs),
                new XAttribute(XNamespace.Xmlns + "mef", mefNs),
                new XElement(soap + "Header",
                    new XElement(wsse + "Security",
                        new XElement(wsu + "Timestamp",
                            new XAttribute(wsu + "Id", "TS-1"),
                            new XElement(wsu + "Created", created.ToString("O")),
                            new XElement(wsu + "Expires", expires.ToString("O"))),
                        new XElement(wsse + "BinarySecurityToken",
                            new XAttribute(wsu + "Id", "X509Token"),
                            Convert.ToBase64String(credentials.TdsCertificate ?? Array.Empty<byte>())),
                        new XElement(ds + "Signature",
                            new XElement(ds + "SignedInfo",
                                new XElement(ds + "CanonicalizationMethod", new XAttribute("Algorithm", "http://www.w3.org/2001/10/xml-exc-c14n#")),
                                new XElement(ds + "SignatureMethod", new XAttribute("Algorithm", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")),
                                new XElement(ds + "Reference",
                                    new XAttribute("URI", "#PayloadBody"),
                                    new XElement(ds + "DigestMethod", new XAttribute("Algorithm", "http://www.w3.org/2001/04/xmlenc#sha256")),
                                    new XElement(ds + "DigestValue", string.Empty))),
                            new XElement(ds + "SignatureValue", string.Empty))),
                    new XElement(mef + "TransmissionData",
                        new XElement(mef + "EFIN", credentials.EFIN),
                        new XElement(mef + "SoftwareId", credentials.SoftwareId),
                        new XElement(mef + "MeFUserId", credentials.MeFUserId),
                        new XElement(mef + "EnvelopeId", package.Envelope.EnvelopeId),
                        new XElement(mef + "PackageId", package.PackageId))),
                new XElement(soap + "Body",
                    new XAttribute(wsu + "Id", "PayloadBody"),
                    new XCData(payloadConcat))));

        // As XML-DSig declares them: the digest covers the Body canonicalized (Canonical XML, as the
        // reference names no transform) and the signature the SignedInfo canonicalized with its
        // exclusive c14n, both read from the envelope as sent, as a receiver parses it.
        var xml = new XmlDocument { PreserveWhitespace = true };
        // XDocument.ToString indents the output and writes no XML declaration. PreserveWhitespace
        // keeps that indentation, so the canonicalized text and the returned OuterXml contain the
        // same whitespace.
        xml.LoadXml(doc.ToString());
        // Each lookup matches by local name and namespace; the envelope built above has exactly
        // one of each element, so index 0 is always present.
        xml.GetElementsByTagName("DigestValue", dsNs)[0]!.InnerText =
            ComputeSha256Base64(Canonicalize(xml.GetElementsByTagName("Body", soapNs)[0]!, new XmlDsigC14NTransform()));
        // Runs after DigestValue is written because SignedInfo contains it; signing first would
        // cover an empty digest.
        xml.GetElementsByTagName("SignatureValue", dsNs)[0]!.InnerText =
            ComputeSignatureBase64(Canonicalize(xml.GetElementsByTagName("SignedInfo", dsNs)[0]!, new XmlDsigExcC14NTransform()), credentials.TdsPrivateKey);
        return xml.OuterXml;
    }

    private static string Canonicalize(XmlNode element, Transform transform)
    {
        // The XPath selects the node, its descendants, their attributes and their namespace nodes,
        // which is the node-set form the transforms take for a subtree. This makes declarations
        // inherited from the Envelope root visible to the transform.
        transform.LoadInput(element.SelectNodes("descendant-or-self::node() | descendant-or-self::*/@* | descendant-or-self::*/namespace::*")!);
        // The transform's stream output is UTF-8 text, which the digest and signing methods turn
        // back into the same bytes with Encoding.UTF8.
        using var reader = new StreamReader((Stream)transform.GetOutput(typeof(Stream)), Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static string ComputeSha256Base64(string input)
    {
        var bytes = Encoding.UTF8.GetBytes(input);
        // A SHA-256 digest is 32 bytes, which is 44 Base64 characters.
        return Convert.ToBase64String(SHA256.HashData(bytes));
    }

    /// <summary>
    /// If the key is missing or cannot be imported as PKCS#8, an exception is thrown rather than
    /// returning a value that is not an RSA signature.
    /// </summary>
    private static string ComputeSignatureBase64(string payload, byte[] privateKeyBytes)
    {
        if (privateKeyBytes is null || privateKeyBytes.Length == 0)
            throw new InvalidOperationException("Credentials do not contain a TDS private key.");

        try
        {
            // The key must be PKCS#8 DER bytes, and other formats make the import throw a
            // CryptographicException. The signature is RSA PKCS#1 v1.5 over SHA-256 of the UTF-8
            // canonical SignedInfo, matching the rsa-sha256 method named in SignedInfo.
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(privateKeyBytes, out _);
            var data = Encoding.UTF8.GetBytes(payload);
            var signature = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signature);
        }
        catch
        {
            throw;
        }
    }
}
