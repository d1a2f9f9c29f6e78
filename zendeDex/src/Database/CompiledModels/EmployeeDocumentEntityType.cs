/*
 * Describes to Entity Framework Core, at runtime, how EmployeeDocument objects map to an SQLite
 * table: each property and its column type mapping, the primary key, an index, and the required
 * link to a principal row. Create builds the entity type inside a RuntimeModel. CreateForeignKey1
 * looks up the EmployeeId and Id properties by name, so it depends on Create having already built
 * this type and its principal. CreateAnnotations attaches the table name and the relational
 * settings. Each property is bound to both its public property and its auto-property backing
 * field.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using zendeDex.Models;

namespace zendeDex.Database.CompiledModels
{
    internal class EmployeeDocumentEntityType
    {
        /// <summary>
        /// Registers the type under its full name and adds seven properties, each with a SQLite
        /// type mapping. It then makes Id the primary key and indexes EmployeeId. A null
        /// baseEntityType means the type has no inheritance parent.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.EmployeeDocument",
                typeof(EmployeeDocument),
                baseEntityType);

            // Id gets a value when the entity is added. PropertySaveBehavior.Throw makes EF Core
            // raise an error if code changes the key after the row has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(EmployeeDocument).GetProperty(
                    "Id",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeDocument).GetField(
                    "<Id>k__BackingField",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the SQLite provider's default Guid mapping. The same mapping is used for
            // EmployeeId, so the key and the foreign key column are stored in the same form.
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The CLR type is an enum, but providerPropertyType string means the column holds text
            // rather than a number.
            var documentType = runtimeEntityType.AddProperty(
                "DocumentType",
                typeof(EmployeeDocumentType),
                propertyInfo: typeof(EmployeeDocument).GetProperty(
                    "DocumentType",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeDocument).GetField(
                    "<DocumentType>k__BackingField",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));
            // Writes the enum member's name through ToString and parses that text back on read.
            // Renaming an enum member would therefore stop existing rows from reading back as that
            // member.
            var documentTypeValueConverter = new ValueConverter<EmployeeDocumentType, string>(
                v => v.ToString(),
                v => StringEnumConverter<EmployeeDocumentType, string, EmployeeDocumentType>.ConvertToEnum(v));
            // Clones the string mapping to add the converter and comparers. Change tracking and
            // key comparison compare boxed enum values with object.Equals. Snapshots simply copy
            // the value, since enums are value types. The JSON reader/writer repeats the same
            // name-based conversion, so the value is also text when serialized as JSON.
            documentType.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<EmployeeDocumentType>(
                    (v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v),
                keyComparer: new ValueComparer<EmployeeDocumentType>(
                    (v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v),
                providerValueComparer: new ValueComparer<string>(
                    (v1, v2) => v1 == v2, v => v.GetHashCode(), v => v),
                mappingInfo: null,
                converter: documentTypeValueConverter,
                jsonValueReaderWriter: new Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<EmployeeDocumentType, string>(
                    Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
                    new ValueConverter<EmployeeDocumentType, string>(v => v.ToString(),
                        v => StringEnumConverter<EmployeeDocumentType, string, EmployeeDocumentType>.ConvertToEnum(v))));
            // The provider text is run back through the converter, so it must match an enum member
            // name. That member becomes the value EF Core compares against to decide whether the
            // property still holds its unset value.
            documentType.SetSentinelFromProviderValue("W4");

            // EmployeeId is required and never generated, so callers must assign it before saving.
            // It is the column that CreateForeignKey1 uses and that the index below covers.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(EmployeeDocument).GetProperty(
                    "EmployeeId",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeDocument).GetField(
                    "<EmployeeId>k__BackingField",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // A non-nullable string with no generation makes FileName a required column. FilePath
            // and UploadedBy are declared the same way.
            var fileName = runtimeEntityType.AddProperty(
                "FileName",
                typeof(string),
                propertyInfo: typeof(EmployeeDocument).GetProperty(
                    "FileName",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeDocument).GetField(
                    "<FileName>k__BackingField",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.Never);
            fileName.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var filePath = runtimeEntityType.AddProperty(
                "FilePath",
                typeof(string),
                propertyInfo: typeof(EmployeeDocument).GetProperty(
                    "FilePath",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeDocument).GetField(
                    "<FilePath>k__BackingField",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.Never);
            filePath.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // UploadedAt is supplied by the caller and is never generated. Its sentinel is
            // DateTime's default value.
            var uploadedAt = runtimeEntityType.AddProperty(
                "UploadedAt",
                typeof(DateTime),
                propertyInfo: typeof(EmployeeDocument).GetProperty(
                    "UploadedAt",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeDocument).GetField(
                    "<UploadedAt>k__BackingField",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified));
            uploadedAt.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var uploadedBy = runtimeEntityType.AddProperty(
                "UploadedBy",
                typeof(string),
                propertyInfo: typeof(EmployeeDocument).GetProperty(
                    "UploadedBy",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeDocument).GetField(
                    "<UploadedBy>k__BackingField",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.Never);
            uploadedBy.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The key covers Id alone and is then declared primary, so SaveChanges identifies each
            // row by Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is non-unique, so many documents can share one EmployeeId. It also speeds
            // up filtering documents by that column.
            runtimeEntityType.AddIndex(
                new[] { employeeId },
                unique: false);

            return runtimeEntityType;
        }

        /// <summary>
        /// Expects this entity type as declaringEntityType and the principal type that owns a key
        /// on Id. Both must already have been built by their Create methods, because the properties
        /// and the key are found by name.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting the principal row also deletes its documents. required: true
            // means a document must always reference a principal. unique: false allows several
            // documents per principal, which matches the non-unique index.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { (RuntimeProperty)((IReadOnlyEntityType)declaringEntityType).FindProperty("EmployeeId")! },
                principalEntityType.FindKey(
                    new[] { (RuntimeProperty)((IReadOnlyEntityType)principalEntityType).FindProperty("Id")! }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: false,
                unique: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only TableName gets a value here. A null schema leaves schema choice to the provider,
        /// and null view, function and SQL query settings mean the type maps to a plain table.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and inserts for EmployeeDocument target this table name, so renaming the
            // table requires changing this value to match.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EmployeeDocuments");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
