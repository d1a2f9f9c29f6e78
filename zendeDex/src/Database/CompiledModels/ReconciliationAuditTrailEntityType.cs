/*
 * Describes the ReconciliationAuditTrail entity to Entity Framework Core's runtime model for a
 * SQLite database. Create registers the entity type and adds its nine properties. For each
 * property it gives the CLR type, the public property, that auto-property's backing field and a
 * SQLite type mapping. It then makes Id the primary key. CreateAnnotations is a second pass that
 * attaches relational metadata such as the table name. It works on the RuntimeEntityType that
 * Create returns, so Create has to run first.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using zendeDex.Models.Banking;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class ReconciliationAuditTrailEntityType
    {
        /// <summary>
        /// A null baseEntityType, the default, is passed straight to AddEntityType, so the entity
        /// is registered with no base type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Banking.ReconciliationAuditTrail",
                typeof(ReconciliationAuditTrail),
                baseEntityType);

            // ValueGenerated.OnAdd lets EF supply Id when the row is inserted.
            // PropertySaveBehavior.Throw makes EF throw if Id is changed after it has been saved,
            // which keeps the primary key stable. The fieldInfo argument lets EF read and write
            // the backing field directly rather than going through the property accessors.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Every property in this method gets an explicit SQLite type mapping, so the provider
            // does not have to choose one when the model is used.
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            var actionType = runtimeEntityType.AddProperty(
                "ActionType",
                typeof(string),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("ActionType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<ActionType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            actionType.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Unlike Id, CompanyId has no valueGenerated setting, so EF will not fill it in and
            // the application must assign it before saving.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // CreatedAt is not value-generated either, so the timestamp has to be set by the code
            // that creates the entry. Its sentinel is default(DateTime).
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var createdBy = runtimeEntityType.AddProperty(
                "CreatedBy",
                typeof(string),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<CreatedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            createdBy.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var entityId = runtimeEntityType.AddProperty(
                "EntityId",
                typeof(string),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("EntityId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<EntityId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            entityId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var entityType = runtimeEntityType.AddProperty(
                "EntityType",
                typeof(string),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("EntityType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<EntityType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            entityType.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var message = runtimeEntityType.AddProperty(
                "Message",
                typeof(string),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("Message", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<Message>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            message.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // ReconciliationId is the only property here declared with nullable: true. An audit
            // entry can therefore be saved with no reconciliation id. No foreign key or navigation
            // is declared for it in this method.
            var reconciliationId = runtimeEntityType.AddProperty(
                "ReconciliationId",
                typeof(Guid?),
                propertyInfo: typeof(ReconciliationAuditTrail).GetProperty("ReconciliationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ReconciliationAuditTrail).GetField("<ReconciliationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            reconciliationId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The key has a single column, Id. It must be added to the entity type before
            // SetPrimaryKey can mark it as primary.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The caller keeps this instance and later hands it to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Function name, schema, SQL query, view name and view schema are all recorded as null,
        /// which means none of them applies. Only the table name carries a value, so the entity
        /// maps to a plain table in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for ReconciliationAuditTrail use the ReconciliationAuditTrails
            // table. Renaming the table requires changing this value.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ReconciliationAuditTrails");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
