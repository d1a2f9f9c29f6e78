using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using zendeDex.Models.Banking;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public partial class AuditTrailLogEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // propertyCount 6 and keyCount 1 match the six AddProperty calls and the single AddKey
            // below. Adding a property or key means changing these counts too.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Banking.AuditTrailLog",
                typeof(AuditTrailLog),
                baseEntityType,
                propertyCount: 6,
                keyCount: 1);

            // Id is generated on add. The empty Guid sentinel counts as unset, so EF supplies a
            // new Guid on insert. The Throw save rule means changing the Id of a saved row raises
            // an error instead of issuing an update.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(AuditTrailLog).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuditTrailLog).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            var actionType = runtimeEntityType.AddProperty(
                "ActionType",
                typeof(string),
                propertyInfo: typeof(AuditTrailLog).GetProperty("ActionType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuditTrailLog).GetField("<ActionType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // CompanyId has no value generation, so an unset CompanyId is saved as the empty Guid.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(AuditTrailLog).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuditTrailLog).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(AuditTrailLog).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuditTrailLog).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // LoggedAt has no value generation. A log saved without setting it stores DateTime's
            // default value, year 1 with Unspecified kind.
            var loggedAt = runtimeEntityType.AddProperty(
                "LoggedAt",
                typeof(DateTime),
                propertyInfo: typeof(AuditTrailLog).GetProperty("LoggedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuditTrailLog).GetField("<LoggedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var userName = runtimeEntityType.AddProperty(
                "UserName",
                typeof(string),
                propertyInfo: typeof(AuditTrailLog).GetProperty("UserName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuditTrailLog).GetField("<UserName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query and view annotations leave the AuditTrailLogs
            // table as the only mapping target.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AuditTrailLogs");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize runs last, so an implementation can override any annotation set above.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// If no part of the class implements Customize, the compiler removes the call to it.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
