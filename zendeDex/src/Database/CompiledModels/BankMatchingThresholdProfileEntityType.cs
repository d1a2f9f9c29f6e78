/*
 * Tells Entity Framework Core at runtime how the BankMatchingThresholdProfile class maps to a
 * SQLite table. Create registers the entity type on the given RuntimeModel and adds its nine
 * properties, each tied to its property and auto-property backing field, with value-generation and
 * save rules, decimal precision and a SQLite type mapping. It then makes Id the primary key and
 * adds a unique index over CompanyId and ProfileKey. CreateAnnotations needs the entity type that
 * Create returns, so Create must run first; it then attaches the relational annotations that name
 * the table and rule out schema, view, function and raw-SQL sources.
 */
using System;
using System.Reflection;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class BankMatchingThresholdProfileEntityType
    {
        /// <summary>
        /// Passing no baseEntityType leaves the entity at the root of any hierarchy. The returned
        /// entity type is what the caller later hands to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Banking.BankMatchingThresholdProfile",
                typeof(BankMatchingThresholdProfile),
                baseEntityType);

            // Every property looks up its CLR property with DeclaredOnly, so it must be declared
            // on BankMatchingThresholdProfile itself. It also looks up the compiler-named backing
            // field, so EF can read and write the value without going through the accessors. For
            // Id, OnAdd means EF supplies a value on insert when the property still holds its
            // sentinel. Throw means changing Id on an entity that is already saved raises an
            // exception instead of issuing an update.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the SQLite provider's own Guid mapping, so key values are stored and compared
            // in that provider's format.
            id.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Precision 18 with scale 4 allows up to 14 digits before the point and 4 after. For
            // example, 87.5 is held as 87.5000, and a fifth decimal place does not fit the
            // declared scale. The same precision and scale apply to every percent property below.
            var autoClearThresholdPercent = runtimeEntityType.AddProperty(
                "AutoClearThresholdPercent",
                typeof(decimal),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("AutoClearThresholdPercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<AutoClearThresholdPercent>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            autoClearThresholdPercent.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // CompanyId is never generated, so the application must set it before saving. Save on
            // both sides means later changes to it are written as updates.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<CompanyId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Is configured the same way as AutoClearThresholdPercent. Nothing in this mapping
            // relates its value to MediumConfidencePercent or to the auto-clear threshold.
            var highConfidencePercent = runtimeEntityType.AddProperty(
                "HighConfidencePercent",
                typeof(decimal),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("HighConfidencePercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<HighConfidencePercent>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            highConfidencePercent.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            var mediumConfidencePercent = runtimeEntityType.AddProperty(
                "MediumConfidencePercent",
                typeof(decimal),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("MediumConfidencePercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<MediumConfidencePercent>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            mediumConfidencePercent.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // ProfileKey has no sentinel and no precision or length settings, so the SQLite string
            // mapping imposes no size limit here.
            var profileKey = runtimeEntityType.AddProperty(
                "ProfileKey",
                typeof(string),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("ProfileKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<ProfileKey>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            profileKey.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var suspiciousDateDistanceDays = runtimeEntityType.AddProperty(
                "SuspiciousDateDistanceDays",
                typeof(int),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("SuspiciousDateDistanceDays", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<SuspiciousDateDistanceDays>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);
            // Clones the general int mapping with an INTEGER store type. The three comparers use
            // plain equality, the value itself as hash code and the value itself as snapshot,
            // because an int needs no deep copy for change tracking.
            suspiciousDateDistanceDays.TypeMapping = global::Microsoft.EntityFrameworkCore.Storage.IntTypeMapping.Default.Clone(
                comparer: new ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                keyComparer: new ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                providerValueComparer: new ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // A decimal like the other percent fields, with the same 18,4 limits. This one is
            // compared against description similarity elsewhere, not against money amounts.
            var suspiciousDescriptionSimilarityPercent = runtimeEntityType.AddProperty(
                "SuspiciousDescriptionSimilarityPercent",
                typeof(decimal),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("SuspiciousDescriptionSimilarityPercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<SuspiciousDescriptionSimilarityPercent>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            suspiciousDescriptionSimilarityPercent.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // ValueGenerated.Never means EF does not stamp this timestamp, so whoever saves the
            // entity must set it. The sentinel is DateTime.MinValue with Unspecified kind, and the
            // kind of a value is not part of this mapping.
            var updatedAtUtc = runtimeEntityType.AddProperty(
                "UpdatedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(BankMatchingThresholdProfile).GetProperty("UpdatedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BankMatchingThresholdProfile).GetField("<UpdatedAtUtc>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            updatedAtUtc.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // The key is a single column, so composite keys are not involved anywhere in lookups
            // or in change tracking.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Allows at most one row per pair of CompanyId and ProfileKey. For example, one
            // company may own both "default" and "strict" profiles, but a second "default" for
            // that same company fails at the database on insert or update.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, profileKey },
                unique: true);

            // Returns the configured entity so the caller can pass it to CreateAnnotations and
            // resolve references to it.
            return runtimeEntityType;
        }

        /// <summary>
        /// Sets each relational source annotation explicitly. The null values mark that the entity
        /// is not mapped to a function, a schema, a SQL query or a view.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // All reads and writes target this table name. Renaming it here without a matching
            // database change would point queries at a table that does not exist.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BankMatchingThresholdProfiles");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
