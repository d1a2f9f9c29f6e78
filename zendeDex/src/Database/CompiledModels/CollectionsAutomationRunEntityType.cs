/*
 * Describes how the accounting CollectionsAutomationRun entity maps to a SQLite table, as a
 * runtime model that needs no model building at startup. Create registers the entity on the given
 * RuntimeModel and adds its eight scalar properties, each tied to the CLR property and its
 * auto-property backing field. It then sets a single-column primary key and one composite index,
 * and returns the entity type. CreateAnnotations takes that entity type afterwards and adds its
 * relational mapping, chiefly the table name, so Create must run first to produce the object it
 * annotates.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static factory methods with no state, so every call works on the model or entity
    /// type passed in.
    /// </summary>
    internal class CollectionsAutomationRunEntityType
    {
        /// <summary>
        /// Property creation order matters inside this method: AddKey and AddIndex take the
        /// property objects returned by AddProperty, so the key and index steps must come after the
        /// properties they reference. baseEntityType is passed straight to AddEntityType and stays
        /// null when the entity has no mapped base type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The first argument is the entity's model name and the second its CLR type; both must
            // match the model class, or reflection lookups and query materialization will not line
            // up.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Accounting.CollectionsAutomationRun",
                typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun),
                baseEntityType);

            // PreferField makes EF read and write the compiler-named backing field directly rather
            // than the property accessors. DeclaredOnly limits the lookups to members declared on
            // this class itself, not inherited ones. OnAdd with a sentinel means a new entity
            // whose Id still equals the sentinel gets a value generated when it is added. Throw
            // means changing Id on an entity that has already been saved raises an exception
            // instead of updating the row.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the provider's stock Guid mapping, so Id and CompanyId share one storage format
            // and compare consistently in queries.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Never means EF does not generate CompanyId, so the caller must set it before saving.
            // afterSaveBehavior Save allows it to change in later updates, unlike Id.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("CompanyId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<CompanyId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The name suggests UTC, but the mapping stores the DateTime as given and does not
            // convert its Kind; callers must supply the UTC value themselves.
            var createdAtUtc = runtimeEntityType.AddProperty(
                "CreatedAtUtc",
                typeof(System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("CreatedAtUtc", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<CreatedAtUtc>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: new System.DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // A plain required int with no generation; a new run with no items saves the int
            // default rather than being rejected.
            var itemCount = runtimeEntityType.AddProperty(
                "ItemCount",
                typeof(int),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("ItemCount", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<ItemCount>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: 0);
            // The three comparers treat ints as values: equality is ==, the hash is the number
            // itself and the snapshot is the same number. For example, a tracked count of 3
            // changed to 4 compares unequal and is marked modified. The store type name is fixed
            // to INTEGER.
            itemCount.TypeMapping = (RelationalTypeMapping)IntTypeMapping.Default.Clone(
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

            // nullable false makes Notes a required column, so saving with Notes null fails; an
            // empty string is the way to store "no notes". With no maxLength, no length limit is
            // applied by the mapping.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("Notes", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<Notes>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: null);
            notes.TypeMapping = SqliteStringTypeMapping.Default;

            // Required string like Notes. It is also the third column of the composite index
            // below, so its values affect how index entries sort within one company and timestamp.
            var runType = runtimeEntityType.AddProperty(
                "RunType",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("RunType", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<RunType>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: null);
            runType.TypeMapping = SqliteStringTypeMapping.Default;

            // Precision 18 and scale 4 allow 18 significant digits, 4 of them after the point. For
            // example, 12345678901234.5678 uses 14 digits before the point and 4 after, which is
            // the full 18.
            var totalAmount = runtimeEntityType.AddProperty(
                "TotalAmount",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("TotalAmount", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<TotalAmount>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: 18,
                scale: 4,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: 0m);
            // The provider's default decimal mapping is used as is; precision and scale are set on
            // the property metadata rather than through a cloned mapping, as ItemCount does.
            totalAmount.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Required string; the caller must set it, because there is no generated or default
            // value.
            var triggeredByRole = runtimeEntityType.AddProperty(
                "TriggeredByRole",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetProperty("TriggeredByRole", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Accounting.CollectionsAutomationRun).GetField("<TriggeredByRole>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                providerPropertyType: null,
                valueConverter: null,
                valueComparer: null,
                keyValueComparer: null,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: null);
            triggeredByRole.TypeMapping = SqliteStringTypeMapping.Default;

            // The key has exactly one column, Id, so every lookup by primary key and every
            // change-tracking identity check for this entity uses Id alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Adding the key does not make it primary; this call marks it as the one EF uses for
            // identity and for the Throw-after-save rule on Id.
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique composite index in the order CompanyId, CreatedAtUtc, RunType. Queries
            // filtering on CompanyId alone, or on CompanyId plus a CreatedAtUtc range, can use its
            // leading columns. A filter on RunType alone cannot use its ordering. Duplicate
            // combinations are allowed.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, createdAtUtc, runType });

            // The returned object is the one CreateAnnotations expects, since that method only
            // adds to an existing entity type.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational mapping after Create; without these annotations the entity would
        /// have no table name in this runtime model.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations mean the entity is mapped only to a
            // table, not to a function, a raw query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default location.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is set explicitly in plural form and must match the existing database
            // table, because queries and saves use this exact name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "CollectionsAutomationRuns");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
