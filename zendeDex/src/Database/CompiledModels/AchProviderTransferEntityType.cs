/*
 * Describes the AchProviderTransfer entity to Entity Framework Core's runtime model for the SQLite
 * provider, without building it by convention at startup. Create registers the entity type on the
 * supplied RuntimeModel, adds each property with its reflection handles, nullability and SQLite
 * type mapping, and then defines the primary key and one index. CreateAnnotations adds relational
 * settings, chiefly the table name, to the entity type that Create returned. Both methods mutate
 * the shared model, so a property added here must match a real member of AchProviderTransfer or
 * the reflection lookups return null.
 */
using System;
using System.Reflection;
using zendeDex.Models.Provider;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class AchProviderTransferEntityType
    {
        /// <summary>
        /// Adds the entity type to the model and returns it so annotations can be applied
        /// afterwards. Every property is added before the key and index, because AddKey and
        /// AddIndex take the property objects returned by AddProperty. A non-null baseEntityType
        /// would make this type part of an inheritance hierarchy.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Provider.AchProviderTransfer",
                typeof(AchProviderTransfer),
                baseEntityType);

            // The key is filled in on insert (OnAdd) when it still equals its sentinel, and
            // PropertySaveBehavior.Throw makes EF Core throw if the key of an already saved row is
            // changed. Each property passes both the property and the backing field of its
            // auto-property, so EF Core can read and write the value directly without going
            // through the setter.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Precision 18 and scale 4 keep four fractional digits in the model metadata, so an
            // amount such as 12.3456 is described exactly while 12.34567 exceeds the declared
            // scale.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("Amount", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<Amount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            amount.TypeMapping = SqliteDecimalTypeMapping.Default;

            // CompanyId is a non-nullable Guid and has no key or value-generation settings, so the
            // caller must set it before saving.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The sentinel is DateTime.MinValue with an unspecified kind. The mapping does no
            // DateTimeKind conversion, so the UTC meaning in the name is kept only by the code
            // that assigns the value.
            var createdAtUtc = runtimeEntityType.AddProperty(
                "CreatedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("CreatedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<CreatedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified));
            createdAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The enum is stored as text: providerPropertyType tells EF Core that the column holds
            // strings, not the enum's underlying integer.
            var direction = runtimeEntityType.AddProperty(
                "Direction",
                typeof(AchTransferDirection),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("Direction", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<Direction>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string));
            // The cloned string mapping carries the enum conversion. On write, v.ToString() stores
            // the member name, so EmployerDebit becomes "EmployerDebit". On read, ConvertToEnum
            // parses the stored name back. Renaming an enum member therefore no longer matches
            // rows already saved under the old name. The comparers use plain equality, and the
            // snapshot v => v is enough because enums are values. The JSON reader and writer wrap
            // the same converter, so the value appears as a name in JSON too.
            var directionTypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<AchTransferDirection>((v1, v2) => object.Equals(v1, v2), (v => v.GetHashCode()), v => v),
                keyComparer: new ValueComparer<AchTransferDirection>((v1, v2) => object.Equals(v1, v2), (v => v.GetHashCode()), v => v),
                providerValueComparer: new ValueComparer<string>((v1, v2) => v1 == v2, (v => v.GetHashCode()), v => v),
                converter: new ValueConverter<AchTransferDirection, string>(v => v.ToString(), v => StringEnumConverter<AchTransferDirection, string, AchTransferDirection>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<AchTransferDirection, string>(JsonStringReaderWriter.Instance, new ValueConverter<AchTransferDirection, string>(v => v.ToString(), v => StringEnumConverter<AchTransferDirection, string, AchTransferDirection>.ConvertToEnum(v))));
            direction.TypeMapping = directionTypeMapping;
            // The sentinel is given as a stored string and goes through the converter above, so
            // "EmployerDebit" must remain a member name of AchTransferDirection.
            direction.SetSentinelFromProviderValue("EmployerDebit");

            // EmployeeId and PayrollBatchId are nullable Guids, so rows may exist without an
            // employee or a batch.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid?),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            employeeId.TypeMapping = SqliteGuidTypeMapping.Default;

            var payrollBatchId = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(Guid?),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("PayrollBatchId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<PayrollBatchId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            payrollBatchId.TypeMapping = SqliteGuidTypeMapping.Default;

            // ProviderName omits nullable: true, unlike the other string properties, so it is
            // required and saving a row with a null ProviderName is rejected.
            var providerName = runtimeEntityType.AddProperty(
                "ProviderName",
                typeof(string),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("ProviderName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<ProviderName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            providerName.TypeMapping = SqliteStringTypeMapping.Default;

            // ProviderTransferId, ReturnCode and ReturnReason are optional strings. A row can
            // exist before any of these values are known.
            var providerTransferId = runtimeEntityType.AddProperty(
                "ProviderTransferId",
                typeof(string),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("ProviderTransferId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<ProviderTransferId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            providerTransferId.TypeMapping = SqliteStringTypeMapping.Default;

            var returnCode = runtimeEntityType.AddProperty(
                "ReturnCode",
                typeof(string),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("ReturnCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<ReturnCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            returnCode.TypeMapping = SqliteStringTypeMapping.Default;

            var returnReason = runtimeEntityType.AddProperty(
                "ReturnReason",
                typeof(string),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("ReturnReason", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<ReturnReason>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            returnReason.TypeMapping = SqliteStringTypeMapping.Default;

            // ScheduledForUtc is non-nullable, so every row carries a schedule time, while the
            // later timestamps below are nullable.
            var scheduledForUtc = runtimeEntityType.AddProperty(
                "ScheduledForUtc",
                typeof(DateTime),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("ScheduledForUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<ScheduledForUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified));
            scheduledForUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // SettledAtUtc and SubmittedAtUtc are nullable, so null means the step has not
            // happened yet.
            var settledAtUtc = runtimeEntityType.AddProperty(
                "SettledAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("SettledAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<SettledAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            settledAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Status uses the same enum-to-name conversion as Direction, with its own
            // AchTransferStatus types, so it also depends on stable member names.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(AchTransferStatus),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string));
            var statusTypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<AchTransferStatus>((v1, v2) => object.Equals(v1, v2), (v => v.GetHashCode()), v => v),
                keyComparer: new ValueComparer<AchTransferStatus>((v1, v2) => object.Equals(v1, v2), (v => v.GetHashCode()), v => v),
                providerValueComparer: new ValueComparer<string>((v1, v2) => v1 == v2, (v => v.GetHashCode()), v => v),
                converter: new ValueConverter<AchTransferStatus, string>(v => v.ToString(), v => StringEnumConverter<AchTransferStatus, string, AchTransferStatus>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<AchTransferStatus, string>(JsonStringReaderWriter.Instance, new ValueConverter<AchTransferStatus, string>(v => v.ToString(), v => StringEnumConverter<AchTransferStatus, string, AchTransferStatus>.ConvertToEnum(v))));
            status.TypeMapping = statusTypeMapping;
            // As with Direction, "Scheduled" is converted to the enum before it becomes the
            // sentinel, so AchTransferStatus must keep a member with that exact name.
            status.SetSentinelFromProviderValue("Scheduled");

            var submittedAtUtc = runtimeEntityType.AddProperty(
                "SubmittedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(AchProviderTransfer).GetProperty("SubmittedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AchProviderTransfer).GetField("<SubmittedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            submittedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The key must be added to the entity type before SetPrimaryKey can designate it. It
            // covers Id alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique composite index leads with CompanyId. It serves lookups by CompanyId
            // alone or by CompanyId plus PayrollBatchId, but not by PayrollBatchId alone, and
            // several transfers may share both values.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, payrollBatchId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational metadata on the entity type returned by Create. The null entries
        /// state explicitly that the type maps to no function, schema, SQL query or view.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // All rows of this entity go to the AchProviderTransfers table. Changing this name
            // without a matching schema change would point queries at a table that does not exist.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AchProviderTransfers");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
