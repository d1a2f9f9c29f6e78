/*
 * Builds Entity Framework Core runtime metadata that maps the EFileTransmissionRecord model onto a
 * SQLite table. Create registers the entity in the given RuntimeModel, adds each property with its
 * SQLite type mapping, stores the Status enum as its name in text, and makes Id the primary key.
 * CreateAnnotations then attaches the relational table name. It needs the RuntimeEntityType that
 * Create returns, so Create must run first for the same model. Each property is bound to both its
 * public property and its auto-property backing field, which EF uses to read and write values.
 */
namespace zendeDex.Database.CompiledModels
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

    /// <summary>
    /// Holds only static methods and no state, so it can be called for any RuntimeModel.
    /// </summary>
    internal class EFileTransmissionRecordEntityType
    {
        /// <summary>
        /// Returns the new entity type so the caller can pass it to CreateAnnotations.
        /// baseEntityType is passed straight through, so any inheritance is decided by the caller.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // Snapshot tracking means EF finds changes by comparing current values against a copy
            // taken at load or attach time, using each property's comparer. No discriminator or
            // property bag is set, so rows map to exactly this CLR type.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.EFileTransmissionRecord",
                typeof(global::zendeDex.Models.EFileTransmissionRecord),
                baseEntityType,
                sharedClrType: false,
                discriminatorProperty: null,
                changeTrackingStrategy: ChangeTrackingStrategy.Snapshot,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorValue: null);
            // Id is generated on add: an entity whose Id still equals the sentinel gets a new
            // value when it is inserted. afterSaveBehavior Throw makes EF reject any change to the
            // key once the row is saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the provider's default Guid mapping, with no value converter attached.
            id.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;
            // The sentinel is the DateTime default in year 1. EF compares against it to decide
            // whether the property counts as unset. Nothing here converts or checks the
            // DateTimeKind.
            var createdUtc = runtimeEntityType.AddProperty(
                "CreatedUtc",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("CreatedUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<CreatedUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdUtc.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;
            // The string properties from here to Period set no nullability, length or converter.
            // Each one gets the provider's default string mapping and is saved both before and
            // after insert.
            var employerEIN = runtimeEntityType.AddProperty(
                "EmployerEIN",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("EmployerEIN", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<EmployerEIN>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            employerEIN.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            var employerName = runtimeEntityType.AddProperty(
                "EmployerName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("EmployerName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<EmployerName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            employerName.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            var formType = runtimeEntityType.AddProperty(
                "FormType",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("FormType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<FormType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            formType.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            var jurisdiction = runtimeEntityType.AddProperty(
                "Jurisdiction",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("Jurisdiction", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<Jurisdiction>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            jurisdiction.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            // PackageId is stored as a plain Guid column. This type declares no key, index or
            // relationship on it, so the database does not enforce uniqueness or a link to another
            // table.
            var packageId = runtimeEntityType.AddProperty(
                "PackageId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("PackageId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<PackageId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            packageId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;
            var packagePath = runtimeEntityType.AddProperty(
                "PackagePath",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("PackagePath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<PackagePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            packagePath.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            var period = runtimeEntityType.AddProperty(
                "Period",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("Period", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<Period>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            period.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            // Status is declared non-nullable and is never generated by the store. PreferField
            // makes EF read and write the backing field directly instead of calling the property
            // accessors. providerPropertyType string means the column holds text, so the enum
            // needs the converter built below.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::zendeDex.Models.EFileTransmissionStatus),
                propertyInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EFileTransmissionRecord).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string),
                sentinel: null);
            // The string mapping is the base that is cloned below with the enum converter and
            // comparers, so Status is stored like any other string column.
            var typeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            // Compares values with object.Equals and snapshots by returning the value itself. This
            // works because an enum is a value type and needs no deep copy.
            var statusComparer = new ValueComparer<global::zendeDex.Models.EFileTransmissionStatus>(
                (global::zendeDex.Models.EFileTransmissionStatus v1, global::zendeDex.Models.EFileTransmissionStatus v2) => Equals(v1, v2),
                (global::zendeDex.Models.EFileTransmissionStatus v) => v.GetHashCode(),
                (global::zendeDex.Models.EFileTransmissionStatus v) => v);
            // Key comparer, identical to the value comparer. EF asks for it separately for use
            // when the property takes part in keys.
            var statusKeyComparer = new ValueComparer<global::zendeDex.Models.EFileTransmissionStatus>(
                (global::zendeDex.Models.EFileTransmissionStatus v1, global::zendeDex.Models.EFileTransmissionStatus v2) => Equals(v1, v2),
                (global::zendeDex.Models.EFileTransmissionStatus v) => v.GetHashCode(),
                (global::zendeDex.Models.EFileTransmissionStatus v) => v);
            // Compares the stored text values with ordinal string equality. For example,
            // "PackagedNotSent" and "packagednotsent" count as different provider values.
            var providerComparer = new ValueComparer<string>(
                (string? v1, string? v2) => v1 == v2,
                (string v) => v.GetHashCode(),
                (string v) => v);
            // Writes the enum as its ToString name and reads it back through StringEnumConverter.
            // A value of EFileTransmissionStatus.PackagedNotSent is therefore stored as the text
            // "PackagedNotSent".
            var converter = new ValueConverter<global::zendeDex.Models.EFileTransmissionStatus, string>(
                (global::zendeDex.Models.EFileTransmissionStatus v) => v.ToString(),
                (string v) => StringEnumConverter<global::zendeDex.Models.EFileTransmissionStatus, string, global::zendeDex.Models.EFileTransmissionStatus>.ConvertToEnum(v),
                null);
            var jsonValueReaderWriter = global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance;
            // Wraps the plain JSON string reader/writer with the same enum-to-name conversion, so
            // Status is written to JSON as its name, matching the column format.
            var statusJsonReaderWriter = new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.EFileTransmissionStatus, string>(
                jsonValueReaderWriter,
                new ValueConverter<global::zendeDex.Models.EFileTransmissionStatus, string>(
                    (global::zendeDex.Models.EFileTransmissionStatus v) => v.ToString(),
                    (string v) => StringEnumConverter<global::zendeDex.Models.EFileTransmissionStatus, string, global::zendeDex.Models.EFileTransmissionStatus>.ConvertToEnum(v),
                    null));
            // Clone returns a new mapping that carries the converter, the three comparers and the
            // JSON reader/writer. It leaves the shared default string mapping unchanged.
            status.TypeMapping = typeMapping.Clone(
                null,
                null,
                converter,
                statusComparer,
                statusKeyComparer,
                providerComparer,
                null,
                statusJsonReaderWriter,
                null);
            // The sentinel is given as a provider value, so EF runs it back through the converter
            // to the enum value PackagedNotSent. That member is then treated as the unset Status.
            // This call needs the converter, so it must follow the TypeMapping assignment above.
            status.SetSentinelFromProviderValue("PackagedNotSent");
            // The key holds only Id. Together with its Throw after-save behaviour, this makes Id
            // the immutable row identity.
            var key = runtimeEntityType.AddKey(
                new[]
                {
                    id
                });
            // Makes that key the primary key, which EF uses for identity resolution and for update
            // and delete statements.
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        /// <summary>
        /// Takes the entity type built by Create and adds relational annotations that Create does
        /// not set.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query, view and view schema annotations show the
            // entity is mapped to a table only, not to a function, raw query or view. With no
            // schema, the table name is used unqualified.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // All reads and writes for this entity target the table EFileTransmissionRecords.
            // Renaming the table means changing this value as well as the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EFileTransmissionRecords");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
