/*
 * Builds the runtime Entity Framework Core metadata for the BenefitPlan entity on SQLite, so the
 * model can be loaded without running model discovery. Create registers the entity type on the
 * given RuntimeModel. It then adds each mapped property with its backing field, save rules and
 * SQLite type mapping, sets a single-column primary key and returns the new type.
 * CreateAnnotations takes that returned type and attaches the relational table mapping, so Create
 * has to run first. Enum properties are stored as their member names in text columns, bools as
 * INTEGER and decimals with precision 18 and scale 4.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Collections.Concurrent;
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
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds the two static builders and keeps no state between calls, so each Create call adds a
    /// new entity type to whatever model it is given.
    /// </summary>
    internal class BenefitPlanEntityType
    {
        /// <summary>
        /// Returns the new entity type after all properties and the key are attached.
        /// baseEntityType goes straight to AddEntityType, and with null the type has no base. Each
        /// property and its auto-property backing field are found by name through reflection with
        /// DeclaredOnly. If a property is renamed, removed or moved to a base class on BenefitPlan,
        /// that lookup returns null and the metadata no longer lines up with the class.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The type name string and the CLR type must both match BenefitPlan. sharedClrType
            // false and propertyBag false mean there is one entity type per class, with ordinary
            // typed properties rather than a dictionary-style bag.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Benefits.BenefitPlan",
                typeof(global::zendeDex.Models.Benefits.BenefitPlan),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false);

            // Primary key column. ValueGenerated.OnAdd lets EF Core supply a value on insert when
            // the property still holds its sentinel, so new plans need not set an id.
            // PropertySaveBehavior.Throw after save makes any later change to a tracked plan's id
            // raise an exception instead of being written. PreferField, used for every property
            // here, means EF Core reads and writes the backing field directly and bypasses any
            // logic in the property accessors.
            var benefitPlanId = runtimeEntityType.AddProperty(
                "BenefitPlanId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("BenefitPlanId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<BenefitPlanId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // CompanyId uses the same default SQLite Guid mapping. Changing one of these id
            // mappings without the other would store the two Guid columns differently.
            benefitPlanId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Required flag whose sentinel, false, is the default of bool, so an unset flag and a
            // false flag look the same to EF Core.
            var active = runtimeEntityType.AddProperty(
                "Active",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("Active", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<Active>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Stores the flag in an INTEGER column. The three comparers are plain equality, hash
            // and an identity snapshot, which is enough for an immutable value type. Change
            // tracking compares the snapshot with the current value, so a flag that goes from true
            // to false marks the row modified.
            active.TypeMapping = Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default.Clone(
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
            // Optional decimal with precision 18 and scale 4, which leaves at most 14 digits
            // before the point and 4 after. For example, 99999999999999.9999 is the largest value
            // that fits. It has no sentinel because null is already the default of decimal?.
            var annualLimitAmount = runtimeEntityType.AddProperty(
                "AnnualLimitAmount",
                typeof(decimal?),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("AnnualLimitAmount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<AnnualLimitAmount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            // The two contribution values use the same decimal mapping, so all three decimal
            // columns round-trip alike.
            annualLimitAmount.TypeMapping = SqliteDecimalTypeMapping.Default;
            // Declaring a string provider type for this enum property is what lets the mapping
            // below store the enum's member name rather than its number.
            var annualLimitType = runtimeEntityType.AddProperty(
                "AnnualLimitType",
                typeof(global::zendeDex.Models.Benefits.AnnualLimitType),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("AnnualLimitType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<AnnualLimitType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));
            // The converter writes v.ToString(), so a member named X is stored as the text X, and
            // it reads rows back through ConvertToEnum. Because the stored text is the member
            // name, renaming an enum member leaves existing rows holding the old name. The
            // model-side comparers box both values and use object.Equals, while the provider
            // comparer compares the stored strings with ==. The JSON reader/writer wraps the same
            // converter, so the enum keeps this text whenever EF Core serializes the value to
            // JSON.
            annualLimitType.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<global::zendeDex.Models.Benefits.AnnualLimitType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.AnnualLimitType, global::zendeDex.Models.Benefits.AnnualLimitType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.AnnualLimitType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.AnnualLimitType, global::zendeDex.Models.Benefits.AnnualLimitType>>)(v => v)),
                keyComparer: new ValueComparer<global::zendeDex.Models.Benefits.AnnualLimitType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.AnnualLimitType, global::zendeDex.Models.Benefits.AnnualLimitType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.AnnualLimitType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.AnnualLimitType, global::zendeDex.Models.Benefits.AnnualLimitType>>)(v => v)),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                converter: new ValueConverter<global::zendeDex.Models.Benefits.AnnualLimitType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.Benefits.AnnualLimitType, string, global::zendeDex.Models.Benefits.AnnualLimitType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<global::zendeDex.Models.Benefits.AnnualLimitType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<global::zendeDex.Models.Benefits.AnnualLimitType, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<global::zendeDex.Models.Benefits.AnnualLimitType, string, global::zendeDex.Models.Benefits.AnnualLimitType>.ConvertToEnum(v))));
            // The sentinel is given as stored text and run back through the converter above. The
            // unset value for this property is therefore the enum member whose name is Irs. If
            // that member is renamed, this string no longer names it.
            annualLimitType.SetSentinelFromProviderValue("Irs");
            // Required text column with no length limit in this metadata. nullable false marks it
            // as required to EF Core.
            var code = runtimeEntityType.AddProperty(
                "Code",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("Code", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<Code>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            // Uses the default SQLite text mapping, the same one Name uses.
            code.TypeMapping = SqliteStringTypeMapping.Default;
            // Unlike BenefitPlanId, this Guid is never generated, so it must be set before saving.
            // Its after-save behavior is Save, so a tracked plan can have it changed later and the
            // change is written.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the same Guid mapping as the key.
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;
            // Enum stored as text, with a string provider type just like AnnualLimitType.
            var employeeContributionType = runtimeEntityType.AddProperty(
                "EmployeeContributionType",
                typeof(global::zendeDex.Models.Benefits.BenefitContributionType),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("EmployeeContributionType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<EmployeeContributionType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));
            // Follows the AnnualLimitType mapping pattern, but for BenefitContributionType. The
            // employer property below builds its own separate copy, so any change to how one
            // contribution type is stored must be made in both places to keep the two columns
            // consistent.
            employeeContributionType.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<global::zendeDex.Models.Benefits.BenefitContributionType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType>>)(v => v)),
                keyComparer: new ValueComparer<global::zendeDex.Models.Benefits.BenefitContributionType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType>>)(v => v)),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                converter: new ValueConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string, global::zendeDex.Models.Benefits.BenefitContributionType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<global::zendeDex.Models.Benefits.BenefitContributionType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string, global::zendeDex.Models.Benefits.BenefitContributionType>.ConvertToEnum(v))));
            // The unset value is the member named PercentOfGross, the same as on the employer
            // side.
            employeeContributionType.SetSentinelFromProviderValue("PercentOfGross");
            // Required decimal with the same 18 and 4 limits as AnnualLimitAmount. Its sentinel,
            // 0m, is the default of decimal, so a stored zero and an unset value look the same to
            // EF Core.
            var employeeContributionValue = runtimeEntityType.AddProperty(
                "EmployeeContributionValue",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("EmployeeContributionValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<EmployeeContributionValue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // Uses the same decimal mapping as the other two amounts.
            employeeContributionValue.TypeMapping = SqliteDecimalTypeMapping.Default;
            // Employer counterpart of EmployeeContributionType, with its own copy of the converter
            // and comparers.
            var employerContributionType = runtimeEntityType.AddProperty(
                "EmployerContributionType",
                typeof(global::zendeDex.Models.Benefits.BenefitContributionType),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("EmployerContributionType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<EmployerContributionType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));
            // A separate instance of the same string-enum mapping, which has to be kept in step
            // with the employee one above.
            employerContributionType.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<global::zendeDex.Models.Benefits.BenefitContributionType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType>>)(v => v)),
                keyComparer: new ValueComparer<global::zendeDex.Models.Benefits.BenefitContributionType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitContributionType, global::zendeDex.Models.Benefits.BenefitContributionType>>)(v => v)),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                converter: new ValueConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string, global::zendeDex.Models.Benefits.BenefitContributionType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<global::zendeDex.Models.Benefits.BenefitContributionType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<global::zendeDex.Models.Benefits.BenefitContributionType, string, global::zendeDex.Models.Benefits.BenefitContributionType>.ConvertToEnum(v))));
            // Uses the same PercentOfGross sentinel as the employee side, resolved through this
            // property's own converter.
            employerContributionType.SetSentinelFromProviderValue("PercentOfGross");
            // Employer counterpart of EmployeeContributionValue, with the same 18 and 4 limits and
            // the same 0m sentinel.
            var employerContributionValue = runtimeEntityType.AddProperty(
                "EmployerContributionValue",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("EmployerContributionValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<EmployerContributionValue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // Uses the same decimal mapping as the other amounts.
            employerContributionValue.TypeMapping = SqliteDecimalTypeMapping.Default;
            // This flag is independent of IsPreTax. Nothing in this metadata stops both flags
            // being true or both being false, so any rule tying them together must be kept by the
            // code that sets them.
            var isPostTax = runtimeEntityType.AddProperty(
                "IsPostTax",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("IsPostTax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<IsPostTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Stored as INTEGER with plain bool comparers, the same as Active.
            isPostTax.TypeMapping = Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default.Clone(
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
            // Second tax flag, with the same required, never-generated, false-sentinel settings as
            // IsPostTax.
            var isPreTax = runtimeEntityType.AddProperty(
                "IsPreTax",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("IsPreTax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<IsPreTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Stored as INTEGER with plain bool comparers, the same as the other two flags.
            isPreTax.TypeMapping = Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default.Clone(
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
            // Required text column with the same settings as Code.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            // Uses the default SQLite text mapping, with no converter.
            name.TypeMapping = SqliteStringTypeMapping.Default;
            // Enum stored as text through a string provider type, like the other three enum
            // properties.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(global::zendeDex.Models.Benefits.BenefitPlanType),
                propertyInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Benefits.BenefitPlan).GetField("<Type>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));
            // Uses the same string-enum pattern for BenefitPlanType: ToString on write,
            // ConvertToEnum on read, object.Equals for tracking and == on the stored text.
            type.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<global::zendeDex.Models.Benefits.BenefitPlanType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitPlanType, global::zendeDex.Models.Benefits.BenefitPlanType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitPlanType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitPlanType, global::zendeDex.Models.Benefits.BenefitPlanType>>)(v => v)),
                keyComparer: new ValueComparer<global::zendeDex.Models.Benefits.BenefitPlanType>(
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitPlanType, global::zendeDex.Models.Benefits.BenefitPlanType, bool>>)((v1, v2) => object.Equals((object)v1, (object)v2)),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitPlanType, int>>)(v => v.GetHashCode()),
                    (Expression<Func<global::zendeDex.Models.Benefits.BenefitPlanType, global::zendeDex.Models.Benefits.BenefitPlanType>>)(v => v)),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                converter: new ValueConverter<global::zendeDex.Models.Benefits.BenefitPlanType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.Benefits.BenefitPlanType, string, global::zendeDex.Models.Benefits.BenefitPlanType>.ConvertToEnum(v)),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<global::zendeDex.Models.Benefits.BenefitPlanType, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<global::zendeDex.Models.Benefits.BenefitPlanType, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<global::zendeDex.Models.Benefits.BenefitPlanType, string, global::zendeDex.Models.Benefits.BenefitPlanType>.ConvertToEnum(v))));
            // The unset value is the member named Retirement401k, resolved through the converter
            // above.
            type.SetSentinelFromProviderValue("Retirement401k");
            // The key can only be added after the properties exist, because it takes the property
            // object. The one-element array makes BenefitPlanId the sole key column.
            var key = runtimeEntityType.AddKey(
                new[] { benefitPlanId });
            // Promotes that key to primary key. EF Core uses it to tell tracked plans apart, so
            // two tracked instances with the same BenefitPlanId clash.
            runtimeEntityType.SetPrimaryKey(key);

            // Returned so the caller can pass the same instance to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational annotations to a type that Create built. It only adds annotations, so
        /// given any other RuntimeEntityType it would set the table name without adding any
        /// properties or key.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, together with the null SQL query below, means the type is not
            // mapped to a table-valued function or to raw SQL.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema rather than naming
            // one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the BenefitPlans table. This name must match the
            // table that actually exists in the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BenefitPlans");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // A null view name and view schema mean there is no view mapping, so queries and saves
            // both go to the table above.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
