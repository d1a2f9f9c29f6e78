/*
 * Builds the Entity Framework Core runtime metadata for the PaymentHistory model class, mapped to
 * SQLite. Create registers the entity type on the RuntimeModel passed in, adds each mapped
 * property with its CLR type, reflection handles, nullability, sentinel and SQLite type mapping,
 * then makes Id the primary key and returns the entity type. CreateAnnotations takes that returned
 * entity type and attaches the relational annotations, chiefly the table name, so Create has to
 * run first. Enum properties are stored as their member names in text columns through a converter
 * pair, and bools are stored as INTEGER. The comparer variables declared for the first bool
 * property are reassigned before each later Clone call, so each mapping gets comparers built just
 * before it.
 */
using System;
using System.Linq.Expressions;
using System.Numerics;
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
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.EntityFrameworkCore.ValueGeneration.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds only static builders and keeps no state between calls; everything they produce lives
    /// in the RuntimeModel or entity type handed to them.
    /// </summary>
    internal class PaymentHistoryEntityType
    {
        /// <summary>
        /// Adds the PaymentHistory entity type to model and configures its properties and key.
        /// baseEntityType is passed straight to AddEntityType, so with the default null the type is
        /// registered without a base type. The object returned is the one CreateAnnotations
        /// expects.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The first argument is the entity type's name inside the model and the second is the
            // CLR type whose instances are tracked; every AddProperty call below attaches to the
            // object returned here.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.PaymentHistory",
                typeof(global::zendeDex.Models.PaymentHistory),
                baseEntityType);

            // Id is the key. OnAdd means EF Core supplies a value when an entity is added while Id
            // still equals the sentinel, and afterSaveBehavior Throw makes EF Core raise an error
            // if the key of an already saved entity is changed. The lookups use DeclaredOnly, so
            // the property and field must be declared on PaymentHistory itself. The field name is
            // the C# auto-property backing field, which lets EF Core read and write the value
            // through the field.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<Id>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the SQLite provider's default Guid mapping. Any change here alters how keys are
            // written and compared in queries.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // nullable: true matches the DateTime? CLR type, so a missing acknowledgement is
            // written as NULL. ValueGenerated.Never means EF Core writes whatever value the entity
            // holds.
            var acknowledgedUtc = runtimeEntityType.AddProperty(
                "AcknowledgedUtc",
                typeof(DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("AcknowledgedUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<AcknowledgedUtc>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            acknowledgedUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Amount has precision 18 and scale 4, meaning up to 18 digits in all with 4 after the
            // point. For example, 1234.5678 fits. Its sentinel 0m is the decimal default, and the
            // property is not nullable, so every row carries an amount.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("Amount", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<Amount>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            // The SQLite decimal mapping is used as is. The precision and scale above stay on the
            // property as model facets beside it.
            amount.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Non-nullable bool whose sentinel is false, the CLR default for bool.
            var autoPayEnabled = runtimeEntityType.AddProperty(
                "AutoPayEnabled",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("AutoPayEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<AutoPayEnabled>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: false);
            // The shared bool mapping is cast to RelationalTypeMapping so the relational Clone
            // overload below can produce a copy with its own comparers and store type, leaving the
            // Default instance as it is.
            var autoPayEnabledTypeMapping = (RelationalTypeMapping)BoolTypeMapping.Default;
            // The comparer decides whether a tracked value changed. Two bools are equal when ==,
            // the hash is the bool's own hash, and the snapshot lambda returns the value itself
            // because a copied bool cannot later be mutated.
            ValueComparer comparer = new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            // keyComparer serves when the value takes part in key or index comparisons, and
            // providerValueComparer compares values in their database form. With no converter on
            // this property, all three operate on the same bool.
            ValueComparer keyComparer = new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            ValueComparer providerValueComparer = new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            // Clone combines the three comparers with the store type name INTEGER, so the column
            // is declared INTEGER and true and false travel as 1 and 0.
            autoPayEnabled.TypeMapping = autoPayEnabledTypeMapping.Clone(
                comparer: comparer,
                keyComparer: keyComparer,
                providerValueComparer: providerValueComparer,
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // nullable: true lets this column hold NULL. String properties below that lack this
            // flag are marked required in the model.
            var bankAccount = runtimeEntityType.AddProperty(
                "BankAccount",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("BankAccount", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<BankAccount>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            // Strings use the provider's default text mapping. No maxLength appears, so the model
            // sets no length limit.
            bankAccount.TypeMapping = SqliteStringTypeMapping.Default;

            // CheckNumber is optional, like BankAccount, and uses the same plain string mapping.
            var checkNumber = runtimeEntityType.AddProperty(
                "CheckNumber",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("CheckNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<CheckNumber>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            checkNumber.TypeMapping = SqliteStringTypeMapping.Default;

            // CompanyId is an ordinary Guid property, not a key, and this method declares no
            // relationship for it. Unlike Id it has ValueGenerated.Never, so EF Core does not
            // produce a value, and the caller has to set the company id.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<CompanyId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // No nullable flag is given, so the model marks ConfirmationNumber as required even
            // though its CLR type is a reference type.
            var confirmationNumber = runtimeEntityType.AddProperty(
                "ConfirmationNumber",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("ConfirmationNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<ConfirmationNumber>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            // Same text mapping as the other string properties.
            confirmationNumber.TypeMapping = SqliteStringTypeMapping.Default;

            // DueDate is a non-nullable DateTime. Its sentinel is DateTime's default value,
            // midnight on 1 January of year 1, with Kind Unspecified.
            var dueDate = runtimeEntityType.AddProperty(
                "DueDate",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("DueDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<DueDate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // The SQLite DateTime mapping stores the value as text. The DateTime? properties in
            // this method share this mapping and differ only in allowing NULL.
            dueDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // EmployerName carries no nullable flag, so it is required.
            var employerName = runtimeEntityType.AddProperty(
                "EmployerName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("EmployerName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<EmployerName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            employerName.TypeMapping = SqliteStringTypeMapping.Default;

            // ErrorCodesJson is a plain required string column. The model applies no JSON
            // conversion to it, and this mapping does not parse its contents.
            var errorCodesJson = runtimeEntityType.AddProperty(
                "ErrorCodesJson",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("ErrorCodesJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<ErrorCodesJson>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            errorCodesJson.TypeMapping = SqliteStringTypeMapping.Default;

            // Handled exactly like ErrorCodesJson: required text with no conversion.
            var errorMessagesJson = runtimeEntityType.AddProperty(
                "ErrorMessagesJson",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("ErrorMessagesJson", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<ErrorMessagesJson>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            errorMessagesJson.TypeMapping = SqliteStringTypeMapping.Default;

            // GlTransactionBatchId is a nullable Guid. This method declares no relationship for
            // it, so nothing here ties it to another table.
            var glTransactionBatchId = runtimeEntityType.AddProperty(
                "GlTransactionBatchId",
                typeof(Guid?),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("GlTransactionBatchId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<GlTransactionBatchId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            // Same Guid mapping as Id; a null value is written as NULL.
            glTransactionBatchId.TypeMapping = SqliteGuidTypeMapping.Default;

            // IsPartial repeats the AutoPayEnabled setup: a required bool with false as sentinel.
            var isPartial = runtimeEntityType.AddProperty(
                "IsPartial",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("IsPartial", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<IsPartial>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: false);
            // Same cast as for AutoPayEnabled, giving IsPartial its own relational copy.
            var isPartialTypeMapping = (RelationalTypeMapping)BoolTypeMapping.Default;
            // The comparer variables declared for AutoPayEnabled are reassigned here, before the
            // Clone call reads them. If the assignments were moved after the Clone, IsPartial
            // would receive the previous property's instances.
            comparer = new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            keyComparer = new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            providerValueComparer = new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            // Stored as INTEGER, 1 or 0, like AutoPayEnabled.
            isPartial.TypeMapping = isPartialTypeMapping.Clone(
                comparer: comparer,
                keyComparer: keyComparer,
                providerValueComparer: providerValueComparer,
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // JurisdictionType is an enum with a provider type of string, so the column holds text
            // and the converter below translates in both directions.
            var jurisdictionType = runtimeEntityType.AddProperty(
                "JurisdictionType",
                typeof(global::zendeDex.Models.PaymentJurisdictionType),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("JurisdictionType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<JurisdictionType>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // On write, ToString yields the member's name; for example, a member named Federal
            // becomes "Federal". A value with no named member becomes its number in text. On read,
            // the text goes to StringEnumConverter.ConvertToEnum to get the enum back. The
            // trailing null supplies no mapping hints.
            var jurisdictionTypeConverter = new ValueConverter<global::zendeDex.Models.PaymentJurisdictionType, string>(
                v => v.ToString(),
                v => StringEnumConverter<global::zendeDex.Models.PaymentJurisdictionType, string, global::zendeDex.Models.PaymentJurisdictionType>.ConvertToEnum(v),
                null);
            // The provider's string mapping is the base that Clone extends with the converter, so
            // the column keeps the provider's text store type.
            var jurisdictionTypeElementMapping = SqliteStringTypeMapping.Default;
            // Enum values are compared by boxing both sides and calling object.Equals, so they
            // match only when they have the same enum type and underlying value. The snapshot is
            // the value itself, since an enum is an immutable value type.
            comparer = new ValueComparer<global::zendeDex.Models.PaymentJurisdictionType>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v);
            keyComparer = new ValueComparer<global::zendeDex.Models.PaymentJurisdictionType>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v);
            // The provider comparer works on the converted strings with C#'s ordinal ==, so
            // "Federal" and "federal" count as different stored values.
            providerValueComparer = new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            // Used when the value is read or written inside JSON. It wraps the string reader and
            // writer with a converter matching the one above, so the JSON form is also the member
            // name.
            var jurisdictionTypeJsonValueReaderWriter = new JsonConvertedValueReaderWriter<global::zendeDex.Models.PaymentJurisdictionType, string>(
                JsonStringReaderWriter.Instance,
                new ValueConverter<global::zendeDex.Models.PaymentJurisdictionType, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.PaymentJurisdictionType, string, global::zendeDex.Models.PaymentJurisdictionType>.ConvertToEnum(v),
                    null));
            // The clone combines the text store type, the converter, the three comparers and the
            // JSON reader and writer, and becomes the property's mapping.
            jurisdictionType.TypeMapping = (RelationalTypeMapping)jurisdictionTypeElementMapping.Clone(
                converter: jurisdictionTypeConverter,
                comparer: comparer,
                keyComparer: keyComparer,
                providerValueComparer: providerValueComparer,
                jsonValueReaderWriter: jurisdictionTypeJsonValueReaderWriter);
            // The sentinel is given in stored form and passed back through the converter, so the
            // value EF Core treats as unset is the member that "Federal" converts to. This string
            // has to stay in step with the enum's member names.
            jurisdictionType.SetSentinelFromProviderValue("Federal");

            // LiabilityPeriodEnd is a nullable date. The model sets no rule tying it to
            // LiabilityPeriodStart.
            var liabilityPeriodEnd = runtimeEntityType.AddProperty(
                "LiabilityPeriodEnd",
                typeof(DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("LiabilityPeriodEnd", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<LiabilityPeriodEnd>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            liabilityPeriodEnd.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The start of the period, also nullable and mapped like its end.
            var liabilityPeriodStart = runtimeEntityType.AddProperty(
                "LiabilityPeriodStart",
                typeof(DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("LiabilityPeriodStart", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<LiabilityPeriodStart>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            liabilityPeriodStart.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Memo is optional text with no length limit in the model.
            var memo = runtimeEntityType.AddProperty(
                "Memo",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("Memo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<Memo>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            memo.TypeMapping = SqliteStringTypeMapping.Default;

            // Method follows the same string-backed enum pattern as JurisdictionType, with
            // PaymentMethod as the CLR type.
            var method = runtimeEntityType.AddProperty(
                "Method",
                typeof(global::zendeDex.Models.PaymentMethod),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("Method", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<Method>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // A member named Electronic would be written as "Electronic" and read back through
            // ConvertToEnum.
            var methodConverter = new ValueConverter<global::zendeDex.Models.PaymentMethod, string>(
                v => v.ToString(),
                v => StringEnumConverter<global::zendeDex.Models.PaymentMethod, string, global::zendeDex.Models.PaymentMethod>.ConvertToEnum(v),
                null);
            // The string mapping again serves as the base for the converted enum mapping.
            var methodElementMapping = SqliteStringTypeMapping.Default;
            // The shared comparer variables now receive PaymentMethod comparers using boxed
            // equality, just before the Clone below reads them.
            comparer = new ValueComparer<global::zendeDex.Models.PaymentMethod>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v);
            keyComparer = new ValueComparer<global::zendeDex.Models.PaymentMethod>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v);
            // Provider values are compared as ordinal strings, so case differences count as
            // changes.
            providerValueComparer = new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            // Keeps the JSON form of Method equal to its column form, the member name.
            var methodJsonValueReaderWriter = new JsonConvertedValueReaderWriter<global::zendeDex.Models.PaymentMethod, string>(
                JsonStringReaderWriter.Instance,
                new ValueConverter<global::zendeDex.Models.PaymentMethod, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.PaymentMethod, string, global::zendeDex.Models.PaymentMethod>.ConvertToEnum(v),
                    null));
            // Combines the text mapping with the PaymentMethod converter, comparers and JSON
            // reader and writer.
            method.TypeMapping = (RelationalTypeMapping)methodElementMapping.Clone(
                converter: methodConverter,
                comparer: comparer,
                keyComparer: keyComparer,
                providerValueComparer: providerValueComparer,
                jsonValueReaderWriter: methodJsonValueReaderWriter);
            // The unset value for Method is the member obtained by converting "Electronic".
            method.SetSentinelFromProviderValue("Electronic");

            // PaymentDate, like DueDate and Timestamp, is required and uses DateTime's default as
            // sentinel.
            var paymentDate = runtimeEntityType.AddProperty(
                "PaymentDate",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("PaymentDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<PaymentDate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            paymentDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // PaymentType is a plain string, not an enum, so no conversion applies and the mapping
            // accepts any text.
            var paymentType = runtimeEntityType.AddProperty(
                "PaymentType",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("PaymentType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<PaymentType>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            paymentType.TypeMapping = SqliteStringTypeMapping.Default;

            // PortalName has no nullable flag, so it is required.
            var portalName = runtimeEntityType.AddProperty(
                "PortalName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("PortalName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<PortalName>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            portalName.TypeMapping = SqliteStringTypeMapping.Default;

            // RawResponse is optional text with no length limit set in this model.
            var rawResponse = runtimeEntityType.AddProperty(
                "RawResponse",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("RawResponse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<RawResponse>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            rawResponse.TypeMapping = SqliteStringTypeMapping.Default;

            // ReconciliationCategory is optional text.
            var reconciliationCategory = runtimeEntityType.AddProperty(
                "ReconciliationCategory",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("ReconciliationCategory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<ReconciliationCategory>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            reconciliationCategory.TypeMapping = SqliteStringTypeMapping.Default;

            // A nullable decimal with the same precision 18 and scale 4 as Amount. Because it is
            // nullable, a missing balance is stored as NULL while 0 stays a real value.
            var remainingBalanceAfterPayment = runtimeEntityType.AddProperty(
                "RemainingBalanceAfterPayment",
                typeof(decimal?),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("RemainingBalanceAfterPayment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<RemainingBalanceAfterPayment>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4);
            remainingBalanceAfterPayment.TypeMapping = SqliteDecimalTypeMapping.Default;

            // StateCode is optional text. The model sets no length, so the mapping does not
            // restrict how long a code is.
            var stateCode = runtimeEntityType.AddProperty(
                "StateCode",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("StateCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<StateCode>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            stateCode.TypeMapping = SqliteStringTypeMapping.Default;

            // Status uses the string-backed enum pattern with PaymentScheduleStatus as the CLR
            // type.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::zendeDex.Models.PaymentScheduleStatus),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<Status>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // Writes the member name and reads it back through ConvertToEnum, as for the other
            // enums.
            var statusConverter = new ValueConverter<global::zendeDex.Models.PaymentScheduleStatus, string>(
                v => v.ToString(),
                v => StringEnumConverter<global::zendeDex.Models.PaymentScheduleStatus, string, global::zendeDex.Models.PaymentScheduleStatus>.ConvertToEnum(v),
                null);
            // Text base mapping for the converted Status mapping.
            var statusElementMapping = SqliteStringTypeMapping.Default;
            // These are the last reassignments of the shared comparer variables in this method;
            // they now hold PaymentScheduleStatus comparers.
            comparer = new ValueComparer<global::zendeDex.Models.PaymentScheduleStatus>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v);
            keyComparer = new ValueComparer<global::zendeDex.Models.PaymentScheduleStatus>((v1, v2) => object.Equals((object)v1, (object)v2), v => v.GetHashCode(), v => v);
            providerValueComparer = new ValueComparer<string>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v);
            // JSON reader and writer for Status, again storing the member name.
            var statusJsonValueReaderWriter = new JsonConvertedValueReaderWriter<global::zendeDex.Models.PaymentScheduleStatus, string>(
                JsonStringReaderWriter.Instance,
                new ValueConverter<global::zendeDex.Models.PaymentScheduleStatus, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.PaymentScheduleStatus, string, global::zendeDex.Models.PaymentScheduleStatus>.ConvertToEnum(v),
                    null));
            // Status's final mapping joins the text store type with its converter, comparers and
            // JSON handling.
            status.TypeMapping = (RelationalTypeMapping)statusElementMapping.Clone(
                converter: statusConverter,
                comparer: comparer,
                keyComparer: keyComparer,
                providerValueComparer: providerValueComparer,
                jsonValueReaderWriter: statusJsonValueReaderWriter);
            // The unset value for Status is the member obtained by converting "Scheduled".
            status.SetSentinelFromProviderValue("Scheduled");

            // SubmittedByUser is required text.
            var submittedByUser = runtimeEntityType.AddProperty(
                "SubmittedByUser",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("SubmittedByUser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<SubmittedByUser>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            submittedByUser.TypeMapping = SqliteStringTypeMapping.Default;

            // SubmittedFromIp is stored as plain required text; the model does not check its
            // format.
            var submittedFromIp = runtimeEntityType.AddProperty(
                "SubmittedFromIp",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("SubmittedFromIp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<SubmittedFromIp>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            submittedFromIp.TypeMapping = SqliteStringTypeMapping.Default;

            // SubmittedUtc is nullable, so NULL is allowed.
            var submittedUtc = runtimeEntityType.AddProperty(
                "SubmittedUtc",
                typeof(DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("SubmittedUtc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<SubmittedUtc>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            submittedUtc.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // TaxPeriod is free text rather than a date, so query comparisons on it are string
            // comparisons.
            var taxPeriod = runtimeEntityType.AddProperty(
                "TaxPeriod",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("TaxPeriod", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<TaxPeriod>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never);
            taxPeriod.TypeMapping = SqliteStringTypeMapping.Default;

            // Timestamp is a required DateTime with ValueGenerated.Never, so EF Core does not fill
            // it; whatever the entity holds is written, including the default value.
            var timestamp = runtimeEntityType.AddProperty(
                "Timestamp",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.PaymentHistory).GetProperty("Timestamp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.PaymentHistory).GetField("<Timestamp>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            timestamp.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The key is built from Id alone. It has to be added after the property exists, since
            // AddKey takes the property object.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key primary gives Id the role of identity for change tracking and
            // lookups.
            runtimeEntityType.SetPrimaryKey(key);

            // The caller passes this entity type on to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational annotations to the entity type that Create returned. It only adds
        /// annotations and leaves properties and keys as they are.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null FunctionName, together with the null SqlQuery and ViewName below, means the
            // entity is not mapped to a function, a SQL query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema means the table name is used without a schema prefix.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The entity maps to the table named PaymentHistory, so renaming the table means
            // changing this string.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PaymentHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
