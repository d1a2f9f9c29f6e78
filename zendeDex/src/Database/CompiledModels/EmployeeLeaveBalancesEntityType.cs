/*
 * Describes to Entity Framework Core how the EmployeeLeaveBalances class maps onto a SQLite table:
 * one row per employee, keyed by EmployeeId, holding an accrual method and six leave amounts.
 * Create adds the entity type and its properties to a RuntimeModel and must run first, because
 * CreateForeignKey1 looks up the EmployeeId property it adds and CreateAnnotations decorates the
 * type it returns. CreateForeignKey1 then ties that key to the Id key of a principal entity type
 * supplied by the caller, and CreateAnnotations fixes the table name. The methods share no state
 * of their own; the caller passes the RuntimeEntityType objects between them.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static builders; callers hand in the model and entity types, so nothing here is
    /// instantiated or cached.
    /// </summary>
    internal class EmployeeLeaveBalancesEntityType
    {
        /// <summary>
        /// Registers the type under its full name; baseEntityType stays null unless the caller
        /// supplies a parent, in which case this entity is added as derived from it.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.EmployeeLeaveBalances",
                typeof(global::zendeDex.Models.EmployeeLeaveBalances),
                baseEntityType);

            // The key column; afterSaveBehavior Throw makes EF refuse to save a change to
            // EmployeeId once the row exists, and PreferField makes EF read and write the
            // auto-property backing field directly instead of going through the property
            // accessors.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("EmployeeId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<EmployeeId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the SQLite provider's Guid mapping so the identifier is converted to and from
            // the column type that provider defines for Guid.
            employeeId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The enum is stored as text, so providerPropertyType is string while the CLR type
            // stays EmployeeAccrualMethod.
            var accrualMethod = runtimeEntityType.AddProperty(
                "AccrualMethod",
                typeof(global::zendeDex.Models.EmployeeAccrualMethod),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("AccrualMethod", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<AccrualMethod>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                providerPropertyType: typeof(string));
            // Writes use ToString, so a member named PerPayPeriod is stored as "PerPayPeriod", and
            // reads parse the text back by name; renaming a member means rows already stored under
            // the old name no longer match it. The comparers box both values and use
            // object.Equals, and the snapshot returns the value itself because an enum is copied
            // by value. The JSON reader/writer applies the same name conversion, so the value
            // appears in JSON as a string.
            accrualMethod.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(
                comparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.EmployeeAccrualMethod>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.EmployeeAccrualMethod>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                converter: new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.EmployeeAccrualMethod, string>(
                    v => v.ToString(),
                    v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.EmployeeAccrualMethod, string, global::zendeDex.Models.EmployeeAccrualMethod>.ConvertToEnum(v),
                    null),
                jsonValueReaderWriter: new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.EmployeeAccrualMethod, string>(
                    global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
                    new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.EmployeeAccrualMethod, string>(
                        v => v.ToString(),
                        v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.EmployeeAccrualMethod, string, global::zendeDex.Models.EmployeeAccrualMethod>.ConvertToEnum(v),
                        (global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ConverterMappingHints)null)));
            // The sentinel is set through the stored text, so the member parsed from
            // "PerPayPeriod" is the value EF treats as the property's unset value when it decides
            // whether a value was supplied.
            accrualMethod.SetSentinelFromProviderValue("PerPayPeriod");

            // Precision 18 and scale 4 allow up to 18 digits with 4 after the point, for example
            // 12345678901234.5678, and a sentinel of 0 marks the unset value.
            var pTOAccrued = runtimeEntityType.AddProperty(
                "PTOAccrued",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("PTOAccrued", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<PTOAccrued>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: (decimal)0m,
                precision: 18,
                scale: 4);
            // The SQLite decimal mapping is shared by all six amounts; SQLite itself does not
            // enforce the declared precision and scale, so the limits are metadata for EF rather
            // than checks made by the database.
            pTOAccrued.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Stored as its own column; nothing in this mapping ties it to PTOAccrued or PTOTaken,
            // so any relation between the three is kept by the code that writes them.
            var pTORemaining = runtimeEntityType.AddProperty(
                "PTORemaining",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("PTORemaining", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<PTORemaining>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: (decimal)0m,
                precision: 18,
                scale: 4);
            pTORemaining.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Same shape as the other amounts: decimal with precision 18, scale 4, sentinel 0 and
            // direct field access.
            var pTOTaken = runtimeEntityType.AddProperty(
                "PTOTaken",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("PTOTaken", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<PTOTaken>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: (decimal)0m,
                precision: 18,
                scale: 4);
            pTOTaken.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // The sick-leave amounts repeat the three PTO columns with identical settings, so a
            // change to one group's precision or mapping should normally be made to the other as
            // well.
            var sickAccrued = runtimeEntityType.AddProperty(
                "SickAccrued",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("SickAccrued", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<SickAccrued>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: (decimal)0m,
                precision: 18,
                scale: 4);
            sickAccrued.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Like PTORemaining, it is independent of the accrued and taken columns in this
            // mapping.
            var sickRemaining = runtimeEntityType.AddProperty(
                "SickRemaining",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("SickRemaining", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<SickRemaining>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: (decimal)0m,
                precision: 18,
                scale: 4);
            sickRemaining.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Last property added; the key below can be built only because EmployeeId has already
            // been registered above.
            var sickTaken = runtimeEntityType.AddProperty(
                "SickTaken",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetProperty("SickTaken", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                fieldInfo: typeof(global::zendeDex.Models.EmployeeLeaveBalances).GetField("<SickTaken>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: (decimal)0m,
                precision: 18,
                scale: 4);
            sickTaken.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // The key consists of EmployeeId alone, so the table holds at most one balance row per
            // employee.
            var key = runtimeEntityType.AddKey(
                new[] { employeeId });
            // Making this key primary is what lets the Throw save behavior on EmployeeId apply,
            // and it is also the column the foreign key reuses.
            runtimeEntityType.SetPrimaryKey(key);

            // The returned type is the one the caller must pass to CreateForeignKey1 and
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Precondition: declaringEntityType must already contain EmployeeId from Create, and
        /// principalEntityType must have an Id property with a key on it, since both lookups are
        /// asserted non-null.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Because the foreign key column is also the primary key and unique is true, each
            // principal row has at most one balance row; required means a balance row cannot exist
            // without its principal, and Cascade deletes the balance when the principal is
            // deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EmployeeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true,
                unique: true);

            // Returned so the caller can attach navigations or further settings to the
            // relationship.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Call after Create; these annotations decide which relational object the entity reads
        /// from and writes to.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query and view mean the entity is not mapped to a
            // table-valued function, a raw query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema, which is all SQLite
            // offers.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name matches the class name here, so renaming the class alone would not
            // rename the table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EmployeeLeaveBalances");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // With no view schema and no view name, queries and saves both go through the table
            // named above.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
