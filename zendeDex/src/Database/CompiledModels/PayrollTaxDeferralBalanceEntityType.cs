/*
 * Builds the read-only EF Core runtime metadata for the payroll tax deferral balance entity and
 * maps it to SQLite storage types. Create registers the CLR type on the given RuntimeModel, adds
 * each property with its backing field and type mapping, then sets the primary key and a unique
 * index. CreateAnnotations takes the RuntimeEntityType that Create returned and attaches the
 * relational names that tie it to its table, so it can only run after Create.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state; both static methods work only on the model objects passed in to them.
    /// </summary>
    internal class PayrollTaxDeferralBalanceEntityType
    {
        /// <summary>
        /// Properties must be added before the key and index, because AddKey and AddIndex take the
        /// property objects returned by AddProperty. A non-null baseEntityType makes this type a
        /// derived entity in an inheritance hierarchy.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PayrollTaxDeferralBalance",
                typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance),
                baseEntityType);
            // Each property binds to the compiler-generated auto-property backing field, and
            // PreferField makes EF read and write that field directly instead of calling the
            // property accessors. Id gets a value when the entity is added, and
            // PropertySaveBehavior.Throw makes any change to it after saving raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The Sqlite type mappings fix how each CLR value is converted to and from its column;
            // replacing one changes the stored format of existing rows.
            id.TypeMapping = SqliteGuidTypeMapping.Default;
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("CompanyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<CompanyId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("EmployeeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<EmployeeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = SqliteGuidTypeMapping.Default;
            // This sentinel equals default(DateTime), so EF treats a property still holding that
            // value as not set.
            var lastAccruedAtUtc = runtimeEntityType.AddProperty(
                "LastAccruedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("LastAccruedAtUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<LastAccruedAtUtc>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            lastAccruedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;
            // The nullable DateTime needs no sentinel because null already marks a missing value,
            // and nullable: true lets the column hold NULL.
            var lastAppliedAtUtc = runtimeEntityType.AddProperty(
                "LastAppliedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("LastAppliedAtUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<LastAppliedAtUtc>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            lastAppliedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;
            // No nullable argument is passed, so this string is registered as non-nullable, and
            // saving a null LastReason fails.
            var lastReason = runtimeEntityType.AddProperty(
                "LastReason",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("LastReason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<LastReason>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            lastReason.TypeMapping = SqliteStringTypeMapping.Default;
            // Precision 18 with scale 4 allows 4 digits after the decimal point and 14 before it.
            // For example, 1234.5678 fits exactly, while a fifth fractional digit exceeds the
            // declared scale.
            var outstandingAmount = runtimeEntityType.AddProperty(
                "OutstandingAmount",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("OutstandingAmount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<OutstandingAmount>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            outstandingAmount.TypeMapping = SqliteDecimalTypeMapping.Default;
            var taxType = runtimeEntityType.AddProperty(
                "TaxType",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetProperty("TaxType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxDeferralBalance).GetField("<TaxType>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            taxType.TypeMapping = SqliteStringTypeMapping.Default;

            // The key is Id alone. Together with the Throw save behavior above, this means a saved
            // row's identity can never be changed through tracking.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // The unique index on the company, employee and tax-type triple allows at most one
            // balance row per combination. Inserting a second row with the same three values is
            // rejected by the database, so callers must update the existing row instead. Because
            // TaxType is part of the key, the same employee may hold separate balances for
            // different tax types.
            runtimeEntityType.AddIndex(
                new[] { companyId, employeeId, taxType },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Nulls for the function, schema, SQL query, view and view schema mean the entity maps to
        /// a plain table in the default schema, not to a view, function or raw query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for this entity target this table name, so it must match the table
            // created in the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollTaxDeferralBalances");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
