/*
 * Describes how the expense entry class maps onto a SQLite table, so the runtime model can be
 * built without scanning the class at startup. Create registers the entity type on the given
 * RuntimeModel, adds fourteen scalar properties with their SQLite type mappings, then sets the
 * primary key and two lookup indexes. CreateAnnotations takes the entity type that Create returned
 * and names its table, so it can only run after Create. Both methods write into the shared model
 * object and return nothing else.
 */
using System;
using System.Reflection;
using zendeDex.Models.Expenses;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class ExpenseEntryEntityType
    {
        /// <summary>
        /// Registers the type under its full CLR name. A property added here must match a public
        /// instance property declared on ExpenseEntry itself, because DeclaredOnly lookups skip
        /// inherited members. Each property is read and written through its auto-property backing
        /// field, so setter logic on the class is bypassed whenever rows are loaded.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Expenses.ExpenseEntry",
                typeof(ExpenseEntry),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false);

            // The key is filled in when an entity is added. An Id equal to the empty-Guid sentinel
            // counts as unset, so a new entry with no Id gets a value, while one with an Id
            // already set keeps it. Changing the Id after the entry has been saved throws, because
            // afterSaveBehavior is Throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(ExpenseEntry).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Guid keys use the SQLite Guid mapping, so the column type and literal format come
            // from that mapping and not from the CLR type.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // The precision of 18 and scale of 4 give up to four decimal places, for example
            // 12.3456. These values stay in the model metadata; the SQLite decimal mapping stores
            // the value as TEXT. Because values are never generated, a zero amount is written as
            // zero like any other.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal),
                propertyInfo: typeof(ExpenseEntry).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<Amount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: decimal.Zero);
            amount.TypeMapping = SqliteDecimalTypeMapping.Default;

            // The column is non-nullable, so saving an entry whose Category is null fails at the
            // database rather than being stored as an empty value.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            category.TypeMapping = SqliteStringTypeMapping.Default;

            // Every entry carries a required company Guid. This value leads both indexes below, so
            // queries filtered by company can use either index.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(ExpenseEntry).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The default DateTime, with unspecified kind, serves as the sentinel. As with the
            // other DateTime here, the value is written as it stands and the Kind is not carried
            // into the stored text.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(ExpenseEntry).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            description.TypeMapping = SqliteStringTypeMapping.Default;

            // Date of the expense, kept apart from CreatedAt. It is the trailing column of both
            // indexes, so date-range scans can follow an equality filter on the leading columns.
            var expenseDate = runtimeEntityType.AddProperty(
                "ExpenseDate",
                typeof(DateTime),
                propertyInfo: typeof(ExpenseEntry).GetProperty("ExpenseDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<ExpenseDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            expenseDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The sentinel is false, the CLR default, and no value is generated, so false is saved
            // like any other value.
            var isRecurring = runtimeEntityType.AddProperty(
                "IsRecurring",
                typeof(bool),
                propertyInfo: typeof(ExpenseEntry).GetProperty("IsRecurring", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<IsRecurring>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Booleans are stored in an INTEGER column. The three comparers take part in change
            // tracking, key comparison and provider-value comparison. Each one compares with ==,
            // hashes with GetHashCode and snapshots by returning the value itself, which is enough
            // for a value type.
            isRecurring.TypeMapping = BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                keyComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                providerValueComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // Notes is non-nullable like most of the text columns, so callers must supply at least
            // an empty string.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            notes.TypeMapping = SqliteStringTypeMapping.Default;

            var paymentMethod = runtimeEntityType.AddProperty(
                "PaymentMethod",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("PaymentMethod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<PaymentMethod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            paymentMethod.TypeMapping = SqliteStringTypeMapping.Default;

            // ReceiptPath is the only property configured as nullable, so an entry with no receipt
            // can be saved with a null here.
            var receiptPath = runtimeEntityType.AddProperty(
                "ReceiptPath",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("ReceiptPath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<ReceiptPath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            receiptPath.TypeMapping = SqliteStringTypeMapping.Default;

            // The recurrence rule is required even though IsRecurring is a separate flag, so
            // non-recurring entries still need a non-null string.
            var recurrenceRule = runtimeEntityType.AddProperty(
                "RecurrenceRule",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("RecurrenceRule", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<RecurrenceRule>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            recurrenceRule.TypeMapping = SqliteStringTypeMapping.Default;

            // StoreLocation is the second column of the wider index, so filters on company plus
            // store can use that index.
            var storeLocation = runtimeEntityType.AddProperty(
                "StoreLocation",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("StoreLocation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<StoreLocation>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            storeLocation.TypeMapping = SqliteStringTypeMapping.Default;

            var vendor = runtimeEntityType.AddProperty(
                "Vendor",
                typeof(string),
                propertyInfo: typeof(ExpenseEntry).GetProperty("Vendor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ExpenseEntry).GetField("<Vendor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            vendor.TypeMapping = SqliteStringTypeMapping.Default;

            // The primary key is the single Id column. The key object has to be created on the
            // entity type before it can be marked as the primary key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on (CompanyId, ExpenseDate) serves listings of one company's
            // expenses within a date range. A null name lets the naming convention choose the
            // index name.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, expenseDate },
                name: null,
                unique: false);

            // This four-column index serves queries that fix company, store and category and then
            // range over the date. Column order matters: a filter on Category alone, without
            // CompanyId and StoreLocation, cannot seek on this index.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, storeLocation, category, expenseDate },
                name: null,
                unique: false);

            // The returned entity type is what CreateAnnotations later expects, so the caller must
            // keep it.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational annotations after the entity type exists. The entity maps only to the
        /// ExpenseEntries table, because the view, function and raw SQL query annotations are null.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // The schema is null, which suits SQLite because it has no schemas, so the table name
            // is used without a prefix.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves use this table name. It must match the table that actually exists
            // in the database file.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ExpenseEntries");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
