using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using zendeDex.Models;
using zendeDex.Models.Reports;

namespace zendeDex.Services;

/// <summary>
/// Writes the return XML for Form 941, Form 940, NC-5 and NC-3 from a report and the company set
/// with SetCompanyContext, validates it against the bundled XSD and saves it. The root element is
/// the return type TransmissionService expects (Form941, Form940, NC5, NC3).
/// </summary>
public class EFileService : IEFileService
{
    /// <summary>
    /// This stays null until SetCompanyContext is called. Every Generate method then throws from
    /// BuildEmployer.
    /// </summary>
    private Company? _company;
    /// <summary>
    /// This list is replaced on every ValidateXmlAsync call, so ValidationErrors reflects only the
    /// most recent validation.
    /// </summary>
    private List<string> _validationErrors = new();

    public IReadOnlyList<string> ValidationErrors => _validationErrors;

    public void SetCompanyContext(Company company)
    {
        _company = company;
    }

    public Task<string> Generate941XmlAsync(Form941Report report)
    {
        ArgumentNullException.ThrowIfNull(report);
        var doc = new XElement("Form941",
            BuildEmployer(),
            new XElement("TaxYear", report.Year),
            new XElement("Quarter", report.Quarter),
            new XElement("NumberOfEmployees", report.NumberOfEmployees),
            Money("TotalWages", report.TotalWages),
            Money("FederalIncomeTaxWithheld", report.FederalWithholding),
            Money("SocialSecurityWages", report.SocialSecurityWages),
            Money("SocialSecurityTax", report.SocialSecurityTax),
            Money("MedicareWages", report.MedicareWages),
            Money("MedicareTax", report.MedicareTax),
            Money("Adjustments", report.Adjustments),
            Money("TotalTaxLiability", report.TotalTaxLiability));
        return Task.FromResult(ToXml(doc));
    }

    public Task<string> Generate940XmlAsync(Form940Report report)
    {
        ArgumentNullException.ThrowIfNull(report);
        var doc = new XElement("Form940",
            BuildEmployer(),
            new XElement("TaxYear", report.Year),
            Money("TotalFUTAWages", report.TotalFUTAWages),
            new XElement("FUTATaxRate", report.FUTATaxRate.ToString(CultureInfo.InvariantCulture)),
            Money("FUTATax", report.FUTATax),
            Money("CreditReduction", report.CreditReduction),
            Money("TotalDue", report.TotalDue));
        return Task.FromResult(ToXml(doc));
    }

    public Task<string> GenerateNc5XmlAsync(Nc5Report report)
    {
        ArgumentNullException.ThrowIfNull(report);
        var doc = new XElement("NC5",
            BuildEmployer(),
            new XElement("WithholdingAccount", _company?.StateWithholdingAccount ?? string.Empty),
            new XElement("TaxYear", report.Year),
            new XElement("Period", report.Period),
            new XElement("PeriodStart", report.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
            new XElement("PeriodEnd", report.EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
            new XElement("EmployeeCount", report.EmployeeCount),
            Money("TotalWages", report.TotalWages),
            Money("TotalStateWithholding", report.TotalStateWithholding));
        return Task.FromResult(ToXml(doc));
    }

    public Task<string> GenerateNc3XmlAsync(Nc3Report report)
    {
        ArgumentNullException.ThrowIfNull(report);
        var doc = new XElement("NC3",
            BuildEmployer(),
            new XElement("WithholdingAccount", _company?.StateWithholdingAccount ?? string.Empty),
            new XElement("TaxYear", report.Year),
            new XElement("EmployeeCount", report.EmployeeCount),
            Money("TotalWages", report.TotalWages),
            Money("TotalStateWithholding", report.TotalStateWithholding));
        return Task.FromResult(ToXml(doc));
    }

    public Task<bool> ValidateXmlAsync(string xml, string schemaPath)
    {
        var errors = new List<string>();
        // A missing schema is reported as a validation error and the result is false. No exception
        // is thrown.
        if (!File.Exists(schemaPath))
        {
            errors.Add($"Schema not found: {schemaPath}");
        }
        else
        {
            try
            {
                var settings = new XmlReaderSettings
                {
                    ValidationType = ValidationType.Schema,
                    DtdProcessing = DtdProcessing.Prohibit,
                };
                // A null target namespace takes the namespace declared by the schema file.
                settings.Schemas.Add(null, schemaPath);
                settings.ValidationEventHandler += (_, e) => errors.Add(e.Exception is null
                    ? e.Message
                    : $"{e.Message} (Line {e.Exception.LineNumber}, Pos {e.Exception.LinePosition})");
                // Null input is read as an empty string, which fails with an XmlException and is
                // recorded as an error.
                using var reader = XmlReader.Create(new StringReader(xml ?? string.Empty), settings);
                // Schema validation happens only as the reader advances, so the whole document
                // must be read to collect every error.
                while (reader.Read())
                {
                }
            }
            catch (Exception ex) when (ex is XmlException or XmlSchemaException)
            {
                errors.Add(ex.Message);
            }
        }

        _validationErrors = errors;
        return Task.FromResult(errors.Count == 0);
    }

    public async Task SaveXmlToDiskAsync(string xml, string filePath)
    {
        var folder = Path.GetDirectoryName(filePath);
        // A bare file name has no directory part, so it is written relative to the working
        // directory.
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        // WriteAllTextAsync overwrites an existing file and writes UTF-8 without a byte order
        // mark.
        await File.WriteAllTextAsync(filePath, xml);
    }

    private XElement BuildEmployer()
    {
        var company = _company ?? throw new InvalidOperationException("Call SetCompanyContext before generating XML.");
        return new XElement("Employer",
            new XElement("EIN", new string((company.EIN ?? company.FederalEIN ?? string.Empty).Where(char.IsDigit).ToArray())),
            new XElement("Name", string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName),
            new XElement("Address", company.Address ?? string.Empty),
            new XElement("State", company.State ?? string.Empty));
    }

    /// <summary>
    /// Midpoint rounding goes away from zero: 2.345 gives "2.35" and -2.345 gives "-2.35". Output
    /// always has two decimals and a "." separator.
    /// </summary>
    private static XElement Money(string name, decimal value) =>
        new(name, Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture));

    private static string ToXml(XElement root) =>
        new XDocument(new XDeclaration("1.0", "utf-8", null), root).Declaration + Environment.NewLine + root;
}
