/*
 * Builds the runtime Entity Framework Core metadata for EmployeeEmergencyContact on SQLite, so the
 * model can be used without being built by convention at startup. Create registers the entity type
 * with its properties, primary key and index. CreateForeignKey1 then links EmployeeId to the
 * principal entity's Id key. CreateAnnotations maps the entity to a table. Both later calls look
 * up the properties by name, so they depend on Create having run first on the same entity type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq.Expressions;
using System.Numerics;
using System.Reflection;
using System.Text.Json;
using HttpMethod = System.Net.Http.HttpMethod;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using zendeDex.Models;

namespace zendeDex.Database.CompiledModels
{
    internal class EmployeeEmergencyContactEntityType
    {
        /// <summary>
        /// Each property is bound to both its CLR property and its auto-property backing field,
        /// found through reflection with public and non-public instance flags. This lets EF read
        /// and write values without going through the property accessors.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.EmployeeEmergencyContact",
                typeof(EmployeeEmergencyContact),
                baseEntityType);

            // The Id value is created when the row is added, and it is written on the first save.
            // Changing Id after it has been saved throws because of the Throw after-save behavior.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(EmployeeEmergencyContact).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(EmployeeEmergencyContact).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // No valueGenerated argument is passed, so EmployeeId must be set by the caller. The
            // foreign key declared in CreateForeignKey1 is what gives this value its meaning.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(EmployeeEmergencyContact).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(EmployeeEmergencyContact).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            var isPrimary = runtimeEntityType.AddProperty(
                "IsPrimary",
                typeof(bool),
                propertyInfo: typeof(EmployeeEmergencyContact).GetProperty("IsPrimary", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(EmployeeEmergencyContact).GetField("<IsPrimary>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance),
                sentinel: false);
            // The bool is stored in an INTEGER column. The three comparers are used for change
            // tracking, for key comparison and for provider values. They compare by equality, hash
            // the value, and snapshot the value itself, which is enough because bool is an
            // immutable value type.
            isPrimary.TypeMapping = Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default.Clone(
                converter: null,
                comparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                keyComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                providerValueComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER",
                    unicode: null,
                    size: null,
                    rowVersion: null,
                    scale: null,
                    precision: null,
                    dbType: null));

            // None of the three string properties set a size or unicode flag, so they take the
            // default SQLite string mapping.
            runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(EmployeeEmergencyContact).GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(EmployeeEmergencyContact).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)).TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(EmployeeEmergencyContact).GetProperty("Phone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(EmployeeEmergencyContact).GetField("<Phone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)).TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            runtimeEntityType.AddProperty(
                "Relationship",
                typeof(string),
                propertyInfo: typeof(EmployeeEmergencyContact).GetProperty("Relationship", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                fieldInfo: typeof(EmployeeEmergencyContact).GetField("<Relationship>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)).TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Id is the only key column, and it is the key that CreateForeignKey1 finds on the
            // principal side when the principal is this same kind of entity type.
            var key = runtimeEntityType.AddKey(new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Indexing EmployeeId lets lookups of all contacts for one employee, and cascade
            // deletes, avoid a full table scan.
            var index = runtimeEntityType.AddIndex(new[] { employeeId });

            return runtimeEntityType;
        }

        /// <summary>
        /// The foreign key is required and cascades. For example, deleting the principal row whose
        /// Id equals a contact's EmployeeId also deletes that contact. This method relies on
        /// principalEntityType already having a key on its Id property.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EmployeeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only TableName carries a value here. The null function, schema, SQL query and view
        /// annotations leave the entity mapped to the EmployeeEmergencyContacts table alone.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EmployeeEmergencyContacts");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
