/*
 * Builds the Entity Framework Core runtime metadata that maps the GarnishmentTransaction model to
 * SQLite, covering its seven mapped properties, primary key, index, foreign key and table
 * annotations. Create registers the entity type and returns it, CreateForeignKey1 links its
 * GarnishmentId to a principal entity type, and CreateAnnotations attaches the relational names.
 * Create has to run before the other two, because both act on the entity type it returns and the
 * foreign key looks up the GarnishmentId property that Create adds. Each property is bound to its
 * declared instance property and to its auto-property backing field.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore.ChangeTracking;

#pragma warning disable 219, 612, 618

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static methods, so nothing is shared between calls except the entity type passed
    /// in as an argument.
    /// </summary>
    internal class GarnishmentTransactionEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With baseEntityType left null, the entity is registered without a base type and owns
            // all the properties added below.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Garnishments.GarnishmentTransaction",
                typeof(zendeDex.Models.Garnishments.GarnishmentTransaction),
                baseEntityType);

            // ValueGenerated.OnAdd together with the Guid.Empty sentinel means that a new entity
            // whose TransactionId is still Guid.Empty gets a generated value when added, while any
            // other Guid is kept as given. PropertySaveBehavior.Throw makes a change to this key
            // after it has been saved throw instead of being written.
            var transactionIdProperty = runtimeEntityType.AddProperty(
                "TransactionId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetProperty(
                    "TransactionId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetField(
                    "<TransactionId>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.OnAdd);
            // Guid values go through the SQLite Guid mapping, so changing this mapping changes how
            // existing key values are read and compared.
            transactionIdProperty.TypeMapping = SqliteGuidTypeMapping.Default;

            // Precision 18 with scale 4 allows 14 digits before the point and 4 after, for example
            // 12345678901234.5678. The 0m sentinel marks the unset value.
            var amountWithheldProperty = runtimeEntityType.AddProperty(
                "AmountWithheld",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetProperty(
                    "AmountWithheld",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetField(
                    "<AmountWithheld>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            amountWithheldProperty.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Uses the same precision, scale, sentinel and SQLite decimal mapping as
            // AmountWithheld, so both amounts follow the same storage rules.
            var disposableEarningsProperty = runtimeEntityType.AddProperty(
                "DisposableEarnings",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetProperty(
                    "DisposableEarnings",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetField(
                    "<DisposableEarnings>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            disposableEarningsProperty.TypeMapping = SqliteDecimalTypeMapping.Default;

            // This column is not generated. It is the column that CreateForeignKey1 looks up by
            // name and that the index below covers, so renaming it breaks both.
            var garnishmentIdProperty = runtimeEntityType.AddProperty(
                "GarnishmentId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetProperty(
                    "GarnishmentId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetField(
                    "<GarnishmentId>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            garnishmentIdProperty.TypeMapping = SqliteGuidTypeMapping.Default;

            // A plain Guid column with no key, index or foreign key defined on it in this type.
            var payrollBatchIdProperty = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetProperty(
                    "PayrollBatchId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetField(
                    "<PayrollBatchId>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            payrollBatchIdProperty.TypeMapping = SqliteGuidTypeMapping.Default;

            // Declaring string as the provider type stores this enum as text rather than as its
            // numeric value.
            var remittanceStatusProperty = runtimeEntityType.AddProperty(
                "RemittanceStatus",
                typeof(zendeDex.Models.Garnishments.GarnishmentRemittanceStatus),
                propertyInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetProperty(
                    "RemittanceStatus",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetField(
                    "<RemittanceStatus>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            // The converter writes v.ToString() and reads with ConvertToEnum, so Pending is stored
            // as "Pending". Renaming an enum member changes the text that gets written, and rows
            // holding the old name no longer match a member. The enum comparers use boxed Equals
            // and return the value itself as a snapshot, which is enough for a value type. The
            // JSON reader and writer reuse the same string conversion.
            remittanceStatusProperty.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<zendeDex.Models.Garnishments.GarnishmentRemittanceStatus>(
                    (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v1, zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v2) => object.Equals((object)v1, (object)v2),
                    (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v) => v.GetHashCode(),
                    (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v) => v),
                keyComparer: new ValueComparer<zendeDex.Models.Garnishments.GarnishmentRemittanceStatus>(
                    (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v1, zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v2) => object.Equals((object)v1, (object)v2),
                    (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v) => v.GetHashCode(),
                    (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v) => v),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                converter: new ValueConverter<zendeDex.Models.Garnishments.GarnishmentRemittanceStatus, string>(
                    (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v) => v.ToString(),
                    (string v) => StringEnumConverter<zendeDex.Models.Garnishments.GarnishmentRemittanceStatus, string, zendeDex.Models.Garnishments.GarnishmentRemittanceStatus>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<zendeDex.Models.Garnishments.GarnishmentRemittanceStatus, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<zendeDex.Models.Garnishments.GarnishmentRemittanceStatus, string>(
                        (zendeDex.Models.Garnishments.GarnishmentRemittanceStatus v) => v.ToString(),
                        (string v) => StringEnumConverter<zendeDex.Models.Garnishments.GarnishmentRemittanceStatus, string, zendeDex.Models.Garnishments.GarnishmentRemittanceStatus>.ConvertToEnum(v))));
            // The sentinel is given as the provider string and converted back through the
            // converter above, so a status equal to the member named Pending counts as the unset
            // value.
            remittanceStatusProperty.SetSentinelFromProviderValue("Pending");

            // The sentinel is DateTime.MinValue with Unspecified kind, so only a timestamp that
            // was never assigned equals it.
            var timestampProperty = runtimeEntityType.AddProperty(
                "Timestamp",
                typeof(DateTime),
                propertyInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetProperty(
                    "Timestamp",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Garnishments.GarnishmentTransaction).GetField(
                    "<Timestamp>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            timestampProperty.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // TransactionId alone forms the primary key, which is why its property above throws
            // when changed after saving.
            var key = runtimeEntityType.AddKey(
                new[] { transactionIdProperty });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is created without a unique flag, so many transactions can share one
            // GarnishmentId, and it covers the column the foreign key joins on.
            var index = runtimeEntityType.AddIndex(
                new[] { garnishmentIdProperty });

            return runtimeEntityType;
        }

        /// <summary>
        /// Has to be called after Create on the declaring side, and after the principal entity type
        /// has a key on its own GarnishmentId property.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The null-forgiving operators only silence nullability warnings and do not check that
            // the property or key was found. Cascade delete removes a principal's transactions
            // along with it, and required: true means each transaction must reference a principal.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("GarnishmentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("GarnishmentId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Null values state that no schema, view, function or raw SQL query is set, leaving the
        /// entity mapped only to the table named below.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in the GarnishmentTransactions table, and changing this name points
            // queries at a different table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "GarnishmentTransactions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}

#pragma warning restore 219, 612, 618
