/*
 * Describes the AccountingPeriodLock entity to Entity Framework Core as a read-only runtime model,
 * so no model building runs at startup. Create registers the entity type on the shared
 * RuntimeModel and adds each property with its SQLite type mapping. It then adds the Guid primary
 * key and a composite index. CreateAnnotations must then be given the type that Create returned,
 * to map it to the AccountingPeriodLocks table.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class AccountingPeriodLockEntityType
    {
        /// <summary>
        /// Returns the registered entity type so that the caller can pass it to CreateAnnotations;
        /// baseEntityType stays null unless the caller supplies a parent in an inheritance
        /// hierarchy.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Accounting.AccountingPeriodLock",
                typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock),
                baseEntityType);

            // DeclaredOnly means the property must be declared on AccountingPeriodLock itself. The
            // backing-field lookup only finds a field if Id stays an auto-property; a renamed or
            // hand-written property leaves fieldInfo null.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // CompanyId has no value generation, so an unset Guid is stored as is rather than
            // replaced.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The sentinel is default(DateTime); SqliteDateTimeTypeMapping stores the value as
            // text.
            var endDate = runtimeEntityType.AddProperty(
                "EndDate",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("EndDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<EndDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            endDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var isLocked = runtimeEntityType.AddProperty(
                "IsLocked",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("IsLocked", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<IsLocked>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: false);
            // SQLite has no boolean column type, so the value is stored in an INTEGER column. The
            // three comparers compare by plain equality and snapshot the value unchanged, which is
            // enough for an immutable value type.
            isLocked.TypeMapping = BoolTypeMapping.Default.Clone(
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

            // Mapped like the other dates; the stored DateTimeKind is not fixed by this mapping,
            // so Utc in the name is not enforced here.
            var lockedAtUtc = runtimeEntityType.AddProperty(
                "LockedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("LockedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<LockedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            lockedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // LockedBy and Reason set no sentinel, so no value of theirs counts as unset for value
            // generation.
            var lockedBy = runtimeEntityType.AddProperty(
                "LockedBy",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("LockedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<LockedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            lockedBy.TypeMapping = SqliteStringTypeMapping.Default;

            var reason = runtimeEntityType.AddProperty(
                "Reason",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("Reason", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<Reason>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            reason.TypeMapping = SqliteStringTypeMapping.Default;

            var startDate = runtimeEntityType.AddProperty(
                "StartDate",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetProperty("StartDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Accounting.AccountingPeriodLock).GetField("<StartDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            startDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The key has the single column Id; SetPrimaryKey must follow AddKey because it takes
            // the key object that AddKey returns.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is not unique, so overlapping locks for one company are allowed. CompanyId
            // leads, so filters on CompanyId alone or on CompanyId plus StartDate can use it.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, startDate, endDate });

            return runtimeEntityType;
        }

        /// <summary>
        /// Needs the type that Create returned for the same model before the model is used.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null values state that the entity maps to no function, schema, raw SQL query or
            // view, which leaves the table as the only mapping.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows live in the AccountingPeriodLocks table with no schema prefix, since SQLite has
            // no schemas.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AccountingPeriodLocks");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
