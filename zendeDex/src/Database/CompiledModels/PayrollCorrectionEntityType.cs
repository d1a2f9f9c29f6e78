/*
 * Describes the PayrollCorrection entity to Entity Framework Core's runtime model, with SQLite
 * type mappings for each column. Create registers the entity type, its properties, the
 * CorrectionId primary key and an index on EmployeeId, then returns the entity type.
 * CreateForeignKey1 links EmployeeId to another entity's Id key, and CreateAnnotations names the
 * table. Create has to run first: the other two methods work on the entity type it returns, and
 * the foreign key finds EmployeeId by name.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable enable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static methods. Each one takes the model objects it works on as arguments and
    /// keeps no state between calls.
    /// </summary>
    internal class PayrollCorrectionEntityType
    {
        /// <summary>
        /// Adds the entity under the full name of its CLR type and returns it for the later calls.
        /// baseEntityType is passed through unchanged, so null leaves the entity without a base
        /// type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PayrollCorrection",
                typeof(global::zendeDex.Models.Payroll.PayrollCorrection),
                baseEntityType);

            // The key gets a value when a new correction is added, and PropertySaveBehavior.Throw
            // makes EF raise an exception if the key of an already saved entity is changed. Each
            // AddProperty call looks up both the property and its auto-property backing field,
            // named <Name>k__BackingField, so EF can read and write the value through the field.
            var correctionId = runtimeEntityType.AddProperty(
                "CorrectionId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("CorrectionId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<CorrectionId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The type mapping tells the SQLite provider how to write the Guid and read it back.
            // Every property below gets its mapping the same way, right after it is added.
            correctionId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;
            // The money and hour deltas are decimals with precision 18 and scale 4: up to 14
            // digits before the point and 4 after, as in 12345678901234.5678. Sentinel 0m is the
            // value EF treats as "not set" for the property.
            var bonusDelta = runtimeEntityType.AddProperty(
                "BonusDelta",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("BonusDelta", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<BonusDelta>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // SQLite has no decimal column type, and this mapping stores the value as TEXT. The
            // precision and scale above are therefore model metadata; SQLite does not check them.
            bonusDelta.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            var commissionDelta = runtimeEntityType.AddProperty(
                "CommissionDelta",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("CommissionDelta", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<CommissionDelta>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            commissionDelta.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // The enum is held in the database as a string. providerPropertyType string sets the
            // provider-side CLR type, and the mapping on the next line converts between the two.
            var correctionType = runtimeEntityType.AddProperty(
                "CorrectionType",
                typeof(global::zendeDex.Models.Payroll.PayrollCorrectionType),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("CorrectionType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<CorrectionType>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // Writes store the enum member's name from ToString, and reads parse that name back
            // with ConvertToEnum, so a stored "Adjustment" reads back as the member of that name.
            // Renaming a member stops old rows from reading back. The comparers box both values
            // and call object.Equals, and the snapshot returns v itself, which is enough for a
            // value type. The JSON reader/writer wraps the same converter, so JSON also holds the
            // name.
            correctionType.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(comparer: new ValueComparer<global::zendeDex.Models.Payroll.PayrollCorrectionType>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v), keyComparer: new ValueComparer<global::zendeDex.Models.Payroll.PayrollCorrectionType>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v), converter: new ValueConverter<global::zendeDex.Models.Payroll.PayrollCorrectionType, string>(v => v.ToString(), v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Payroll.PayrollCorrectionType, string, global::zendeDex.Models.Payroll.PayrollCorrectionType>.ConvertToEnum(v)), providerValueComparer: new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v), jsonValueReaderWriter: new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.Payroll.PayrollCorrectionType, string>(global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance, new ValueConverter<global::zendeDex.Models.Payroll.PayrollCorrectionType, string>(v => v.ToString(), v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Payroll.PayrollCorrectionType, string, global::zendeDex.Models.Payroll.PayrollCorrectionType>.ConvertToEnum(v))));
            // The sentinel is given as the stored string and run back through the converter. The
            // enum member named Adjustment therefore counts as "not set" for this property.
            correctionType.SetSentinelFromProviderValue("Adjustment");
            // CreatedAt is never generated here; callers set it. Its sentinel is
            // default(DateTime), with DateTimeKind.Unspecified.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<CreatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // This mapping stores the DateTime in a SQLite TEXT column.
            createdAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;
            // CreatedBy and Description are plain strings, with no converter, sentinel, length or
            // value generation set.
            var createdBy = runtimeEntityType.AddProperty(
                "CreatedBy",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<CreatedBy>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never);
            createdBy.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            // Description has the same shape as CreatedBy and uses the default SQLite string
            // mapping.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("Description", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<Description>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never);
            description.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            // EmployeeId is the dependent side of the foreign key built in CreateForeignKey1,
            // which finds this property by its name. Renaming it here means changing that lookup
            // as well.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<EmployeeId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;
            // Each tax adjustment uses the same 18,4 decimal shape and 0m sentinel as the other
            // money deltas.
            var federalIncomeTaxAdjustment = runtimeEntityType.AddProperty(
                "FederalIncomeTaxAdjustment",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("FederalIncomeTaxAdjustment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<FederalIncomeTaxAdjustment>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            federalIncomeTaxAdjustment.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // Same decimal shape as FederalIncomeTaxAdjustment.
            var ficaAdjustment = runtimeEntityType.AddProperty(
                "FicaAdjustment",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("FicaAdjustment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<FicaAdjustment>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            ficaAdjustment.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // Same decimal shape as FederalIncomeTaxAdjustment.
            var medicareAdjustment = runtimeEntityType.AddProperty(
                "MedicareAdjustment",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("MedicareAdjustment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<MedicareAdjustment>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            medicareAdjustment.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // NetPayDelta is stored as its own column, not computed from the other deltas. Callers
            // set it, and ValueGenerated.Never keeps EF from producing it.
            var netPayDelta = runtimeEntityType.AddProperty(
                "NetPayDelta",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("NetPayDelta", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<NetPayDelta>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            netPayDelta.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // OriginalPayrollBatchId is a plain Guid column set by callers. The only foreign key
            // built in this class uses EmployeeId, not this property.
            var originalPayrollBatchId = runtimeEntityType.AddProperty(
                "OriginalPayrollBatchId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("OriginalPayrollBatchId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<OriginalPayrollBatchId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            originalPayrollBatchId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;
            // The hour deltas share the 18,4 decimal shape with the money fields, so a fractional
            // value such as 1.25 hours is kept exactly.
            var overtimeHoursDelta = runtimeEntityType.AddProperty(
                "OvertimeHoursDelta",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("OvertimeHoursDelta", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<OvertimeHoursDelta>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            overtimeHoursDelta.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // Same decimal shape as OvertimeHoursDelta.
            var ptoHoursDelta = runtimeEntityType.AddProperty(
                "PtoHoursDelta",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("PtoHoursDelta", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<PtoHoursDelta>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            ptoHoursDelta.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // Same decimal shape as OvertimeHoursDelta.
            var regularHoursDelta = runtimeEntityType.AddProperty(
                "RegularHoursDelta",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("RegularHoursDelta", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<RegularHoursDelta>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            regularHoursDelta.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // Same decimal shape as OvertimeHoursDelta.
            var sickHoursDelta = runtimeEntityType.AddProperty(
                "SickHoursDelta",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("SickHoursDelta", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<SickHoursDelta>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            sickHoursDelta.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // Same decimal shape as FederalIncomeTaxAdjustment.
            var stateTaxAdjustment = runtimeEntityType.AddProperty(
                "StateTaxAdjustment",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("StateTaxAdjustment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<StateTaxAdjustment>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            stateTaxAdjustment.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;
            // Status is stored as a string enum, in the same way as CorrectionType.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::zendeDex.Models.Payroll.PayrollCorrectionStatus),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.PayrollCorrection).GetField("<Status>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // Uses the same converter, comparers and JSON handling as CorrectionType, applied to
            // PayrollCorrectionStatus. Rows hold the member name, so the member named Draft is
            // stored as "Draft".
            status.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(comparer: new ValueComparer<global::zendeDex.Models.Payroll.PayrollCorrectionStatus>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v), keyComparer: new ValueComparer<global::zendeDex.Models.Payroll.PayrollCorrectionStatus>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v), converter: new ValueConverter<global::zendeDex.Models.Payroll.PayrollCorrectionStatus, string>(v => v.ToString(), v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Payroll.PayrollCorrectionStatus, string, global::zendeDex.Models.Payroll.PayrollCorrectionStatus>.ConvertToEnum(v)), providerValueComparer: new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v), jsonValueReaderWriter: new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.Payroll.PayrollCorrectionStatus, string>(global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance, new ValueConverter<global::zendeDex.Models.Payroll.PayrollCorrectionStatus, string>(v => v.ToString(), v => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Payroll.PayrollCorrectionStatus, string, global::zendeDex.Models.Payroll.PayrollCorrectionStatus>.ConvertToEnum(v))));
            // Makes the member named Draft the sentinel, converted from its stored string in the
            // same way as Adjustment for CorrectionType.
            status.SetSentinelFromProviderValue("Draft");
            // The key holds only CorrectionId. A key has to exist on the entity before
            // SetPrimaryKey can make it the primary one.
            var key = runtimeEntityType.AddKey(
                new[] { correctionId });
            runtimeEntityType.SetPrimaryKey(key);

            // The index covers EmployeeId, the column the foreign key uses. It is not marked
            // unique, so one employee can have many corrections.
            var iX_PayrollCorrections_EmployeeId = runtimeEntityType.AddIndex(
                new[] { employeeId });

            // Returns the entity type so that CreateForeignKey1 and CreateAnnotations can then be
            // called on it.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links this entity's EmployeeId to the principal's key on its Id property. Both entity
        /// types must already exist in the model, since each property is found by name.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // required: true means every correction must point to an existing principal row.
            // DeleteBehavior.Cascade deletes a principal's corrections when the principal itself
            // is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EmployeeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational annotations: the table is PayrollCorrections, and schema, function,
        /// SQL query, view and view schema are all null. The entity therefore maps to that table
        /// alone.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The null Schema above means the table name is used unqualified, which suits SQLite
            // since it has no schemas.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollCorrections");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
