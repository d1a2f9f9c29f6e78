/*
 * Describes the RecurringBillEntry model class to Entity Framework Core as fixed runtime metadata
 * for a SQLite database, so the model does not have to be built by scanning the class. Create
 * registers the entity type on the RuntimeModel it is given, adds each property with its
 * reflection handles, type mapping and sentinel, then makes Id the primary key and returns the
 * entity type. CreateAnnotations takes that returned entity type and adds the relational names
 * that map it to a table, so it must run after Create. Frequency is the only property with a value
 * converter, and it is stored as text.
 */
namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state: both members are static and act only on the metadata objects passed to them.
    /// </summary>
    internal class RecurringBillEntryEntityType
    {
        /// <summary>
        /// Builds the entity type step by step and returns it. Each property must be added before
        /// anything that refers to it, such as the primary key built from the id variable.
        /// baseEntityType is passed through unchanged, and with the default null the type has no
        /// base type in the model.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The entity is registered under its full CLR name as an ordinary class, not as a
            // shared-type or property-bag entity, so rows materialize as RecurringBillEntry
            // instances.
            var runtimeEntityType = model.AddEntityType(
            "zendeDex.Models.Bills.RecurringBillEntry",
            typeof(global::zendeDex.Models.Bills.RecurringBillEntry),
            baseEntityType,
            sharedClrType: false, indexerPropertyInfo: null,
            propertyBag: false);

            // Both the property and the auto-property's backing field are looked up with public
            // and non-public flags, so EF Core can set Id through the field even without a public
            // setter. OnAdd means a value is generated when an entity is added while Id still
            // equals its sentinel. Throw makes saving fail if the Id of an already saved entity is
            // changed.
            var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(global::System.Guid),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
            sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // The SQLite Guid mapping decides how Id and CompanyId values are written to and read
            // from their columns.
            id.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Precision 18 and scale 4 declare up to 18 significant digits, 4 of them after the
            // point, for example 12345678901234.5678. Never means EF Core generates no value, so
            // the application always supplies the amount.
            var amount = runtimeEntityType.AddProperty(
            "Amount",
            typeof(decimal),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("Amount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<Amount>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            precision: 18,
            scale: 4,
            sentinel: (decimal)0.0);
            amount.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // With no generation, EF Core writes whatever string the entity holds. The same
            // pattern applies to Description, PaymentTerms, StoreLocation and Vendor.
            var category = runtimeEntityType.AddProperty(
            "Category",
            typeof(string),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("Category", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<Category>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            category.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // CompanyId is a plain Guid column here: no key or relationship built in this method
            // uses it, and no value generation is declared for it.
            var companyId = runtimeEntityType.AddProperty(
            "CompanyId",
            typeof(global::System.Guid),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("CompanyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<CompanyId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The sentinel equals default(DateTime). Because nothing generates CreatedAt, an
            // entity saved without setting it is stored with that default.
            var createdAt = runtimeEntityType.AddProperty(
            "CreatedAt",
            typeof(global::System.DateTime),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            createdAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var description = runtimeEntityType.AddProperty(
            "Description",
            typeof(string),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<Description>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            description.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // providerPropertyType tells EF Core that the column holds a string while the CLR
            // property is the RecurringFrequency enum. The converter built below connects the two.
            var frequency = runtimeEntityType.AddProperty(
            "Frequency",
            typeof(global::zendeDex.Models.Bills.RecurringFrequency),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("Frequency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<Frequency>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            providerPropertyType: typeof(string));
            // Starts from the plain SQLite string mapping. The Clone call further down attaches
            // the converter and comparers to it.
            var frequencyTypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Writing uses the enum's ToString, so a value is stored as its member name, for
            // example Weekly becomes "Weekly". Reading parses the stored text back with
            // StringEnumConverter.ConvertToEnum, so renaming an enum member changes which stored
            // strings can still be read.
            var frequencyConverter = new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Bills.RecurringFrequency, string>(
            v => v.ToString(),
            v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Bills.RecurringFrequency, string, global::zendeDex.Models.Bills.RecurringFrequency>.ConvertToEnum(v));

            // Change tracking compares two enum values with object.Equals and takes a snapshot by
            // returning the value unchanged. This works because an enum is a value type and is
            // copied when assigned.
            var frequencyComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Bills.RecurringFrequency>(
            (v1, v2) => object.Equals(v1, v2),
            v => v.GetHashCode(),
            v => v);

            // Uses the same rules as the value comparer. It is only consulted if Frequency takes
            // part in a key.
            var frequencyKeyComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Bills.RecurringFrequency>(
            (v1, v2) => object.Equals(v1, v2),
            v => v.GetHashCode(),
            v => v);

            // Compares the stored strings with C# string ==, which is ordinal and case-sensitive,
            // so "Weekly" and "weekly" count as different provider values.
            var frequencyProviderComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<string>(
            (v1, v2) => v1 == v2,
            v => v.GetHashCode(),
            v => v);

            // Reads and writes the property as a JSON string through a second converter with the
            // same two lambdas, so the JSON form matches the column form.
            var frequencyValueReaderWriter = new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.Bills.RecurringFrequency, string>(
            global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
            new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Bills.RecurringFrequency, string>(
            v => v.ToString(),
            v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Bills.RecurringFrequency, string, global::zendeDex.Models.Bills.RecurringFrequency>.ConvertToEnum(v)));
            // Clone returns a new mapping based on the shared Default instance, with the
            // converter, comparers and JSON reader/writer attached. The cast is needed because
            // Clone returns a more general mapping type. A null mappingInfo keeps the string
            // mapping's store type.
            frequency.TypeMapping = (global::Microsoft.EntityFrameworkCore.Storage.CoreTypeMapping)frequencyTypeMapping.Clone(
            converter: frequencyConverter,
            comparer: frequencyComparer,
            keyComparer: frequencyKeyComparer,
            providerValueComparer: frequencyProviderComparer,
            mappingInfo: (global::Microsoft.EntityFrameworkCore.Storage.RelationalTypeMappingInfo?)null,
            jsonValueReaderWriter: frequencyValueReaderWriter);
            // The sentinel is given as stored text and turned into an enum value through the
            // property's converter, so "Weekly" yields the enum value that counts as unset. This
            // line follows the TypeMapping assignment because the conversion comes from that
            // mapping.
            frequency.SetSentinelFromProviderValue("Weekly");

            // The sentinel false matches default(bool).
            var isActive = runtimeEntityType.AddProperty(
            "IsActive",
            typeof(bool),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("IsActive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<IsActive>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            sentinel: false);
            // BoolTypeMapping.Default is not SQLite-specific. The Clone call below gives it the
            // INTEGER store type, which SQLite uses to hold booleans as 0 and 1.
            var isActiveTypeMapping = global::Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default;

            // bool is a value type, so == is enough for comparison, and returning the value
            // unchanged is a complete snapshot.
            var isActiveComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>(
            (v1, v2) => v1 == v2,
            v => v.GetHashCode(),
            v => v);

            var isActiveKeyComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>(
            (v1, v2) => v1 == v2,
            v => v.GetHashCode(),
            v => v);

            // The provider comparer works on bool as well, because no converter changes the value
            // between the model and the column.
            var isActiveProviderComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>(
            (v1, v2) => v1 == v2,
            v => v.GetHashCode(),
            v => v);
            // No converter is attached, so this clone changes only the comparers and the store
            // type name.
            isActive.TypeMapping = (global::Microsoft.EntityFrameworkCore.Storage.CoreTypeMapping)isActiveTypeMapping.Clone(
            comparer: isActiveComparer,
            keyComparer: isActiveKeyComparer,
            providerValueComparer: isActiveProviderComparer,
            mappingInfo: new global::Microsoft.EntityFrameworkCore.Storage.RelationalTypeMappingInfo(
            storeTypeName: "INTEGER"));

            // Same as CreatedAt: no generation, and the sentinel equals default(DateTime), so an
            // unset NextDueDate is stored as that default.
            var nextDueDate = runtimeEntityType.AddProperty(
            "NextDueDate",
            typeof(global::System.DateTime),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("NextDueDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<NextDueDate>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            nextDueDate.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var paymentTerms = runtimeEntityType.AddProperty(
            "PaymentTerms",
            typeof(string),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("PaymentTerms", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<PaymentTerms>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            paymentTerms.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var storeLocation = runtimeEntityType.AddProperty(
            "StoreLocation",
            typeof(string),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("StoreLocation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<StoreLocation>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            storeLocation.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var vendor = runtimeEntityType.AddProperty(
            "Vendor",
            typeof(string),
            propertyInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetProperty("Vendor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            fieldInfo: typeof(global::zendeDex.Models.Bills.RecurringBillEntry).GetField("<Vendor>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            vendor.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The key is built from the id property object returned above, so Id must already be
            // added at this point. The key holds only that one property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Adding a key does not make it the primary key; this call does. EF Core then
            // identifies and tracks each entry by Id alone, so two tracked entries with the same
            // Id conflict.
            runtimeEntityType.SetPrimaryKey(key);

            // Returned so the caller can pass the same object to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Expects the entity type returned by Create. It only adds relational annotations and
        /// changes no properties or keys.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query, view name and view schema annotations leave the
            // entity mapped to no function, view or raw query, and in the database's default
            // schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries, inserts and updates for RecurringBillEntry use the RecurringBillEntries
            // table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "RecurringBillEntries");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
