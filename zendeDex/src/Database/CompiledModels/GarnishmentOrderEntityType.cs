/*
 * Builds the runtime Entity Framework Core metadata that maps the GarnishmentOrder class to the
 * SQLite table GarnishmentOrders, so the model can be used without building it by convention at
 * startup. Create registers the entity type on a RuntimeModel, then adds every column with its CLR
 * type, backing field, sentinel and SQLite type mapping, and finally adds the primary key on
 * GarnishmentId and an index on EmployeeId. CreateForeignKey1 then ties EmployeeId to the Id key
 * of a principal entity type, with cascade delete. CreateAnnotations sets the relational table
 * name. The foreign key and annotation steps look up properties that Create added, so Create must
 * run first on the same RuntimeEntityType.
 */
namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static factory methods and no state; each method receives the metadata objects it
    /// changes from its caller.
    /// </summary>
    internal class GarnishmentOrderEntityType
    {
        /// <summary>
        /// Returns the new entity type so that the caller can pass it to CreateForeignKey1 and
        /// CreateAnnotations. The optional base type is passed straight to AddEntityType; with null
        /// the entity has no base type in the model.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The name string and the CLR type must both match GarnishmentOrder. Renaming or
            // moving the class means changing both here, or materialization will target the wrong
            // type.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Garnishments.GarnishmentOrder",
                typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder),
                baseEntityType);

            // Primary key column. With ValueGenerated.OnAdd and an empty-Guid sentinel, EF Core
            // treats an unset Guid as "no value yet" and supplies one when the entity is added.
            // PropertySaveBehavior.Throw makes any change to the key after it has been saved
            // throw. PreferField makes EF read and write the auto-property's backing field and not
            // the property accessors.
            var garnishmentId = runtimeEntityType.AddProperty(
                "GarnishmentId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("GarnishmentId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<GarnishmentId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // The SQLite Guid mapping decides how the Guid is written to the column and how it is
            // compared in queries. EmployeeId uses the same mapping, so key and foreign-key values
            // are stored in the same form.
            garnishmentId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Sentinel false means an entity whose Active flag is false looks unset to EF Core for
            // default-value purposes. ValueGenerated.Never means EF Core never supplies a value
            // itself.
            var active = runtimeEntityType.AddProperty(
                "Active",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("Active", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<Active>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);
            // SQLite has no boolean column type, so the flag is stored as INTEGER. The three
            // comparers use plain equality, and because bool is a value type the snapshot function
            // v => v is enough for change tracking.
            active.TypeMapping = global::Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default.Clone(
                comparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                mappingInfo: new global::Microsoft.EntityFrameworkCore.Storage.RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // The property is added without nullable: true, so the model treats CaseNumber as
            // required. A null case number is rejected on save and not written as NULL.
            var caseNumber = runtimeEntityType.AddProperty(
                "CaseNumber",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("CaseNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<CaseNumber>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            // Uses the default SQLite string mapping with no length limit or converter, so the
            // value is stored exactly as set.
            caseNumber.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Foreign-key column to the principal entity; CreateForeignKey1 finds it by this exact
            // name. The empty-Guid sentinel means an unassigned EmployeeId looks unset, but with
            // ValueGenerated.Never EF Core never fills it in, so callers must set it before
            // saving.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("EmployeeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<EmployeeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The only property here declared nullable. A null EndDate is stored as NULL, while
            // StartDate below can never be null. PreferField makes EF use the backing field, as it
            // does for the key.
            var endDate = runtimeEntityType.AddProperty(
                "EndDate",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("EndDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<EndDate>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // The default SQLite DateTime mapping is shared with StartDate, so both dates are
            // stored in the same form and compare consistently in queries.
            endDate.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Enum property whose provider type is string, so the column holds the member's name
            // and not its numeric value. Renaming an enum member changes what is written and
            // leaves existing rows holding the old name.
            var frequency = runtimeEntityType.AddProperty(
                "Frequency",
                typeof(global::zendeDex.Models.Garnishments.GarnishmentFrequency),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("Frequency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<Frequency>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // The converter writes v.ToString() (for example a member named Weekly is stored as
            // "Weekly") and reads back through StringEnumConverter.ConvertToEnum. The JSON
            // reader/writer uses the same conversion, so JSON values match the column form. Enum
            // comparers use object.Equals, and provider strings use ordinary string equality.
            frequency.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(
                comparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Garnishments.GarnishmentFrequency>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Garnishments.GarnishmentFrequency>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                converter: new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Garnishments.GarnishmentFrequency, string>(
                    v => v.ToString(),
                    v => (global::zendeDex.Models.Garnishments.GarnishmentFrequency)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Garnishments.GarnishmentFrequency, string, global::zendeDex.Models.Garnishments.GarnishmentFrequency>.ConvertToEnum(v)),
                jsonValueReaderWriter: new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.Garnishments.GarnishmentFrequency, string>(
                    global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
                    new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Garnishments.GarnishmentFrequency, string>(
                        v => v.ToString(),
                        v => (global::zendeDex.Models.Garnishments.GarnishmentFrequency)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Garnishments.GarnishmentFrequency, string, global::zendeDex.Models.Garnishments.GarnishmentFrequency>.ConvertToEnum(v))));
            // The sentinel is given as a provider value, so EF Core converts "PerPaycheck" through
            // the converter above and treats the enum member of that name as "not set".
            frequency.SetSentinelFromProviderValue("PerPaycheck");

            // Required string like CaseNumber, since it is also added without nullable: true, and
            // mapped with the default SQLite string mapping.
            var issuingAgency = runtimeEntityType.AddProperty(
                "IssuingAgency",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("IssuingAgency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<IssuingAgency>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);
            issuingAgency.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Precision 18 and scale 4 describe up to 14 digits before the decimal point and 4
            // after it; for example 25.1250 fits, and a fifth fractional digit exceeds the
            // declared scale. Sentinel 0m means a zero percent looks unset to EF Core.
            var maxWithholdingPercent = runtimeEntityType.AddProperty(
                "MaxWithholdingPercent",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("MaxWithholdingPercent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<MaxWithholdingPercent>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // Uses the default SQLite decimal mapping; OrderAmountValue uses the same one, so both
            // amounts are stored and compared in the same form.
            maxWithholdingPercent.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Second enum stored by name. It follows the same pattern as Frequency: provider type
            // string, a ToString converter on write and ConvertToEnum on read.
            var orderAmountType = runtimeEntityType.AddProperty(
                "OrderAmountType",
                typeof(global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("OrderAmountType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<OrderAmountType>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // Same comparer, converter and JSON setup as Frequency, here typed to
            // GarnishmentOrderAmountType. When adding a new enum-backed column, all five arguments
            // must be repeated with the new enum type.
            orderAmountType.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(
                comparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                converter: new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType, string>(
                    v => v.ToString(),
                    v => (global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType, string, global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType, string>(
                    global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
                    new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType, string>(
                        v => v.ToString(),
                        v => (global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType, string, global::zendeDex.Models.Garnishments.GarnishmentOrderAmountType>.ConvertToEnum(v))));
            // The member whose name is "FixedAmount" becomes the sentinel for OrderAmountType,
            // after the string is converted through the converter above.
            orderAmountType.SetSentinelFromProviderValue("FixedAmount");

            // Same precision, scale and sentinel as MaxWithholdingPercent: up to 14 integer digits
            // and 4 fractional digits, and 0m counts as unset.
            var orderAmountValue = runtimeEntityType.AddProperty(
                "OrderAmountValue",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("OrderAmountValue", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<OrderAmountValue>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            orderAmountValue.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Integer column with sentinel 0. EF Core never generates a value for it, so an unset
            // Priority is saved as 0.
            var priority = runtimeEntityType.AddProperty(
                "Priority",
                typeof(int),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("Priority", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<Priority>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0);
            // Stored as SQLite INTEGER. The comparers use the int itself as its hash, for example
            // 3 hashes to 3, and snapshot by value.
            priority.TypeMapping = global::Microsoft.EntityFrameworkCore.Storage.IntTypeMapping.Default.Clone(
                comparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                keyComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                providerValueComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                mappingInfo: new global::Microsoft.EntityFrameworkCore.Storage.RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // Sentinel is DateTime.MinValue with unspecified kind, which is what a
            // default(DateTime) StartDate holds. The property is not nullable, so it is always
            // written.
            var startDate = runtimeEntityType.AddProperty(
                "StartDate",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("StartDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<StartDate>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            startDate.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Third enum stored by name, with the same string provider type and converter pattern
            // as Frequency and OrderAmountType.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(global::zendeDex.Models.Garnishments.GarnishmentType),
                propertyInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Garnishments.GarnishmentOrder).GetField("<Type>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // Reading a stored name back goes through ConvertToEnum for GarnishmentType, so the
            // stored strings must match the member names of that enum.
            type.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(
                comparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Garnishments.GarnishmentType>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Garnishments.GarnishmentType>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                converter: new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Garnishments.GarnishmentType, string>(
                    v => v.ToString(),
                    v => (global::zendeDex.Models.Garnishments.GarnishmentType)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Garnishments.GarnishmentType, string, global::zendeDex.Models.Garnishments.GarnishmentType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.Garnishments.GarnishmentType, string>(
                    global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
                    new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Garnishments.GarnishmentType, string>(
                        v => v.ToString(),
                        v => (global::zendeDex.Models.Garnishments.GarnishmentType)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Garnishments.GarnishmentType, string, global::zendeDex.Models.Garnishments.GarnishmentType>.ConvertToEnum(v))));
            // The member named "ChildSupport" becomes the sentinel for Type, converted from its
            // provider string.
            type.SetSentinelFromProviderValue("ChildSupport");

            // The key must be built from the garnishmentId property object returned above; passing
            // a property from another entity type would attach the key to the wrong columns.
            var key = runtimeEntityType.AddKey(
                new[] { garnishmentId });
            // Marking this key as primary is what makes the afterSaveBehavior Throw on
            // GarnishmentId apply to key changes.
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on EmployeeId serves lookups by employee, including those made
            // through the foreign key that CreateForeignKey1 adds on the same column.
            var index = runtimeEntityType.AddIndex(
                new[] { employeeId });

            // The entity type now has properties, a key and an index, but no foreign key or table
            // annotations until the other two methods run.
            return runtimeEntityType;
        }

        /// <summary>
        /// Both entity types must already be built: this entity by Create, and the principal with a
        /// property named Id that forms one of its keys. Otherwise the FindProperty and FindKey
        /// lookups have nothing to find.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Deleting a principal row with DeleteBehavior.Cascade also deletes every
            // GarnishmentOrder whose EmployeeId points to it. required: true means each order must
            // reference an existing principal row.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EmployeeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The caller receives the foreign key so it can attach navigations or further
            // configuration to it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Called after Create on the same entity type; only the relational mapping annotations are
        /// added here, with no properties or keys.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations mean the entity maps to a table and
            // not to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table lives in the database's default schema, which is the
            // only kind SQLite has.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // All reads and writes of GarnishmentOrder go to the table named GarnishmentOrders;
            // renaming it here without renaming the table would break every query.
            runtimeEntityType.AddAnnotation("Relational:TableName", "GarnishmentOrders");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // The view schema is null to match the null view name above.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
