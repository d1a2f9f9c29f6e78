using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using zendeDex.Models;
using zendeDex.Models.Payroll;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public partial class PayrollSettingsEntityType
    {
        /// <summary>
        /// Builds the runtime metadata for PayrollSettings: the Id key property and
        /// DefaultPayFrequency, each bound to its auto-property backing field.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match the two properties and the one key added below.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PayrollSettings",
                typeof(PayrollSettings),
                baseEntityType,
                propertyCount: 2,
                keyCount: 1);

            // Id is generated on add, so the all-zero Guid marks it unset, and changing it after
            // the row is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(PayrollSettings).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollSettings).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            var defaultPayFrequency = runtimeEntityType.AddProperty(
                "DefaultPayFrequency",
                typeof(PayFrequency),
                propertyInfo: typeof(PayrollSettings).GetProperty("DefaultPayFrequency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollSettings).GetField("<DefaultPayFrequency>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The sentinel is given in stored form, so a DefaultPayFrequency whose stored value is
            // 0 is treated as unset.
            defaultPayFrequency.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollSettings");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // If no other part of this partial class implements Customize, the compiler drops this
            // call.
            Customize(runtimeEntityType);
        }

        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
