/*
 * Builds small XML acknowledgments for IRS and NC submissions. Both methods emit the same shape:
 * TrackingId, a UTC timestamp, ACCEPTED or REJECTED, and Message. They differ only in the root
 * element name.
 */
using System.Xml.Linq;

namespace zendeDex.Services;

public class AckBuilderService : IAckBuilderService
{
    public string BuildIrsAck(string trackingId, bool success, string message)
    {
        // The "O" format gives a round-trip ISO 8601 value ending in Z because the time is UTC.
        var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("IRSAcknowledgment", new XElement("TrackingId", trackingId), new XElement("Timestamp", DateTime.UtcNow.ToString("O")), new XElement("Status", success ? "ACCEPTED" : "REJECTED"), new XElement("Message", message)));
        // XDocument.ToString leaves out the XDeclaration, so the returned text begins at the root
        // element.
        return doc.ToString();
    }
    public string BuildNcAck(string trackingId, bool success, string message)
    {
        var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("NCAcknowledgment", new XElement("TrackingId", trackingId), new XElement("Timestamp", DateTime.UtcNow.ToString("O")), new XElement("Status", success ? "ACCEPTED" : "REJECTED"), new XElement("Message", message)));
        return doc.ToString();
    }
}
