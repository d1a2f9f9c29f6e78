/*
 * Registers the PayrollTaxRulesetVersion entity with an Entity Framework Core runtime model for
 * SQLite. Create adds the entity type and its seven properties, each with a SQLite type mapping.
 * It then sets a single-column primary key on Id and a unique four-column index, and returns the
 * entity type. The caller then passes that same object to CreateAnnotations, which maps it to its
 * table, so Create must run first. Each property is read and written through its auto-property
 * backing field, located by reflection.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using zendeDex.Models.Payroll;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static builders; it keeps no state between calls, so each call to Create adds a
    /// fresh entity type to the given model.
    /// </summary>
    internal class PayrollTaxRulesetVersionEntityType
    {
        /// <summary>
        /// A null baseEntityType adds the entity with no inheritance parent. The returned object is
        /// what CreateAnnotations expects.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string and the CLR type must match the model class, because Entity
            // Framework uses the type to build instances when reading rows.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PayrollTaxRulesetVersion",
                typeof(PayrollTaxRulesetVersion),
                baseEntityType);

            // PreferField makes Entity Framework set the backing field directly rather than the
            // property setter. OnAdd lets it supply an Id on insert when none is set. Throw makes
            // SaveChanges fail if the key is changed after the row is saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(PayrollTaxRulesetVersion).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollTaxRulesetVersion).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw);
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // ValueGenerated.Never means nothing fills this in on insert, so the application must
            // assign the capture time itself.
            var capturedAtUtc = runtimeEntityType.AddProperty(
                "CapturedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(PayrollTaxRulesetVersion).GetProperty("CapturedAtUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollTaxRulesetVersion).GetField("<CapturedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            capturedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // CompanyId is only a plain Guid column here, with no relationship declared. It is the
            // first column of the unique index below.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(PayrollTaxRulesetVersion).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollTaxRulesetVersion).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The property is a reference type but is marked non-nullable, so the column is
            // treated as required.
            var jurisdictionCode = runtimeEntityType.AddProperty(
                "JurisdictionCode",
                typeof(string),
                propertyInfo: typeof(PayrollTaxRulesetVersion).GetProperty("JurisdictionCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollTaxRulesetVersion).GetField("<JurisdictionCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            jurisdictionCode.TypeMapping = SqliteStringTypeMapping.Default;

            // The result is not kept in a variable because no key or index uses this property. The
            // type mapping is set directly on the returned property instead. nullable: true allows
            // rows with no source update time.
            runtimeEntityType.AddProperty(
                "SourceUpdatedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollTaxRulesetVersion).GetProperty("SourceUpdatedAtUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollTaxRulesetVersion).GetField("<SourceUpdatedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save).TypeMapping = SqliteDateTimeTypeMapping.Default;

            var taxYear = runtimeEntityType.AddProperty(
                "TaxYear",
                typeof(int),
                propertyInfo: typeof(PayrollTaxRulesetVersion).GetProperty("TaxYear", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollTaxRulesetVersion).GetField("<TaxYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: 0,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            // The three comparers treat int as a plain value. Equality is ==, the hash is the
            // value itself, and the snapshot is the same value. For example, a TaxYear of 2024
            // that is later set to 2024 again compares equal, so no update is sent. The column is
            // stored as INTEGER.
            taxYear.TypeMapping = IntTypeMapping.Default.Clone(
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

            // VersionKey is the last column of the unique index. It lets one company hold several
            // versions for the same jurisdiction and year.
            var versionKey = runtimeEntityType.AddProperty(
                "VersionKey",
                typeof(string),
                propertyInfo: typeof(PayrollTaxRulesetVersion).GetProperty("VersionKey", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollTaxRulesetVersion).GetField("<VersionKey>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            versionKey.TypeMapping = SqliteStringTypeMapping.Default;

            // The primary key uses Id alone. The business identity is enforced separately by the
            // unique index.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The database rejects a second row with the same CompanyId, JurisdictionCode, TaxYear
            // and VersionKey. Two rows that differ only in VersionKey are allowed. Column order
            // matters: lookups by CompanyId alone, or by CompanyId and JurisdictionCode, can use
            // this index as a prefix.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, jurisdictionCode, taxYear, versionKey },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Annotations go on the entity type that Create returned. Without them, the relational
        /// mapping has no table name for this entity.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query and view annotations mean the entity maps only
            // to a plain table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Every query and save for PayrollTaxRulesetVersion targets this table name, so it
            // must match the table in the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollTaxRulesetVersions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
