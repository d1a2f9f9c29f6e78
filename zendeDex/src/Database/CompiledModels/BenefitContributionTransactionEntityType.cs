/*
 * Builds the Entity Framework Core runtime metadata for the BenefitContributionTransaction entity,
 * mapped to a SQLite table, so the model is read from code rather than found by convention at
 * startup. Create registers the entity type with its scalar properties, primary key and index.
 * CreateForeignKey1 then ties EnrollmentId to a principal entity's key, and CreateAnnotations sets
 * the relational table mapping. CreateForeignKey1 needs Create to have run first, because it looks
 * up the EnrollmentId property by name on the type that Create built.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using zendeDex.Models.Benefits;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class BenefitContributionTransactionEntityType
    {
        /// <summary>
        /// Each property is bound to both its public property and its auto-property backing field,
        /// so Entity Framework can read and write the field directly when it materializes rows.
        /// Each property then gets a SQLite type mapping that decides its stored form and how
        /// changes are compared.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // sharedClrType false means only this one entity type in the model uses the
            // BenefitContributionTransaction CLR type.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Benefits.BenefitContributionTransaction",
                typeof(BenefitContributionTransaction),
                baseEntityType,
                sharedClrType: false);

            // OnAdd lets Entity Framework generate the key on insert while the property still
            // holds its sentinel value. Throw makes saving fail if the key is changed on an entity
            // that has already been saved.
            var transactionId = runtimeEntityType.AddProperty(
                "TransactionId",
                typeof(Guid),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("TransactionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<TransactionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            transactionId.TypeMapping = SqliteGuidTypeMapping.Default;

            // ValueGenerated.Never means nothing supplies CreatedAt on insert, so the application
            // must set it. If it does not, the default DateTime is written.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            createdAt.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Precision 18 with scale 4 keeps four decimal places and allows up to 14 digits
            // before the point, so 12345.6789 fits. Both contribution amounts share this shape.
            var employeeContributionAmount = runtimeEntityType.AddProperty(
                "EmployeeContributionAmount",
                typeof(decimal),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("EmployeeContributionAmount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<EmployeeContributionAmount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            employeeContributionAmount.TypeMapping = SqliteDecimalTypeMapping.Default;

            var employerContributionAmount = runtimeEntityType.AddProperty(
                "EmployerContributionAmount",
                typeof(decimal),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("EmployerContributionAmount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<EmployerContributionAmount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                precision: 18,
                scale: 4,
                sentinel: 0m);
            employerContributionAmount.TypeMapping = SqliteDecimalTypeMapping.Default;

            // EnrollmentId is both the foreign key column used in CreateForeignKey1 and the only
            // indexed column below.
            var enrollmentId = runtimeEntityType.AddProperty(
                "EnrollmentId",
                typeof(Guid),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("EnrollmentId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<EnrollmentId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            enrollmentId.TypeMapping = SqliteGuidTypeMapping.Default;

            var isPostTax = runtimeEntityType.AddProperty(
                "IsPostTax",
                typeof(bool),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("IsPostTax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<IsPostTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: false);
            // The bool is stored as a SQLite INTEGER. The three comparers compare with ==, hash
            // with GetHashCode, and snapshot by returning the value, which is enough for a value
            // type. They serve change tracking, key comparison and provider-value comparison.
            isPostTax.TypeMapping = BoolTypeMapping.Default.Clone(mappingInfo: new RelationalTypeMappingInfo(storeTypeName: "INTEGER"), comparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v), keyComparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v), providerValueComparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v));

            var isPreTax = runtimeEntityType.AddProperty(
                "IsPreTax",
                typeof(bool),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("IsPreTax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<IsPreTax>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: false);
            // IsPreTax uses the same INTEGER mapping and comparers as IsPostTax. The model itself
            // places no rule that only one of the two flags may be true.
            isPreTax.TypeMapping = BoolTypeMapping.Default.Clone(mappingInfo: new RelationalTypeMappingInfo(storeTypeName: "INTEGER"), comparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v), keyComparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v), providerValueComparer: new ValueComparer<bool>((v1, v2) => v1 == v2, v => v.GetHashCode(), v => v));

            var payDate = runtimeEntityType.AddProperty(
                "PayDate",
                typeof(DateTime),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("PayDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<PayDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            payDate.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // PayrollBatchId is a plain column here, with no key, index or foreign key declared on
            // it in this type.
            var payrollBatchId = runtimeEntityType.AddProperty(
                "PayrollBatchId",
                typeof(Guid),
                propertyInfo: typeof(BenefitContributionTransaction).GetProperty("PayrollBatchId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BenefitContributionTransaction).GetField("<PayrollBatchId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.Never,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            payrollBatchId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The primary key has a single column, TransactionId, whose generation and save
            // behaviour are set above.
            var key = runtimeEntityType.AddKey(
                new[] { transactionId });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on EnrollmentId speeds up finding all transactions of one
            // enrollment, and finding the dependants that a cascade delete must remove.
            var index = runtimeEntityType.AddIndex(
                new[] { enrollmentId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Takes the dependent type built by Create and the principal type that owns the key. The
        /// principal's key on EnrollmentId must already exist, because it is found by property name
        /// rather than created here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means that deleting the principal row also deletes its transactions.
            // required true means each transaction must point to an existing principal, so
            // EnrollmentId cannot be left unmatched.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EnrollmentId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("EnrollmentId") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Relational annotations decide where the entity is stored. A table name with null
        /// function, query and view settings maps it to a plain table.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and inserts for this entity target the BenefitContributionTransactions
            // table, so renaming the table requires changing this value.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BenefitContributionTransactions");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
