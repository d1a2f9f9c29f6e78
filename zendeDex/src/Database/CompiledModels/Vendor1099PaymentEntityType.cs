/*
 * Builds the Entity Framework Core runtime metadata for the Vendor1099Payment entity on SQLite,
 * covering its columns, key, index, vendor relationship and table name. Create registers the
 * entity type, its properties, the primary key on Id and an index on VendorId. CreateForeignKey1
 * then links VendorId to the principal's Id key and adds the Vendor navigation, so it must run
 * after Create and after the principal entity type has its Id key. CreateAnnotations supplies the
 * relational table mapping for the type that Create returned.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using zendeDex.Models;
#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds static builder methods only; each one takes the model objects it works on as
    /// arguments.
    /// </summary>
    internal class Vendor1099PaymentEntityType
    {
        /// <summary>
        /// Returns the registered entity type so that the foreign key and annotation steps can run
        /// against the same instance.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The type is keyed by its full name and CLR type, with no shared CLR type, indexer or
            // property bag, so each property below maps to a real member.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Vendor1099Payment",
                typeof(Vendor1099Payment),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false);

            // DeclaredOnly means the property must be declared on Vendor1099Payment itself and not
            // inherited, and the field lookup targets the auto-property backing field that EF can
            // read and write directly.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Precision 18 with scale 4 allows up to 18 significant digits with 4 after the point,
            // for example 12345678901234.5678. A value such as 10.12345 has more decimal places
            // than that scale.
            var federalWithholding = runtimeEntityType.AddProperty(
                "FederalWithholding",
                typeof(decimal),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("FederalWithholding", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<FederalWithholding>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            federalWithholding.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Uses the same decimal settings as FederalWithholding: precision 18, scale 4, a
            // sentinel of 0m and the SQLite decimal mapping.
            var nonEmployeeCompensation = runtimeEntityType.AddProperty(
                "NonEmployeeCompensation",
                typeof(decimal),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("NonEmployeeCompensation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<NonEmployeeCompensation>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            nonEmployeeCompensation.TypeMapping = SqliteDecimalTypeMapping.Default;

            var otherIncome = runtimeEntityType.AddProperty(
                "OtherIncome",
                typeof(decimal),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("OtherIncome", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<OtherIncome>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            otherIncome.TypeMapping = SqliteDecimalTypeMapping.Default;

            // PayDate has no precision or scale. Its sentinel is the earliest DateTime with
            // Unspecified kind, which is the default value of an unset DateTime.
            var payDate = runtimeEntityType.AddProperty(
                "PayDate",
                typeof(DateTime),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("PayDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<PayDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // Uses the SQLite DateTime mapping, unlike the decimal amounts around it.
            payDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Rent, Royalties, StateTax and StateWages below repeat the precision 18, scale 4
            // decimal pattern.
            var rent = runtimeEntityType.AddProperty(
                "Rent",
                typeof(decimal),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("Rent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<Rent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            rent.TypeMapping = SqliteDecimalTypeMapping.Default;

            var royalties = runtimeEntityType.AddProperty(
                "Royalties",
                typeof(decimal),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("Royalties", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<Royalties>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            royalties.TypeMapping = SqliteDecimalTypeMapping.Default;

            var stateTax = runtimeEntityType.AddProperty(
                "StateTax",
                typeof(decimal),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("StateTax", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<StateTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            stateTax.TypeMapping = SqliteDecimalTypeMapping.Default;

            var stateWages = runtimeEntityType.AddProperty(
                "StateWages",
                typeof(decimal),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("StateWages", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<StateWages>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            stateWages.TypeMapping = SqliteDecimalTypeMapping.Default;

            // VendorId is an ordinary saved column here. It becomes the foreign key only later,
            // when CreateForeignKey1 looks it up by this exact name.
            var vendorId = runtimeEntityType.AddProperty(
                "VendorId",
                typeof(Guid),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("VendorId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<VendorId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            vendorId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The single-column key on Id is also the key that other entities' foreign keys can
            // reference.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Sets no uniqueness flag, so many payments can share one VendorId. The index serves
            // lookups and joins by vendor.
            var index = runtimeEntityType.AddIndex(
                new[] { vendorId });

            return runtimeEntityType;
        }

        /// <summary>
        /// The principal must already have a key on its "Id" property, because the null-forgiving
        /// FindKey result is passed straight into AddForeignKey.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting a vendor also deletes its payments, and required means every
            // payment must point at an existing vendor.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("VendorId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // The navigation sits on the dependent side, so a payment exposes its Vendor. No
            // inverse collection on the vendor is registered in this method.
            var vendor = declaringEntityType.AddNavigation("Vendor",
                runtimeForeignKey,
                onDependent: true,
                typeof(Models.Vendor),
                propertyInfo: typeof(Vendor1099Payment).GetProperty("Vendor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Vendor1099Payment).GetField("<Vendor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets relational annotations only; columns, keys and relationships come from the two
        /// methods above.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null annotations record that the entity maps to no function, schema, raw SQL
            // query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Payments are read from and written to the Vendor1099Payments table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Vendor1099Payments");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
