/*
 * Builds Entity Framework Core runtime metadata for ARCustomer so the context can use it without
 * building the model from configuration at startup. Create registers the entity with the model and
 * adds ten properties, each bound to its public property and auto-property backing field and given
 * a SQLite type mapping. It then makes Id the primary key and adds a unique index over CompanyId
 * and Name. CreateAnnotations then maps the entity to the ARCustomers table, and it needs the
 * entity type that Create returns, so Create must run first.
 */
using System;
using System.Reflection;
using zendeDex.Models.AR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class ARCustomerEntityType
    {
        /// <summary>
        /// Passing null for baseEntityType registers ARCustomer as a root type with no inheritance
        /// parent, and the returned entity type is what CreateAnnotations later receives.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.AR.ARCustomer",
                typeof(ARCustomer),
                baseEntityType);

            // Id is generated on add, so when an ARCustomer is added while Id still holds the
            // sentinel value EF Core supplies one before insert. PropertySaveBehavior.Throw makes
            // any change to Id on an already saved entity raise an exception instead of being
            // written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(ARCustomer).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.OnAdd);
            // Each property is given an explicit SQLite mapping here, so the provider does not
            // have to infer the column type from the CLR type at runtime.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            var address = runtimeEntityType.AddProperty(
                "Address",
                typeof(string),
                propertyInfo: typeof(ARCustomer).GetProperty("Address", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<Address>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            address.TypeMapping = SqliteStringTypeMapping.Default;

            // CompanyId has no value generation, so callers must assign it themselves, and it is
            // the first column of the unique index below.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(ARCustomer).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // CreatedAt has no value generation configured here, so the timestamp stored is
            // whatever the caller assigns before saving.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(ARCustomer).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var defaultCategory = runtimeEntityType.AddProperty(
                "DefaultCategory",
                typeof(string),
                propertyInfo: typeof(ARCustomer).GetProperty("DefaultCategory", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<DefaultCategory>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            defaultCategory.TypeMapping = SqliteStringTypeMapping.Default;

            var defaultPaymentTerms = runtimeEntityType.AddProperty(
                "DefaultPaymentTerms",
                typeof(string),
                propertyInfo: typeof(ARCustomer).GetProperty("DefaultPaymentTerms", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<DefaultPaymentTerms>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            defaultPaymentTerms.TypeMapping = SqliteStringTypeMapping.Default;

            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(ARCustomer).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<Email>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            email.TypeMapping = SqliteStringTypeMapping.Default;

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(ARCustomer).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            name.TypeMapping = SqliteStringTypeMapping.Default;

            var phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(ARCustomer).GetProperty("Phone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<Phone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            phone.TypeMapping = SqliteStringTypeMapping.Default;

            var storeLocation = runtimeEntityType.AddProperty(
                "StoreLocation",
                typeof(string),
                propertyInfo: typeof(ARCustomer).GetProperty("StoreLocation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARCustomer).GetField("<StoreLocation>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            storeLocation.TypeMapping = SqliteStringTypeMapping.Default;

            // The key holds only id, so EF Core tracks and looks up each ARCustomer by its Id
            // value alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index spans CompanyId then Name and is unique, so two customers may share a Name
            // only under different CompanyId values, and a second customer with the same pair
            // conflicts with it when saved. Changing the column order or dropping uniqueness
            // changes the lookup and duplicate rules that depend on it.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, name },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after Create on the entity type it returned. The null values mark function,
        /// schema, SQL query, view and view schema as unset, so the only relational mapping left
        /// for ARCustomer is its table.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // ARCustomers is the table queries and saves use; with Relational:Schema null, the
            // provider's default schema applies.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ARCustomers");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
