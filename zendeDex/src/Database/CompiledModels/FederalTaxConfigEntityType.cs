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
    public partial class FederalTaxConfigEntityType
    {
        /// <summary>
        /// Builds the runtime entry for FederalTaxConfig. Unlike EFileTransmissionRecordEntityType,
        /// it passes no tracking strategy, save behavior or value generation, so the AddEntityType
        /// and AddProperty defaults apply to the type and every property.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // propertyCount is 13, matching the AddProperty calls below: three bracket lists, two
            // timestamps, seven decimals and TaxYear. Adding or removing a property means updating
            // this count too.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Tax.FederalTaxConfig",
                typeof(FederalTaxConfig),
                baseEntityType,
                propertyCount: 13);

            var brackets = runtimeEntityType.AddProperty(
                "Brackets",
                typeof(List<FederalBracket>),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("Brackets", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<Brackets>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Each bracket list is stored as a single JSON text column through the
            // CompanyDbContext helpers. A list read back is a new instance built from that text.
            // The same converter pair is repeated for all three lists, so any change to the stored
            // format must be made in each.
            brackets.SetValueConverter(new ValueConverter<List<FederalBracket>, string>(
                string (List<FederalBracket> v) => CompanyDbContext.SerializeJson(v),
                List<FederalBracket> (string v) => CompanyDbContext.DeserializeJson<FederalBracket>(v)));

            var bracketsHeadOfHousehold = runtimeEntityType.AddProperty(
                "BracketsHeadOfHousehold",
                typeof(List<FederalBracket>),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("BracketsHeadOfHousehold", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<BracketsHeadOfHousehold>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Same JSON conversion as Brackets; BracketsMarried below uses it as well.
            bracketsHeadOfHousehold.SetValueConverter(new ValueConverter<List<FederalBracket>, string>(
                string (List<FederalBracket> v) => CompanyDbContext.SerializeJson(v),
                List<FederalBracket> (string v) => CompanyDbContext.DeserializeJson<FederalBracket>(v)));

            var bracketsMarried = runtimeEntityType.AddProperty(
                "BracketsMarried",
                typeof(List<FederalBracket>),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("BracketsMarried", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<BracketsMarried>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            bracketsMarried.SetValueConverter(new ValueConverter<List<FederalBracket>, string>(
                string (List<FederalBracket> v) => CompanyDbContext.SerializeJson(v),
                List<FederalBracket> (string v) => CompanyDbContext.DeserializeJson<FederalBracket>(v)));

            // No value generation is configured, so CreatedOnUtc holds only what the caller
            // assigns. Left unset, it stays at DateTime.MinValue, the sentinel.
            var createdOnUtc = runtimeEntityType.AddProperty(
                "CreatedOnUtc",
                typeof(DateTime),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("CreatedOnUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<CreatedOnUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // The decimal amounts use 0m as sentinel, so to EF a zero amount and an unset one look
            // the same. This matters only where a store default exists.
            var medicareAdditionalThreshold = runtimeEntityType.AddProperty(
                "MedicareAdditionalThreshold",
                typeof(decimal),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("MedicareAdditionalThreshold", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<MedicareAdditionalThreshold>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var socialSecurityWageBase = runtimeEntityType.AddProperty(
                "SocialSecurityWageBase",
                typeof(decimal),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("SocialSecurityWageBase", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<SocialSecurityWageBase>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var standardDeduction = runtimeEntityType.AddProperty(
                "StandardDeduction",
                typeof(decimal),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("StandardDeduction", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<StandardDeduction>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var standardDeductionHeadOfHousehold = runtimeEntityType.AddProperty(
                "StandardDeductionHeadOfHousehold",
                typeof(decimal),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("StandardDeductionHeadOfHousehold", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<StandardDeductionHeadOfHousehold>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var standardDeductionMarried = runtimeEntityType.AddProperty(
                "StandardDeductionMarried",
                typeof(decimal),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("StandardDeductionMarried", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<StandardDeductionMarried>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            // No precision or scale is set here for SupplementalRate or the other decimals, so the
            // model places no limit on their digits.
            var supplementalRate = runtimeEntityType.AddProperty(
                "SupplementalRate",
                typeof(decimal),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("SupplementalRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<SupplementalRate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            // Nothing in this model makes TaxYear unique, so several rows can carry the same year.
            var taxYear = runtimeEntityType.AddProperty(
                "TaxYear",
                typeof(int),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("TaxYear", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<TaxYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // Nothing here refreshes UpdatedOnUtc on save; the caller must set it on each change.
            var updatedOnUtc = runtimeEntityType.AddProperty(
                "UpdatedOnUtc",
                typeof(DateTime),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("UpdatedOnUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<UpdatedOnUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var withholdingAllowanceAnnualValue = runtimeEntityType.AddProperty(
                "WithholdingAllowanceAnnualValue",
                typeof(decimal),
                propertyInfo: typeof(FederalTaxConfig).GetProperty("WithholdingAllowanceAnnualValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FederalTaxConfig).GetField("<WithholdingAllowanceAnnualValue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FederalTaxConfigs");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize runs after the table annotations, so anything it adds or overrides takes
            // effect. If no part of the class implements it, the compiler removes this call.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// A partial method without an access modifier must return void, and its implementation, if
        /// any, lives in another part of this partial class.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
