using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using zendeDex.EFile.Models;

namespace zendeDex.Services.EFile;

/// <summary>Result of EFILE XML serialization and XSD validation.</summary>
public sealed class EFileXmlGenerationResult
{
    /// <summary>Gets generated XML.</summary>
    public string Xml { get; init; } = string.Empty;

    /// <summary>Gets a value indicating whether validation passed.</summary>
    public bool IsValid { get; init; }

    /// <summary>Gets validation errors.</summary>
    public IReadOnlyList<string> ValidationErrors { get; init; } = Array.Empty<string>();
}

/// <summary>XML generator and XSD validator for EFILE payloads.</summary>
public sealed class EFileXmlGenerator
{
    /// <summary>Serializes a supported model and validates against XSD from disk.</summary>
    /// <param name="model">Serializable payload object.</param>
    /// <param name="schemaPath">XSD absolute path.</param>
    /// <returns>Generation/validation result.</returns>
    public EFileXmlGenerationResult SerializeAndValidate(object model, string schemaPath)
    {
        ArgumentNullException.ThrowIfNull(model);
        // The runtime type is used here, so a model passed as object or a base type is serialized
        // with all its actual members.
        string xml = Serialize(model, model.GetType());
        List<string> errors = Validate(xml, schemaPath);
        return new EFileXmlGenerationResult
        {
            Xml = xml,
            IsValid = errors.Count == 0,
            ValidationErrors = errors,
        };
    }

    /// <summary>Serializes using the compile-time model type and validates against XSD from disk.</summary>
    /// <typeparam name="T">Model type.</typeparam>
    /// <param name="model">Model instance.</param>
    /// <param name="schemaPath">Schema path.</param>
    /// <returns>Generation/validation result.</returns>
    public EFileXmlGenerationResult SerializeAndValidate<T>(T model, string schemaPath)
    {
        // The compile-time T is used, so a derived instance passed as a base type is serialized as
        // the base type.
        string xml = Serialize(model);
        List<string> errors = Validate(xml, schemaPath);
        return new EFileXmlGenerationResult
        {
            Xml = xml,
            IsValid = errors.Count == 0,
            ValidationErrors = errors,
        };
    }

    /// <summary>Serializes model to XML text.</summary>
    /// <typeparam name="T">Model type.</typeparam>
    /// <param name="model">Model instance.</param>
    /// <returns>XML string.</returns>
    public string Serialize<T>(T model)
    {
        ArgumentNullException.ThrowIfNull(model);

        XmlSerializer serializer = new(typeof(T));
        XmlWriterSettings settings = new()
        {
            Indent = true,
            OmitXmlDeclaration = false,
            Encoding = new UTF8Encoding(false),
        };

        using StringWriter textWriter = new Utf8StringWriter();
        // The writer is disposed before ToString so all buffered output is flushed into the
        // StringWriter.
        using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
        {
            serializer.Serialize(xmlWriter, model);
        }

        return textWriter.ToString();
    }

    /// <summary>Serializes model to XML text using runtime model type.</summary>
    /// <param name="model">Model instance.</param>
    /// <param name="modelType">Runtime type.</param>
    /// <returns>XML string.</returns>
    public string Serialize(object model, Type modelType)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(modelType);

        XmlSerializer serializer = new(modelType);
        XmlWriterSettings settings = new()
        {
            Indent = true,
            OmitXmlDeclaration = false,
            Encoding = new UTF8Encoding(false),
        };

        using StringWriter textWriter = new Utf8StringWriter();
        using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
        {
            serializer.Serialize(xmlWriter, model);
        }

        return textWriter.ToString();
    }

    /// <summary>Validates XML against an XSD file path.</summary>
    /// <param name="xml">XML content.</param>
    /// <param name="schemaPath">Absolute XSD path.</param>
    /// <returns>Validation errors; empty when valid.</returns>
    public List<string> Validate(string xml, string schemaPath)
    {
        List<string> errors = new();

        // A missing schema counts as a validation error instead of an exception, so IsValid is
        // false.
        if (!System.IO.File.Exists(schemaPath))
        {
            errors.Add($"Schema not found: {schemaPath}");
            return errors;
        }

        try
        {
            XmlSchemaSet schemaSet = new();
            schemaSet.Add(null, schemaPath);
            XmlReaderSettings readerSettings = new()
            {
                ValidationType = ValidationType.Schema,
                Schemas = schemaSet,
                DtdProcessing = DtdProcessing.Prohibit,
            };
            readerSettings.ValidationEventHandler += (_, args) =>
            {
                string message = args.Exception == null
                    ? args.Message
                    : $"{args.Message} (Line {args.Exception.LineNumber}, Pos {args.Exception.LinePosition})";
                errors.Add(message);
            };

            using StringReader stringReader = new(xml);
            using XmlReader reader = XmlReader.Create(stringReader, readerSettings);
            // Validation happens only while the reader advances, so the whole document has to be
            // read through.
            while (reader.Read())
            {
            }
        }
        catch (Exception ex)
        {
            // A malformed document or schema is reported as one more error message, so callers
            // always get a list back.
            errors.Add(ex.Message);
        }

        return errors;
    }

    /// <summary>String writer that reports UTF-8 so the XML declaration matches.</summary>
    private sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => new UTF8Encoding(false);
    }

    /// <summary>Resolves schema path by form type.</summary>
    /// <param name="formType">EFILE form type.</param>
    /// <returns>Absolute schema path.</returns>
    public static string ResolveSchemaPath(PayrollEFileFormType formType)
    {
        string schemaFile = formType switch
        {
            PayrollEFileFormType.Form941 => "IRS941.xsd",
            PayrollEFileFormType.Form940 => "IRS940.xsd",
            PayrollEFileFormType.Nc5 => "NC5.xsd",
            PayrollEFileFormType.Nc3 => "NC3.xsd",
            _ => throw new ArgumentOutOfRangeException(nameof(formType), formType, null),
        };

        // Schemas are resolved against the app's base directory, so they must ship under
        // Resources/Schemas next to the binaries.
        return Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", schemaFile);
    }
}
