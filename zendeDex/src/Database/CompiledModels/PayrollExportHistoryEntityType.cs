#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Stateless holder for the two static builders; it keeps no fields, so every call works only
    /// on the model or entity type passed in.
    /// </summary>
    internal class PayrollExportHistoryEntityType
    {
        /// <summary>
        /// Passing a non-null baseEntityType places this entity under that type in an inheritance
        /// hierarchy; with the default null it is a root type. Properties are added in a fixed
        /// order and the key is built last, because AddKey needs the Id property object created
        /// above.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // Registers the entity under the model-facing name that matches the CLR type's full
            // name.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Accounting.PayrollExportHistory",
                typeof(zendeDex.Models.Accounting.PayrollExportHistory),
                baseEntityType);

            // Each property is given both the CLR property and the auto-property backing field
            // "<Name>k__BackingField". With PreferField, EF reads and writes that field directly
            // and skips any setter logic. For Id, an empty Guid counts as "not set", so adding an
            // entity whose Id is Guid.Empty lets EF supply a value. Throw after save means
            // changing the key of a saved entity raises an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);
            // Uses the SQLite provider's standard Guid mapping, so keys round-trip through the
            // provider's usual Guid format.
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // ValueGenerated.Never means EF never fills CompanyId. An entity left at Guid.Empty is
            // saved with that value as it is. Both save behaviours are Save, so later updates are
            // written.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(System.Guid),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("CompanyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<CompanyId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // Same Guid mapping as Id, so both columns use one stored representation.
            companyId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // EntryCount is a plain int with 0 as its sentinel. No value is generated, so 0 is a
            // real stored value rather than a request for a default.
            var entryCount = runtimeEntityType.AddProperty(
                "EntryCount",
                typeof(int),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("EntryCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<EntryCount>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: 0,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // Starts from the general int mapping rather than a SQLite-specific one, and sets the
            // store type name to "INTEGER". The three comparers are for change tracking, key
            // comparison and provider values. They are identical because no value converter sits
            // between the CLR int and the column. Each comparer compares with ==, uses the value
            // itself as its hash, and snapshots by returning the value; for example, 5 hashes to 5
            // and snapshots as 5.
            entryCount.TypeMapping = Microsoft.EntityFrameworkCore.Storage.IntTypeMapping.Default.Clone(
                comparer: new Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                keyComparer: new Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                providerValueComparer: new Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                mappingInfo: new Microsoft.EntityFrameworkCore.Storage.RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // The string properties use null as their sentinel, and EF never generates them, so
            // whatever string the entity holds is saved.
            var exportFormat = runtimeEntityType.AddProperty(
                "ExportFormat",
                typeof(string),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("ExportFormat", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<ExportFormat>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: null,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The SQLite string mapping is shared by ExportFormat, ExportedBy and FilePath.
            exportFormat.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The sentinel is default(DateTime), year 1 with Unspecified kind. Because generation
            // is Never, an unset ExportedAt is written as that minimum date rather than being
            // filled in.
            var exportedAt = runtimeEntityType.AddProperty(
                "ExportedAt",
                typeof(System.DateTime),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("ExportedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<ExportedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The SQLite DateTime mapping handles conversion to and from the store. The Kind on
            // the CLR value is not part of this configuration.
            exportedAt.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var exportedBy = runtimeEntityType.AddProperty(
                "ExportedBy",
                typeof(string),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("ExportedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<ExportedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: null,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            exportedBy.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // FilePath is configured exactly like the other strings. Nothing here checks that the
            // path exists or is well formed.
            var filePath = runtimeEntityType.AddProperty(
                "FilePath",
                typeof(string),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("FilePath", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<FilePath>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: null,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            filePath.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // PayrollBatchId is another caller-supplied Guid. No relationship or foreign key is
            // declared for it in this entity's metadata, so it is stored as a plain column.
            var payrollBatchId = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(System.Guid),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetProperty("PayrollBatchId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                typeof(zendeDex.Models.Accounting.PayrollExportHistory).GetField("<PayrollBatchId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            payrollBatchId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Single-column key on Id. Entities with the same Id are treated as the same row when
            // EF tracks them.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marking this key as primary is what makes the earlier Throw after-save rule on Id
            // apply to an identity that must not change.
            runtimeEntityType.SetPrimaryKey(key);

            // The caller needs this instance to run CreateAnnotations and any further setup on the
            // same entity type.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational mapping details after the entity type exists. The null values state that
        /// no function, schema, SQL query, view or view schema applies.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The only non-null annotation: rows are read from and written to the table named
            // PayrollExportHistory.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollExportHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
