/*
 * Describes the StateFilingHistory entity to Entity Framework Core's runtime model for SQLite.
 * Create registers the type and its ten properties, and makes Id the primary key. For each
 * property it binds the public property and its auto-property backing field, and sets a SQLite
 * type mapping and, for most, a sentinel. Status is stored as its enum name in text form.
 * CreateAnnotations then takes an entity type and maps it to the StateFilingHistory table with no
 * schema, view, SQL query or function.
 */
using System;
using System.Reflection;
using zendeDex.Models.StateFiling;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class StateFilingHistoryEntityType
    {
        /// <summary>
        /// Registers the entity under its full type name and returns the new RuntimeEntityType so
        /// the caller can pass it on to CreateAnnotations. When baseEntityType is null the entity
        /// has no base type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.StateFiling.StateFilingHistory",
                typeof(StateFilingHistory),
                baseEntityType);

            // Each property lookup uses DeclaredOnly, so the property must be declared on
            // StateFilingHistory itself. The field name is the compiler's backing field for an
            // auto-property; if either lookup finds nothing, the corresponding info argument is
            // null.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(StateFilingHistory).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            var amountFiled = runtimeEntityType.AddProperty(
                "AmountFiled",
                typeof(decimal),
                propertyInfo: typeof(StateFilingHistory).GetProperty("AmountFiled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<AmountFiled>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            amountFiled.TypeMapping = SqliteDecimalTypeMapping.Default;

            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(StateFilingHistory).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The strings here and below pass no nullable argument, unlike RawResponse, so they
            // are mapped as required columns.
            var confirmationNumber = runtimeEntityType.AddProperty(
                "ConfirmationNumber",
                typeof(string),
                propertyInfo: typeof(StateFilingHistory).GetProperty("ConfirmationNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<ConfirmationNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            confirmationNumber.TypeMapping = SqliteStringTypeMapping.Default;

            var filingType = runtimeEntityType.AddProperty(
                "FilingType",
                typeof(string),
                propertyInfo: typeof(StateFilingHistory).GetProperty("FilingType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<FilingType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            filingType.TypeMapping = SqliteStringTypeMapping.Default;

            var period = runtimeEntityType.AddProperty(
                "Period",
                typeof(string),
                propertyInfo: typeof(StateFilingHistory).GetProperty("Period", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<Period>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            period.TypeMapping = SqliteStringTypeMapping.Default;

            var rawResponse = runtimeEntityType.AddProperty(
                "RawResponse",
                typeof(string),
                propertyInfo: typeof(StateFilingHistory).GetProperty("RawResponse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<RawResponse>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            rawResponse.TypeMapping = SqliteStringTypeMapping.Default;

            var stateCode = runtimeEntityType.AddProperty(
                "StateCode",
                typeof(string),
                propertyInfo: typeof(StateFilingHistory).GetProperty("StateCode", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<StateCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));
            stateCode.TypeMapping = SqliteStringTypeMapping.Default;

            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(StateFilingStatus),
                propertyInfo: typeof(StateFilingHistory).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                providerPropertyType: typeof(string));
            // The converter writes the enum's name with ToString, so StateFilingStatus.Submitted
            // is stored as "Submitted". StringEnumConverter parses the stored name back into the
            // enum. The comparers use plain equality and hashing on enum and string values. The
            // JSON reader/writer applies the same conversion when the value appears in JSON.
            status.TypeMapping = (RelationalTypeMapping)SqliteStringTypeMapping.Default.Clone(
                converter: new ValueConverter<StateFilingStatus, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<StateFilingStatus, string, StateFilingStatus>.ConvertToEnum(v),
                    null),
                comparer: new ValueComparer<StateFilingStatus>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<StateFilingStatus>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<StateFilingStatus, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<StateFilingStatus, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<StateFilingStatus, string, StateFilingStatus>.ConvertToEnum(v),
                        null)));
            // The sentinel is given as a provider value and passed back through the converter, so
            // it becomes the enum member named "Submitted". A Status holding that member is
            // treated as not set.
            status.SetSentinelFromProviderValue("Submitted");

            var timestamp = runtimeEntityType.AddProperty(
                "Timestamp",
                typeof(DateTime),
                propertyInfo: typeof(StateFilingHistory).GetProperty("Timestamp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateFilingHistory).GetField("<Timestamp>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            timestamp.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The key has a single column, Id, and SetPrimaryKey makes it the entity's primary
            // key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational annotations to the given entity type. Only TableName carries a value;
        /// the other annotations are explicitly null.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Maps the entity to a table named StateFilingHistory. Because Schema, ViewName and
            // SqlQuery are null, queries read from this table directly.
            runtimeEntityType.AddAnnotation("Relational:TableName", "StateFilingHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
