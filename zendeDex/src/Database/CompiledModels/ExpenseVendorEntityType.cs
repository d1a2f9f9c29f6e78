#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class ExpenseVendorEntityType
    {
        /// <summary>
        /// A null baseEntityType registers ExpenseVendor as a root type with no parent. The
        /// returned entity type is what CreateAnnotations expects.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // With sharedClrType false, the ExpenseVendor CLR type maps to this single entity
            // type, which the model looks up by the given name string.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Expenses.ExpenseVendor",
                typeof(zendeDex.Models.Expenses.ExpenseVendor),
                baseEntityType,
                sharedClrType: false);

            // OnAdd lets EF supply a Guid when an entity is added without a key. Throw makes
            // SaveChanges fail if a saved entity's Id is changed, so keys are never updated in
            // place. PreferField makes EF read and write the field directly, skipping any setter
            // logic. Field names follow the <Name>k__BackingField pattern C# uses for
            // auto-properties, so giving a property an explicit field makes that lookup find
            // nothing.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                propertyInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            // SQLite has no native Guid column type, so the provider's Guid mapping decides how
            // the value is stored.
            id.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Never means EF does not fill CompanyId, so code creating a vendor must set it before
            // saving.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(System.Guid),
                propertyInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetProperty("CompanyId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetField("<CompanyId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // CreatedAt is also never generated, so the application must stamp the time itself.
            // The SQLite date-time mapping handles conversion to and from the column.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(System.DateTime),
                propertyInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetProperty("CreatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetField("<CreatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: new System.DateTime(1, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified));
            createdAt.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // The three string properties pass no value-generation or save-behavior arguments, so
            // they take the library defaults.
            var defaultCategory = runtimeEntityType.AddProperty(
                "DefaultCategory",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetProperty("DefaultCategory", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetField("<DefaultCategory>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            defaultCategory.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var defaultPaymentMethod = runtimeEntityType.AddProperty(
                "DefaultPaymentMethod",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetProperty("DefaultPaymentMethod", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetField("<DefaultPaymentMethod>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            defaultPaymentMethod.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(zendeDex.Models.Expenses.ExpenseVendor).GetField("<Name>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            name.TypeMapping = Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The key consists of Id alone, and SetPrimaryKey makes it the identity EF uses for
            // change tracking.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Names are unique per company rather than globally. For example, inserting (company
            // A, "Fuel") twice violates the index, while (A, "Fuel") and (B, "Fuel") can coexist.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, name },
                unique: true);

            // The caller passes this object on to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// The relational layer reads these annotations. The null entries leave no function,
        /// schema, raw SQL or view mapping, so the entity maps to a plain table only.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries target this table name, so it must match the actual table in the SQLite
            // database.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ExpenseVendors");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
