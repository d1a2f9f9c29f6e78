/*
 * Describes how SubmissionHistory records map to a SQLite table, as runtime model metadata. Create
 * registers the entity type on the supplied RuntimeModel, adds every mapped property with its
 * reflection accessors, SQLite type mapping and nullability, then sets Id as the single-column
 * primary key. CreateAnnotations takes the entity type that Create returned and binds it to the
 * SubmissionHistory table, so Create must run first for each model.
 */
using System;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class SubmissionHistoryEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // A null baseEntityType registers SubmissionHistory as a root type with no inheritance
            // parent; the string name must match the CLR type's full name.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.SubmissionHistory",
                typeof(SubmissionHistory),
                baseEntityType);
            // Each property is reached both through its public getter and through the
            // auto-property's backing field, looked up by exact name, so renaming or turning a
            // property into a computed one breaks these lookups. For Id, OnAdd means a value is
            // produced on insert when the current value equals the sentinel. Throw means changing
            // Id after the row is saved makes SaveChanges fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(SubmissionHistory).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;
            // AddProperty is not given nullable: true here, so AckXml maps to a required column;
            // ReturnType, TrackingId and ZipPath are handled the same way.
            var ackXml = runtimeEntityType.AddProperty(
                "AckXml",
                typeof(string),
                propertyInfo: typeof(SubmissionHistory).GetProperty("AckXml", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<AckXml>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            ackXml.TypeMapping = SqliteStringTypeMapping.Default;
            // CompanyId is a plain Guid column with no value generation, so the caller must set it
            // before saving.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(SubmissionHistory).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;
            // Period is the only string property declared nullable, so it is the only text column
            // that accepts a missing value.
            var period = runtimeEntityType.AddProperty(
                "Period",
                typeof(string),
                propertyInfo: typeof(SubmissionHistory).GetProperty("Period", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<Period>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            period.TypeMapping = SqliteStringTypeMapping.Default;
            var returnType = runtimeEntityType.AddProperty(
                "ReturnType",
                typeof(string),
                propertyInfo: typeof(SubmissionHistory).GetProperty("ReturnType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<ReturnType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            returnType.TypeMapping = SqliteStringTypeMapping.Default;
            // The sentinel false marks the "unset" value EF compares against; a false Success
            // cannot be told apart from one never assigned.
            var success = runtimeEntityType.AddProperty(
                "Success",
                typeof(bool),
                propertyInfo: typeof(SubmissionHistory).GetProperty("Success", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<Success>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            // Storing bool as INTEGER suits SQLite's lack of a separate boolean type. The three
            // comparers handle change tracking, key comparison and provider values; the snapshot v
            // => v is enough because bool is a value type.
            success.TypeMapping = BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v),
                keyComparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v),
                providerValueComparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v),
                mappingInfo: new RelationalTypeMappingInfo(storeTypeName: "INTEGER"));
            // The sentinel is the earliest DateTime with Unspecified kind, so a Timestamp left at
            // its default is treated as unset.
            var timestamp = runtimeEntityType.AddProperty(
                "Timestamp",
                typeof(DateTime),
                propertyInfo: typeof(SubmissionHistory).GetProperty("Timestamp", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<Timestamp>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // The Default mapping applies no time-zone conversion, so the DateTimeKind of stored
            // values is not carried through this mapping.
            timestamp.TypeMapping = SqliteDateTimeTypeMapping.Default;
            var trackingId = runtimeEntityType.AddProperty(
                "TrackingId",
                typeof(string),
                propertyInfo: typeof(SubmissionHistory).GetProperty("TrackingId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<TrackingId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            trackingId.TypeMapping = SqliteStringTypeMapping.Default;
            var year = runtimeEntityType.AddProperty(
                "Year",
                typeof(int),
                propertyInfo: typeof(SubmissionHistory).GetProperty("Year", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<Year>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);
            // Year uses the int value itself as its hash code, and a sentinel of 0 means a Year
            // left at its default reads as unset.
            year.TypeMapping = IntTypeMapping.Default.Clone(
                comparer: new ValueComparer<int>((v1, v2) => v1 == v2, v => v, v => v),
                keyComparer: new ValueComparer<int>((v1, v2) => v1 == v2, v => v, v => v),
                providerValueComparer: new ValueComparer<int>((v1, v2) => v1 == v2, v => v, v => v),
                mappingInfo: new RelationalTypeMappingInfo(storeTypeName: "INTEGER"));
            var zipPath = runtimeEntityType.AddProperty(
                "ZipPath",
                typeof(string),
                propertyInfo: typeof(SubmissionHistory).GetProperty("ZipPath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SubmissionHistory).GetField("<ZipPath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            zipPath.TypeMapping = SqliteStringTypeMapping.Default;

            // The key holds only Id, so two SubmissionHistory rows with the same Id conflict when
            // saved.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The returned entity type is what CreateAnnotations expects as its argument.
            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Renaming this value changes the table that every SubmissionHistory query and insert
            // targets, and it must match the table present in the database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SubmissionHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
