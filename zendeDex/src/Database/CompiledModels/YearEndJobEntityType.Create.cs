using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using zendeDex.Models.YearEnd;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal partial class YearEndJobEntityType
    {
        /// <summary>
        /// Builds the runtime metadata for YearEndJob, which has nine properties and a single key
        /// on JobId.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.YearEnd.YearEndJob",
                typeof(YearEndJob),
                baseEntityType,
                propertyCount: 9,
                keyCount: 1);

            // JobId is generated on add when it equals Guid.Empty at insert. Because of Throw
            // after save, changing it on a stored row makes SaveChanges fail.
            var jobId = runtimeEntityType.AddProperty(
                "JobId",
                typeof(Guid),
                propertyInfo: typeof(YearEndJob).GetProperty("JobId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<JobId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // Nothing here generates CompanyId. Guid.Empty only marks it as unset for EF.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(YearEndJob).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // CompletedAt is the only nullable property of this type, and it takes no sentinel.
            var completedAt = runtimeEntityType.AddProperty(
                "CompletedAt",
                typeof(DateTime?),
                propertyInfo: typeof(YearEndJob).GetProperty("CompletedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<CompletedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var errors = runtimeEntityType.AddProperty(
                "Errors",
                typeof(List<string>),
                propertyInfo: typeof(YearEndJob).GetProperty("Errors", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<Errors>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Each string list is stored as one string column through the AppDbContext helpers.
            // GeneratedDocuments and GeneratedFiles use the same pair, so all three lists share
            // one stored format.
            errors.SetValueConverter(new ValueConverter<List<string>, string>(
                string (List<string> v) => AppDbContext.SerializeStringList(v),
                List<string> (string v) => AppDbContext.DeserializeStringList(v)));
            // This comparer makes edits to the tracked list visible. Equality and hashing come
            // from the AppDbContext helpers, and the snapshot is a ToList copy. For example,
            // adding a third error to a two-item list leaves the snapshot at two items, so
            // SaveChanges sees a difference and writes the column.
            errors.SetComparer(new ValueComparer<List<string>>(
                bool (List<string> a, List<string> b) => AppDbContext.CompareStringLists(a, b),
                int (List<string> values) => AppDbContext.GetStringListHashCode(values),
                List<string> (List<string> values) => values.ToList()));

            var generatedDocuments = runtimeEntityType.AddProperty(
                "GeneratedDocuments",
                typeof(List<string>),
                propertyInfo: typeof(YearEndJob).GetProperty("GeneratedDocuments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<GeneratedDocuments>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            generatedDocuments.SetValueConverter(new ValueConverter<List<string>, string>(
                string (List<string> v) => AppDbContext.SerializeStringList(v),
                List<string> (string v) => AppDbContext.DeserializeStringList(v)));
            // The comparer matches the one on Errors, so in-place edits are detected here too.
            generatedDocuments.SetComparer(new ValueComparer<List<string>>(
                bool (List<string> a, List<string> b) => AppDbContext.CompareStringLists(a, b),
                int (List<string> values) => AppDbContext.GetStringListHashCode(values),
                List<string> (List<string> values) => values.ToList()));

            var generatedFiles = runtimeEntityType.AddProperty(
                "GeneratedFiles",
                typeof(List<string>),
                propertyInfo: typeof(YearEndJob).GetProperty("GeneratedFiles", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<GeneratedFiles>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            generatedFiles.SetValueConverter(new ValueConverter<List<string>, string>(
                string (List<string> v) => AppDbContext.SerializeStringList(v),
                List<string> (string v) => AppDbContext.DeserializeStringList(v)));
            // The comparer matches the one on Errors, so in-place edits are detected here too.
            generatedFiles.SetComparer(new ValueComparer<List<string>>(
                bool (List<string> a, List<string> b) => AppDbContext.CompareStringLists(a, b),
                int (List<string> values) => AppDbContext.GetStringListHashCode(values),
                List<string> (List<string> values) => values.ToList()));

            var startedAt = runtimeEntityType.AddProperty(
                "StartedAt",
                typeof(DateTime),
                propertyInfo: typeof(YearEndJob).GetProperty("StartedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<StartedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Status is an enum whose provider type is string, so the column holds text rather
            // than a number.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(YearEndJobStatus),
                propertyInfo: typeof(YearEndJob).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string and converted back through the property's
            // converter. As a result, a Status of Pending counts as unset.
            status.SetSentinelFromProviderValue("Pending");

            var year = runtimeEntityType.AddProperty(
                "Year",
                typeof(int),
                propertyInfo: typeof(YearEndJob).GetProperty("Year", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(YearEndJob).GetField("<Year>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // JobId is the sole primary key, and it must be added after the property it
            // references.
            var key = runtimeEntityType.AddKey(
                new[] { jobId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }
    }
}
