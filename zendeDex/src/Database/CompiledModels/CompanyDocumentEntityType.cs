/*
 * Describes the CompanyDocument entity to EF Core for SQLite. Create registers the type on the
 * given RuntimeModel, adds seven properties, binds each to its property and backing field, gives
 * each a SQLite type mapping, and makes Id the primary key. DocumentType is the one property with
 * a converter: the enum is stored as its member name in a text column. CreateAnnotations takes the
 * RuntimeEntityType that Create returns, so it must run after Create; it maps the type to the
 * CompanyDocuments table.
 */
using zendeDex.Models;
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Storage.Json;

namespace zendeDex.Database.CompiledModels
{
    internal class CompanyDocumentEntityType
    {
        /// <summary>
        /// The property and field lookups use reflection on CompanyDocument by name, so a renamed
        /// or removed property or auto-property makes the lookup return null.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.CompanyDocument",
                typeof(CompanyDocument),
                baseEntityType);

            // Id gets its value when the entity is added. Because of PropertySaveBehavior.Throw,
            // changing Id once it has been saved makes the save throw rather than update the key.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(CompanyDocument).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CompanyDocument).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // CompanyId is added only as a plain Guid column here: no key, index or foreign key is
            // declared for it in this method.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(CompanyDocument).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CompanyDocument).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The providerPropertyType of string is what makes the column text rather than an
            // integer, and it must agree with the converter set below.
            var documentType = runtimeEntityType.AddProperty(
                "DocumentType",
                typeof(CompanyDocumentType),
                propertyInfo: typeof(CompanyDocument).GetProperty("DocumentType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CompanyDocument).GetField("<DocumentType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string));
            // Writes use v.ToString(), so a DocumentType of EinLetter is stored as the text
            // "EinLetter". Reads parse the name back through StringEnumConverter. Renaming an enum
            // member changes the text that new rows store. The comparers use object.Equals, and
            // the snapshot returns the value itself, which is enough for an enum value type.
            documentType.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<CompanyDocumentType>(
                    (CompanyDocumentType v1, CompanyDocumentType v2) => object.Equals(v1, v2),
                    (CompanyDocumentType v) => v.GetHashCode(),
                    (CompanyDocumentType v) => v),
                keyComparer: new ValueComparer<CompanyDocumentType>(
                    (CompanyDocumentType v1, CompanyDocumentType v2) => object.Equals(v1, v2),
                    (CompanyDocumentType v) => v.GetHashCode(),
                    (CompanyDocumentType v) => v),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                converter: new ValueConverter<CompanyDocumentType, string>(
                    (CompanyDocumentType v) => v.ToString(),
                    (string v) => StringEnumConverter<CompanyDocumentType, string, CompanyDocumentType>.ConvertToEnum(v),
                    null),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<CompanyDocumentType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<CompanyDocumentType, string>(
                        (CompanyDocumentType v) => v.ToString(),
                        (string v) => StringEnumConverter<CompanyDocumentType, string, CompanyDocumentType>.ConvertToEnum(v),
                        null)));
            // The sentinel is given as provider text, so it passes through the converter and
            // becomes the enum member parsed from "EinLetter".
            documentType.SetSentinelFromProviderValue("EinLetter");

            // FileName, FilePath and UploadedBy use the default SQLite string mapping, with no
            // converter and no length limit set here.
            var fileName = runtimeEntityType.AddProperty(
                "FileName",
                typeof(string),
                propertyInfo: typeof(CompanyDocument).GetProperty("FileName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CompanyDocument).GetField("<FileName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            fileName.TypeMapping = SqliteStringTypeMapping.Default;

            var filePath = runtimeEntityType.AddProperty(
                "FilePath",
                typeof(string),
                propertyInfo: typeof(CompanyDocument).GetProperty("FilePath", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CompanyDocument).GetField("<FilePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            filePath.TypeMapping = SqliteStringTypeMapping.Default;

            // The sentinel is DateTime.MinValue with an Unspecified kind.
            // SqliteDateTimeTypeMapping stores the value as text in SQLite.
            var uploadedAt = runtimeEntityType.AddProperty(
                "UploadedAt",
                typeof(DateTime),
                propertyInfo: typeof(CompanyDocument).GetProperty("UploadedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CompanyDocument).GetField("<UploadedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            uploadedAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var uploadedBy = runtimeEntityType.AddProperty(
                "UploadedBy",
                typeof(string),
                propertyInfo: typeof(CompanyDocument).GetProperty("UploadedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CompanyDocument).GetField("<UploadedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            uploadedBy.TypeMapping = SqliteStringTypeMapping.Default;

            // The key has Id as its only column, and setting it as the primary key is what the
            // Throw save behavior on Id guards.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The caller passes this instance to CreateAnnotations.
            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function, SQL query, view and view schema leave the table set below as the
            // only relational mapping. The schema is null as well, so no schema is named for the
            // table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "CompanyDocuments");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
