/*
 * Builds the fixed EF Core runtime metadata for the BillEntry entity, so the context can use a
 * prepared model instead of discovering one by convention at startup. Create registers the entity
 * type on the RuntimeModel. It then adds each mapped property with its backing field, nullability,
 * generation and save rules and its SQLite type mapping, makes Id the primary key and returns the
 * type. CreateAnnotations then attaches the relational annotations, chiefly the table name, to
 * that same returned object, so Create has to run first. Any change to the BillEntry class or its
 * configuration has to be reflected here, or the model and the class will disagree at run time.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using zendeDex.Models.Bills;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state. Both methods are static and share data only through the RuntimeEntityType
    /// that Create returns and CreateAnnotations receives.
    /// </summary>
    internal class BillEntryEntityType
    {
        /// <summary>
        /// Adds BillEntry to the model and returns it. Id is added first and the other properties
        /// follow in alphabetical order. The discriminator arguments are null, so no inheritance
        /// mapping is configured here even when a caller passes a baseEntityType.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Snapshot tracking means EF keeps a copy of each tracked entity's original values and
            // finds changes by comparing against that copy, so BillEntry needs no
            // change-notification interfaces. With sharedClrType and propertyBag both false, this
            // entity type is tied to exactly one CLR class that has ordinary properties.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Bills.BillEntry",
                typeof(BillEntry),
                baseEntityType,
                sharedClrType: false,
                discriminatorProperty: null,
                changeTrackingStrategy: ChangeTrackingStrategy.Snapshot,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorValue: null);

            // Every property in this method uses PreferField, so EF reads and writes the
            // auto-property's hidden backing field rather than going through the getter and
            // setter. Id is the only property with ValueGenerated.OnAdd: when an added entity's Id
            // still equals the sentinel, EF supplies a new Guid. AfterSave Throw makes any later
            // change to a saved Id raise an exception instead of being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BillEntry).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Each property gets its SQLite type mapping right after it is added. The mapping
            // controls how the CLR value is converted to and from the column value when commands
            // and readers run.
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Amount is a required decimal with precision 18 and scale 4. That allows up to 14
            // digits before the point and 4 after, for example 12345678901234.5678.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal),
                propertyInfo: typeof(BillEntry).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<Amount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // AmountPaid uses the same precision, scale and mapping as Amount. Nothing in this
            // model ties the two together, so an AmountPaid larger than Amount is accepted at this
            // level.
            amount.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            var amountPaid = runtimeEntityType.AddProperty(
                "AmountPaid",
                typeof(decimal),
                propertyInfo: typeof(BillEntry).GetProperty("AmountPaid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<AmountPaid>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            amountPaid.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // BillDate, CreatedAt, DueDate and UpdatedAt share this pattern: required DateTime
            // values with ValueGenerated.Never.
            var billDate = runtimeEntityType.AddProperty(
                "BillDate",
                typeof(DateTime),
                propertyInfo: typeof(BillEntry).GetProperty("BillDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<BillDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            billDate.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Category is declared non-nullable, so the model marks its column as required. Among
            // the string properties, only InvoicePath and PaymentMethod allow null.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            category.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // CompanyId is a plain required Guid column. No foreign key or navigation is added for
            // it in this method, so this model does not link it to another entity.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(BillEntry).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Because generation is Never, the model itself never fills CreatedAt. The entity
            // keeps whatever value it held when it was saved.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BillEntry).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Description is required, like Category, and uses the plain string mapping with no
            // length limit set here.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            description.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var dueDate = runtimeEntityType.AddProperty(
                "DueDate",
                typeof(DateTime),
                propertyInfo: typeof(BillEntry).GetProperty("DueDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<DueDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            dueDate.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // InvoicePath is nullable, so an entry can be saved with no invoice path, leaving the
            // column null.
            var invoicePath = runtimeEntityType.AddProperty(
                "InvoicePath",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("InvoicePath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<InvoicePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            invoicePath.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Notes is required even though it reads like optional text. A null value breaks the
            // model's non-null rule, so an empty note should be an empty string.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            notes.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // PaymentMethod is the second nullable string column, and it is mapped the same way as
            // InvoicePath.
            var paymentMethod = runtimeEntityType.AddProperty(
                "PaymentMethod",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("PaymentMethod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<PaymentMethod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            paymentMethod.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // PaymentTerms is stored as free text, with no converter or enum behind it, unlike
            // Status below.
            var paymentTerms = runtimeEntityType.AddProperty(
                "PaymentTerms",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("PaymentTerms", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<PaymentTerms>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            paymentTerms.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Status is the only property whose CLR type differs from its store type.
            // providerPropertyType string means the enum is persisted as text, not as its
            // underlying number. Its sentinel is left null here and is set from a provider value
            // once the mapping exists.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(BillStatus),
                propertyInfo: typeof(BillEntry).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string),
                sentinel: null);
            // Clones the string mapping and attaches an enum-to-string converter. Writing calls
            // ToString, which gives the member name for a defined member, and reading parses that
            // text back with StringEnumConverter. Renaming a BillStatus member therefore changes
            // what is written, and stored rows that hold the old name no longer match a member.
            // The value comparers use object.Equals and copy the value unchanged, which is enough
            // because an enum is an immutable value type. The provider comparer compares the
            // stored strings with ==. The JSON reader/writer applies the same converter over a
            // JSON string.
            status.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(
                converter: new ValueConverter<BillStatus, string>(
                    (BillStatus v) => v.ToString(),
                    (string v) => StringEnumConverter<BillStatus, string, BillStatus>.ConvertToEnum(v)),
                comparer: new ValueComparer<BillStatus>(
                    (BillStatus v1, BillStatus v2) => object.Equals((object)v1, (object)v2),
                    (BillStatus v) => v.GetHashCode(),
                    (BillStatus v) => v),
                keyComparer: new ValueComparer<BillStatus>(
                    (BillStatus v1, BillStatus v2) => object.Equals((object)v1, (object)v2),
                    (BillStatus v) => v.GetHashCode(),
                    (BillStatus v) => v),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<BillStatus, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<BillStatus, string>(
                        (BillStatus v) => v.ToString(),
                        (string v) => StringEnumConverter<BillStatus, string, BillStatus>.ConvertToEnum(v))));
            // The sentinel is given as the provider value "Unpaid" and has to pass back through
            // the converter to become a BillStatus, which is why this line follows the TypeMapping
            // assignment. EF then treats a Status equal to that converted value as the unset
            // value.
            status.SetSentinelFromProviderValue("Unpaid");

            // StoreLocation is a required string with no generation, mapped like Category.
            var storeLocation = runtimeEntityType.AddProperty(
                "StoreLocation",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("StoreLocation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<StoreLocation>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            storeLocation.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // UpdatedAt has AfterSave Save, so it can be rewritten on every update. Nothing in
            // this model changes it automatically, so the code that saves the entity must set it.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BillEntry).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            updatedAt.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Vendor is the last property and follows the same required-string pattern as Category
            // and StoreLocation.
            var vendor = runtimeEntityType.AddProperty(
                "Vendor",
                typeof(string),
                propertyInfo: typeof(BillEntry).GetProperty("Vendor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillEntry).GetField("<Vendor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            vendor.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The key is built from the single Id property, which must already be added to this
            // same entity type.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // SetPrimaryKey makes that key the identity EF uses for tracking and lookups. Two
            // tracked BillEntry instances with the same Id therefore conflict in one context.
            runtimeEntityType.SetPrimaryKey(key);

            // The returned type is the object that CreateAnnotations expects, so callers hold on
            // to it between the two calls.
            return runtimeEntityType;
        }

        /// <summary>
        /// Must be called with the type that Create returned. The null-valued annotations record
        /// that the entity is not mapped to a function, schema, raw SQL query or view, which leaves
        /// the table as its only mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the BillEntries table. SQL is built from this
            // name, so the string has to match the actual table in the SQLite database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BillEntries");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
