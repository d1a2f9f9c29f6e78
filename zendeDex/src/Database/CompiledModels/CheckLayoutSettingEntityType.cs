/*
 * Describes the CheckLayoutSetting entity to Entity Framework Core at runtime, instead of
 * discovering it by convention when the model is built. Create registers the entity on a
 * RuntimeModel, adds one property per persisted member with its SQLite type mapping, and then
 * declares the primary key and a unique index over those properties. CreateAnnotations takes the
 * entity that Create returned and attaches the relational annotations that bind it to its table.
 * The property names and backing-field names here must match the model class, because reflection
 * looks them up by exact name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Reflection;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class CheckLayoutSettingEntityType
    {
        /// <summary>
        /// Each property is added with both its PropertyInfo and its auto-property backing field,
        /// so EF Core can read and write the field directly without going through the property
        /// accessors. The key and index are built last because they take the property objects
        /// created above.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Printing.CheckLayoutSetting",
                typeof(global::zendeDex.Models.Printing.CheckLayoutSetting),
                baseEntityType);

            // ValueGenerated.OnAdd together with the sentinel means an Id still holding the
            // sentinel gets a generated value when the entity is added. PropertySaveBehavior.Throw
            // makes any change to Id after it has been saved throw instead of being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The SQLite Guid mapping decides how the Guid is stored in its column and converted
            // back on read.
            id.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // CompanyId has no value generation, so whatever the caller assigns is stored as is.
            // It is also the first column of the unique index declared below.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The JSON text is stored as a plain string column. Nothing in this mapping parses or
            // validates its contents.
            var fieldPositionsJson = runtimeEntityType.AddProperty(
                "FieldPositionsJson",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("FieldPositionsJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<FieldPositionsJson>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: null);
            fieldPositionsJson.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var horizontalOffset = runtimeEntityType.AddProperty(
                "HorizontalOffset",
                typeof(double),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("HorizontalOffset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<HorizontalOffset>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: 0.0);
            // The store type is given explicitly as REAL, the SQLite floating-point type, rather
            // than taken from a provider default.
            var horizontalOffset_TypeMappingSetup = new RelationalTypeMappingInfo(
                storeTypeName: "REAL");
            // The comparers use double.Equals, which treats NaN as equal to NaN, unlike the ==
            // operator. This lets change tracking see an unchanged NaN as unmodified. The snapshot
            // lambda returns the value itself, which is enough because double is a value type.
            horizontalOffset.TypeMapping = global::Microsoft.EntityFrameworkCore.Storage.DoubleTypeMapping.Default.Clone(
                mappingInfo: horizontalOffset_TypeMappingSetup,
                comparer: new ValueComparer<double>((v1, v2) => v1.Equals(v2), (v) => v.GetHashCode(), (v) => v),
                keyComparer: new ValueComparer<double>((v1, v2) => v1.Equals(v2), (v) => v.GetHashCode(), (v) => v),
                providerValueComparer: new ValueComparer<double>((v1, v2) => v1.Equals(v2), (v) => v.GetHashCode(), (v) => v));

            var printerName = runtimeEntityType.AddProperty(
                "PrinterName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("PrinterName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<PrinterName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: null);
            printerName.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var templateName = runtimeEntityType.AddProperty(
                "TemplateName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("TemplateName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<TemplateName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: null);
            templateName.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // The SQLite DateTime mapping stores the value as text. The sentinel above uses
            // DateTimeKind.Unspecified, so a value is only treated as unset when it equals
            // DateTime.MinValue.
            updatedAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var verticalOffset = runtimeEntityType.AddProperty(
                "VerticalOffset",
                typeof(double),
                propertyInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetProperty("VerticalOffset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Printing.CheckLayoutSetting).GetField("<VerticalOffset>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: 0.0);
            var verticalOffset_TypeMappingSetup = new RelationalTypeMappingInfo(
                storeTypeName: "REAL");
            // This repeats the HorizontalOffset setup, giving both offsets the same REAL storage
            // and comparison rules.
            verticalOffset.TypeMapping = global::Microsoft.EntityFrameworkCore.Storage.DoubleTypeMapping.Default.Clone(
                mappingInfo: verticalOffset_TypeMappingSetup,
                comparer: new ValueComparer<double>((v1, v2) => v1.Equals(v2), (v) => v.GetHashCode(), (v) => v),
                keyComparer: new ValueComparer<double>((v1, v2) => v1.Equals(v2), (v) => v.GetHashCode(), (v) => v),
                providerValueComparer: new ValueComparer<double>((v1, v2) => v1.Equals(v2), (v) => v.GetHashCode(), (v) => v));

            // The key contains only Id, so it is the single column EF Core uses to track identity
            // and to target updates and deletes.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is unique across the three columns, so two rows may share a CompanyId and
            // a TemplateName only if their PrinterName differs. For example, inserting a second
            // row with the same company, "Default" template and "Laser1" printer is rejected by
            // the database.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, templateName, printerName },
                unique: true);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query and view name mean the entity is not mapped to a
            // table-valued function, a raw query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database default, which is the only option
            // SQLite offers.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This table name is what EF Core uses in every generated SQL statement for this
            // entity, so it must match the table created in the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "CheckLayoutSettings");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
