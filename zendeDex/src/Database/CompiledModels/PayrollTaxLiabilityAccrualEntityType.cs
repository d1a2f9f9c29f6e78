/*
 * Registers the PayrollTaxLiabilityAccrual entity with an Entity Framework Core runtime model for
 * the SQLite provider. Create adds the type, its fifteen properties with their backing fields and
 * SQLite type mappings, the primary key and two indexes, and returns the entity type.
 * CreateAnnotations takes that same object and attaches the relational table mapping. Create must
 * run first because CreateAnnotations works on the RuntimeEntityType that Create returns.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls, so all metadata lives on the
    /// RuntimeModel passed in.
    /// </summary>
    internal class PayrollTaxLiabilityAccrualEntityType
    {
        /// <summary>
        /// A null baseEntityType, which is the default, registers the accrual as a root type with
        /// no inheritance parent. Each AddProperty call returns the property object, and some of
        /// those locals are reused later to build the key and indexes. A property must therefore be
        /// added before any key or index that names it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string and the CLR type must describe the same class, because the string is
            // the name under which the model identifies this entity type.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual",
                typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual),
                baseEntityType);

            // With afterSaveBehavior Throw, SaveChanges fails if Id is changed on an entity that
            // was already saved, so the primary key stays fixed. Under ValueGenerated.OnAdd, an Id
            // still equal to its sentinel counts as unset and gets a value when the entity is
            // added, while an Id set by the caller is kept. The DeclaredOnly lookups return null
            // for members that are inherited rather than declared on this class.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                typeMapping: SqliteGuidTypeMapping.Default);

            // Like every property here, CompanyId is bound both to its public property and to its
            // auto-property backing field, which EF can use to load values without running the
            // setter. CompanyId is reused below as the leading column of the composite index.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                typeMapping: SqliteGuidTypeMapping.Default);

            // Money amounts are decimals with precision 18 and scale 4, which allows up to 14
            // digits before the point and 4 after, for example 12345678901234.5678. The same
            // facets repeat on every tax amount below.
            var federalWithholding = runtimeEntityType.AddProperty(
                "FederalWithholding",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("FederalWithholding", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<FederalWithholding>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: (decimal)0.0,
                precision: 18,
                scale: 4,
                typeMapping: SqliteDecimalTypeMapping.Default);

            // FinalizedUtc is a non-nullable DateTime, so every row carries a value. It uses the
            // stock SQLite DateTime mapping, and nothing in this metadata records or enforces the
            // DateTimeKind.
            var finalizedUtc = runtimeEntityType.AddProperty(
                "FinalizedUtc",
                typeof(DateTime),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("FinalizedUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<FinalizedUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                typeMapping: SqliteDateTimeTypeMapping.Default);

            // Form941MedicareTax and Form941SocialSecurityTax use the same decimal mapping and
            // 18,4 facets as FederalWithholding.
            var form941MedicareTax = runtimeEntityType.AddProperty(
                "Form941MedicareTax",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("Form941MedicareTax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<Form941MedicareTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: (decimal)0.0,
                precision: 18,
                scale: 4,
                typeMapping: SqliteDecimalTypeMapping.Default);

            var form941SocialSecurityTax = runtimeEntityType.AddProperty(
                "Form941SocialSecurityTax",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("Form941SocialSecurityTax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<Form941SocialSecurityTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: (decimal)0.0,
                precision: 18,
                scale: 4,
                typeMapping: SqliteDecimalTypeMapping.Default);

            // GlTransactionId is a Guid? marked nullable, so the column accepts NULL and needs no
            // sentinel. A row can exist without any GlTransactionId value.
            var glTransactionId = runtimeEntityType.AddProperty(
                "GlTransactionId",
                typeof(Guid?),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("GlTransactionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<GlTransactionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                nullable: true,
                typeMapping: SqliteGuidTypeMapping.Default);

            // LiabilityMonth is added without a typeMapping argument. Its mapping is built and
            // attached just below, once the property object exists.
            var liabilityMonth = runtimeEntityType.AddProperty(
                "LiabilityMonth",
                typeof(int),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("LiabilityMonth", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<LiabilityMonth>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);
            // This clones the default int mapping with explicit comparers for change tracking, key
            // comparison and provider values. Each comparer compares with ==, uses the value
            // itself as its hash code and returns the value unchanged as its snapshot. That is
            // enough because int is an immutable value type. The store type name is set to
            // INTEGER.
            var liabilityMonthTypeMapping = IntTypeMapping.Default.Clone(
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
            // This assignment is what attaches the cloned mapping to the property. The same
            // clone-then-assign sequence repeats for TaxQuarter and TaxYear.
            liabilityMonth.TypeMapping = liabilityMonthTypeMapping;

            // PayDate, like FinalizedUtc, is a required DateTime with the stock SQLite DateTime
            // mapping.
            var payDate = runtimeEntityType.AddProperty(
                "PayDate",
                typeof(DateTime),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("PayDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<PayDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                typeMapping: SqliteDateTimeTypeMapping.Default);

            // PayrollBatchId is a required Guid, and its local is reused for the unique index
            // below.
            var payrollBatchId = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("PayrollBatchId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<PayrollBatchId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"),
                typeMapping: SqliteGuidTypeMapping.Default);

            // PeriodEnd and PeriodStart are both optional DateTime? values with no sentinel, so a
            // row may hold either bound, both or neither. Nothing in this metadata checks that the
            // start precedes the end.
            var periodEnd = runtimeEntityType.AddProperty(
                "PeriodEnd",
                typeof(DateTime?),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("PeriodEnd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<PeriodEnd>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                nullable: true,
                typeMapping: SqliteDateTimeTypeMapping.Default);

            var periodStart = runtimeEntityType.AddProperty(
                "PeriodStart",
                typeof(DateTime?),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("PeriodStart", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<PeriodStart>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                nullable: true,
                typeMapping: SqliteDateTimeTypeMapping.Default);

            // StateWithholding is stored with the same 18,4 decimal facets as the other amounts.
            var stateWithholding = runtimeEntityType.AddProperty(
                "StateWithholding",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("StateWithholding", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<StateWithholding>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: (decimal)0.0,
                precision: 18,
                scale: 4,
                typeMapping: SqliteDecimalTypeMapping.Default);

            // Nothing in this metadata limits TaxQuarter to a range, so the column accepts any
            // int, including 0 or 5.
            var taxQuarter = runtimeEntityType.AddProperty(
                "TaxQuarter",
                typeof(int),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("TaxQuarter", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<TaxQuarter>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);
            var taxQuarterTypeMapping = IntTypeMapping.Default.Clone(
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
            taxQuarter.TypeMapping = taxQuarterTypeMapping;

            // TaxYear is likewise an unrestricted int and is the middle column of the composite
            // index.
            var taxYear = runtimeEntityType.AddProperty(
                "TaxYear",
                typeof(int),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetProperty("TaxYear", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxLiabilityAccrual).GetField("<TaxYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);
            var taxYearTypeMapping = IntTypeMapping.Default.Clone(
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
            taxYear.TypeMapping = taxYearTypeMapping;

            // The primary key is Id alone. AddKey creates the key object, and SetPrimaryKey then
            // promotes it, so both calls are needed.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This unique index allows at most one accrual row per PayrollBatchId. For example,
            // saving a second accrual with the same batch id fails with a constraint error from
            // the database.
            var index = runtimeEntityType.AddIndex(
                new[] { payrollBatchId },
                unique: true);

            // This non-unique index lists its columns in the order CompanyId, TaxYear, TaxQuarter,
            // so it serves filters on CompanyId alone, CompanyId with TaxYear, or all three. A
            // filter on TaxYear alone cannot use its leading column. Many rows may share the same
            // company, year and quarter.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, taxYear, taxQuarter });

            // The returned entity type is the object that CreateAnnotations expects.
            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational annotations that tell EF where this entity is stored.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query, view and view schema mean the entity maps only to
            // a table, and with no schema the table name is used unqualified.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and inserts target the table named here. Renaming it without changing the
            // database would point them at a table that does not exist.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollTaxLiabilityAccruals");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
