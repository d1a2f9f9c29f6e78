/*
 * Builds the Entity Framework Core runtime metadata that maps ProviderFilingSubmission onto a
 * SQLite table. Create registers each property against its auto-property backing field and gives
 * it a SQLite type mapping. The two enum properties are stored as their text names, and TaxYear
 * gets a hand-built INTEGER mapping. Create then sets Id as the primary key and adds a composite
 * index. CreateAnnotations takes the entity type that Create returns and binds it to the
 * ProviderFilingSubmissions table, so Create has to run first.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using zendeDex.Models.Provider;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static members and no state; the model-building code calls it once per model to
    /// contribute this one entity type.
    /// </summary>
    internal class ProviderFilingSubmissionEntityType
    {
        /// <summary>
        /// Adds the entity to the model under the full type name, then its properties, then the key
        /// and index. The returned object is the one CreateAnnotations later decorates. A null
        /// baseEntityType leaves the entity with no base type in the model.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Provider.ProviderFilingSubmission",
                typeof(ProviderFilingSubmission),
                baseEntityType);

            // OnAdd generation with a sentinel means an Id still equal to the sentinel is treated
            // as unset, and a value is generated when the entity is added. Throw as the after-save
            // behavior makes SaveChanges fail if the key is changed once the row exists.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Without this assignment the property would have no store mapping, and reads and
            // writes of the Guid column would not know how to convert values.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // nullable: true lets the column hold NULL, so an unset acknowledgement time
            // round-trips as null rather than a default date.
            var acknowledgedAtUtc = runtimeEntityType.AddProperty(
                "AcknowledgedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("AcknowledgedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<AcknowledgedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            acknowledgedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // No nullable argument is passed, so the property is registered as non-nullable.
            // Saving a submission with a null AcknowledgmentXml is rejected instead of storing
            // NULL; the same applies to AuditTrailJson, JurisdictionCode, PayloadXml, Period and
            // ValidationErrorsJson.
            var acknowledgmentXml = runtimeEntityType.AddProperty(
                "AcknowledgmentXml",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("AcknowledgmentXml", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<AcknowledgmentXml>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            acknowledgmentXml.TypeMapping = SqliteStringTypeMapping.Default;

            var auditTrailJson = runtimeEntityType.AddProperty(
                "AuditTrailJson",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("AuditTrailJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<AuditTrailJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            auditTrailJson.TypeMapping = SqliteStringTypeMapping.Default;

            // CompanyId has a sentinel but no value generation, so callers must set it themselves.
            // It is also the leading column of the index built below.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // No generation is configured here either, so an entity added without setting
            // CreatedAtUtc stores the default DateTime.
            var createdAtUtc = runtimeEntityType.AddProperty(
                "CreatedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("CreatedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<CreatedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // providerPropertyType string makes the column hold text, while the CLR property stays
            // the enum type.
            var formType = runtimeEntityType.AddProperty(
                "FormType",
                typeof(ProviderFilingFormType),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("FormType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<FormType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string));
            // The cloned string mapping adds a converter that writes the enum's name via ToString
            // and parses the name back on read. The snapshot lambda v => v is enough for change
            // tracking because enum values are copied by value. The JSON reader/writer reuses the
            // same name conversion, so JSON output matches the column text. Renaming an enum
            // member leaves existing rows holding a name that no longer parses.
            formType.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<ProviderFilingFormType>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<ProviderFilingFormType>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                converter: new ValueConverter<ProviderFilingFormType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<ProviderFilingFormType, string, ProviderFilingFormType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<ProviderFilingFormType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<ProviderFilingFormType, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<ProviderFilingFormType, string, ProviderFilingFormType>.ConvertToEnum(v))));
            // The sentinel is given as stored text and run back through the converter. A FormType
            // equal to the enum member named W2 is therefore the value EF treats as unset for this
            // property.
            formType.SetSentinelFromProviderValue("W2");

            var jurisdictionCode = runtimeEntityType.AddProperty(
                "JurisdictionCode",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("JurisdictionCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<JurisdictionCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            jurisdictionCode.TypeMapping = SqliteStringTypeMapping.Default;

            // Nullable like AcknowledgedAtUtc: a submission with no package stores NULL.
            var packagePath = runtimeEntityType.AddProperty(
                "PackagePath",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("PackagePath", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<PackagePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            packagePath.TypeMapping = SqliteStringTypeMapping.Default;

            var payloadXml = runtimeEntityType.AddProperty(
                "PayloadXml",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("PayloadXml", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<PayloadXml>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            payloadXml.TypeMapping = SqliteStringTypeMapping.Default;

            var period = runtimeEntityType.AddProperty(
                "Period",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("Period", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<Period>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            period.TypeMapping = SqliteStringTypeMapping.Default;

            // Mapped the same way as FormType: enum in the class, member name as text in the
            // column.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(ProviderSubmissionStatus),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string));
            // The mapping mirrors FormType's, with ProviderSubmissionStatus as the CLR type.
            // Status compares as enum values in memory, but the provider comparer checks the
            // stored strings with ==.
            status.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<ProviderSubmissionStatus>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<ProviderSubmissionStatus>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                converter: new ValueConverter<ProviderSubmissionStatus, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<ProviderSubmissionStatus, string, ProviderSubmissionStatus>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<ProviderSubmissionStatus, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<ProviderSubmissionStatus, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<ProviderSubmissionStatus, string, ProviderSubmissionStatus>.ConvertToEnum(v))));
            // The sentinel comes from converting the text Draft. A status equal to that member is
            // the one EF regards as not explicitly set.
            status.SetSentinelFromProviderValue("Draft");

            var submittedAtUtc = runtimeEntityType.AddProperty(
                "SubmittedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("SubmittedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<SubmittedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            submittedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The sentinel is 0, so a TaxYear left at its default counts as unset. No generation
            // is configured, so it is still saved as 0 unless a value is assigned.
            var taxYear = runtimeEntityType.AddProperty(
                "TaxYear",
                typeof(int),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("TaxYear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<TaxYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: 0);
            // The int mapping is cloned with the store type INTEGER and non-unicode,
            // fixed-length-off settings. Three identical comparers are supplied for value, key and
            // provider comparison, each using == and identity snapshots. The Clone arguments are
            // positional, so reordering them would attach the comparers or type info to the wrong
            // parameters.
            taxYear.TypeMapping = (RelationalTypeMapping)IntTypeMapping.Default.Clone(new RelationalTypeMappingInfo((Type)null, null, "INTEGER", null, false, null, null, null, null, null, null, null, false), null, null, new ValueComparer<int>((v1, v2) => v1 == v2, (Expression<Func<int, int>>)(v => v), (Expression<Func<int, int>>)(v => v)), new ValueComparer<int>((v1, v2) => v1 == v2, (Expression<Func<int, int>>)(v => v), (Expression<Func<int, int>>)(v => v)), new ValueComparer<int>((v1, v2) => v1 == v2, (Expression<Func<int, int>>)(v => v), (Expression<Func<int, int>>)(v => v)), null, null, null);
            // Nullable, so a submission with no receipt stores NULL in this column.
            var transmissionReceiptId = runtimeEntityType.AddProperty(
                "TransmissionReceiptId",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("TransmissionReceiptId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<TransmissionReceiptId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            transmissionReceiptId.TypeMapping = SqliteStringTypeMapping.Default;

            var validationErrorsJson = runtimeEntityType.AddProperty(
                "ValidationErrorsJson",
                typeof(string),
                propertyInfo: typeof(ProviderFilingSubmission).GetProperty("ValidationErrorsJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(ProviderFilingSubmission).GetField("<ValidationErrorsJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            validationErrorsJson.TypeMapping = SqliteStringTypeMapping.Default;

            // The key consists of Id alone, which is why Id's after-save Throw behavior matters:
            // the key identifies the tracked row.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is not marked unique, so duplicate combinations are allowed. Column order
            // is CompanyId, FormType, TaxYear, Period, so lookups filtering on CompanyId first, or
            // on a leading prefix of these columns, can use it. FormType participates as its
            // stored name text.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, formType, taxYear, period });

            // The caller needs this instance to pass to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational annotations after Create has built the properties. A table name is
        /// set and the function, schema, SQL query, view name and view schema are all null, so the
        /// entity maps to a plain table in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for ProviderFilingSubmission target this table name, so it must
            // match the migrated schema.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProviderFilingSubmissions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
