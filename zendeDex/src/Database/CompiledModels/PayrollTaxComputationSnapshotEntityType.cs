/*
 * Builds Entity Framework Core's read-only runtime metadata for the PayrollTaxComputationSnapshot
 * model class as stored in SQLite. Create registers the entity type on the given RuntimeModel. It
 * then adds each mapped property with its backing field, CLR type, sentinel and SQLite type
 * mapping, and declares the primary key and two indexes over those property objects.
 * CreateAnnotations adds the relational table mapping to an entity type such as the one Create
 * returns, so it runs after Create has produced that type. The two methods share no state beyond
 * the RuntimeEntityType passed between them.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;

#pragma warning disable 219, 612, 618

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state; both members are static and act only on the model objects passed to them.
    /// </summary>
    internal class PayrollTaxComputationSnapshotEntityType
    {
        /// <summary>
        /// Returns the new entity type with all properties, the key and the indexes attached.
        /// baseEntityType is forwarded unchanged, so passing null registers it as a root type with
        /// no inheritance parent.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The string name matches the CLR type's full name, which is how EF identifies this
            // entity type within the model.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PayrollTaxComputationSnapshot",
                typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot),
                baseEntityType);

            // Lookups here are by name, so the property and auto-property backing field names on
            // the model class must stay in step with these strings. ValueGenerated.OnAdd lets EF
            // supply an Id when an entity is added with Id still at its sentinel, Guid's default.
            // PropertySaveBehavior.Throw makes saving fail if Id is changed on an entity that was
            // already saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The SQLite provider's Guid mapping stores values as TEXT; every Guid property in
            // this entity type uses the same mapping.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // PreferField makes EF read and write the backing field directly, bypassing any logic
            // in the property's getter or setter; each property below that passes it behaves the
            // same way. The sentinel is DateTime's default value.
            var capturedAtUtc = runtimeEntityType.AddProperty(
                "CapturedAtUtc",
                typeof(DateTime),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("CapturedAtUtc", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<CapturedAtUtc>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // The SQLite DateTime mapping writes a text value that carries no DateTimeKind, so a
            // value read back has Kind Unspecified whatever Kind it was saved with.
            capturedAtUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // CompanyId is kept in a local because it is the leading column of both indexes
            // declared at the end of Create.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("CompanyId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<CompanyId>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("EmployeeId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<EmployeeId>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = SqliteGuidTypeMapping.Default;

            // String properties here pass no sentinel. Their mapping is set inline on the returned
            // property because nothing below refers to them again.
            runtimeEntityType.AddProperty(
                "FederalRulesetVersion",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("FederalRulesetVersion", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<FederalRulesetVersion>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField).TypeMapping = SqliteStringTypeMapping.Default;

            // Precision 18 and scale 4 describe up to 18 digits with 4 after the point, e.g.
            // 12345678901234.5678. Every money amount in this entity uses the same shape, and the
            // sentinel 0m equals decimal's default.
            var federalWithholding = runtimeEntityType.AddProperty(
                "FederalWithholding",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("FederalWithholding", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<FederalWithholding>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // The SQLite decimal mapping stores values as TEXT because SQLite has no native
            // decimal type; precision and scale are recorded in the metadata rather than enforced
            // by SQLite.
            federalWithholding.TypeMapping = SqliteDecimalTypeMapping.Default;

            runtimeEntityType.AddProperty(
                "FilingStatus",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("FilingStatus", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<FilingStatus>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField).TypeMapping = SqliteStringTypeMapping.Default;

            // GrossPay, like the other decimal amounts, is an independent column. Nothing in this
            // metadata ties it arithmetically to NetPay or the tax amounts, so any such relation
            // is kept by whatever code fills the entity.
            var grossPay = runtimeEntityType.AddProperty(
                "GrossPay",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("GrossPay", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<GrossPay>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            grossPay.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Same decimal shape and TEXT storage as the other amounts; a value with more than
            // four decimal places is not rounded by anything in this mapping.
            var medicareTax = runtimeEntityType.AddProperty(
                "MedicareTax",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("MedicareTax", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<MedicareTax>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            medicareTax.TypeMapping = SqliteDecimalTypeMapping.Default;

            // NetPay is stored like every other amount, so its consistency with GrossPay and the
            // taxes rests on the code that sets it.
            var netPay = runtimeEntityType.AddProperty(
                "NetPay",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("NetPay", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<NetPay>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            netPay.TypeMapping = SqliteDecimalTypeMapping.Default;

            // PaycheckId is the last column of the unique index, so within one company and batch
            // it is what tells snapshots apart.
            var paycheckId = runtimeEntityType.AddProperty(
                "PaycheckId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("PaycheckId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<PaycheckId>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            paycheckId.TypeMapping = SqliteGuidTypeMapping.Default;

            // PayrollBatchId sits between CompanyId and PaycheckId in the unique index declared
            // below.
            var payrollBatchId = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(Guid),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("PayrollBatchId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<PayrollBatchId>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            payrollBatchId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Another 18,4 amount; its sentinel 0m means an unset value and a genuine zero look
            // the same to EF's sentinel check.
            var socialSecurityTax = runtimeEntityType.AddProperty(
                "SocialSecurityTax",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("SocialSecurityTax", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<SocialSecurityTax>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            socialSecurityTax.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Stored as text like FederalRulesetVersion. No maximum length is passed for either,
            // so this metadata places no limit on their size.
            runtimeEntityType.AddProperty(
                "StateRulesetVersion",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("StateRulesetVersion", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<StateRulesetVersion>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField).TypeMapping = SqliteStringTypeMapping.Default;

            // StateWithholding uses the same decimal shape as FederalWithholding, so both can be
            // compared at the same scale.
            var stateWithholding = runtimeEntityType.AddProperty(
                "StateWithholding",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("StateWithholding", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<StateWithholding>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            stateWithholding.TypeMapping = SqliteDecimalTypeMapping.Default;

            // TaxYear is the only int property; its sentinel 0 is int's default.
            var taxYear = runtimeEntityType.AddProperty(
                "TaxYear",
                typeof(int),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("TaxYear", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<TaxYear>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);
            // Clone keeps the base int mapping but supplies three comparers: one for change
            // tracking, one for key comparisons and one for provider-side values. Each compares
            // with ==, hashes an int to itself and snapshots by returning the value, which
            // suffices because int is an immutable value type. The store type name INTEGER is
            // SQLite's integer storage class.
            taxYear.TypeMapping = IntTypeMapping.Default.Clone(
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

            // TaxableWages follows the same 18,4 decimal shape as GrossPay.
            var taxableWages = runtimeEntityType.AddProperty(
                "TaxableWages",
                typeof(decimal),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("TaxableWages", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<TaxableWages>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            taxableWages.TypeMapping = SqliteDecimalTypeMapping.Default;

            // TraceJson is mapped as a plain string rather than as a JSON-mapped type. EF
            // therefore neither parses nor validates its contents, and queries see it only as
            // text.
            runtimeEntityType.AddProperty(
                "TraceJson",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("TraceJson", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<TraceJson>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField).TypeMapping = SqliteStringTypeMapping.Default;

            // ValidationStatus is free text, so no set of allowed status values is enforced by
            // this mapping.
            runtimeEntityType.AddProperty(
                "ValidationStatus",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetProperty("ValidationStatus", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!,
                fieldInfo: typeof(zendeDex.Models.Payroll.PayrollTaxComputationSnapshot).GetField("<ValidationStatus>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.PreferField).TypeMapping = SqliteStringTypeMapping.Default;

            // A single-column key on Id. SetPrimaryKey comes after AddKey because it designates a
            // key already present on the entity type.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index ordered CompanyId then CapturedAtUtc. A query filtering on
            // CompanyId alone, or on CompanyId with a CapturedAtUtc range, can use it. A query on
            // CapturedAtUtc alone cannot seek on it, because that is not the leading column.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, capturedAtUtc },
                unique: false);

            // Unique index: at most one row may hold a given (CompanyId, PayrollBatchId,
            // PaycheckId) triple. Saving a second snapshot with the same company, batch and
            // paycheck makes the SQLite insert fail with a constraint error, which EF raises as a
            // DbUpdateException. The same paycheck under a different batch is allowed.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, payrollBatchId, paycheckId },
                unique: true);

            // The caller receives the entity type with properties, key and indexes but without
            // table annotations, which CreateAnnotations adds.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational annotations that map the entity type to a table; it takes the entity
        /// type produced by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function name, together with the null SQL query and view names below, maps
            // the entity only to its table and not to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // With a null schema, the table is referenced by its name alone in SQL.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name used in SQL for this entity. It must match the table that exists in
            // the database, or queries against it fail.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollTaxComputationSnapshots");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // The null view schema matches the null view name above, since no view is mapped.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
