/*
 * Describes the AccountingEntry entity to EF Core at runtime. Create registers the type on the
 * supplied RuntimeModel, adds its eight scalar properties with their auto-property backing fields
 * and SQLite type mappings, and makes Id the primary key. CreateAnnotations must then be given the
 * entity type that Create returned, and it maps that type to the AccountingEntries table. Field
 * and property lookups go by the name strings shown, so renaming a member of AccountingEntry means
 * changing these strings too.
 */
using System;
using System.Reflection;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state; both static methods work only on the model and entity type passed to them.
    /// </summary>
    internal class AccountingEntryEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Snapshot tracking means EF copies the original values when an entity is attached and
            // compares them at save time, so AccountingEntry needs no change notifications.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.AccountingEntry",
                typeof(AccountingEntry),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.Snapshot);

            // EF supplies a new Guid when an entity is added while Id still equals the sentinel.
            // PropertySaveBehavior.Throw makes any change to Id after it has been saved raise an
            // exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(AccountingEntry).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Precision 18 with scale 4 allows 14 digits before the decimal point and 4 after it,
            // for example 12345678901234.5678.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal),
                propertyInfo: typeof(AccountingEntry).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<Amount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // The SQLite provider has no native decimal column type, so this mapping stores
            // amounts as text.
            amount.TypeMapping = SqliteDecimalTypeMapping.Default;

            // CompanyId is not value-generated, so callers must assign it before saving; nothing
            // in this type ties it to a company entity.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(AccountingEntry).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(AccountingEntry).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // No nullable argument is passed, so Description, like EntryType below, maps to a
            // required, non-nullable column.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(AccountingEntry).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            description.TypeMapping = SqliteStringTypeMapping.Default;

            var entryDate = runtimeEntityType.AddProperty(
                "EntryDate",
                typeof(DateTime),
                propertyInfo: typeof(AccountingEntry).GetProperty("EntryDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<EntryDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            entryDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var entryType = runtimeEntityType.AddProperty(
                "EntryType",
                typeof(string),
                propertyInfo: typeof(AccountingEntry).GetProperty("EntryType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<EntryType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            entryType.TypeMapping = SqliteStringTypeMapping.Default;

            // ReferenceNumber is the only property declared nullable, so it is the one optional
            // column.
            var referenceNumber = runtimeEntityType.AddProperty(
                "ReferenceNumber",
                typeof(string),
                propertyInfo: typeof(AccountingEntry).GetProperty("ReferenceNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AccountingEntry).GetField("<ReferenceNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            referenceNumber.TypeMapping = SqliteStringTypeMapping.Default;

            // The primary key is Id alone, built from the property object returned above.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Runs as a second pass after Create. The null entries state that the entity maps to no
        /// function, schema, SQL query or view, so the table is its only mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AccountingEntries");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
