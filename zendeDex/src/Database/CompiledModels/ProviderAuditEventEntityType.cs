/*
 * Describes the ProviderAuditEvent entity to Entity Framework Core as a prebuilt runtime model for
 * the SQLite provider, so the model does not have to be built from the entity class by reflection
 * at startup. Create registers the entity type on the given RuntimeModel with seven properties,
 * each bound to an auto-property backing field with a SQLite type mapping, then adds an Id primary
 * key and a composite index. CreateAnnotations then takes the entity type that Create returned and
 * adds the relational annotations that map it to a table.
 */
namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state; both methods are static and work only on the model objects passed to them.
    /// </summary>
    internal class ProviderAuditEventEntityType
    {
        /// <summary>
        /// Passing a baseEntityType makes the audit event a derived type in an inheritance
        /// hierarchy; with the default null it is a root entity type. The returned
        /// RuntimeEntityType is what CreateAnnotations expects.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Provider.ProviderAuditEvent",
                typeof(zendeDex.Models.Provider.ProviderAuditEvent),
                baseEntityType);

            // PreferField makes EF read and write the compiler backing field directly, skipping
            // any property setter. OnAdd with the sentinel means an Id still equal to the sentinel
            // on insert is treated as unset, so EF supplies a value. Throw makes changing Id after
            // the entity is saved raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                propertyInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // CompanyId has no value generation, so its sentinel only lets EF tell an unset value
            // from a set one. A CompanyId left at that value is saved as it is.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(System.Guid),
                propertyInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetProperty("CompanyId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetField("<CompanyId>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // nullable is not passed for the three string properties, so the model treats
            // DetailJson, EntityType and EventType as required.
            var detailJson = runtimeEntityType.AddProperty(
                "DetailJson",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetProperty("DetailJson", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetField("<DetailJson>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            detailJson.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // EntityId is the only property declared nullable, so an event can be stored without
            // pointing at any entity.
            var entityId = runtimeEntityType.AddProperty(
                "EntityId",
                typeof(System.Guid?),
                propertyInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetProperty("EntityId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetField("<EntityId>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            entityId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            var entityType = runtimeEntityType.AddProperty(
                "EntityType",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetProperty("EntityType", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetField("<EntityType>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            entityType.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var eventType = runtimeEntityType.AddProperty(
                "EventType",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetProperty("EventType", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetField("<EventType>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            eventType.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The sentinel is default(DateTime) with Kind Unspecified. The mapping assigned below
            // does not convert the Kind, so values are stored as they are given, whatever the
            // property name suggests.
            var occurredAtUtc = runtimeEntityType.AddProperty(
                "OccurredAtUtc",
                typeof(System.DateTime),
                propertyInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetProperty("OccurredAtUtc", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Provider.ProviderAuditEvent).GetField("<OccurredAtUtc>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.DateTime(1, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified));
            occurredAtUtc.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // The key is built from the Id property object created above. Only then is it set as
            // primary, so Id alone identifies each row.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is not unique, so many events may share the same company and time.
            // CompanyId is the leading column, so the index serves queries that filter on
            // CompanyId and then filter or sort on OccurredAtUtc. It does not help queries on
            // OccurredAtUtc alone.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, occurredAtUtc });

            return runtimeEntityType;
        }

        /// <summary>
        /// This method must run after Create, because it annotates the entity type that Create
        /// returned.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query and view annotations, together with the table name
            // below, map the entity to a plain table rather than a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Renaming this table here without changing the database schema would make queries
            // point at a table that does not exist.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProviderAuditEvents");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
