/*
 * Builds the Entity Framework Core runtime metadata for the BankReconciliationRecord entity on
 * SQLite: its columns, their SQLite type mappings, the primary key, two lookup indexes and the
 * table name. Create registers the entity on the RuntimeModel passed in. It adds each property
 * bound to its auto-property backing field, attaches a SQLite type mapping to it, and then builds
 * the key and indexes from those property objects. CreateAnnotations must then be called with the
 * entity type that Create returned, to attach the relational table mapping. The class holds no
 * state of its own; everything it builds lives on the model it is given.
 */
namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Supplies the two static steps the model uses to define this one entity type; it has no
    /// instance members and is never constructed here.
    /// </summary>
    internal class BankReconciliationRecordEntityType
    {
        /// <summary>
        /// Properties must be added before the key and indexes, because AddKey and AddIndex take
        /// the property objects returned by AddProperty rather than names. A null baseEntityType
        /// registers the entity as a root type with no inherited members. The returned
        /// RuntimeEntityType is the handle CreateAnnotations needs afterwards.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The first argument is the entity's model name and the second is the CLR type whose
            // instances are tracked; both must refer to the same class or materialization will
            // target the wrong type.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Banking.BankReconciliationRecord",
                typeof(global::zendeDex.Models.Banking.BankReconciliationRecord),
                baseEntityType);

            // The field lookup relies on the compiler's naming of auto-property backing fields.
            // With PreferField, EF Core reads and writes that field directly when loading and
            // tracking rows, so logic in a property setter is not run on materialization.
            // ValueGenerated.OnAdd lets EF Core supply an Id on insert when the property still
            // holds the sentinel. AfterSaveBehavior.Throw makes any change to Id after the row is
            // saved raise an exception instead of being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<Id>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                keyValueComparer: null,
                providerValueComparer: null,
                valueConverter: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                valueGeneratorFactory: null);
            // Type mappings are assigned after AddProperty because the property was created with
            // typeMapping null. SqliteGuidTypeMapping stores the Guid as TEXT, so key lookups
            // compare string forms of the value.
            id.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Precision 18 with scale 4 allows up to 14 digits before the point and 4 after; for
            // example 12345.6789 fits exactly. ValueGenerated.Never with a zero sentinel means a
            // balance of 0 is saved as 0 and never replaced by a generated or default value.
            var adjustedBookBalance = runtimeEntityType.AddProperty(
                "AdjustedBookBalance",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("AdjustedBookBalance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<AdjustedBookBalance>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: global::System.Decimal.Zero,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            // SQLite has no native decimal type, and this mapping stores the value as TEXT.
            // Precision and scale are therefore kept as metadata rather than enforced by the
            // column.
            adjustedBookBalance.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Same settings as the other money columns: required, never generated, saved on insert
            // and on update, precision 18 and scale 4.
            var bankEndingBalance = runtimeEntityType.AddProperty(
                "BankEndingBalance",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("BankEndingBalance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<BankEndingBalance>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: global::System.Decimal.Zero,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            bankEndingBalance.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Unlike Id, its after-save behavior is Save, so later edits to this balance are
            // written back on update.
            var beginningBookBalance = runtimeEntityType.AddProperty(
                "BeginningBookBalance",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("BeginningBookBalance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<BeginningBookBalance>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: global::System.Decimal.Zero,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            beginningBookBalance.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Stored exactly as the entity holds it; nothing in this mapping derives it from the
            // other balances.
            var clearedBalance = runtimeEntityType.AddProperty(
                "ClearedBalance",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("ClearedBalance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<ClearedBalance>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: global::System.Decimal.Zero,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            // Uses the same TEXT-backed decimal mapping as the other money columns, so all balance
            // columns convert values the same way.
            clearedBalance.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // CompanyId is not generated, so the application must set it before saving. It leads
            // both indexes defined below, which lets the database narrow a query to one company
            // before applying any other filter.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("CompanyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<CompanyId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                keyValueComparer: null,
                providerValueComparer: null,
                valueConverter: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                valueGeneratorFactory: null);
            // CompanyId uses the same Guid mapping as Id, so values compared against it in queries
            // are converted the same way.
            companyId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The sentinel is DateTime's default value. The property has no value generator, so an
            // unset CreatedAt is stored as that minimum date rather than filled in by the
            // database.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                keyValueComparer: null,
                providerValueComparer: null,
                valueConverter: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                valueGeneratorFactory: null);
            // SQLite stores DateTime as TEXT through this mapping. The DateTimeKind is not kept,
            // so a value saved as UTC comes back with Kind Unspecified.
            createdAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Another stored money amount, at precision 18 and scale 4; its value comes only from
            // the entity.
            var depositsInTransit = runtimeEntityType.AddProperty(
                "DepositsInTransit",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("DepositsInTransit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<DepositsInTransit>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: global::System.Decimal.Zero,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            depositsInTransit.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // Difference is plain stored data with ValueGenerated.Never, so it is not recomputed
            // by EF Core or by the database. Whatever value the entity holds when saved is
            // written, even if it no longer matches the other balances.
            var difference = runtimeEntityType.AddProperty(
                "Difference",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("Difference", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<Difference>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: global::System.Decimal.Zero,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            // Shares the decimal mapping, so Difference keeps up to four fractional digits like
            // the values it is compared with.
            difference.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // The only nullable date in this entity: a record without a finalization time is
            // stored with FinalizedAt as NULL instead of a minimum date.
            var finalizedAt = runtimeEntityType.AddProperty(
                "FinalizedAt",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("FinalizedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<FinalizedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            // Uses the same DateTime mapping as the non-nullable dates; the nullable wrapper only
            // allows NULL in the column.
            finalizedAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // FinalizedBy is marked non-nullable, so the column is NOT NULL and a record that is
            // not yet finalized must still carry a string value, such as an empty one, to be
            // inserted.
            var finalizedBy = runtimeEntityType.AddProperty(
                "FinalizedBy",
                typeof(global::System.String),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("FinalizedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<FinalizedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false);
            // SqliteStringTypeMapping gives a TEXT column with no length limit, since no maxLength
            // is set on the property.
            finalizedBy.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The sentinel false is the CLR default for bool. With no value generation, an unset
            // flag is simply stored as false.
            var isFinalized = runtimeEntityType.AddProperty(
                "IsFinalized",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("IsFinalized", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<IsFinalized>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            // The bool mapping is cloned with store type INTEGER because SQLite has no boolean
            // type; false and true are written as 0 and 1. The three comparers use plain equality
            // and return the value itself as its snapshot, which is enough for a value type.
            // Change tracking sees a change only when the flag actually flips.
            isFinalized.TypeMapping = global::Microsoft.EntityFrameworkCore.Storage.BoolTypeMapping.Default.Clone(
                mappingInfo: new global::Microsoft.EntityFrameworkCore.Storage.RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"),
                converter: null,
                comparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>((v1, v2) => v1 == v2, (v) => v.GetHashCode(), (v) => v),
                keyComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>((v1, v2) => v1 == v2, (v) => v.GetHashCode(), (v) => v),
                providerValueComparer: new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<bool>((v1, v2) => v1 == v2, (v) => v.GetHashCode(), (v) => v),
                elementMapping: null,
                jsonValueReaderWriter: null);

            // Notes is required, like FinalizedBy, so inserting a record whose Notes is null fails
            // at the NOT NULL column instead of storing NULL.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(global::System.String),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("Notes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<Notes>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false);
            // Notes and FinalizedBy share this mapping, so both become unbounded TEXT columns.
            notes.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Stored money amount with the same required, never-generated settings as the other
            // balances.
            var outstandingChecks = runtimeEntityType.AddProperty(
                "OutstandingChecks",
                typeof(decimal),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("OutstandingChecks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<OutstandingChecks>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: global::System.Decimal.Zero,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                precision: 18,
                scale: 4);
            outstandingChecks.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDecimalTypeMapping.Default;

            // PeriodEnd has no generator and defaults to the minimum DateTime. It is part of both
            // indexes, so the stored text form is what range filters on this column compare
            // against.
            var periodEnd = runtimeEntityType.AddProperty(
                "PeriodEnd",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("PeriodEnd", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<PeriodEnd>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                keyValueComparer: null,
                providerValueComparer: null,
                valueConverter: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                valueGeneratorFactory: null);
            // Because dates are stored as TEXT, filters on PeriodEnd compare text. Values written
            // through this same mapping share one format and so sort in date order.
            periodEnd.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // PeriodStart sits between StatementId and PeriodEnd in the second index. An index
            // filter on it only helps once CompanyId and StatementId are already fixed by the
            // query.
            var periodStart = runtimeEntityType.AddProperty(
                "PeriodStart",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("PeriodStart", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<PeriodStart>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                keyValueComparer: null,
                providerValueComparer: null,
                valueConverter: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                valueGeneratorFactory: null);
            // Same TEXT-backed DateTime mapping as PeriodEnd, so the two period bounds compare
            // consistently.
            periodStart.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // StatementId is required and not generated, so the record has to be linked to a
            // statement value before saving. No foreign key or navigation is declared for it here,
            // so the database does not check that the statement exists.
            var statementId = runtimeEntityType.AddProperty(
                "StatementId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetProperty("StatementId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Banking.BankReconciliationRecord).GetField("<StatementId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"),
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                keyValueComparer: null,
                providerValueComparer: null,
                valueConverter: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                valueGeneratorFactory: null);
            // Stored as TEXT like the other Guid columns.
            statementId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The key is built from the Id property object created above, so it must come after
            // AddProperty for Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marks that key as primary, which becomes the table's primary key and is what EF Core
            // uses to identify tracked instances; a second instance with the same Id in one
            // context is treated as a conflict.
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique composite index with a null name, so EF Core's default naming applies.
            // Column order matters: the index serves queries that filter on CompanyId alone or on
            // CompanyId and PeriodEnd. A filter on PeriodEnd alone cannot use it. Duplicate pairs
            // are allowed, so one company can have several records ending on the same date.
            var index = runtimeEntityType.AddIndex(
                new[] { companyId, periodEnd },
                name: null,
                unique: false);

            // Second non-unique index over CompanyId, StatementId, PeriodStart and PeriodEnd. It
            // shares its leading column with the first index. It serves lookups by company and
            // statement, narrowed further by period start and then by end. Being non-unique, it
            // does not stop two records covering the same statement and period.
            var index0 = runtimeEntityType.AddIndex(
                new[] { companyId, statementId, periodStart, periodEnd },
                name: null,
                unique: false);

            // The caller keeps this object and later passes it to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after Create, since it needs the RuntimeEntityType that Create produced; it
        /// only adds annotations and changes no property, key or index.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not read through a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema; SQLite has no
            // separate schemas, so none is used.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means rows are not loaded from a defining SQL statement.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the table named BankReconciliationRecords, so
            // renaming the table in the database requires the same change here.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BankReconciliationRecords");
            // Null view name and view schema mean the entity is mapped only to the table above,
            // not to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
