/*
 * Describes to Entity Framework Core, at startup and without building the model by convention, how
 * the PrintedPayStubHistory class maps onto a SQLite table. Create registers the entity type on
 * the runtime model with its seven properties, their SQLite type mappings, the primary key and one
 * index, and returns it. CreateAnnotations then takes that returned entity type and attaches the
 * relational annotations naming its table, so it needs the object Create produced.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class PrintedPayStubHistoryEntityType
    {
        /// <summary>
        /// With baseEntityType left null the entity has no parent type in the model. Each property
        /// is bound to both its public getter and the auto-property's backing field, and
        /// PreferField makes EF Core read and write the field directly, skipping any setter logic.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PrintedPayStubHistory",
                typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory),
                baseEntityType);

            // PaycheckId is the key. ValueGenerated.OnAdd means that when a new entity still holds
            // the sentinel value, EF Core supplies a value on insert. PropertySaveBehavior.Throw
            // makes any change to it after the row is saved raise an exception rather than
            // silently rewriting the key.
            var paycheckId = runtimeEntityType.AddProperty(
                "PaycheckId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetProperty("PaycheckId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetField("<PaycheckId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            paycheckId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // ValueGenerated.Never means EF Core never fills this in, so the caller must set
            // EmployeeId before saving. An unset value is stored as the type's default rather than
            // rejected.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetProperty("EmployeeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetField("<EmployeeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The sentinel is DateTime's default, year 1 with Unspecified kind.
            // SqliteDateTimeTypeMapping stores the value as text, and the kind is not kept through
            // a round trip.
            var payDate = runtimeEntityType.AddProperty(
                "PayDate",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetProperty("PayDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetField("<PayDate>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            payDate.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // PayrollBatchId is also the leading column of the index below, so it must be supplied
            // by the caller like the other Guid fields.
            var payrollBatchId = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetProperty("PayrollBatchId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetField("<PayrollBatchId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            payrollBatchId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // No nullable flag is passed, so the column is mapped as required. Saving a history
            // row with a null PrintLayout fails at the database rather than being stored as empty.
            var printLayout = runtimeEntityType.AddProperty(
                "PrintLayout",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetProperty("PrintLayout", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetField("<PrintLayout>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            printLayout.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // PrintedAt is the second column of the batch index, and it is the field that orders
            // or filters prints within one batch.
            var printedAt = runtimeEntityType.AddProperty(
                "PrintedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetProperty("PrintedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetField("<PrintedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            printedAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Only ReprintedAt is declared nullable. A null value means the stub has not been
            // printed again, while PrintedAt keeps the first print time.
            var reprintedAt = runtimeEntityType.AddProperty(
                "ReprintedAt",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetProperty("ReprintedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PrintedPayStubHistory).GetField("<ReprintedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            reprintedAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // The key is PaycheckId alone, so there can be at most one history row per paycheck. A
            // later print of the same paycheck must update the existing row, for example by
            // setting ReprintedAt, instead of inserting a new one.
            var key = runtimeEntityType.AddKey(
                new[] { paycheckId });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is non-unique, so several rows may share a batch and print time. Because
            // PayrollBatchId comes first, queries filtering on the batch alone, or on the batch
            // plus a PrintedAt range, can use it. A filter on PrintedAt alone generally cannot use
            // it.
            var index0 = runtimeEntityType.AddIndex(
                new[] { payrollBatchId, printedAt },
                unique: false);

            return runtimeEntityType;
        }

        /// <summary>
        /// The null annotations state that the entity is not mapped to a function, view or raw SQL
        /// query and has no explicit schema. That leaves the table name as the only mapping target.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is plural while the class name is singular. Any hand-written SQL or
            // migration must use PrintedPayStubHistories.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PrintedPayStubHistories");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
