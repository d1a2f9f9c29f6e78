/*
 * Builds Entity Framework Core runtime metadata that maps the ARInvoice entity to SQLite. Create
 * registers the entity type on the given RuntimeModel and binds each persisted property to its
 * public property and auto-property backing field. It then assigns a SQLite type mapping to each
 * property and declares the primary key and two composite indexes over those properties. The
 * property variables from the earlier steps are passed to AddKey and AddIndex, so every property
 * must be added before the key and indexes that list it. CreateAnnotations is a separate step that
 * takes the returned entity type and attaches relational annotations, chiefly the table name.
 * Status is the one property with a custom mapping: it stores the enum as its member name in a
 * text column.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using zendeDex.Models.AR;

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Keeps no state of its own; each method works only on the model or entity type it is given.
    /// </summary>
    internal class ARInvoiceEntityType
    {
        /// <summary>
        /// The entity type is registered under the CLR full name of ARInvoice. baseEntityType
        /// defaults to null, so no base type is set unless the caller passes one. The returned
        /// entity type is the object CreateAnnotations expects.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.AR.ARInvoice",
                typeof(ARInvoice),
                baseEntityType);

            // ValueGenerated.OnAdd lets EF supply a key when an entity is added while its Id still
            // equals the sentinel, the empty Guid. PropertySaveBehavior.Throw makes EF raise an
            // exception if Id is changed after the entity has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(ARInvoice).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Precision 18 with scale 4 leaves at most 14 digits before the point and 4 after, for
            // example 12345678901234.5678. EF treats the sentinel 0m as the not-set value for this
            // property. The same settings repeat on Subtotal, TaxAmount and TotalAmount.
            var amountPaid = runtimeEntityType.AddProperty(
                "AmountPaid",
                typeof(decimal),
                propertyInfo: typeof(ARInvoice).GetProperty("AmountPaid", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<AmountPaid>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            amountPaid.TypeMapping = SqliteDecimalTypeMapping.Default;

            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(string),
                propertyInfo: typeof(ARInvoice).GetProperty("Category", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<Category>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly));
            category.TypeMapping = SqliteStringTypeMapping.Default;

            // Unlike Id, CompanyId has no value generation, so nothing in this mapping fills it.
            // It is the leading column of both indexes declared below.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(ARInvoice).GetProperty("CompanyId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<CompanyId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The sentinel is DateTime.MinValue with Unspecified kind. No value generation is
            // configured for this or the other date properties, so this mapping never fills them.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(ARInvoice).GetProperty("CreatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<CreatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var customerName = runtimeEntityType.AddProperty(
                "CustomerName",
                typeof(string),
                propertyInfo: typeof(ARInvoice).GetProperty("CustomerName", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<CustomerName>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly));
            customerName.TypeMapping = SqliteStringTypeMapping.Default;

            var dueDate = runtimeEntityType.AddProperty(
                "DueDate",
                typeof(DateTime),
                propertyInfo: typeof(ARInvoice).GetProperty("DueDate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<DueDate>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            dueDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var invoiceDate = runtimeEntityType.AddProperty(
                "InvoiceDate",
                typeof(DateTime),
                propertyInfo: typeof(ARInvoice).GetProperty("InvoiceDate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<InvoiceDate>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            invoiceDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Mapped as an ordinary string column; the mapping neither parses nor checks the JSON
            // text it holds.
            var lineItemsJson = runtimeEntityType.AddProperty(
                "LineItemsJson",
                typeof(string),
                propertyInfo: typeof(ARInvoice).GetProperty("LineItemsJson", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<LineItemsJson>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly));
            lineItemsJson.TypeMapping = SqliteStringTypeMapping.Default;

            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(ARInvoice).GetProperty("Notes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<Notes>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly));
            notes.TypeMapping = SqliteStringTypeMapping.Default;

            // providerPropertyType string means the enum value is converted before it reaches the
            // database. The type mapping on the next statement supplies that conversion.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(ARInvoiceStatus),
                propertyInfo: typeof(ARInvoice).GetProperty("Status", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<Status>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            // Writing calls ToString, so the member named Unpaid is stored as the text "Unpaid".
            // Reading parses the stored name back into the enum. Renaming an enum member therefore
            // changes the stored text, and rows already holding the old name will no longer match
            // it.
            status.TypeMapping = ((RelationalTypeMapping)SqliteStringTypeMapping.Default).Clone(
                converter: new ValueConverter<ARInvoiceStatus, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<ARInvoiceStatus, string, ARInvoiceStatus>.ConvertToEnum(v)),
                comparer: new ValueComparer<ARInvoiceStatus>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<ARInvoiceStatus>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<ARInvoiceStatus, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<ARInvoiceStatus, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<ARInvoiceStatus, string, ARInvoiceStatus>.ConvertToEnum(v))));
            // The provider value "Unpaid" is converted through the mapping set above, so the enum
            // member named Unpaid becomes the not-set sentinel rather than the enum's zero value.
            // This call depends on the TypeMapping already being assigned.
            status.SetSentinelFromProviderValue("Unpaid");

            var storeLocation = runtimeEntityType.AddProperty(
                "StoreLocation",
                typeof(string),
                propertyInfo: typeof(ARInvoice).GetProperty("StoreLocation", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<StoreLocation>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly));
            storeLocation.TypeMapping = SqliteStringTypeMapping.Default;

            var subtotal = runtimeEntityType.AddProperty(
                "Subtotal",
                typeof(decimal),
                propertyInfo: typeof(ARInvoice).GetProperty("Subtotal", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<Subtotal>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            subtotal.TypeMapping = SqliteDecimalTypeMapping.Default;

            var taxAmount = runtimeEntityType.AddProperty(
                "TaxAmount",
                typeof(decimal),
                propertyInfo: typeof(ARInvoice).GetProperty("TaxAmount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<TaxAmount>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            taxAmount.TypeMapping = SqliteDecimalTypeMapping.Default;

            var totalAmount = runtimeEntityType.AddProperty(
                "TotalAmount",
                typeof(decimal),
                propertyInfo: typeof(ARInvoice).GetProperty("TotalAmount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<TotalAmount>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);
            totalAmount.TypeMapping = SqliteDecimalTypeMapping.Default;

            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTime),
                propertyInfo: typeof(ARInvoice).GetProperty("UpdatedAt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARInvoice).GetField("<UpdatedAt>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            updatedAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // The primary key consists of Id alone. AddKey only creates the key, and SetPrimaryKey
            // is what marks it as the primary one.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Column order is CompanyId, then CustomerName, then InvoiceDate. The index fits
            // lookups that filter on CompanyId, optionally narrowed by CustomerName and then
            // InvoiceDate. No unique flag is passed, so duplicate combinations are allowed.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, customerName, invoiceDate });

            // The second index leads with CompanyId, then DueDate, then Status. For example, it
            // fits a search for one company's invoices by due date. The variable is not used
            // again.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, dueDate, status });

            // The caller still has to pass this entity type to CreateAnnotations to give it
            // relational settings such as the table name.
            return runtimeEntityType;
        }

        /// <summary>
        /// The annotations are added directly to the runtime entity type. The null values for
        /// function, schema, SQL query, view and view schema leave only the table name set, so the
        /// entity maps to a plain table.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for ARInvoice target this table name, so the table in the database
            // has to carry the same name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ARInvoices");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
