/*
 * Describes how the IncomeType entity maps to SQLite in an EF Core runtime model. Create registers
 * the entity on the supplied model and adds six scalar properties, each bound to both its public
 * property and its auto-property backing field and given an explicit SQLite type mapping. It then
 * sets the primary key and a unique index. CreateAnnotations attaches the relational table
 * settings to the entity that Create returns, so Create must run first.
 */
using System;
using System.Reflection;
using zendeDex.Models.Income;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;

namespace zendeDex.Database.CompiledModels;

internal class IncomeTypeEntityType
{
    /// <summary>
    /// A null baseEntityType registers IncomeType with no base type in the model. The returned
    /// entity is what the caller later passes to CreateAnnotations.
    /// </summary>
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
        var runtimeEntityType = model.AddEntityType(
            "zendeDex.Models.Income.IncomeType",
            typeof(IncomeType),
            baseEntityType);

        // OnAdd lets EF supply a key on insert when none is set, and Throw makes any change to Id
        // after saving raise an exception. The fieldInfo binding lets EF read and write the
        // backing field directly instead of going through the setter.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(Guid),
            propertyInfo: typeof(IncomeType).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(IncomeType).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            valueGenerated: ValueGenerated.OnAdd,
            afterSaveBehavior: PropertySaveBehavior.Throw,
            sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
        // The runtime model infers no mappings, so every property is given its mapping explicitly
        // here.
        id.TypeMapping = SqliteGuidTypeMapping.Default;

        // Never means EF does not generate this value, so the application must assign the owning
        // company before saving.
        var companyId = runtimeEntityType.AddProperty(
            "CompanyId",
            typeof(Guid),
            propertyInfo: typeof(IncomeType).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(IncomeType).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            valueGenerated: ValueGenerated.Never,
            sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
        companyId.TypeMapping = SqliteGuidTypeMapping.Default;

        var createdAt = runtimeEntityType.AddProperty(
            "CreatedAt",
            typeof(DateTime),
            propertyInfo: typeof(IncomeType).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(IncomeType).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            valueGenerated: ValueGenerated.Never,
            sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
        createdAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

        // The string properties have no sentinel, and they share the string mapping set just
        // below.
        var defaultCategory = runtimeEntityType.AddProperty(
            "DefaultCategory",
            typeof(string),
            propertyInfo: typeof(IncomeType).GetProperty("DefaultCategory", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(IncomeType).GetField("<DefaultCategory>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            valueGenerated: ValueGenerated.Never);
        defaultCategory.TypeMapping = SqliteStringTypeMapping.Default;

        var defaultStore = runtimeEntityType.AddProperty(
            "DefaultStore",
            typeof(string),
            propertyInfo: typeof(IncomeType).GetProperty("DefaultStore", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(IncomeType).GetField("<DefaultStore>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            valueGenerated: ValueGenerated.Never);
        defaultStore.TypeMapping = SqliteStringTypeMapping.Default;

        var name = runtimeEntityType.AddProperty(
            "Name",
            typeof(string),
            propertyInfo: typeof(IncomeType).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(IncomeType).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            valueGenerated: ValueGenerated.Never);
        name.TypeMapping = SqliteStringTypeMapping.Default;

        // The key uses Id alone, so each row is identified by one Guid.
        var key = runtimeEntityType.AddKey(
            new[] { id });
        runtimeEntityType.SetPrimaryKey(key);

        // The index is unique over the pair (CompanyId, Name). A name may repeat across companies
        // but not within one. For example, two "Salary" types under company A are rejected on
        // save, while one under A and one under B are allowed.
        var index = runtimeEntityType.AddIndex(
            new[] { companyId, name },
            unique: true);

        return runtimeEntityType;
    }

    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        // The table name is the only non-null annotation, so the entity maps to IncomeTypes. The
        // null entries leave the schema default and map no function, view or raw SQL query.
        runtimeEntityType.AddAnnotation("Relational:TableName", "IncomeTypes");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
