/*
 * Turns 941, 940, NC-5 and NC-3 reports into XML, checks XML against a schema, and writes XML to
 * disk.
 */
using zendeDex.Models;
using zendeDex.Models.Reports;

namespace zendeDex.Services;

public interface IEFileService
{
    /// <summary>
    /// The generators receive only a report; this is the interface's only way to supply a company.
    /// </summary>
    void SetCompanyContext(Company company);

    Task<string> Generate941XmlAsync(Form941Report report);

    Task<string> Generate940XmlAsync(Form940Report report);

    Task<string> GenerateNc5XmlAsync(Nc5Report report);

    Task<string> GenerateNc3XmlAsync(Nc3Report report);

    Task<bool> ValidateXmlAsync(string xml, string schemaPath);

    Task SaveXmlToDiskAsync(string xml, string filePath);

    /// <summary>
    /// Error details are exposed here, apart from the bool result of ValidateXmlAsync.
    /// </summary>
    IReadOnlyList<string> ValidationErrors { get; }
}
