using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using zendeDex.Models.TimeTracking;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public partial class TimeTrackingSettingsEntityType
    {
        /// <summary>
        /// Builds the runtime metadata for TimeTrackingSettings, which has eight properties and a
        /// single key on the Guid Id.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // propertyCount and keyCount must match the AddProperty and AddKey calls below.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.TimeTracking.TimeTrackingSettings",
                typeof(TimeTrackingSettings),
                baseEntityType,
                propertyCount: 8,
                keyCount: 1);

            // Id is generated on add, so an Id still equal to the Guid.Empty sentinel at insert
            // gets a value from EF, and any other Id is kept. Because of Throw after save,
            // changing Id on a stored row makes SaveChanges fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // The boolean flags use false as their sentinel, so EF cannot tell an explicit false
            // from "not set".
            var autoDeductBreak = runtimeEntityType.AddProperty(
                "AutoDeductBreak",
                typeof(bool),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("AutoDeductBreak", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<AutoDeductBreak>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var autoDeductLunch = runtimeEntityType.AddProperty(
                "AutoDeductLunch",
                typeof(bool),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("AutoDeductLunch", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<AutoDeductLunch>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var breakPaidByDefault = runtimeEntityType.AddProperty(
                "BreakPaidByDefault",
                typeof(bool),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("BreakPaidByDefault", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<BreakPaidByDefault>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            // The overtime and double-time thresholds are decimal hours, and 0m is their unset
            // sentinel.
            var dailyOvertimeThresholdHours = runtimeEntityType.AddProperty(
                "DailyOvertimeThresholdHours",
                typeof(decimal),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("DailyOvertimeThresholdHours", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<DailyOvertimeThresholdHours>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var doubleTimeThresholdHours = runtimeEntityType.AddProperty(
                "DoubleTimeThresholdHours",
                typeof(decimal),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("DoubleTimeThresholdHours", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<DoubleTimeThresholdHours>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var enableDailyOvertime = runtimeEntityType.AddProperty(
                "EnableDailyOvertime",
                typeof(bool),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("EnableDailyOvertime", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<EnableDailyOvertime>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var enableDoubleTime = runtimeEntityType.AddProperty(
                "EnableDoubleTime",
                typeof(bool),
                propertyInfo: typeof(TimeTrackingSettings).GetProperty("EnableDoubleTime", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TimeTrackingSettings).GetField("<EnableDoubleTime>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            // The key can only be built from a property that already exists, so it comes after Id
            // is added. It is the only key, as keyCount: 1 declares.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // With every other relational mapping set to null, the type maps only to the
            // TimeTrackingSettings table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TimeTrackingSettings");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // This calls the partial Customize hook, and the call is dropped when no
            // implementation is declared.
            Customize(runtimeEntityType);
        }

        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
