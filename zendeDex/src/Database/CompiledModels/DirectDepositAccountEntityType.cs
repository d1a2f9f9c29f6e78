/*
 * Builds the runtime Entity Framework Core metadata for DirectDepositAccount: eleven properties
 * with their SQLite type mappings, a Guid primary key, an index on EmployeeId, a required
 * cascading foreign key to a principal entity's Id, and the table name. Create has to run first,
 * because CreateForeignKey1 finds the EmployeeId property it adds by name and also needs the
 * principal's Id key to exist already. CreateAnnotations then attaches the relational table
 * settings to the same entity type. Three enum properties are stored as their member names through
 * string converters, and every property is read and written through its auto-property backing
 * field.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using zendeDex.Models.DirectDeposit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static builders and no fields, so everything they produce lives in the
    /// RuntimeModel and entity types passed to them.
    /// </summary>
    internal class DirectDepositAccountEntityType
    {
        /// <summary>
        /// Registers the entity type on the model and returns it, so the caller can hand it to
        /// CreateForeignKey1 and CreateAnnotations. When baseEntityType is left null the type has
        /// no base, and with no discriminator property or value it takes part in no inheritance
        /// mapping.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Snapshot tracking means EF keeps a copy of each loaded value and finds changes by
            // comparing against that copy, which is why each enum mapping below supplies a
            // comparer and a snapshot function. The entity is a fixed CLR class, not a shared type
            // or a property bag.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.DirectDeposit.DirectDepositAccount",
                typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount),
                baseEntityType,
                sharedClrType: false,
                discriminatorProperty: null,
                changeTrackingStrategy: ChangeTrackingStrategy.Snapshot,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorValue: null);

            // Id is the key. ValueGenerated.OnAdd lets EF supply a value when a new entity is
            // added with Id still at its sentinel, and afterSaveBehavior Throw makes any change to
            // Id after the first save fail at SaveChanges instead of being written. PreferField,
            // together with the <Id>k__BackingField lookup, makes EF read and write the
            // auto-property's field directly. If the property is renamed or given a hand-written
            // field, this lookup returns null.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The default SQLite Guid mapping is applied with no converter, so Id reaches the
            // provider unchanged.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // No converter is attached, so the column holds whatever string the entity already
            // carries and any encryption happens before the value reaches this property. nullable:
            // false marks it as required in the model.
            var accountNumberEncrypted = runtimeEntityType.AddProperty(
                "AccountNumberEncrypted",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("AccountNumberEncrypted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<AccountNumberEncrypted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: null);
            accountNumberEncrypted.TypeMapping = SqliteStringTypeMapping.Default;

            // providerPropertyType string tells EF that this enum is stored as text rather than as
            // its underlying number. The converter that does this is attached through the type
            // mapping set just below.
            var accountType = runtimeEntityType.AddProperty(
                "AccountType",
                typeof(DirectDepositAccountType),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("AccountType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<AccountType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: typeof(string),
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: null);
            // Writes the enum as its name through ToString and reads it back through
            // StringEnumConverter, so the member whose name is Checking is stored as "Checking"
            // and parsed back to that same member. Both comparers use object.Equals, and the
            // snapshot function returns the value itself because an enum copy cannot change with
            // the original. The JSON reader/writer wraps the same conversion, so the enum also
            // round-trips as a JSON string.
            accountType.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<DirectDepositAccountType>((v1, v2) => object.Equals(v1, v2), v => v.GetHashCode(), v => v),
                keyComparer: new ValueComparer<DirectDepositAccountType>((v1, v2) => object.Equals(v1, v2), v => v.GetHashCode(), v => v),
                providerValueComparer: new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v),
                converter: new ValueConverter<DirectDepositAccountType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<DirectDepositAccountType, string, DirectDepositAccountType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<DirectDepositAccountType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<DirectDepositAccountType, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<DirectDepositAccountType, string, DirectDepositAccountType>.ConvertToEnum(v))));
            // The sentinel is the member that "Checking" converts to. EF compares the current
            // value against it when deciding whether the property was explicitly set.
            accountType.SetSentinelFromProviderValue("Checking");

            // A required string with no length limit in the model, mapped to the default SQLite
            // text mapping.
            var bankName = runtimeEntityType.AddProperty(
                "BankName",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("BankName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<BankName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: null);
            bankName.TypeMapping = SqliteStringTypeMapping.Default;

            // Stored as text like AccountType; the converter comes from the type mapping assigned
            // below.
            var depositType = runtimeEntityType.AddProperty(
                "DepositType",
                typeof(DepositAllocationType),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("DepositType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<DepositType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: typeof(string),
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: null);
            // Same name-as-text conversion as AccountType, applied to DepositAllocationType.
            // Renaming an enum member changes the text written for it, and rows already holding
            // the old name then no longer match any member's name on read.
            depositType.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<DepositAllocationType>((v1, v2) => object.Equals(v1, v2), v => v.GetHashCode(), v => v),
                keyComparer: new ValueComparer<DepositAllocationType>((v1, v2) => object.Equals(v1, v2), v => v.GetHashCode(), v => v),
                providerValueComparer: new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v),
                converter: new ValueConverter<DepositAllocationType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<DepositAllocationType, string, DepositAllocationType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<DepositAllocationType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<DepositAllocationType, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<DepositAllocationType, string, DepositAllocationType>.ConvertToEnum(v))));
            // The sentinel is the member that "FixedAmount" converts to.
            depositType.SetSentinelFromProviderValue("FixedAmount");

            // Precision 18 with scale 4 records up to 18 significant digits, 4 of them after the
            // decimal point, which leaves 14 before it. For example, 1234.5678 fits exactly, while
            // 0.12345 would need a fifth fractional digit. The sentinel is 0m, so a zero deposit
            // value looks the same as an unset one when EF checks the sentinel.
            var depositValue = runtimeEntityType.AddProperty(
                "DepositValue",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("DepositValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<DepositValue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: 18,
                scale: 4,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: 0m);
            // The default SQLite decimal mapping is used as is. The precision and scale above live
            // in the property metadata, not in this mapping object.
            depositValue.TypeMapping = SqliteDecimalTypeMapping.Default;

            // EmployeeId is the foreign key column. CreateForeignKey1 finds it by this exact name,
            // and the index added at the end of Create covers it. ValueGenerated.Never means EF
            // produces no value for it, so whatever the entity holds is saved.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = SqliteGuidTypeMapping.Default;

            // EF neither generates nor defaults this value, so the entity's own value is written.
            // The sentinel is DateTime's minimum, year 1, with Unspecified kind.
            var lastUpdated = runtimeEntityType.AddProperty(
                "LastUpdated",
                typeof(DateTime),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("LastUpdated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<LastUpdated>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified));
            lastUpdated.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The third enum stored as text, following the same pattern as AccountType and
            // DepositType.
            var prenoteStatus = runtimeEntityType.AddProperty(
                "PrenoteStatus",
                typeof(PrenoteStatus),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("PrenoteStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<PrenoteStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: typeof(string),
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: null);
            // Converts PrenoteStatus to and from its member name, with the same comparer and JSON
            // handling as the other two enums.
            prenoteStatus.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<PrenoteStatus>((v1, v2) => object.Equals(v1, v2), v => v.GetHashCode(), v => v),
                keyComparer: new ValueComparer<PrenoteStatus>((v1, v2) => object.Equals(v1, v2), v => v.GetHashCode(), v => v),
                providerValueComparer: new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v),
                converter: new ValueConverter<PrenoteStatus, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<PrenoteStatus, string, PrenoteStatus>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<PrenoteStatus, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<PrenoteStatus, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<PrenoteStatus, string, PrenoteStatus>.ConvertToEnum(v))));
            // The sentinel is the member that "Pending" converts to.
            prenoteStatus.SetSentinelFromProviderValue("Pending");

            // This is the only nullable property on the entity and the only one with a length
            // limit: at most 256 characters in the model metadata.
            var providerFundingSourceId = runtimeEntityType.AddProperty(
                "ProviderFundingSourceId",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("ProviderFundingSourceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<ProviderFundingSourceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 256,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: null);
            providerFundingSourceId.TypeMapping = SqliteStringTypeMapping.Default;

            // Handled like AccountNumberEncrypted: a required string stored as given, with no
            // converter.
            var routingNumberEncrypted = runtimeEntityType.AddProperty(
                "RoutingNumberEncrypted",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetProperty("RoutingNumberEncrypted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.DirectDeposit.DirectDepositAccount).GetField("<RoutingNumberEncrypted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueGeneratorFactory: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: null);
            routingNumberEncrypted.TypeMapping = SqliteStringTypeMapping.Default;

            // The key is built from the Id property object returned above, so it must come after
            // Id is added. SetPrimaryKey makes it the identity EF uses for tracking and lookups of
            // this entity.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index on EmployeeId is not unique, matching the unique: false foreign key, so
            // one principal can have several accounts. It also backs the lookups made through that
            // foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { employeeId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links EmployeeId on this entity to the principal's Id key. FindProperty and FindKey both
        /// look items up by name, so Create must already have run for both entity types, or null is
        /// passed on to AddForeignKey. unique: false allows many accounts per principal, required:
        /// true means every account needs one, and Cascade deletes the accounts when their
        /// principal row is deleted.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EmployeeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets relational metadata on an entity type that Create has already built. The null
        /// schema, view, function and SQL query entries mean the type maps to a plain table alone,
        /// with no view, table-valued function or raw SQL as its source.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the only non-null entry here. Changing the name points every query and save
            // for this entity at a different table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DirectDepositAccounts");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
