/*
 * Builds Entity Framework Core's runtime metadata for the IncomeTransaction entity, for use with
 * the SQLite provider. Create registers the entity with the model, maps eleven properties onto
 * their auto-property backing fields, sets the primary key and adds three lookup indexes.
 * CreateAnnotations then attaches the relational settings that map the entity to the
 * IncomeTransactions table. The indexes refer to property objects returned earlier in Create, so
 * the properties must be added before the key and indexes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class IncomeTransactionEntityType
    {
        /// <summary>
        /// Returns the registered entity type. When baseEntityType is null, the entity is
        /// registered with no base type; otherwise it joins that type's hierarchy.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Income.IncomeTransaction",
                typeof(global::zendeDex.Models.Income.IncomeTransaction),
                baseEntityType);

            // Each property is bound to its public instance property declared on IncomeTransaction
            // itself (DeclaredOnly excludes inherited ones) and to the auto-property backing field
            // named <Name>k__BackingField. With PreferField, EF reads and writes that field
            // directly and does not call the setter.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            // Each TypeMapping is assigned directly, so this property's SQLite mapping is fixed
            // here.
            id.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("Amount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<Amount>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                precision: 18,
                scale: 4,
                sentinel: decimal.Zero);
            amount.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("Category", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<Category>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            category.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // CompanyId has no value generation, so its Guid.Empty sentinel only marks the CLR
            // default; every index below starts with this column.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("CompanyId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<CompanyId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new System.Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The sentinel is DateTime.MinValue with Unspecified kind, the CLR default for an
            // unset DateTime.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("CreatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<CreatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new System.DateTime(1, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified));
            createdAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("Description", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<Description>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            description.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var incomeType = runtimeEntityType.AddProperty(
                "IncomeType",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("IncomeType", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<IncomeType>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            incomeType.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var paymentMethod = runtimeEntityType.AddProperty(
                "PaymentMethod",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("PaymentMethod", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<PaymentMethod>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            paymentMethod.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var referenceNumber = runtimeEntityType.AddProperty(
                "ReferenceNumber",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("ReferenceNumber", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<ReferenceNumber>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            referenceNumber.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            var store = runtimeEntityType.AddProperty(
                "Store",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("Store", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<Store>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);
            store.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // TransactionDate is the last column of every index, so after equality matches on the
            // columns before it, a date range can be read from the index in order.
            var transactionDate = runtimeEntityType.AddProperty(
                "TransactionDate",
                typeof(System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetProperty("TransactionDate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Income.IncomeTransaction).GetField("<TransactionDate>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new System.DateTime(1, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified));
            transactionDate.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // The key has to exist on the entity before SetPrimaryKey can make it the primary key;
            // it consists of Id alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The indexes are declared without a unique flag, so duplicate column combinations are
            // allowed. This one serves lookups by company and date.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, transactionDate });

            // Narrows a company's rows by IncomeType before TransactionDate, for example one
            // income type within a date range.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, incomeType, transactionDate });

            // Four columns: company, Store, Category, then date. A query that skips Store can
            // still use the leading CompanyId part.
            var index1 = runtimeEntityType.AddIndex(
                new[] { companyId, store, category, transactionDate });

            return runtimeEntityType;
        }

        /// <summary>
        /// Expects the entity type returned by Create. It sets only relational annotations and adds
        /// no properties or keys.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null FunctionName, SqlQuery, ViewName and ViewSchema mean the entity is not mapped
            // to a database function, a raw SQL query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows of this entity are stored in, and queried from, the IncomeTransactions table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "IncomeTransactions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
