/*
 * Builds the EF Core runtime metadata for the Employee class and its SQLite column mappings.
 * Create first registers the entity on the given RuntimeModel. It then adds each mapped property
 * in turn, binding it to the Employee property and auto-property backing field found by reflection
 * and setting nullability, value generation, precision and a sentinel. Each property also gets a
 * provider type mapping that says how its values are compared, converted and stored. Strings,
 * dates, decimals and Guids use the provider's default mappings, bools become INTEGER, six enums
 * are stored by name as text and one is stored as an integer. The method finishes by making Id the
 * primary key and returning the entity type.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using zendeDex.Models;
using zendeDex.Models.Portal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal partial class EmployeeEntityType
    {
        /// <summary>
        /// Takes the model being assembled and an optional base entity type, where null means
        /// Employee is registered with no mapped base. Every property and the key are added to the
        /// single runtimeEntityType created below, and that same object is returned. Each
        /// property's TypeMapping is assigned right after the property is added, and the primary
        /// key is set only after every property exists.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The first argument is the entity's name in the model, written as the
            // namespace-qualified class name; the CLR type passed with it is what instances are
            // materialized as. The base type argument is simply passed through.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Employee",
                typeof(Employee),
                baseEntityType);

            // Id is generated on add: when a new Employee is tracked with Id still equal to the
            // sentinel, EF Core creates a Guid for it, and an Id already set to another value is
            // kept as given. The Throw after-save behavior makes saving a changed Id on an already
            // saved Employee fail, which protects the primary key built from it at the end of
            // Create.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(Employee).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The SQLite provider's stock Guid mapping is reused unchanged for CompanyId and for
            // the nullable WorkersCompClassCodeId further down.
            Id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Optional text column. Because nullable is true, null is both a legal stored value
            // (NULL) and the sentinel, and no maximum length is configured, so any string length
            // is accepted by this mapping.
            var Address = runtimeEntityType.AddProperty(
                "Address",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Address", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Address>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            // The shared default string mapping stores text in SQLite TEXT with no converter, so
            // the property value is written unchanged.
            Address.TypeMapping = SqliteStringTypeMapping.Default;

            // AddressCity, AddressState, AddressStreet and AddressZip repeat the optional-text
            // pattern of Address. Nothing in this mapping links them to Address or checks a
            // format, so a ZIP of any length or shape is stored exactly as assigned.
            var AddressCity = runtimeEntityType.AddProperty(
                "AddressCity",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("AddressCity", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<AddressCity>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            AddressCity.TypeMapping = SqliteStringTypeMapping.Default;

            var AddressState = runtimeEntityType.AddProperty(
                "AddressState",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("AddressState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<AddressState>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            AddressState.TypeMapping = SqliteStringTypeMapping.Default;

            var AddressStreet = runtimeEntityType.AddProperty(
                "AddressStreet",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("AddressStreet", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<AddressStreet>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            AddressStreet.TypeMapping = SqliteStringTypeMapping.Default;

            var AddressZip = runtimeEntityType.AddProperty(
                "AddressZip",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("AddressZip", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<AddressZip>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            AddressZip.TypeMapping = SqliteStringTypeMapping.Default;

            // Only the path string is stored here; the column holds no image data, and the mapping
            // does not check that the path exists.
            var AvatarImagePath = runtimeEntityType.AddProperty(
                "AvatarImagePath",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("AvatarImagePath", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<AvatarImagePath>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            AvatarImagePath.TypeMapping = SqliteStringTypeMapping.Default;

            // Mapped as plain optional text with the default string mapping and no value
            // converter. Whatever string the Employee property holds is written to the column
            // unchanged, so any transformation of this value has to happen before it is assigned
            // to the property.
            var BankAccountEncrypted = runtimeEntityType.AddProperty(
                "BankAccountEncrypted",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("BankAccountEncrypted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<BankAccountEncrypted>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            BankAccountEncrypted.TypeMapping = SqliteStringTypeMapping.Default;

            // Same plain optional text mapping as BankAccountEncrypted, again with no converter,
            // so the stored text equals the property value.
            var BankRoutingEncrypted = runtimeEntityType.AddProperty(
                "BankRoutingEncrypted",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("BankRoutingEncrypted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<BankRoutingEncrypted>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            BankRoutingEncrypted.TypeMapping = SqliteStringTypeMapping.Default;

            // Required Guid with no value generation, so the caller must assign it before saving;
            // if left untouched it is saved as the default Guid value. Unlike Id it has no
            // after-save restriction and may change on an existing row. No relationship to another
            // entity is declared in this method.
            var CompanyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(Employee).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<CompanyId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            CompanyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Non-nullable DateTime whose sentinel is DateTime.MinValue with Unspecified kind,
            // which is the value an Employee has if nothing assigns CreatedAt. No value generation
            // is configured, so that value is saved as-is unless application code sets it first.
            var CreatedAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(Employee).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<CreatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // SQLite has no native date type; the provider's DateTime mapping stores the value as
            // text, and the same mapping serves UpdatedAt and the nullable dates Dob, HireDate,
            // LastPortalAccess, TerminationDate and W9LastUpdated.
            CreatedAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Optional free text; no lookup or foreign key constrains which cost center values are
            // stored.
            var DefaultCostCenter = runtimeEntityType.AddProperty(
                "DefaultCostCenter",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("DefaultCostCenter", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<DefaultCostCenter>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            DefaultCostCenter.TypeMapping = SqliteStringTypeMapping.Default;

            // Optional free text, stored as typed with the default string mapping.
            var Department = runtimeEntityType.AddProperty(
                "Department",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Department", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Department>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            Department.TypeMapping = SqliteStringTypeMapping.Default;

            // Non-nullable bool whose sentinel is false, the CLR default, so an Employee with
            // direct deposit off looks unset to EF Core.
            var DirectDepositEnabled = runtimeEntityType.AddProperty(
                "DirectDepositEnabled",
                typeof(bool),
                propertyInfo: typeof(Employee).GetProperty("DirectDepositEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<DirectDepositEnabled>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: false);
            // BoolTypeMapping is cloned with INTEGER as the store type, so true is written as 1
            // and false as 0. All three comparers use plain equality and a snapshot that returns
            // the value itself, which suffices for an immutable value type. The JSON reader and
            // writer is left null for this property.
            DirectDepositEnabled.TypeMapping = (RelationalTypeMapping)BoolTypeMapping.Default.Clone(
                jsonValueReaderWriter: null,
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

            // Nullable date: a null Dob is a real not-set state stored as NULL, unlike CreatedAt,
            // which can never be null.
            var Dob = runtimeEntityType.AddProperty(
                "Dob",
                typeof(DateTime?),
                propertyInfo: typeof(Employee).GetProperty("Dob", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Dob>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            Dob.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Optional text; no uniqueness or format rule is configured here, so two Employees may
            // share an Email as far as this mapping is concerned.
            var Email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Email", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Email>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            Email.TypeMapping = SqliteStringTypeMapping.Default;

            // Declared with string as the provider type, so the column holds enum names rather
            // than numbers. The sentinel passed here is null, and the real sentinel is applied
            // further down, after the mapping with its converter is attached.
            var EmploymentType = runtimeEntityType.AddProperty(
                "EmploymentType",
                typeof(EmploymentType),
                propertyInfo: typeof(Employee).GetProperty("EmploymentType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<EmploymentType>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string),
                sentinel: null);

            // Writes the enum's ToString name, so EmploymentType.FullTime becomes "FullTime", and
            // reading parses the name back through StringEnumConverter. Because names are stored,
            // renaming an enum member leaves existing rows holding a name that no longer matches,
            // while reordering or renumbering members does not affect stored rows. A numeric value
            // with no named member, such as (EmploymentType)99, is written by ToString as "99".
            var EmploymentTypeConverter = new ValueConverter<EmploymentType, string>(
                (EmploymentType v) => v.ToString(),
                (string v) => StringEnumConverter<EmploymentType, string, EmploymentType>.ConvertToEnum(v),
                null);
            // The change-tracking comparer uses object.Equals, which boxes both enums but compares
            // them by value, hashes with the enum's own hash, and snapshots by returning the value
            // unchanged, since enums are immutable.
            var EmploymentTypeComparer = new ValueComparer<EmploymentType>(
                (EmploymentType v1, EmploymentType v2) => object.Equals(v1, v2),
                (EmploymentType v) => v.GetHashCode(),
                (EmploymentType v) => v);
            // Identical to the change-tracking comparer; EF Core takes a separate key comparer,
            // which is used where the value acts as a key.
            var EmploymentTypeKeyComparer = new ValueComparer<EmploymentType>(
                (EmploymentType v1, EmploymentType v2) => object.Equals(v1, v2),
                (EmploymentType v) => v.GetHashCode(),
                (EmploymentType v) => v);
            // Compares stored strings with ==, an ordinal and case-sensitive check, so two values
            // count as equal in the store only if their names match exactly.
            var EmploymentTypeProviderComparer = new ValueComparer<string>(
                (string v1, string v2) => v1 == v2,
                (string v) => v.GetHashCode(),
                (string v) => v);
            // Clones the default string mapping, keeping its TEXT store type, and attaches the
            // converter and three comparers. The JSON reader and writer pairs the plain JSON
            // string reader with its own converter of the same shape, so the enum is also written
            // by name when serialized to JSON.
            EmploymentType.TypeMapping = (RelationalTypeMapping)SqliteStringTypeMapping.Default.Clone(
                converter: EmploymentTypeConverter,
                comparer: EmploymentTypeComparer,
                keyComparer: EmploymentTypeKeyComparer,
                providerValueComparer: EmploymentTypeProviderComparer,
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<EmploymentType, string>(JsonStringReaderWriter.Instance, new ValueConverter<EmploymentType, string>(v => v.ToString(), (string v) => StringEnumConverter<EmploymentType, string, EmploymentType>.ConvertToEnum(v), null)));
            // This call goes through the converter attached just above, so it must come after the
            // TypeMapping assignment. "FullTime" is parsed to the matching enum value, which
            // becomes the sentinel, so an Employee whose EmploymentType is FullTime looks unset to
            // EF Core whenever it checks for an unset value.
            EmploymentType.SetSentinelFromProviderValue("FullTime");

            // Precision 18 and scale 4 allow 18 digits in total with 4 after the decimal point,
            // leaving at most 14 before it. For example, 12.5 has two integer digits and one
            // fractional digit and fits easily. The sentinel 0.0m equals decimal zero, so a zero
            // withholding looks unset.
            var FederalWithholdingPercent = runtimeEntityType.AddProperty(
                "FederalWithholdingPercent",
                typeof(decimal),
                propertyInfo: typeof(Employee).GetProperty("FederalWithholdingPercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<FederalWithholdingPercent>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                precision: 18,
                scale: 4,
                sentinel: 0.0m);
            // SQLite has no decimal type; the provider's decimal mapping stores the value as text,
            // so SQLite itself does not enforce the precision and scale declared above.
            FederalWithholdingPercent.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Required text: with no nullable flag the column is NOT NULL, so saving an Employee
            // whose FirstName is null fails in the database. LastName, FullName and Ssn are the
            // other required strings in this entity.
            var FirstName = runtimeEntityType.AddProperty(
                "FirstName",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("FirstName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<FirstName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: null);
            FirstName.TypeMapping = SqliteStringTypeMapping.Default;

            // FullName has its own required column filled from its backing field; nothing in this
            // mapping derives it from FirstName, MiddleName or LastName, so the values are stored
            // independently.
            var FullName = runtimeEntityType.AddProperty(
                "FullName",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("FullName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<FullName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: null);
            FullName.TypeMapping = SqliteStringTypeMapping.Default;

            // Same name-as-text design as EmploymentType, using EmployeeGender; its sentinel is
            // set below once the mapping exists.
            var Gender = runtimeEntityType.AddProperty(
                "Gender",
                typeof(EmployeeGender),
                propertyInfo: typeof(Employee).GetProperty("Gender", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Gender>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string),
                sentinel: null);

            // Writes and reads EmployeeGender by name, with the same rename and undefined-number
            // behavior described for EmploymentType.
            var GenderConverter = new ValueConverter<EmployeeGender, string>(
                (EmployeeGender v) => v.ToString(),
                (string v) => StringEnumConverter<EmployeeGender, string, EmployeeGender>.ConvertToEnum(v),
                null);
            var GenderComparer = new ValueComparer<EmployeeGender>(
                (EmployeeGender v1, EmployeeGender v2) => object.Equals(v1, v2),
                (EmployeeGender v) => v.GetHashCode(),
                (EmployeeGender v) => v);
            var GenderKeyComparer = new ValueComparer<EmployeeGender>(
                (EmployeeGender v1, EmployeeGender v2) => object.Equals(v1, v2),
                (EmployeeGender v) => v.GetHashCode(),
                (EmployeeGender v) => v);
            // Provider comparer on the stored names, using the same ordinal and case-sensitive
            // string equality as the other text enums.
            var GenderProviderComparer = new ValueComparer<string>(
                (string v1, string v2) => v1 == v2,
                (string v) => v.GetHashCode(),
                (string v) => v);
            // The mapping must be assigned before the sentinel call below, because that call
            // converts through this converter.
            Gender.TypeMapping = (RelationalTypeMapping)SqliteStringTypeMapping.Default.Clone(
                converter: GenderConverter,
                comparer: GenderComparer,
                keyComparer: GenderKeyComparer,
                providerValueComparer: GenderProviderComparer,
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<EmployeeGender, string>(JsonStringReaderWriter.Instance, new ValueConverter<EmployeeGender, string>(v => v.ToString(), (string v) => StringEnumConverter<EmployeeGender, string, EmployeeGender>.ConvertToEnum(v), null)));
            // "Unspecified" converts to the sentinel, so an Employee left at that gender value is
            // treated as unset.
            Gender.SetSentinelFromProviderValue("Unspecified");

            // Nullable date, stored as NULL when no hire date is known; it uses the shared text
            // date mapping.
            var HireDate = runtimeEntityType.AddProperty(
                "HireDate",
                typeof(DateTime?),
                propertyInfo: typeof(Employee).GetProperty("HireDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<HireDate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            HireDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // HourlyRate, OvertimeRate, PayRate and SalaryAmount share FederalWithholdingPercent's
            // 18,4 decimal shape. For example, 1234567.8912 uses 7 integer and 4 fractional
            // digits, well inside the 14 and 4 allowed. Nothing in this mapping relates any rate
            // to PayType.
            var HourlyRate = runtimeEntityType.AddProperty(
                "HourlyRate",
                typeof(decimal),
                propertyInfo: typeof(Employee).GetProperty("HourlyRate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<HourlyRate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                precision: 18,
                scale: 4,
                sentinel: 0.0m);
            HourlyRate.TypeMapping = SqliteDecimalTypeMapping.Default;

            // IsActive is a separate bool column from the Status enum, and this mapping keeps no
            // rule that the two agree.
            var IsActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(Employee).GetProperty("IsActive", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<IsActive>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: false);
            // Same INTEGER bool mapping as DirectDepositEnabled: 1 for true, 0 for false, with
            // plain-equality comparers and no JSON reader.
            IsActive.TypeMapping = (RelationalTypeMapping)BoolTypeMapping.Default.Clone(
                jsonValueReaderWriter: null,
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

            // Optional free text, stored unchanged.
            var JobTitle = runtimeEntityType.AddProperty(
                "JobTitle",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("JobTitle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<JobTitle>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            JobTitle.TypeMapping = SqliteStringTypeMapping.Default;

            // Required like FirstName, so a null LastName is rejected by the NOT NULL column.
            var LastName = runtimeEntityType.AddProperty(
                "LastName",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("LastName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<LastName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: null);
            LastName.TypeMapping = SqliteStringTypeMapping.Default;

            // Nullable date; NULL means the column has no recorded access time.
            var LastPortalAccess = runtimeEntityType.AddProperty(
                "LastPortalAccess",
                typeof(DateTime?),
                propertyInfo: typeof(Employee).GetProperty("LastPortalAccess", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<LastPortalAccess>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            LastPortalAccess.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Optional code stored as plain text; no lookup table or format check is declared in
            // this mapping.
            var LocalTaxJurisdictionCode = runtimeEntityType.AddProperty(
                "LocalTaxJurisdictionCode",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("LocalTaxJurisdictionCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<LocalTaxJurisdictionCode>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            LocalTaxJurisdictionCode.TypeMapping = SqliteStringTypeMapping.Default;

            // MiddleInitial and MiddleName are independent optional columns. No length limit is
            // configured, so MiddleInitial can hold more than one character.
            var MiddleInitial = runtimeEntityType.AddProperty(
                "MiddleInitial",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("MiddleInitial", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<MiddleInitial>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            MiddleInitial.TypeMapping = SqliteStringTypeMapping.Default;

            var MiddleName = runtimeEntityType.AddProperty(
                "MiddleName",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("MiddleName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<MiddleName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            MiddleName.TypeMapping = SqliteStringTypeMapping.Default;

            // Stored as its own amount with the 18,4 shape; it is not computed from HourlyRate
            // anywhere in this mapping.
            var OvertimeRate = runtimeEntityType.AddProperty(
                "OvertimeRate",
                typeof(decimal),
                propertyInfo: typeof(Employee).GetProperty("OvertimeRate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<OvertimeRate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                precision: 18,
                scale: 4,
                sentinel: 0.0m);
            OvertimeRate.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Another name-as-text enum property, following the EmploymentType steps for
            // PayFrequency.
            var PayFrequency = runtimeEntityType.AddProperty(
                "PayFrequency",
                typeof(PayFrequency),
                propertyInfo: typeof(Employee).GetProperty("PayFrequency", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<PayFrequency>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string),
                sentinel: null);

            // Writes the PayFrequency member name and parses it back, so stored rows depend on
            // member names staying the same.
            var PayFrequencyConverter = new ValueConverter<PayFrequency, string>(
                (PayFrequency v) => v.ToString(),
                (string v) => StringEnumConverter<PayFrequency, string, PayFrequency>.ConvertToEnum(v),
                null);
            var PayFrequencyComparer = new ValueComparer<PayFrequency>(
                (PayFrequency v1, PayFrequency v2) => object.Equals(v1, v2),
                (PayFrequency v) => v.GetHashCode(),
                (PayFrequency v) => v);
            var PayFrequencyKeyComparer = new ValueComparer<PayFrequency>(
                (PayFrequency v1, PayFrequency v2) => object.Equals(v1, v2),
                (PayFrequency v) => v.GetHashCode(),
                (PayFrequency v) => v);
            var PayFrequencyProviderComparer = new ValueComparer<string>(
                (string v1, string v2) => v1 == v2,
                (string v) => v.GetHashCode(),
                (string v) => v);
            // The mapping is set before the sentinel, since the sentinel is read through this
            // converter.
            PayFrequency.TypeMapping = (RelationalTypeMapping)SqliteStringTypeMapping.Default.Clone(
                converter: PayFrequencyConverter,
                comparer: PayFrequencyComparer,
                keyComparer: PayFrequencyKeyComparer,
                providerValueComparer: PayFrequencyProviderComparer,
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<PayFrequency, string>(JsonStringReaderWriter.Instance, new ValueConverter<PayFrequency, string>(v => v.ToString(), (string v) => StringEnumConverter<PayFrequency, string, PayFrequency>.ConvertToEnum(v), null)));
            // "Weekly" is converted to the enum and becomes the sentinel, so an Employee paid
            // weekly looks unset.
            PayFrequency.SetSentinelFromProviderValue("Weekly");

            // Decimal with 18,4 shape and a zero sentinel, so a PayRate of 0 looks unset.
            var PayRate = runtimeEntityType.AddProperty(
                "PayRate",
                typeof(decimal),
                propertyInfo: typeof(Employee).GetProperty("PayRate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<PayRate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                precision: 18,
                scale: 4,
                sentinel: 0.0m);
            PayRate.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Name-as-text enum property for PayType; its sentinel is applied after the
            // converter-bearing mapping below.
            var PayType = runtimeEntityType.AddProperty(
                "PayType",
                typeof(PayType),
                propertyInfo: typeof(Employee).GetProperty("PayType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<PayType>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string),
                sentinel: null);

            // Stores PayType names such as "Hourly" and parses them back on read.
            var PayTypeConverter = new ValueConverter<PayType, string>(
                (PayType v) => v.ToString(),
                (string v) => StringEnumConverter<PayType, string, PayType>.ConvertToEnum(v),
                null);
            var PayTypeComparer = new ValueComparer<PayType>(
                (PayType v1, PayType v2) => object.Equals(v1, v2),
                (PayType v) => v.GetHashCode(),
                (PayType v) => v);
            var PayTypeKeyComparer = new ValueComparer<PayType>(
                (PayType v1, PayType v2) => object.Equals(v1, v2),
                (PayType v) => v.GetHashCode(),
                (PayType v) => v);
            var PayTypeProviderComparer = new ValueComparer<string>(
                (string v1, string v2) => v1 == v2,
                (string v) => v.GetHashCode(),
                (string v) => v);
            // The mapping is set before the sentinel, since SetSentinelFromProviderValue converts
            // through it.
            PayType.TypeMapping = (RelationalTypeMapping)SqliteStringTypeMapping.Default.Clone(
                converter: PayTypeConverter,
                comparer: PayTypeComparer,
                keyComparer: PayTypeKeyComparer,
                providerValueComparer: PayTypeProviderComparer,
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<PayType, string>(JsonStringReaderWriter.Instance, new ValueConverter<PayType, string>(v => v.ToString(), (string v) => StringEnumConverter<PayType, string, PayType>.ConvertToEnum(v), null)));
            // The sentinel is the PayType parsed from "Hourly".
            PayType.SetSentinelFromProviderValue("Hourly");

            // Optional text; no phone format is enforced by the mapping.
            var Phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Phone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Phone>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            Phone.TypeMapping = SqliteStringTypeMapping.Default;

            // PortalInviteStatus is stored by name as text; compare this with PortalStatus below,
            // which holds the same enum type as an integer.
            var PortalInviteStatus = runtimeEntityType.AddProperty(
                "PortalInviteStatus",
                typeof(PortalInviteStatus),
                propertyInfo: typeof(Employee).GetProperty("PortalInviteStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<PortalInviteStatus>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string),
                sentinel: null);

            // Name converter for PortalInviteStatus, with the same rename and undefined-number
            // behavior described for EmploymentType.
            var PortalInviteStatusConverter = new ValueConverter<PortalInviteStatus, string>(
                (PortalInviteStatus v) => v.ToString(),
                (string v) => StringEnumConverter<PortalInviteStatus, string, PortalInviteStatus>.ConvertToEnum(v),
                null);
            var PortalInviteStatusComparer = new ValueComparer<PortalInviteStatus>(
                (PortalInviteStatus v1, PortalInviteStatus v2) => object.Equals(v1, v2),
                (PortalInviteStatus v) => v.GetHashCode(),
                (PortalInviteStatus v) => v);
            var PortalInviteStatusKeyComparer = new ValueComparer<PortalInviteStatus>(
                (PortalInviteStatus v1, PortalInviteStatus v2) => object.Equals(v1, v2),
                (PortalInviteStatus v) => v.GetHashCode(),
                (PortalInviteStatus v) => v);
            var PortalInviteStatusProviderComparer = new ValueComparer<string>(
                (string v1, string v2) => v1 == v2,
                (string v) => v.GetHashCode(),
                (string v) => v);
            // Same cloned TEXT mapping as the other name-based enums; it must be set before the
            // sentinel call.
            PortalInviteStatus.TypeMapping = (RelationalTypeMapping)SqliteStringTypeMapping.Default.Clone(
                converter: PortalInviteStatusConverter,
                comparer: PortalInviteStatusComparer,
                keyComparer: PortalInviteStatusKeyComparer,
                providerValueComparer: PortalInviteStatusProviderComparer,
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<PortalInviteStatus, string>(JsonStringReaderWriter.Instance, new ValueConverter<PortalInviteStatus, string>(v => v.ToString(), (string v) => StringEnumConverter<PortalInviteStatus, string, PortalInviteStatus>.ConvertToEnum(v), null)));
            // "Pending" becomes the sentinel for this column.
            PortalInviteStatus.SetSentinelFromProviderValue("Pending");

            // Uses the same PortalInviteStatus enum type as the property above but maps it
            // differently. Only a PropertyInfo is given, with no backing field, so EF Core goes
            // through the property's accessors, and with nullable not set the column is required.
            var PortalStatus = runtimeEntityType.AddProperty(
                "PortalStatus",
                typeof(PortalInviteStatus),
                propertyInfo: typeof(Employee).GetProperty("PortalStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: null);
            // Clones the int mapping with a cast converter, so the stored INTEGER is the enum's
            // underlying number; a member with value 2 is stored as 2. Here renaming members does
            // not affect stored rows, but changing their numeric values changes what existing rows
            // mean, and any integer casts back to the enum without error, even one with no named
            // member. The provider comparer hashes an int as itself.
            PortalStatus.TypeMapping = (RelationalTypeMapping)IntTypeMapping.Default.Clone(
                converter: new ValueConverter<PortalInviteStatus, int>(
                    (PortalInviteStatus value) => (int)value,
                    (int value) => (PortalInviteStatus)value),
                comparer: new ValueComparer<PortalInviteStatus>(
                    (PortalInviteStatus v1, PortalInviteStatus v2) => object.Equals(v1, v2),
                    (PortalInviteStatus v) => v.GetHashCode(),
                    (PortalInviteStatus v) => v),
                keyComparer: new ValueComparer<PortalInviteStatus>(
                    (PortalInviteStatus v1, PortalInviteStatus v2) => object.Equals(v1, v2),
                    (PortalInviteStatus v) => v.GetHashCode(),
                    (PortalInviteStatus v) => v),
                providerValueComparer: new ValueComparer<int>(
                    (int v1, int v2) => v1 == v2,
                    (int v) => v,
                    (int v) => v),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<PortalInviteStatus, int>(Microsoft.EntityFrameworkCore.Storage.Json.JsonInt32ReaderWriter.Instance, new ValueConverter<PortalInviteStatus, int>(
                    (PortalInviteStatus value) => (int)value,
                    (int value) => (PortalInviteStatus)value)),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));
            // The sentinel comes from provider value 0, converted by the cast above to the enum
            // value 0.
            PortalStatus.SetSentinelFromProviderValue(0);

            // Optional identifier held as text; no relationship to another entity is declared
            // here.
            var PortalUserId = runtimeEntityType.AddProperty(
                "PortalUserId",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("PortalUserId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<PortalUserId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            PortalUserId.TypeMapping = SqliteStringTypeMapping.Default;

            // Optional text with no length limit configured, so the mapping does not hold it to
            // four characters.
            var SSNLast4 = runtimeEntityType.AddProperty(
                "SSNLast4",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("SSNLast4", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<SSNLast4>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            SSNLast4.TypeMapping = SqliteStringTypeMapping.Default;

            // Decimal with 18,4 shape; for example, 85000.50 uses 5 integer digits and fits.
            var SalaryAmount = runtimeEntityType.AddProperty(
                "SalaryAmount",
                typeof(decimal),
                propertyInfo: typeof(Employee).GetProperty("SalaryAmount", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<SalaryAmount>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                precision: 18,
                scale: 4,
                sentinel: 0.0m);
            SalaryAmount.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Nullable int; NULL stands for no value, and it is stored as an INTEGER column.
            var SalonNailTechId = runtimeEntityType.AddProperty(
                "SalonNailTechId",
                typeof(int?),
                propertyInfo: typeof(Employee).GetProperty("SalonNailTechId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<SalonNailTechId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            // Two values are equal when both hold the same number or both are null: 5 and 5 are
            // equal, 5 and null are not, and null and null are. The hash maps null to 0, the same
            // as a real 0, which only causes a hash collision and never false equality. The
            // snapshot copies the number or returns null.
            SalonNailTechId.TypeMapping = (RelationalTypeMapping)IntTypeMapping.Default.Clone(
                comparer: new ValueComparer<int?>(
                    (int? v1, int? v2) => v1.HasValue && v2.HasValue && (int)v1 == (int)v2 || !v1.HasValue && !v2.HasValue,
                    (int? v) => v.HasValue ? (int)v : 0,
                    (int? v) => v.HasValue ? (int?)(int)v : default(int?)),
                keyComparer: new ValueComparer<int?>(
                    (int? v1, int? v2) => v1.HasValue && v2.HasValue && (int)v1 == (int)v2 || !v1.HasValue && !v2.HasValue,
                    (int? v) => v.HasValue ? (int)v : 0,
                    (int? v) => v.HasValue ? (int?)(int)v : default(int?)),
                providerValueComparer: new ValueComparer<int?>(
                    (int? v1, int? v2) => v1.HasValue && v2.HasValue && (int)v1 == (int)v2 || !v1.HasValue && !v2.HasValue,
                    (int? v) => v.HasValue ? (int)v : 0,
                    (int? v) => v.HasValue ? (int?)(int)v : default(int?)),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // Required text with the default mapping and no converter, stored separately from
            // SsnEncrypted and SSNLast4; the mapping derives none of the three from another.
            var Ssn = runtimeEntityType.AddProperty(
                "Ssn",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("Ssn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Ssn>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: null);
            Ssn.TypeMapping = SqliteStringTypeMapping.Default;

            // Optional, unlike Ssn, and like the bank fields it carries no converter, so the
            // property's string is stored unchanged.
            var SsnEncrypted = runtimeEntityType.AddProperty(
                "SsnEncrypted",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("SsnEncrypted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<SsnEncrypted>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            SsnEncrypted.TypeMapping = SqliteStringTypeMapping.Default;

            // Name-as-text enum property for EmployeeStatus, following the EmploymentType steps.
            var Status = runtimeEntityType.AddProperty(
                "Status",
                typeof(EmployeeStatus),
                propertyInfo: typeof(Employee).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<Status>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string),
                sentinel: null);

            // Writes the EmployeeStatus member name and parses it back on read.
            var StatusConverter = new ValueConverter<EmployeeStatus, string>(
                (EmployeeStatus v) => v.ToString(),
                (string v) => StringEnumConverter<EmployeeStatus, string, EmployeeStatus>.ConvertToEnum(v),
                null);
            var StatusComparer = new ValueComparer<EmployeeStatus>(
                (EmployeeStatus v1, EmployeeStatus v2) => object.Equals(v1, v2),
                (EmployeeStatus v) => v.GetHashCode(),
                (EmployeeStatus v) => v);
            var StatusKeyComparer = new ValueComparer<EmployeeStatus>(
                (EmployeeStatus v1, EmployeeStatus v2) => object.Equals(v1, v2),
                (EmployeeStatus v) => v.GetHashCode(),
                (EmployeeStatus v) => v);
            var StatusProviderComparer = new ValueComparer<string>(
                (string v1, string v2) => v1 == v2,
                (string v) => v.GetHashCode(),
                (string v) => v);
            // Must be assigned before the sentinel below, which converts through this mapping's
            // converter.
            Status.TypeMapping = (RelationalTypeMapping)SqliteStringTypeMapping.Default.Clone(
                converter: StatusConverter,
                comparer: StatusComparer,
                keyComparer: StatusKeyComparer,
                providerValueComparer: StatusProviderComparer,
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<EmployeeStatus, string>(JsonStringReaderWriter.Instance, new ValueConverter<EmployeeStatus, string>(v => v.ToString(), (string v) => StringEnumConverter<EmployeeStatus, string, EmployeeStatus>.ConvertToEnum(v), null)));
            // "Active" becomes the sentinel, so an Employee whose Status is Active looks unset to
            // EF Core.
            Status.SetSentinelFromProviderValue("Active");

            // Optional free text, stored unchanged.
            var StoreAssignment = runtimeEntityType.AddProperty(
                "StoreAssignment",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("StoreAssignment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<StoreAssignment>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            StoreAssignment.TypeMapping = SqliteStringTypeMapping.Default;

            // Nullable date; nothing in this mapping ties it to Status or IsActive.
            var TerminationDate = runtimeEntityType.AddProperty(
                "TerminationDate",
                typeof(DateTime?),
                propertyInfo: typeof(Employee).GetProperty("TerminationDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<TerminationDate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            TerminationDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Same shape as CreatedAt. No value generation or concurrency-token role is
            // configured, so it changes only when code assigns it.
            var UpdatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTime),
                propertyInfo: typeof(Employee).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<UpdatedAt>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            UpdatedAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // W9DocumentPath, W9LastUpdated and W9OnFile are three independent columns, and the
            // mapping keeps no rule between the flag, the path and the date.
            var W9DocumentPath = runtimeEntityType.AddProperty(
                "W9DocumentPath",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("W9DocumentPath", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<W9DocumentPath>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            W9DocumentPath.TypeMapping = SqliteStringTypeMapping.Default;

            var W9LastUpdated = runtimeEntityType.AddProperty(
                "W9LastUpdated",
                typeof(DateTime?),
                propertyInfo: typeof(Employee).GetProperty("W9LastUpdated", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<W9LastUpdated>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            W9LastUpdated.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Bool with a false sentinel, so an Employee with no W9 on file looks unset.
            var W9OnFile = runtimeEntityType.AddProperty(
                "W9OnFile",
                typeof(bool),
                propertyInfo: typeof(Employee).GetProperty("W9OnFile", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<W9OnFile>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: false);
            // Same INTEGER bool mapping as DirectDepositEnabled and IsActive.
            W9OnFile.TypeMapping = (RelationalTypeMapping)BoolTypeMapping.Default.Clone(
                jsonValueReaderWriter: null,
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

            // Optional text identifier with the default string mapping.
            var WorkersCompCertificateId = runtimeEntityType.AddProperty(
                "WorkersCompCertificateId",
                typeof(string),
                propertyInfo: typeof(Employee).GetProperty("WorkersCompCertificateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<WorkersCompCertificateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            WorkersCompCertificateId.TypeMapping = SqliteStringTypeMapping.Default;

            // Nullable Guid using the shared Guid mapping; null means none, and no relationship is
            // declared here.
            var WorkersCompClassCodeId = runtimeEntityType.AddProperty(
                "WorkersCompClassCodeId",
                typeof(Guid?),
                propertyInfo: typeof(Employee).GetProperty("WorkersCompClassCodeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(Employee).GetField("<WorkersCompClassCodeId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true,
                sentinel: null);
            WorkersCompClassCodeId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The key can only be built once Id exists, so it comes after all properties; it is a
            // single-column key on Id.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            // Making it the primary key means EF Core identifies tracked Employees by Id, so two
            // instances with the same Id in one context conflict.
            runtimeEntityType.SetPrimaryKey(key);

            // The entity type is returned with its properties and primary key in place.
            return runtimeEntityType;
        }
    }
}
