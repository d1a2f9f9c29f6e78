using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using zendeDex.Models.Tax;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public partial class StateIncomeTaxConfigEntityType
    {
        /// <summary>
        /// Builds the runtime metadata for StateIncomeTaxConfig. Each property is bound to its
        /// auto-property backing field by its compiler-given name, so renaming a model property
        /// makes that GetField lookup return null.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // propertyCount sizes storage for the thirteen AddProperty calls below, so keep it
            // equal to them when adding or removing one. No keyCount is passed, and no key is
            // added in this method.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Tax.StateIncomeTaxConfig",
                typeof(StateIncomeTaxConfig),
                baseEntityType,
                propertyCount: 13);

            // The sentinel is the CLR default, so EF treats 0 as "not set" when it decides whether
            // a value was supplied.
            var allowanceAnnualCredit = runtimeEntityType.AddProperty(
                "AllowanceAnnualCredit",
                typeof(decimal),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("AllowanceAnnualCredit", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<AllowanceAnnualCredit>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var brackets = runtimeEntityType.AddProperty(
                "Brackets",
                typeof(List<FederalBracket>),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("Brackets", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<Brackets>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The bracket list is stored in a single string column as JSON. No comparer is set
            // here, so change tracking uses the default for List, which compares list instances.
            // Assign a new list for a change to be picked up, because editing the list in place is
            // not detected.
            brackets.SetValueConverter(new ValueConverter<List<FederalBracket>, string>(
                string (List<FederalBracket> v) => CompanyDbContext.SerializeJson(v),
                List<FederalBracket> (string v) => CompanyDbContext.DeserializeJson<FederalBracket>(v)));

            var calculationMethod = runtimeEntityType.AddProperty(
                "CalculationMethod",
                typeof(string),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("CalculationMethod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<CalculationMethod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The sentinel is DateTime.MinValue with Unspecified kind, which is the value of a
            // DateTime that was never assigned.
            var createdOnUtc = runtimeEntityType.AddProperty(
                "CreatedOnUtc",
                typeof(DateTime),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("CreatedOnUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<CreatedOnUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var flatRate = runtimeEntityType.AddProperty(
                "FlatRate",
                typeof(decimal),
                propertyInfo: typeof(FlatRateStateTaxConfig).GetProperty("FlatRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FlatRateStateTaxConfig).GetField("<FlatRate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var hasNoIncomeTaxOnWages = runtimeEntityType.AddProperty(
                "HasNoIncomeTaxOnWages",
                typeof(bool),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("HasNoIncomeTaxOnWages", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<HasNoIncomeTaxOnWages>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var localJurisdictions = runtimeEntityType.AddProperty(
                "LocalJurisdictions",
                typeof(List<LocalTaxJurisdiction>),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("LocalJurisdictions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<LocalJurisdictions>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // LocalJurisdictions uses the same JSON-in-one-column storage as Brackets. It also has
            // the same instance-based change detection, so replace the list rather than mutate it.
            localJurisdictions.SetValueConverter(new ValueConverter<List<LocalTaxJurisdiction>, string>(
                string (List<LocalTaxJurisdiction> v) => CompanyDbContext.SerializeJson(v),
                List<LocalTaxJurisdiction> (string v) => CompanyDbContext.DeserializeJson<LocalTaxJurisdiction>(v)));

            var standardDeductionMarried = runtimeEntityType.AddProperty(
                "StandardDeductionMarried",
                typeof(decimal),
                propertyInfo: typeof(FlatRateStateTaxConfig).GetProperty("StandardDeductionMarried", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FlatRateStateTaxConfig).GetField("<StandardDeductionMarried>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var standardDeductionSingle = runtimeEntityType.AddProperty(
                "StandardDeductionSingle",
                typeof(decimal),
                propertyInfo: typeof(FlatRateStateTaxConfig).GetProperty("StandardDeductionSingle", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FlatRateStateTaxConfig).GetField("<StandardDeductionSingle>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var stateCode = runtimeEntityType.AddProperty(
                "StateCode",
                typeof(string),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("StateCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<StateCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var taxYear = runtimeEntityType.AddProperty(
                "TaxYear",
                typeof(int),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("TaxYear", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<TaxYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            var updatedOnUtc = runtimeEntityType.AddProperty(
                "UpdatedOnUtc",
                typeof(DateTime),
                propertyInfo: typeof(StateIncomeTaxConfig).GetProperty("UpdatedOnUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(StateIncomeTaxConfig).GetField("<UpdatedOnUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var year = runtimeEntityType.AddProperty(
                "Year",
                typeof(int),
                propertyInfo: typeof(FlatRateStateTaxConfig).GetProperty("Year", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FlatRateStateTaxConfig).GetField("<Year>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view entries mean the type maps only to the
            // StateIncomeTaxConfigs table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "StateIncomeTaxConfigs");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // This calls the partial Customize hook. If no implementing declaration exists, the C#
            // compiler removes the call.
            Customize(runtimeEntityType);
        }

        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
