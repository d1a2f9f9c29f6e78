using System.Xml.Serialization;
using zendeDex.EFile.Models;

namespace zendeDex.Tests;

public class EFileModelsTests
{
    [Fact]
    public void Irs941Return_SerializesHeaderAndEmployerUnderPropertyNames()
    {
        var ret = new Irs941Return();
        ret.ReturnHeader94x.ReturnType = "941";
        ret.ReturnHeader94x.Employer.EIN = "12-3456789";
        ret.ReturnData941.TotalWages = 1000m;

        var writer = new StringWriter();
        new XmlSerializer(typeof(Irs941Return)).Serialize(writer, ret);
        var xml = writer.ToString();

        // The root element is IRS941Return, not the class name. The tag is left open because the
        // root also carries namespace attributes.
        Assert.Contains("<IRS941Return", xml);
        Assert.Contains("<ReturnHeader94x>", xml);
        Assert.Contains("<EIN>12-3456789</EIN>", xml);
        // 1000m has no scale, so it serializes without decimals.
        Assert.Contains("<TotalWages>1000</TotalWages>", xml);
    }
}
