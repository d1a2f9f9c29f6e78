/*
 * Builds the Entity Framework Core runtime metadata for the ARPaymentEntry entity, as stored
 * through the SQLite provider. Create registers the entity type on a RuntimeModel and adds its
 * eight properties. Each property is bound to its public property and the auto-property backing
 * field, and gets a SQLite type mapping. Create then makes Id the single-column primary key.
 * CreateAnnotations takes the entity type that Create returns and maps it to the ARPaymentEntries
 * table, so Create has to run first.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Query.Internal;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using zendeDex.Models.AR;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds the metadata setup for one entity type as two static steps, with no instance state.
    /// </summary>
    internal class ARPaymentEntryEntityType
    {
        /// <summary>
        /// Adds the entity type under its full CLR name. The optional base type is passed straight
        /// to AddEntityType, so it is null when ARPaymentEntry has no mapped base. Returns the
        /// built type so the caller can pass it to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.AR.ARPaymentEntry",
                typeof(ARPaymentEntry),
                baseEntityType);

            // Id is the key and is generated on add: an entity whose Id still equals the sentinel
            // Guid.Empty counts as unset and gets a value when inserted. Because afterSaveBehavior
            // is Throw, changing Id on an entity that is already saved makes the save throw
            // instead of rewriting the key.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Each Guid property (Id, CompanyId, InvoiceId) uses the same default SQLite Guid
            // mapping.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // Precision 18 with scale 4 allows 14 digits before the point and 4 after, so a value
            // such as 1234.5678 fits exactly.
            var amountPaid = runtimeEntityType.AddProperty(
                "AmountPaid",
                typeof(decimal),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("AmountPaid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<AmountPaid>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            amountPaid.TypeMapping = SqliteDecimalTypeMapping.Default;

            // Unlike Id, CompanyId has no value generation, so a new entity keeps Guid.Empty here
            // unless the application sets it.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The sentinel is default(DateTime), midnight on 1 January of year 1 with unspecified
            // kind. Nothing generates this value, so it stays at that default unless it is
            // assigned.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            var invoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(Guid),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("InvoiceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<InvoiceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            invoiceId.TypeMapping = SqliteGuidTypeMapping.Default;

            // Notes is a string marked non-nullable, so the model treats it as a required column
            // rather than an optional one.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false);
            notes.TypeMapping = SqliteStringTypeMapping.Default;

            var paymentDate = runtimeEntityType.AddProperty(
                "PaymentDate",
                typeof(DateTime),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("PaymentDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<PaymentDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            paymentDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // PaymentMethod is a plain string like Notes, with no length limit or conversion set
            // here.
            var paymentMethod = runtimeEntityType.AddProperty(
                "PaymentMethod",
                typeof(string),
                propertyInfo: typeof(ARPaymentEntry).GetProperty("PaymentMethod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ARPaymentEntry).GetField("<PaymentMethod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false);
            paymentMethod.TypeMapping = SqliteStringTypeMapping.Default;

            // The key holds only Id. CompanyId and InvoiceId get no foreign-key or index metadata
            // in this type.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the relational names for the type. The null entries state that there is no schema,
        /// view, view schema, function or raw SQL query, so only the table name takes effect.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows for this entity are read from and written to the ARPaymentEntries table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ARPaymentEntries");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
