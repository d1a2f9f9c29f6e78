using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using zendeDex.Models.Payroll;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public partial class PayrollBatchEntityType
    {
        /// <summary>
        /// Registers PayrollBatch in the runtime model and builds its property list and primary
        /// key. Annotations are attached separately by CreateAnnotations. baseEntityType stays null
        /// unless PayrollBatch is mapped as a derived type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // propertyCount and keyCount presize the entity's storage and must match what is added
            // below: 42 AddProperty calls and one AddKey. Adding or removing a property means
            // changing propertyCount too.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Payroll.PayrollBatch",
                typeof(PayrollBatch),
                baseEntityType,
                propertyCount: 42,
                keyCount: 1);

            // Each property is looked up with DeclaredOnly, so it must be declared on PayrollBatch
            // itself and not inherited. The "<Name>k__BackingField" lookup matches only an
            // auto-property. Giving a property an explicit field makes GetField return null for
            // that name. The key comes first and the rest follow in name order.
            var batchId = runtimeEntityType.AddProperty(
                "BatchId",
                typeof(Guid),
                propertyInfo: typeof(PayrollBatch).GetProperty("BatchId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<BatchId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            var achProviderStatus = runtimeEntityType.AddProperty(
                "AchProviderStatus",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("AchProviderStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<AchProviderStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var achProviderSubmittedAtUtc = runtimeEntityType.AddProperty(
                "AchProviderSubmittedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("AchProviderSubmittedAtUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<AchProviderSubmittedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // ApprovalStatus is stored as its string name (providerPropertyType string), not as
            // its numeric value. Renaming an enum member changes what is written, and rows already
            // holding the old name no longer map to any member.
            var approvalStatus = runtimeEntityType.AddProperty(
                "ApprovalStatus",
                typeof(PayrollBatchApprovalStatus),
                propertyInfo: typeof(PayrollBatch).GetProperty("ApprovalStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ApprovalStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            // The sentinel is given as the stored string and run back through the enum-to-string
            // conversion. "NotReviewed" must therefore remain a PayrollBatchApprovalStatus member
            // name, or the conversion cannot map it. A batch holding that member is treated as
            // having no explicit value when it is inserted.
            approvalStatus.SetSentinelFromProviderValue("NotReviewed");

            var approvedAt = runtimeEntityType.AddProperty(
                "ApprovedAt",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("ApprovedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ApprovedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var approvedBy = runtimeEntityType.AddProperty(
                "ApprovedBy",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("ApprovedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ApprovedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // 0 is the CLR default and marks "not set". A quarter of 0 cannot be told apart from
            // an unset one.
            var calendarQuarter = runtimeEntityType.AddProperty(
                "CalendarQuarter",
                typeof(int),
                propertyInfo: typeof(PayrollBatch).GetProperty("CalendarQuarter", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<CalendarQuarter>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // As with CalendarQuarter, 0 is the unset marker for the year.
            var calendarYear = runtimeEntityType.AddProperty(
                "CalendarYear",
                typeof(int),
                propertyInfo: typeof(PayrollBatch).GetProperty("CalendarYear", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<CalendarYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // The empty-Guid sentinel only marks "unset" here. There is no value generation on
            // CompanyId, so a batch saved without a company keeps Guid.Empty.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(Guid),
                propertyInfo: typeof(PayrollBatch).GetProperty("CompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<CompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // Plain nullable Guid with no foreign key or navigation in this model. Nothing here
            // keeps it pointing at an existing batch.
            var correctionSourceBatchId = runtimeEntityType.AddProperty(
                "CorrectionSourceBatchId",
                typeof(Guid?),
                propertyInfo: typeof(PayrollBatch).GetProperty("CorrectionSourceBatchId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<CorrectionSourceBatchId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The sentinel is default(DateTime), 0001-01-01 with Unspecified kind. A CreatedAt
            // never assigned looks unset rather than like a real date.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(PayrollBatch).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Money totals use 0m as the unset marker. A batch whose total really is zero looks
            // the same as one never filled in.
            var directDepositTotal = runtimeEntityType.AddProperty(
                "DirectDepositTotal",
                typeof(decimal),
                propertyInfo: typeof(PayrollBatch).GetProperty("DirectDepositTotal", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<DirectDepositTotal>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            // Not marked nullable, unlike the string properties, so the JSON column is mapped as
            // required.
            var employees = runtimeEntityType.AddProperty(
                "Employees",
                typeof(List<PayrollBatchEmployeeItem>),
                propertyInfo: typeof(PayrollBatch).GetProperty("Employees", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<Employees>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The whole employee list lives in one string column as JSON, not in a related table.
            // Items are not tracked as separate entities and cannot be queried or keyed
            // individually. Serialization format and tolerance of bad JSON depend on
            // CompanyDbContext.SerializeJson and DeserializeJson.
            employees.SetValueConverter(new ValueConverter<List<PayrollBatchEmployeeItem>, string>(
                string (List<PayrollBatchEmployeeItem> v) => CompanyDbContext.SerializeJson(v),
                List<PayrollBatchEmployeeItem> (string v) => CompanyDbContext.DeserializeJson<PayrollBatchEmployeeItem>(v)));

            var employerPayrollTaxRemittanceDate = runtimeEntityType.AddProperty(
                "EmployerPayrollTaxRemittanceDate",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("EmployerPayrollTaxRemittanceDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<EmployerPayrollTaxRemittanceDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var finalizedAt = runtimeEntityType.AddProperty(
                "FinalizedAt",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("FinalizedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<FinalizedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var finalizedBy = runtimeEntityType.AddProperty(
                "FinalizedBy",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("FinalizedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<FinalizedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var finalizedImportCode = runtimeEntityType.AddProperty(
                "FinalizedImportCode",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("FinalizedImportCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<FinalizedImportCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var importSourceFileName = runtimeEntityType.AddProperty(
                "ImportSourceFileName",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("ImportSourceFileName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ImportSourceFileName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var importedBy = runtimeEntityType.AddProperty(
                "ImportedBy",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("ImportedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ImportedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var importedOnUtc = runtimeEntityType.AddProperty(
                "ImportedOnUtc",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("ImportedOnUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ImportedOnUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // For the bool flags, false is both the CLR default and the sentinel. Only true is
            // seen as an explicitly set value.
            var includeQuarterlyPrint = runtimeEntityType.AddProperty(
                "IncludeQuarterlyPrint",
                typeof(bool),
                propertyInfo: typeof(PayrollBatch).GetProperty("IncludeQuarterlyPrint", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<IncludeQuarterlyPrint>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var isCorrectionBatch = runtimeEntityType.AddProperty(
                "IsCorrectionBatch",
                typeof(bool),
                propertyInfo: typeof(PayrollBatch).GetProperty("IsCorrectionBatch", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<IsCorrectionBatch>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var isPeriodLocked = runtimeEntityType.AddProperty(
                "IsPeriodLocked",
                typeof(bool),
                propertyInfo: typeof(PayrollBatch).GetProperty("IsPeriodLocked", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<IsPeriodLocked>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var nachaFilePath = runtimeEntityType.AddProperty(
                "NachaFilePath",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("NachaFilePath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<NachaFilePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var nachaGeneratedAt = runtimeEntityType.AddProperty(
                "NachaGeneratedAt",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("NachaGeneratedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<NachaGeneratedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var nachaSentAt = runtimeEntityType.AddProperty(
                "NachaSentAt",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("NachaSentAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<NachaSentAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // PayDate, PayPeriodStart and PayPeriodEnd are non-nullable DateTime columns. They
            // share the default(DateTime) sentinel, so each must be assigned before save or it is
            // written as 0001-01-01.
            var payDate = runtimeEntityType.AddProperty(
                "PayDate",
                typeof(DateTime),
                propertyInfo: typeof(PayrollBatch).GetProperty("PayDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<PayDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var payPeriodEnd = runtimeEntityType.AddProperty(
                "PayPeriodEnd",
                typeof(DateTime),
                propertyInfo: typeof(PayrollBatch).GetProperty("PayPeriodEnd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<PayPeriodEnd>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var payPeriodStart = runtimeEntityType.AddProperty(
                "PayPeriodStart",
                typeof(DateTime),
                propertyInfo: typeof(PayrollBatch).GetProperty("PayPeriodStart", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<PayPeriodStart>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var periodLockedAt = runtimeEntityType.AddProperty(
                "PeriodLockedAt",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("PeriodLockedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<PeriodLockedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var periodLockedBy = runtimeEntityType.AddProperty(
                "PeriodLockedBy",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("PeriodLockedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<PeriodLockedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var reviewedAt = runtimeEntityType.AddProperty(
                "ReviewedAt",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("ReviewedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ReviewedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var reviewedBy = runtimeEntityType.AddProperty(
                "ReviewedBy",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("ReviewedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<ReviewedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var statePayrollZone = runtimeEntityType.AddProperty(
                "StatePayrollZone",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("StatePayrollZone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<StatePayrollZone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Status is stored as a string in the same way, so enum member names are part of the
            // stored data.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(PayrollBatchStatus),
                propertyInfo: typeof(PayrollBatch).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            // Same rule as ApprovalStatus: "Draft" must stay a PayrollBatchStatus member name. A
            // new batch still at Draft is treated as unset on insert.
            status.SetSentinelFromProviderValue("Draft");

            var totalEmployerTax = runtimeEntityType.AddProperty(
                "TotalEmployerTax",
                typeof(decimal),
                propertyInfo: typeof(PayrollBatch).GetProperty("TotalEmployerTax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<TotalEmployerTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var totalGross = runtimeEntityType.AddProperty(
                "TotalGross",
                typeof(decimal),
                propertyInfo: typeof(PayrollBatch).GetProperty("TotalGross", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<TotalGross>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var totalNet = runtimeEntityType.AddProperty(
                "TotalNet",
                typeof(decimal),
                propertyInfo: typeof(PayrollBatch).GetProperty("TotalNet", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<TotalNet>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var totalTaxes = runtimeEntityType.AddProperty(
                "TotalTaxes",
                typeof(decimal),
                propertyInfo: typeof(PayrollBatch).GetProperty("TotalTaxes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<TotalTaxes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0m);

            var updatedOnUtc = runtimeEntityType.AddProperty(
                "UpdatedOnUtc",
                typeof(DateTime?),
                propertyInfo: typeof(PayrollBatch).GetProperty("UpdatedOnUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<UpdatedOnUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var voucherNumber = runtimeEntityType.AddProperty(
                "VoucherNumber",
                typeof(string),
                propertyInfo: typeof(PayrollBatch).GetProperty("VoucherNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(PayrollBatch).GetField("<VoucherNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Single-column primary key on BatchId. It is the only key, matching keyCount: 1.
            var key = runtimeEntityType.AddKey(
                new[] { batchId });
            // Setting the primary key here, after every property exists, lets BatchId's OnAdd
            // generation and Throw-after-save rules take effect as key rules.
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational mapping for the entity: the table "PayrollBatches" in the provider's
        /// default schema. The null function, SQL query and view annotations state that it is not
        /// mapped to any of those. Customize runs last so it can override any of these values.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves go to this table name. Renaming the table in the database without
            // changing it here breaks every PayrollBatch query.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PayrollBatches");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Runs after the built-in annotations, so a Customize implementation sees them and can
            // replace them.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// Optional hook. A partial method with no implementation is dropped by the language, along
        /// with the call to it above, so leaving it unimplemented costs nothing.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
