/*
 * Builds Entity Framework Core runtime metadata for the EmployeeI9Record entity, which is stored
 * in a SQLite table named EmployeeI9Records, and adds table annotations for the Employee entity.
 * Create registers the entity type on a RuntimeModel and declares its eight scalar properties with
 * SQLite type mappings. It then sets Id as the primary key and adds a unique index on EmployeeId.
 * CreateAnnotations takes the RuntimeEntityType that Create returns, so Create has to run first
 * for each entity type. The Employee annotations sit in a partial class whose other members are
 * declared elsewhere.
 */
using System;
using System.Reflection;
using zendeDex.Models.Provider;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal partial class EmployeeEntityType
    {
        /// <summary>
        /// Maps the Employee entity to the Employees table; the null function, SQL query and view
        /// annotations mean it is read from that table rather than from a view, a table-valued
        /// function or a raw query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Employees");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }

    /// <summary>
    /// Describes how EmployeeI9Record objects map to columns, so EF Core can use this metadata
    /// instead of building the mapping from the class at runtime.
    /// </summary>
    internal class EmployeeI9RecordEntityType
    {
        /// <summary>
        /// A null baseEntityType registers the entity with no base type; the returned
        /// RuntimeEntityType is the object later passed to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Provider.EmployeeI9Record",
                typeof(EmployeeI9Record),
                baseEntityType);

            // Id gets a value when the entity is added while Id still equals its sentinel (the
            // Guid default), and afterSaveBehavior Throw makes any change to Id after saving an
            // error; FieldDuringConstruction means EF writes the backing field when materializing
            // rows and goes through the property otherwise.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The JSON is kept as an ordinary string column, and EF does no parsing or validation
            // of its contents.
            var documentListJson = runtimeEntityType.AddProperty(
                "DocumentListJson",
                typeof(string),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("DocumentListJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<DocumentListJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);
            documentListJson.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // EmployeeId has no value generation, so the caller must set it; together with the
            // unique index below it allows at most one I9 record per employee id.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            var isComplete = runtimeEntityType.AddProperty(
                "IsComplete",
                typeof(bool),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("IsComplete", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<IsComplete>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                sentinel: false);
            // The bool mapping is cloned so the model, key and provider comparers all compare by
            // value and snapshot by copying (v => v), with the column declared as INTEGER, so
            // false and true are stored as integers.
            isComplete.TypeMapping = BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                keyComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                providerValueComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // Both section completion dates are nullable DateTime values, so a missing date is
            // stored as NULL instead of a default date.
            var section1CompletedOn = runtimeEntityType.AddProperty(
                "Section1CompletedOn",
                typeof(DateTime?),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("Section1CompletedOn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<Section1CompletedOn>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: true);
            section1CompletedOn.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var section2CompletedOn = runtimeEntityType.AddProperty(
                "Section2CompletedOn",
                typeof(DateTime?),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("Section2CompletedOn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<Section2CompletedOn>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: true);
            section2CompletedOn.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // StoragePath is optional and uses the same plain string mapping as DocumentListJson.
            var storagePath = runtimeEntityType.AddProperty(
                "StoragePath",
                typeof(string),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("StoragePath", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<StoragePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                nullable: true);
            storagePath.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // UpdatedAtUtc is non-nullable, and its sentinel is default(DateTime) with Unspecified
            // kind; nothing in this mapping enforces that stored values are in UTC.
            var updatedAtUtc = runtimeEntityType.AddProperty(
                "UpdatedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(EmployeeI9Record).GetProperty("UpdatedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EmployeeI9Record).GetField("<UpdatedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            updatedAtUtc.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // The key consists of Id alone, and SetPrimaryKey makes it the table's primary key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // The index has no explicit name and unique is true, so saving a second record with an
            // EmployeeId that already exists fails at the database.
            runtimeEntityType.AddIndex(
                new[] { employeeId },
                name: null,
                unique: true);

            // The finished entity type is returned so its annotations can be added to the same
            // object afterwards.
            return runtimeEntityType;
        }

        /// <summary>
        /// Maps EmployeeI9Record to the EmployeeI9Records table; as with Employee, the null entries
        /// mean no view, function or SQL query mapping is used.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EmployeeI9Records");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
