/*
 * Describes to Entity Framework Core how ProviderComplianceAlert objects map onto a SQLite table.
 * Create registers the entity type on the given RuntimeModel, adds each mapped property with its
 * storage type mapping, then adds the primary key and one composite index, and returns the entity
 * type. CreateAnnotations is then given that returned type to attach the table mapping. Every
 * property is read and written through its auto-property backing field rather than through its
 * accessors.
 */
using System;
using System.Reflection;
using zendeDex.Models.Provider;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class ProviderComplianceAlertEntityType
    {
        /// <summary>
        /// Properties are added first because AddKey and AddIndex take the property objects
        /// returned by AddProperty. When baseEntityType is passed, this type is registered as
        /// derived from it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Provider.ProviderComplianceAlert",
                typeof(ProviderComplianceAlert),
                baseEntityType);

            // ValueGenerated.OnAdd with this sentinel means an Id still equal to the sentinel at
            // insert is treated as unset and receives a generated value.
            // PropertySaveBehavior.Throw makes any change to Id after the entity has been saved
            // raise an exception, since Id is the primary key.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                typeof(ProviderComplianceAlert).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.OnAdd);
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Category, Code and Message are all non-nullable strings stored with the plain SQLite
            // string mapping and no conversion.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(string),
                typeof(ProviderComplianceAlert).GetProperty("Category", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false);
            category.TypeMapping = SqliteStringTypeMapping.Default;

            var code = runtimeEntityType.AddProperty(
                "Code",
                typeof(string),
                typeof(ProviderComplianceAlert).GetProperty("Code", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<Code>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false);
            code.TypeMapping = SqliteStringTypeMapping.Default;

            // CompanyId has no value generation, so the caller must set it before saving. It is
            // also the leading column of the index added at the end of Create.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                typeof(ProviderComplianceAlert).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The sentinel is default(DateTime) with Unspecified kind, so an unset CreatedAtUtc is
            // detectable. No value generation is declared, so nothing here fills it in.
            var createdAtUtc = runtimeEntityType.AddProperty(
                "CreatedAtUtc",
                typeof(DateTime),
                typeof(ProviderComplianceAlert).GetProperty("CreatedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<CreatedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // EmployeeId is nullable Guid?, so an alert can exist with no employee. The same Guid
            // mapping handles both the value and null.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid?),
                typeof(ProviderComplianceAlert).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            employeeId.TypeMapping = SqliteGuidTypeMapping.Default;

            var isResolved = runtimeEntityType.AddProperty(
                "IsResolved",
                typeof(bool),
                typeof(ProviderComplianceAlert).GetProperty("IsResolved", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<IsResolved>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            // The bool is stored in an INTEGER column. Each of the three comparers (change
            // tracking, key and provider value) compares with ==, hashes the boxed value, and
            // snapshots by returning the value itself, which suffices because bool is copied by
            // value.
            isResolved.TypeMapping = BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => ((object)v).GetHashCode(),
                    (bool v) => v),
                keyComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => ((object)v).GetHashCode(),
                    (bool v) => v),
                providerValueComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => ((object)v).GetHashCode(),
                    (bool v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            var message = runtimeEntityType.AddProperty(
                "Message",
                typeof(string),
                typeof(ProviderComplianceAlert).GetProperty("Message", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<Message>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false);
            message.TypeMapping = SqliteStringTypeMapping.Default;

            // Unlike CreatedAtUtc, this timestamp is nullable and has no sentinel, so null is
            // stored as a NULL column.
            var resolvedAtUtc = runtimeEntityType.AddProperty(
                "ResolvedAtUtc",
                typeof(DateTime?),
                typeof(ProviderComplianceAlert).GetProperty("ResolvedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<ResolvedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            resolvedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // providerPropertyType string means the enum is stored as text rather than as its
            // underlying number.
            var severity = runtimeEntityType.AddProperty(
                "Severity",
                typeof(ProviderComplianceSeverity),
                typeof(ProviderComplianceAlert).GetProperty("Severity", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(ProviderComplianceAlert).GetField("<Severity>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                providerPropertyType: typeof(string));
            // The converter writes v.ToString(), so the member named Info is stored as the text
            // Info. Reading parses the text back by name through StringEnumConverter. Renaming an
            // enum member therefore leaves existing rows holding text that no longer matches a
            // member. The JSON reader/writer applies the same conversion whenever the value is
            // read from or written to JSON.
            severity.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<ProviderComplianceSeverity>(
                    (ProviderComplianceSeverity v1, ProviderComplianceSeverity v2) => object.Equals((object)v1, (object)v2),
                    (ProviderComplianceSeverity v) => ((object)v).GetHashCode(),
                    (ProviderComplianceSeverity v) => v),
                keyComparer: new ValueComparer<ProviderComplianceSeverity>(
                    (ProviderComplianceSeverity v1, ProviderComplianceSeverity v2) => object.Equals((object)v1, (object)v2),
                    (ProviderComplianceSeverity v) => ((object)v).GetHashCode(),
                    (ProviderComplianceSeverity v) => v),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                mappingInfo: null,
                converter: new ValueConverter<ProviderComplianceSeverity, string>(
                    (ProviderComplianceSeverity v) => v.ToString(),
                    (string v) => StringEnumConverter<ProviderComplianceSeverity, string, ProviderComplianceSeverity>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<ProviderComplianceSeverity, string>(JsonStringReaderWriter.Instance, new ValueConverter<ProviderComplianceSeverity, string>(
                    (ProviderComplianceSeverity v) => v.ToString(),
                    (string v) => StringEnumConverter<ProviderComplianceSeverity, string, ProviderComplianceSeverity>.ConvertToEnum(v))));
            // The sentinel is given as the stored text "Info" and turned into the enum through the
            // converter above. A Severity equal to the Info member is therefore what EF treats as
            // the unset value.
            severity.SetSentinelFromProviderValue("Info");

            // The primary key is the single Id column. SetPrimaryKey must follow AddKey because it
            // takes the key object AddKey returns.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Column order matters in this composite index. Queries filtering on CompanyId alone,
            // or on CompanyId together with IsResolved, can seek through it. A filter on
            // IsResolved alone cannot use it for a seek.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, isResolved });

            return runtimeEntityType;
        }

        /// <summary>
        /// Expects the entity type returned by Create. The table name is ProviderComplianceAlerts,
        /// and the null schema, view, function and SQL query annotations mean the entity maps to
        /// that plain table in the default schema, not to a view, function or raw query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProviderComplianceAlerts");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
