/*
 * Registers the WorkersCompClassCode entity with an Entity Framework Core RuntimeModel and maps it
 * to a SQLite table. Create adds the entity type and its seven properties, binding each to its
 * public property and auto-property backing field and giving it a SQLite type mapping. It then
 * makes Id the primary key. CreateAnnotations takes the RuntimeEntityType that Create returns, so
 * it must run after Create, and names the table WorkersCompClassCodes.
 */
using System;
using System.Reflection;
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
    internal class WorkersCompClassCodeEntityType
    {
        /// <summary>
        /// A null baseEntityType, the default, is passed straight to AddEntityType and registers
        /// the type with no base type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.WorkersCompClassCode",
                typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode),
                baseEntityType);

            // Id gets a value on add: an entity still holding the empty Guid sentinel receives a
            // new Guid when added, while one with a Guid already set keeps it. Because
            // afterSaveBehavior is Throw, changing Id on an entity that has already been saved
            // makes SaveChanges throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the provider's default Guid mapping; the same mapping is set on CompanyId
            // below.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Active has no value generation, so the false sentinel only marks the CLR default and
            // does not trigger any store-generated value.
            var active = runtimeEntityType.AddProperty(
                "Active",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetProperty("Active", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetField("<Active>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            // All three comparers use plain equality and bool's own hash, and the snapshot lambda
            // returns the value itself because bool is a value type. Storing it as INTEGER puts
            // true and false in the column as 1 and 0.
            active.TypeMapping = BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<bool>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // No length limit is set here, so the default string mapping applies to ClassCode;
            // Description and StateCode below are mapped the same way.
            var classCode = runtimeEntityType.AddProperty(
                "ClassCode",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetProperty("ClassCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetField("<ClassCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            classCode.TypeMapping = SqliteStringTypeMapping.Default;

            // Unlike Id, CompanyId has no ValueGenerated setting, so whatever the entity holds is
            // written as is, including Guid.Empty.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            description.TypeMapping = SqliteStringTypeMapping.Default;

            // Precision 18 with scale 4 allows four digits after the point and fourteen before it,
            // so 0.1234 fits and the largest value is 99,999,999,999,999.9999.
            var ratePerHundred = runtimeEntityType.AddProperty(
                "RatePerHundred",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetProperty("RatePerHundred", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetField("<RatePerHundred>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            ratePerHundred.TypeMapping = SqliteDecimalTypeMapping.Default;

            var stateCode = runtimeEntityType.AddProperty(
                "StateCode",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetProperty("StateCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Payroll.WorkersCompClassCode).GetField("<StateCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            stateCode.TypeMapping = SqliteStringTypeMapping.Default;

            // The key has one column, Id, and becomes the primary key that tracking and updates go
            // through.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query, view and view schema annotations, together
            // with the table name below, map the entity to a plain table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkersCompClassCodes");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
