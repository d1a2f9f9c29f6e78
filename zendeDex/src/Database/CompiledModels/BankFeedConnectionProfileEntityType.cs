/*
 * Describes the BankFeedConnectionProfile class to Entity Framework Core as runtime model metadata
 * for a SQLite store, so the model is not built by convention at startup. Create registers the
 * entity type on the given RuntimeModel and adds twelve scalar properties. Each property is bound
 * by reflection to its public property and auto-property backing field and given a SQLite type
 * mapping. Create then adds a Guid primary key and two non-unique composite indexes.
 * CreateAnnotations must run afterwards on the entity type that Create returns, attaching the
 * relational table mapping.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static members and no state; the model setup code calls its two methods in order.
    /// </summary>
    internal class BankFeedConnectionProfileEntityType
    {
        /// <summary>
        /// Adds the entity type first, because every AddProperty, AddKey and AddIndex call below
        /// targets it. A null baseEntityType means the type has no base type in the model.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string and the CLR type must both match the BankFeedConnectionProfile
            // class.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Banking.BankFeedConnectionProfile",
                typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile),
                baseEntityType);

            // Id gets a value on add when it still equals the sentinel, the default Guid. Because
            // of PropertySaveBehavior.Throw, changing Id on a saved entity makes SaveChanges
            // throw. The backing-field lookup assumes Id stays an auto-property; otherwise
            // GetField finds no such field.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // Each TypeMapping set here must suit the SQLite provider, since it decides how the
            // value is written to and read from the column.
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            var accountName = runtimeEntityType.AddProperty(
                "AccountName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("AccountName", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<AccountName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            accountName.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var apiToken = runtimeEntityType.AddProperty(
                "ApiToken",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("ApiToken", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<ApiToken>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            apiToken.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // CompanyId is never generated, so the application must assign it before saving. No
            // relationship or foreign key is declared for it here, so it is an ordinary column.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            companyId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // CreatedAtUtc and UpdatedAtUtc are non-nullable and never generated, so EF does not
            // fill them. Unless code sets them, they are saved as the DateTime default.
            var createdAtUtc = runtimeEntityType.AddProperty(
                "CreatedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("CreatedAtUtc", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<CreatedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            createdAtUtc.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var externalAccountId = runtimeEntityType.AddProperty(
                "ExternalAccountId",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("ExternalAccountId", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<ExternalAccountId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            externalAccountId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var feedEndpointUrl = runtimeEntityType.AddProperty(
                "FeedEndpointUrl",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("FeedEndpointUrl", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<FeedEndpointUrl>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            feedEndpointUrl.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // No valueGenerated is given, and the sentinel is false, the default for bool.
            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("IsActive", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<IsActive>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: false);

            // Clones the default bool mapping, storing the value in an INTEGER column. All three
            // comparers compare by value, and the snapshot returns the value itself, which is
            // enough for an immutable value type. For example, if IsActive is set from true to
            // true, the comparer reports equal, so no UPDATE is issued for it.
            isActive.TypeMapping = Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // LastSyncAtUtc is a nullable DateTime and passes nullable: true, so its column
            // accepts NULL. CreatedAtUtc and UpdatedAtUtc do not.
            var lastSyncAtUtc = runtimeEntityType.AddProperty(
                "LastSyncAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("LastSyncAtUtc", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<LastSyncAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);

            lastSyncAtUtc.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var lastSyncStatus = runtimeEntityType.AddProperty(
                "LastSyncStatus",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("LastSyncStatus", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<LastSyncStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            lastSyncStatus.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var providerName = runtimeEntityType.AddProperty(
                "ProviderName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("ProviderName", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<ProviderName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            providerName.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var updatedAtUtc = runtimeEntityType.AddProperty(
                "UpdatedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetProperty("UpdatedAtUtc", BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankFeedConnectionProfile).GetField("<UpdatedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            updatedAtUtc.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // The primary key is Id alone; the key object must exist before SetPrimaryKey can mark
            // it primary.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Column order matters: this index helps queries whose conditions fix CompanyId, or
            // CompanyId and IsActive. Because it is non-unique, several rows may share the same
            // company, flag and timestamp.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, isActive, updatedAtUtc }, unique: false);

            // This index is non-unique, so the database does not stop two profiles from sharing
            // the same CompanyId, ProviderName and AccountName. Any such rule has to be kept
            // elsewhere.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, providerName, accountName }, unique: false);

            // Returned so the caller can pass this same instance to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Call this after Create. The null values state that the entity maps to no table-valued
        /// function, schema, SQL query, view or view schema, which leaves the table as its only
        /// mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name used for every query and save of this entity; a migration that
            // renames the table must be matched here.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BankFeedConnectionProfiles");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
