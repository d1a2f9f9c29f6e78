/*
 * Registers the BankFeedSyncRun entity in an Entity Framework Core runtime model for SQLite, so
 * the model can be loaded without building it from configuration at startup. Create adds the
 * entity type to the supplied RuntimeModel, declares each mapped property with its SQLite type
 * mapping, sets Id as the primary key and adds two non-unique composite indexes. CreateAnnotations
 * then attaches the relational annotations that bind the entity to the BankFeedSyncRuns table.
 * CreateAnnotations takes the entity type that Create returns, so Create must run first on the
 * same model.
 */
namespace zendeDex.Database.CompiledModels
{
    using zendeDex.Models.Banking;
    using System;
    using System.Data.Common;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
    using Microsoft.EntityFrameworkCore.ValueGeneration;

    /// <summary>
    /// Holds only static methods and keeps no state, so every call works purely on the model and
    /// entity type passed in.
    /// </summary>
    internal class BankFeedSyncRunEntityType
    {
        /// <summary>
        /// Passing null for baseEntityType registers BankFeedSyncRun as a root type with no
        /// inheritance. The returned RuntimeEntityType is the handle that CreateAnnotations later
        /// decorates.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string must match the CLR type's full name. sharedClrType false ties this
            // entity type to exactly one CLR type, and propertyBag false means values live in real
            // members rather than a dictionary.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Banking.BankFeedSyncRun",
                typeof(BankFeedSyncRun),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false);

            // Each property gets both the public property and its auto-property backing field, so
            // EF can read and write the field directly. afterSaveBehavior Throw makes SaveChanges
            // fail if Id is changed after the row is saved. ValueGenerated.OnAdd lets EF supply a
            // value on insert while Id still holds its sentinel.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The type mapping converts between the CLR Guid and the SQLite column value on every
            // read, write and query parameter.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // No nullable argument is passed, so the model treats AccountName as a required
            // column. The other string properties below behave the same way.
            var accountName = runtimeEntityType.AddProperty(
                "AccountName",
                typeof(string),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("AccountName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<AccountName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            accountName.TypeMapping = SqliteStringTypeMapping.Default;

            // Unlike Id, CompanyId has no value generation, so callers must set it before saving.
            // It leads both composite indexes.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // nullable: true lets this DateTime? property store NULL. The mapping is assigned
            // straight onto the returned property because no later step needs a reference to it.
            runtimeEntityType.AddProperty(
                "CompletedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("CompletedAtUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<CompletedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true).TypeMapping = SqliteDateTimeTypeMapping.Default;

            var connectionProfileId = runtimeEntityType.AddProperty(
                "ConnectionProfileId",
                typeof(Guid),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("ConnectionProfileId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<ConnectionProfileId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            connectionProfileId.TypeMapping = SqliteGuidTypeMapping.Default;

            // ErrorMessage is not marked nullable, unlike CompletedAtUtc and ImportedStatementId.
            var errorMessage = runtimeEntityType.AddProperty(
                "ErrorMessage",
                typeof(string),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("ErrorMessage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<ErrorMessage>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            errorMessage.TypeMapping = SqliteStringTypeMapping.Default;

            // This is declared only as a plain nullable column. No foreign key or navigation is
            // set up in this type.
            runtimeEntityType.AddProperty(
                "ImportedStatementId",
                typeof(Guid?),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("ImportedStatementId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<ImportedStatementId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true).TypeMapping = SqliteGuidTypeMapping.Default;

            var importedTransactionCount = runtimeEntityType.AddProperty(
                "ImportedTransactionCount",
                typeof(int),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("ImportedTransactionCount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<ImportedTransactionCount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);
            // The int mapping is cloned with explicit comparers: equality is ==, the hash is the
            // value itself, and the snapshot is the value unchanged because int is a value type.
            // For example, a stored count of 5 compared with a current 5 counts as equal, so the
            // property is not marked modified. The store type is INTEGER.
            importedTransactionCount.TypeMapping = IntTypeMapping.Default.Clone(
                comparer: new ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                keyComparer: new ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                providerValueComparer: new ValueComparer<int>(
                    (v1, v2) => v1 == v2,
                    v => v,
                    v => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            var providerName = runtimeEntityType.AddProperty(
                "ProviderName",
                typeof(string),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("ProviderName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<ProviderName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            providerName.TypeMapping = SqliteStringTypeMapping.Default;

            // The sentinel is default(DateTime), midnight on 1 January of year 1 with Unspecified
            // kind. EF treats a property still holding this value as not yet set.
            var startedAtUtc = runtimeEntityType.AddProperty(
                "StartedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("StartedAtUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<StartedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            startedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(string),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            status.TypeMapping = SqliteStringTypeMapping.Default;

            var triggeredBy = runtimeEntityType.AddProperty(
                "TriggeredBy",
                typeof(string),
                propertyInfo: typeof(BankFeedSyncRun).GetProperty("TriggeredBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankFeedSyncRun).GetField("<TriggeredBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            triggeredBy.TypeMapping = SqliteStringTypeMapping.Default;

            // The primary key is a single column. Together with afterSaveBehavior Throw on Id, it
            // fixes a saved row's identity.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This is a non-unique index on (CompanyId, StartedAtUtc). It serves queries that
            // filter by company and range over or sort by start time.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, startedAtUtc });

            // The three-column index is separate because the other index is not its prefix.
            // Queries that filter by company and connection profile and then range over
            // StartedAtUtc use this one. Queries without a profile filter cannot use it for the
            // time range.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, connectionProfileId, startedAtUtc });

            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational metadata to the entity type that Create returned. The null values state
        /// that the entity maps to no function, schema, raw SQL query or view, which leaves only
        /// the table mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table name is used unqualified. SQLite has no schemas in the
            // server sense.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This annotation decides the table name used in every generated SQL statement and
            // migration for this entity.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BankFeedSyncRuns");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
