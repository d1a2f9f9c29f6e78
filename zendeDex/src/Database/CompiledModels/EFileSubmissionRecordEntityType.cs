/*
 * Builds the Entity Framework Core runtime metadata that maps EFileSubmissionRecord onto a SQLite
 * table, so the model can be used without being built by reflection over conventions at startup.
 * Create registers the entity type and then, in a fixed order, its properties, each with its CLR
 * property, its auto-property backing field, its save rules and a SQLite type mapping, and finally
 * sets Id as the primary key. CreateAnnotations then takes the entity type that Create returned
 * and attaches the relational annotations, among them the table name. Create must run before
 * CreateAnnotations, because the second call only decorates an entity type that the first one
 * made.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static methods; no instance of the class is created or needed to describe the
    /// entity.
    /// </summary>
    internal class EFileSubmissionRecordEntityType
    {
        /// <summary>
        /// A null baseEntityType adds the entity as a root type. The entity is registered under the
        /// full CLR name of EFileSubmissionRecord, and every property added below is looked up by
        /// reflection with DeclaredOnly, so each property must be declared on EFileSubmissionRecord
        /// itself and not inherited. It must also be an auto-property whose compiler backing field
        /// has the usual &lt;Name&gt;k__BackingField name. The finished entity type is returned so
        /// the caller can pass it on to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.EFileSubmissionRecord",
                typeof(EFileSubmissionRecord),
                baseEntityType);

            // Id is the key. ValueGenerated.OnAdd lets EF Core supply a value on insert when the
            // property still holds its sentinel. AfterSaveBehavior.Throw makes any change to Id on
            // an entity that is already saved fail at save time instead of rewriting the key.
            // PreferField means EF Core reads and writes the backing field directly and skips the
            // property accessors.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The Guid mapping converts values to and from the form the SQLite column stores, so
            // Id needs no converter of its own.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // AcknowledgedUtc is the only property that passes nullable: true. Every other
            // property leaves the AddProperty default in place, so only this column is declared to
            // accept null.
            var acknowledgedUtc = runtimeEntityType.AddProperty(
                "AcknowledgedUtc",
                typeof(DateTime?),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("AcknowledgedUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<AcknowledgedUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            // Uses the same DateTime mapping as SubmittedUtc, so both timestamps are stored and
            // read back in one format.
            acknowledgedUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Like every string column in this entity, this one gets the default SQLite string
            // mapping and no converter, so the column holds exactly the text the property holds.
            var acknowledgmentXml = runtimeEntityType.AddProperty(
                "AcknowledgmentXml",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("AcknowledgmentXml", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<AcknowledgmentXml>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            acknowledgmentXml.TypeMapping = SqliteStringTypeMapping.Default;

            // The sentinel of 0 equals default(int), so a newly made record with AttemptNumber
            // left unset cannot be told apart from one that was set to 0.
            var attemptNumber = runtimeEntityType.AddProperty(
                "AttemptNumber",
                typeof(int),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("AttemptNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<AttemptNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);
            // The cloned int mapping spells out its comparers. Equality is ==, the hash is the
            // value itself, and the snapshot is the value unchanged, which is enough because an
            // int is copied by value. For example, with a snapshot of 2, a current value of 2
            // compares equal and the property stays unchanged, while 3 marks it modified. The same
            // comparer is used for keys and provider values, and the store type is INTEGER.
            attemptNumber.TypeMapping = IntTypeMapping.Default.Clone(
                converter: null,
                comparer: new ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                keyComparer: new ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                providerValueComparer: new ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // The model attaches no converter to the JSON-named columns, so any serializing or
            // parsing of their content has to happen outside this mapping; EF Core only stores and
            // compares the raw string.
            var auditTrailJson = runtimeEntityType.AddProperty(
                "AuditTrailJson",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("AuditTrailJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<AuditTrailJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            auditTrailJson.TypeMapping = SqliteStringTypeMapping.Default;

            // Stored as a plain string; the model sets no length limit or format rule for it.
            var employerEIN = runtimeEntityType.AddProperty(
                "EmployerEIN",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("EmployerEIN", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<EmployerEIN>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            employerEIN.TypeMapping = SqliteStringTypeMapping.Default;

            var employerName = runtimeEntityType.AddProperty(
                "EmployerName",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("EmployerName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<EmployerName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            employerName.TypeMapping = SqliteStringTypeMapping.Default;

            // EnvelopeId, unlike Id, has no value-generation setting, so EF Core never fills it in
            // and the caller must set it before saving.
            var envelopeId = runtimeEntityType.AddProperty(
                "EnvelopeId",
                typeof(Guid),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("EnvelopeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<EnvelopeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            envelopeId.TypeMapping = SqliteGuidTypeMapping.Default;

            // This column and the two error columns after it are three separate string columns,
            // and the model does not tie them to one another.
            var errorCodesJson = runtimeEntityType.AddProperty(
                "ErrorCodesJson",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("ErrorCodesJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<ErrorCodesJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            errorCodesJson.TypeMapping = SqliteStringTypeMapping.Default;

            var errorFieldsJson = runtimeEntityType.AddProperty(
                "ErrorFieldsJson",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("ErrorFieldsJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<ErrorFieldsJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            errorFieldsJson.TypeMapping = SqliteStringTypeMapping.Default;

            var errorMessagesJson = runtimeEntityType.AddProperty(
                "ErrorMessagesJson",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("ErrorMessagesJson", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<ErrorMessagesJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            errorMessagesJson.TypeMapping = SqliteStringTypeMapping.Default;

            // FormType is a free string column with no converter, so the model accepts any text
            // here.
            var formType = runtimeEntityType.AddProperty(
                "FormType",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("FormType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<FormType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            formType.TypeMapping = SqliteStringTypeMapping.Default;

            // The sentinel false equals default(bool), so an unset IsProduction reads the same as
            // an explicit false.
            var isProduction = runtimeEntityType.AddProperty(
                "IsProduction",
                typeof(bool),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("IsProduction", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<IsProduction>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: false);
            // The bool mapping is cloned with comparers that use == for equality and
            // bool.GetHashCode for hashing, and it is stored as INTEGER because SQLite has no
            // separate boolean type.
            isProduction.TypeMapping = BoolTypeMapping.Default.Clone(
                converter: null,
                comparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                keyComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                providerValueComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // Jurisdiction is held as plain text; the model does not restrict its values.
            var jurisdiction = runtimeEntityType.AddProperty(
                "Jurisdiction",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("Jurisdiction", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<Jurisdiction>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            jurisdiction.TypeMapping = SqliteStringTypeMapping.Default;

            // Create adds no foreign keys or navigations, so PackageId, like ReturnId and
            // EnvelopeId, is a plain Guid column in this model with no relationship enforced
            // through it.
            var packageId = runtimeEntityType.AddProperty(
                "PackageId",
                typeof(Guid),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("PackageId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<PackageId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            packageId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Stored as an ordinary string; nothing in the model checks it or treats it as a path.
            var packagePath = runtimeEntityType.AddProperty(
                "PackagePath",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("PackagePath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<PackagePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            packagePath.TypeMapping = SqliteStringTypeMapping.Default;

            // Period is free text, so the model applies no date parsing or ordering rules to it.
            var period = runtimeEntityType.AddProperty(
                "Period",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("Period", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<Period>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            period.TypeMapping = SqliteStringTypeMapping.Default;

            // The Production* string columns sit next to their counterparts without that prefix as
            // separate columns; the model keeps no link between the two sets.
            var productionAcknowledgmentXml = runtimeEntityType.AddProperty(
                "ProductionAcknowledgmentXml",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("ProductionAcknowledgmentXml", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<ProductionAcknowledgmentXml>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            productionAcknowledgmentXml.TypeMapping = SqliteStringTypeMapping.Default;

            var productionEndpointUrl = runtimeEntityType.AddProperty(
                "ProductionEndpointUrl",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("ProductionEndpointUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<ProductionEndpointUrl>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            productionEndpointUrl.TypeMapping = SqliteStringTypeMapping.Default;

            // Like the other XML-named columns, this holds raw text and the model applies no XML
            // handling.
            var productionSubmissionReceiptXml = runtimeEntityType.AddProperty(
                "ProductionSubmissionReceiptXml",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("ProductionSubmissionReceiptXml", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<ProductionSubmissionReceiptXml>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            productionSubmissionReceiptXml.TypeMapping = SqliteStringTypeMapping.Default;

            // ReturnId uses the same Guid mapping as Id but is not a key and has no value
            // generation.
            var returnId = runtimeEntityType.AddProperty(
                "ReturnId",
                typeof(Guid),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("ReturnId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<ReturnId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            returnId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Status is an unconverted string, so any set of allowed states is kept outside this
            // model.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            status.TypeMapping = SqliteStringTypeMapping.Default;

            var submissionReceiptXml = runtimeEntityType.AddProperty(
                "SubmissionReceiptXml",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("SubmissionReceiptXml", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<SubmissionReceiptXml>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            submissionReceiptXml.TypeMapping = SqliteStringTypeMapping.Default;

            // SubmittedByUser and SubmittedFromIp are plain strings; the model checks neither
            // their format nor their length.
            var submittedByUser = runtimeEntityType.AddProperty(
                "SubmittedByUser",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("SubmittedByUser", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<SubmittedByUser>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            submittedByUser.TypeMapping = SqliteStringTypeMapping.Default;

            var submittedFromIp = runtimeEntityType.AddProperty(
                "SubmittedFromIp",
                typeof(string),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("SubmittedFromIp", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<SubmittedFromIp>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            submittedFromIp.TypeMapping = SqliteStringTypeMapping.Default;

            // SubmittedUtc cannot be null. Its sentinel is DateTime.MinValue (year 1, Unspecified
            // kind), so a record that never had this value set carries that date rather than null.
            var submittedUtc = runtimeEntityType.AddProperty(
                "SubmittedUtc",
                typeof(DateTime),
                propertyInfo: typeof(EFileSubmissionRecord).GetProperty("SubmittedUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EFileSubmissionRecord).GetField("<SubmittedUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            submittedUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The key can only be built once id exists, which is why it comes after all
            // AddProperty calls. It is a single-column key on Id, so two tracked records with the
            // same Id conflict.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marking the key as primary is what lets EF Core track, update and delete records by
            // Id.
            runtimeEntityType.SetPrimaryKey(key);

            // The returned entity type still has no relational annotations; CreateAnnotations adds
            // them.
            return runtimeEntityType;
        }

        /// <summary>
        /// Takes the entity type that Create returned. The null annotations mean no schema, view,
        /// database function or raw SQL query is mapped, which leaves the table as the only store
        /// object for this entity.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Every query and save for EFileSubmissionRecord goes to this table name, so it has to
            // match the table that exists in the SQLite database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EFileSubmissionRecords");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
