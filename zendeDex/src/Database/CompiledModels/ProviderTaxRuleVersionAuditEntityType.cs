/*
 * Describes the ProviderTaxRuleVersionAudit entity to Entity Framework Core's runtime model for a
 * SQLite store: its eight properties, a Guid primary key, a three-column index and the table it
 * maps to. Create registers the entity type and its properties with their type mappings and
 * returns it. CreateAnnotations then adds relational annotations to that same instance, so Create
 * has to run first. Each property is bound to its auto-property backing field through reflection,
 * so EF can read and write values without going through the property accessors.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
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
    internal class ProviderTaxRuleVersionAuditEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // A null baseEntityType, the default, makes this a root type with no parent in an
            // inheritance hierarchy.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Provider.ProviderTaxRuleVersionAudit",
                typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit),
                baseEntityType);

            // Id is the only property with value generation. If Id still equals its sentinel when
            // the entity is added, EF treats it as unset and supplies a value.
            // PropertySaveBehavior.Throw makes any change to Id after it is saved throw instead of
            // being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // No value generation is set here, so AppliedAtUtc is stored exactly as the caller
            // sets it. An entity left at the sentinel keeps DateTime's default value.
            var appliedAtUtc = runtimeEntityType.AddProperty(
                "AppliedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("AppliedAtUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<AppliedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            appliedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // ChangeSummary, JurisdictionCode, Source and VersionKey all use the default SQLite
            // string mapping and pass no sentinel.
            var changeSummary = runtimeEntityType.AddProperty(
                "ChangeSummary",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("ChangeSummary", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<ChangeSummary>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            changeSummary.TypeMapping = SqliteStringTypeMapping.Default;

            // Unlike Id, CompanyId has no value generation, and no foreign key is declared for it
            // in this type. Callers must supply it.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            var jurisdictionCode = runtimeEntityType.AddProperty(
                "JurisdictionCode",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("JurisdictionCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<JurisdictionCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            jurisdictionCode.TypeMapping = SqliteStringTypeMapping.Default;

            var source = runtimeEntityType.AddProperty(
                "Source",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("Source", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<Source>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            source.TypeMapping = SqliteStringTypeMapping.Default;

            var taxYear = runtimeEntityType.AddProperty(
                "TaxYear",
                typeof(int),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("TaxYear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<TaxYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: 0);
            // TaxYear clones the int mapping and sets value, key and provider comparers that
            // compare with == and use the value itself as both hash and snapshot. The column is
            // stored as SQLite INTEGER.
            taxYear.TypeMapping = (RelationalTypeMapping)IntTypeMapping.Default.Clone(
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

            var versionKey = runtimeEntityType.AddProperty(
                "VersionKey",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetProperty("VersionKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Provider.ProviderTaxRuleVersionAudit).GetField("<VersionKey>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            versionKey.TypeMapping = SqliteStringTypeMapping.Default;

            // The key contains Id alone. AddKey only declares it, and SetPrimaryKey is what makes
            // it the key EF uses for identity and change tracking.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is not unique because no uniqueness flag is passed, so several audit rows
            // can share the same company, year and jurisdiction. Column order matters: a lookup by
            // CompanyId alone, or by CompanyId and TaxYear, can use this index, but a lookup by
            // TaxYear alone cannot.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, taxYear, jurisdictionCode });

            // The returned instance is the one the caller later passes to CreateAnnotations.
            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query, view and view schema annotations mean the
            // entity maps to none of these, so only the table name below is used.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for this entity go to the ProviderTaxRuleVersionAudits table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProviderTaxRuleVersionAudits");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
