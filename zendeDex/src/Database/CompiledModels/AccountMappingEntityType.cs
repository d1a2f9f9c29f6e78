/*
 * Builds the compiled Entity Framework Core metadata that maps AccountMapping onto SQLite. Create
 * registers the entity under its full CLR name and adds eight properties, each bound to both its
 * public property and its compiler-generated backing field. It gives each property a SQLite type
 * mapping and makes Id the primary key. CreateAnnotations then attaches the relational
 * annotations, naming the table AccountMappings. It takes the entity type that Create returns, so
 * Create must run first.
 */
using System;
using System.Reflection;
using zendeDex.Models.Accounting;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;

#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class AccountMappingEntityType
    {
        /// <summary>
        /// A null baseEntityType registers AccountMapping with no base type in the model.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Accounting.AccountMapping",
                typeof(AccountMapping),
                baseEntityType);

            // Id is generated on add whenever it still equals the sentinel, so a new instance
            // whose Id is left as the empty Guid gets a value when it is added. Because
            // afterSaveBehavior is Throw, changing Id once the entity has been saved throws
            // instead of updating the key.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(AccountMapping).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // PreferField makes EF read and write the backing field directly rather than going
            // through the setter. With no nullable argument the column is non-nullable.
            var accountCode = runtimeEntityType.AddProperty(
                "AccountCode",
                typeof(string),
                propertyInfo: typeof(AccountMapping).GetProperty("AccountCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<AccountCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            accountCode.TypeMapping = SqliteStringTypeMapping.Default;

            var accountName = runtimeEntityType.AddProperty(
                "AccountName",
                typeof(string),
                propertyInfo: typeof(AccountMapping).GetProperty("AccountName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<AccountName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            accountName.TypeMapping = SqliteStringTypeMapping.Default;

            // CompanyId has a sentinel but no value generation, so nothing here fills it in and an
            // empty Guid is stored as it is.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(AccountMapping).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            var componentKey = runtimeEntityType.AddProperty(
                "ComponentKey",
                typeof(string),
                propertyInfo: typeof(AccountMapping).GetProperty("ComponentKey", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<ComponentKey>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            componentKey.TypeMapping = SqliteStringTypeMapping.Default;

            // ExternalCode is the only property marked nullable, which matches the string?
            // declaration on the model.
            var externalCode = runtimeEntityType.AddProperty(
                "ExternalCode",
                typeof(string),
                propertyInfo: typeof(AccountMapping).GetProperty("ExternalCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<ExternalCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);
            externalCode.TypeMapping = SqliteStringTypeMapping.Default;

            // The sentinel is DateTime.MinValue with Unspecified kind. Nothing sets this value
            // automatically.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTime),
                propertyInfo: typeof(AccountMapping).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            updatedAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var updatedBy = runtimeEntityType.AddProperty(
                "UpdatedBy",
                typeof(string),
                propertyInfo: typeof(AccountMapping).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountMapping).GetField("<UpdatedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            updatedBy.TypeMapping = SqliteStringTypeMapping.Default;

            // The primary key consists of Id alone, so no other column, CompanyId included, is
            // part of row identity.
            var key = runtimeEntityType.AddKey(new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Annotations are added after Create. The null entries mark the entity as not mapped to a
        /// function, schema, raw SQL query or view. The table name matches the Table attribute on
        /// the model class.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AccountMappings");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
