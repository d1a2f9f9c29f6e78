/*
 * Builds one IRIS submission XML string for a company and tax year by loading the company record,
 * every 1099-NEC and 1099-MISC vendor result and the 1096 summary from the two injected services.
 * The loaded data becomes an XDocument with a Payer block, a Forms block and a Totals block. That
 * document is then serialized through an XmlWriter into a string whose declaration names UTF-8.
 * The nested writer class exists so that this path reports UTF-8 rather than a plain
 * StringWriter's UTF-16.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using zendeDex.Models;
using zendeDex.Models.YearEnd;

namespace zendeDex.Services;

/// <summary>Implementation of IRIS XML generation for 1096 and 1099 forms.</summary>
public sealed class IRISGeneratorService : IIRISGeneratorService
{
	private readonly ICompanyService _companyService;
	private readonly IYearEnd1099SummaryService _yearEnd1099SummaryService;

	public IRISGeneratorService(
		ICompanyService companyService,
		IYearEnd1099SummaryService yearEnd1099SummaryService)
	{
		_companyService = companyService;
		_yearEnd1099SummaryService = yearEnd1099SummaryService;
	}

	public async Task<string> GenerateIRISAsync(
		Guid companyId,
		int year,
		CancellationToken cancellationToken = default)
	{
		// A missing company stops generation before any summary work. The vendor lists and the
		// 1096 totals are then loaded in this fixed order, each awaited in turn.
		var company = await _companyService.GetByIdAsync(companyId, cancellationToken) ?? throw new InvalidOperationException("Company not found.");

		var nec = await _yearEnd1099SummaryService.GenerateAll1099NecAsync(companyId, year, cancellationToken);
		var misc = await _yearEnd1099SummaryService.GenerateAll1099MiscAsync(companyId, year, cancellationToken);
		var summary = await _yearEnd1099SummaryService.Generate1096Async(companyId, year, cancellationToken);

		// All NEC forms are appended first and all MISC forms after them, so the element order
		// inside Forms follows that grouping.
		var formsElement = new XElement("Forms");

		foreach (var vendor in nec)
		{
			// Amounts use fixed two-decimal invariant formatting, so 1234.5 becomes "1234.50" with
			// a period whatever the server culture is.
			formsElement.Add(
				new XElement("Form1099NEC",
					new XElement("VendorName", vendor.VendorName),
					new XElement("VendorTIN", vendor.VendorTinRaw),
					new XElement("VendorAddress", vendor.VendorAddress),
					new XElement("NonEmployeeCompensation", vendor.NonEmployeeCompensation.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("FederalWithholding", vendor.FederalWithholding.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("StateWages", vendor.StateWages.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("StateTax", vendor.StateTax.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("StateIdNumber", vendor.StateIdNumber)));
		}

		foreach (var vendor in misc)
		{
			formsElement.Add(
				new XElement("Form1099MISC",
					new XElement("VendorName", vendor.VendorName),
					new XElement("VendorTIN", vendor.VendorTinRaw),
					new XElement("VendorAddress", vendor.VendorAddress),
					new XElement("Rent", vendor.Rent.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("Royalties", vendor.Royalties.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("OtherIncome", vendor.OtherIncome.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("FederalWithholding", vendor.FederalWithholding.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("StateWages", vendor.StateWages.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("StateTax", vendor.StateTax.ToString("F2", CultureInfo.InvariantCulture)),
					new XElement("StateIdNumber", vendor.StateIdNumber)));
		}

		// Totals come straight from the 1096 summary and are not recomputed from the form elements
		// above. A null company address is written as an empty element.
		var root = new XElement("IRISSubmission",
			new XAttribute("Year", year),
			new XElement("Payer",
				new XElement("Name", company.Name),
				new XElement("EIN", TinDisplayHelper.DigitsOnly(company.EIN)),
				new XElement("Address", company.Address ?? string.Empty)),
			formsElement,
			new XElement("Totals",
				new XElement("TotalPayments", summary.TotalPayments.ToString("F2", CultureInfo.InvariantCulture)),
				new XElement("TotalFederalWithholding", summary.TotalFederalWithholding.ToString("F2", CultureInfo.InvariantCulture)),
				new XElement("TotalForms", summary.TotalForms.ToString(CultureInfo.InvariantCulture))));

		var doc = new XDocument(
			new XDeclaration("1.0", "utf-8", "yes"),
			root);

		var sb = new StringBuilder();
		// The using block disposes the writer, which flushes its buffered output into sb. Reading
		// sb before the writer closes could return truncated XML.
		using (var writer = XmlWriter.Create(new Utf8StringWriter(sb), new XmlWriterSettings { Indent = true, OmitXmlDeclaration = false }))
		{
			doc.Save(writer);
		}
		return sb.ToString();
	}

	private sealed class Utf8StringWriter : StringWriter
	{
		/// <summary>
		/// Passes the invariant culture so formatting done through this writer does not follow the
		/// current thread culture.
		/// </summary>
		public Utf8StringWriter(StringBuilder sb) : base(sb, CultureInfo.InvariantCulture) { }

		/// <summary>
		/// XmlWriter copies this property into the XML declaration, so without the override the
		/// output would claim utf-16 even though it is returned as a .NET string.
		/// </summary>
		public override Encoding Encoding => Encoding.UTF8;
	}
}
