/*
 * Describes BillPaymentEntry to Entity Framework Core for a SQLite database. Create registers the
 * entity type in the RuntimeModel and adds its eight scalar properties, each bound by reflection
 * to the CLR property and its auto-property backing field. It gives every property a SQLite type
 * mapping and makes Id the primary key. CreateAnnotations then maps the type to the
 * BillPaymentEntries table. It needs the RuntimeEntityType that Create returns, so Create has to
 * run first.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using zendeDex.Models.Bills;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static members. Its methods take a RuntimeModel or RuntimeEntityType and add
    /// metadata to it.
    /// </summary>
    internal class BillPaymentEntryEntityType
    {
        /// <summary>
        /// A null baseEntityType registers BillPaymentEntry with no base type. The returned object
        /// must then be passed to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string is the CLR type's full name. It has to stay in step with the typeof
            // argument if the class is moved or renamed.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Bills.BillPaymentEntry",
                typeof(BillPaymentEntry),
                baseEntityType);

            // OnAdd lets EF supply a key when an added entity's Id still equals its sentinel.
            // Throw makes SaveChanges fail if Id is changed on an entity that is already saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The mapping decides how the Guid is written to and read from the SQLite column.
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // DeclaredOnly means the property and field must be declared on BillPaymentEntry
            // itself, not inherited. If either is renamed or stops being an auto-property, the
            // reflection lookup returns null. Precision 18 and scale 4 allow 14 digits before the
            // point, so at most 99999999999999.9999.
            var AmountPaid = runtimeEntityType.AddProperty(
                "AmountPaid",
                typeof(decimal),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("AmountPaid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<AmountPaid>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                sentinel: decimal.Zero,
                precision: 18,
                scale: 4);
            // SQLite has no decimal column type. This mapping sets how the value is stored and
            // converted back to decimal.
            AmountPaid.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Save (rather than Throw) lets this value be changed on an entity that is already
            // saved. Never means the application must set it before inserting.
            var BillEntryId = runtimeEntityType.AddProperty(
                "BillEntryId",
                typeof(System.Guid),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("BillEntryId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<BillEntryId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the same Guid mapping as Id, so values compare consistently with that column.
            BillEntryId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Configured exactly like BillEntryId: the application assigns it and may update it
            // later.
            var CompanyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(System.Guid),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<CompanyId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            CompanyId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The sentinel is DateTime.MinValue with Unspecified kind. Because the value is never
            // generated, EF writes whatever the entity holds, including that value.
            var CreatedAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(System.DateTime),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<CreatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // Stored through the SQLite DateTime mapping. PaymentDate below uses the same mapping.
            CreatedAt.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Unlike the value-type properties, no sentinel is passed here. This call leaves the
            // string's default handling to EF.
            var Notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("Notes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<Notes>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never);
            Notes.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Kept separate from CreatedAt, so the time a payment was recorded can differ from the
            // date it was paid.
            var PaymentDate = runtimeEntityType.AddProperty(
                "PaymentDate",
                typeof(System.DateTime),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("PaymentDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<PaymentDate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            PaymentDate.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // A free-form string; nothing in this model restricts its values.
            var PaymentMethod = runtimeEntityType.AddProperty(
                "PaymentMethod",
                typeof(string),
                propertyInfo: typeof(BillPaymentEntry).GetProperty("PaymentMethod", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillPaymentEntry).GetField("<PaymentMethod>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never);
            PaymentMethod.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The key contains only id. A composite key would list more properties in this array.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // AddKey only registers the key. SetPrimaryKey makes it the key EF uses to identify
            // and track entities.
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Runs after Create on the same RuntimeEntityType and adds only relational annotations.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the type is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // No schema is set, so the table name is used unqualified.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means reads come from the table, not from raw SQL.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the table EF reads and writes. It must match the table name in the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BillPaymentEntries");
            // A null view name keeps the type mapped to the table only, not to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // No view schema is needed because no view is mapped.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
