/*
 * Describes the payroll PrintedCheckHistory entity to Entity Framework Core as runtime metadata
 * for SQLite. Create registers the type on a RuntimeModel, adds its seven scalar properties with
 * value-generation rules and SQLite type mappings, and makes CheckId the primary key.
 * CreateAnnotations then maps the same entity to the PrintedCheckHistories table. It takes the
 * RuntimeEntityType that Create returns, so Create must run first. Every property is read and
 * written through its auto-property backing field, found by reflection, rather than through the
 * public property.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static methods that set up model metadata. It keeps no state of its own between
    /// calls.
    /// </summary>
    internal class PrintedCheckHistoryEntityType
    {
        /// <summary>
        /// Passes baseEntityType straight to AddEntityType, so null registers the entity with no
        /// base type. The returned object is the handle the caller later gives to
        /// CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // sharedClrType and propertyBag are both false, and no indexer is given. The entity is
            // therefore bound to its own CLR class and its ordinary properties, not to a
            // dictionary-style bag.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PrintedCheckHistory",
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false);

            // OnAdd lets EF supply a key when a new entity is added with CheckId still unset.
            // afterSaveBehavior Throw makes SaveChanges fail if the key is altered once the row
            // exists. PreferField means EF uses the backing field named here, and both reflection
            // lookups use DeclaredOnly, so the members must be declared on this class itself.
            var checkId = runtimeEntityType.AddProperty(
                "CheckId",
                typeof(Guid),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetProperty("CheckId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetField("<CheckId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the SQLite provider's default Guid mapping instead of a custom clone.
            checkId.TypeMapping = SqliteGuidTypeMapping.Default;

            // ValueGenerated.Never means EF never fills CheckNumber. The application must set it,
            // and a value of 0 counts as unset.
            var checkNumber = runtimeEntityType.AddProperty(
                "CheckNumber",
                typeof(int),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetProperty("CheckNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetField("<CheckNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);
            // Replaces the default int comparers with ones that compare by ==, hash an int to
            // itself (1042 hashes to 1042), and snapshot by returning the same value, which
            // suffices for an immutable value type. The store type is INTEGER.
            checkNumber.TypeMapping = IntTypeMapping.Default.Clone(
                comparer: new ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                keyComparer: new ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                providerValueComparer: new ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // EmployeeId is required and never generated. Create adds no foreign key or navigation
            // for it, so EF treats it as a plain column here.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Like EmployeeId, this is a required Guid column with no relationship declared in
            // this method.
            var payrollBatchId = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(Guid),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetProperty("PayrollBatchId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetField("<PayrollBatchId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            payrollBatchId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Required DateTime. Its sentinel is default(DateTime), year 1, with an unspecified
            // kind.
            var printedAt = runtimeEntityType.AddProperty(
                "PrintedAt",
                typeof(DateTime),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetProperty("PrintedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetField("<PrintedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // Both DateTime properties share the provider's default SQLite DateTime mapping.
            printedAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // This is the only nullable property: its type is DateTime? and nullable is true, so
            // the column accepts null, and null is also its sentinel.
            var reprintedAt = runtimeEntityType.AddProperty(
                "ReprintedAt",
                typeof(DateTime?),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetProperty("ReprintedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetField("<ReprintedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            reprintedAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Required bool whose sentinel is false, so EF treats false as the unset value.
            var voidStatus = runtimeEntityType.AddProperty(
                "VoidStatus",
                typeof(bool),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetProperty("VoidStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::zendeDex.Models.Payroll.PrintedCheckHistory).GetField("<VoidStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Bool comparers hash with GetHashCode and snapshot by returning the value. The
            // mapping info names INTEGER as the store type, so the flag lives in an integer
            // column.
            voidStatus.TypeMapping = BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // The key contains CheckId alone. SetPrimaryKey turns it into the primary key, and no
            // other key is defined, so change tracking identifies rows solely by CheckId.
            var key = runtimeEntityType.AddKey(
                new[] { checkId });
            runtimeEntityType.SetPrimaryKey(key);

            // Returned fully populated with properties and key, ready for CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds only relational annotations. Each null value means the entity is not mapped to a
        /// function, raw SQL query or view, and no explicit schema is set.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The single non-null annotation. Queries and saves for this entity target the
            // PrintedCheckHistories table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PrintedCheckHistories");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
