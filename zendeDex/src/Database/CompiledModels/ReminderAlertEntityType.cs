/*
 * Registers the ReminderAlert class with an Entity Framework Core runtime model for SQLite, so
 * that the model is built from code instead of being discovered by reflection and conventions at
 * startup. Create adds the entity type and its columns, gives each column a SQLite type mapping
 * and sets AlertId as the primary key. Severity is the one property that goes through a value
 * converter, so the enum is stored as text. CreateAnnotations then maps the type to the
 * ReminderAlerts table. Create must run first, because CreateAnnotations works on the entity type
 * that Create returns.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds the two static steps that build the ReminderAlert metadata; it keeps no state of its
    /// own between calls.
    /// </summary>
    internal class ReminderAlertEntityType
    {
        /// <summary>
        /// Builds the ReminderAlert entity inside the given model and returns it; baseEntityType is
        /// passed through unchanged, so a null argument leaves the entity without a base type.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // Registers the entity under its full CLR name as an ordinary class type, with no
            // shared CLR type, no indexer property and no property bag, so every column below must
            // match a real property on ReminderAlert.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Reminders.ReminderAlert",
                typeof(global::zendeDex.Models.Reminders.ReminderAlert),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false);

            // Each property is bound to both its public getter and the compiler backing field;
            // FieldDuringConstruction makes EF write the field directly while it materializes a
            // row and use the property at other times. The key gets a value when the entity is
            // added and still holds its sentinel, and Throw makes any change to it after a save
            // raise an exception.
            var alertId = runtimeEntityType.AddProperty(
                "AlertId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("AlertId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<AlertId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // SQLite has no native GUID type, so this mapping converts the Guid for storage in a
            // SQLite column.
            alertId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // Unlike RelatedLiabilityId, this call passes no nullable: true, so AlertType is left
            // as a required column.
            var alertType = runtimeEntityType.AddProperty(
                "AlertType",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("AlertType", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<AlertType>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);
            alertType.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // CompanyId is never generated by the store, so the caller must assign it before
            // saving; Save on both sides lets its value be written when inserted and changed by
            // later updates.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("CompanyId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<CompanyId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // CreatedAt follows the same rules as CompanyId: nothing fills it in, so a row saved
            // without a value keeps the DateTime minimum given here as its sentinel.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            // The SQLite DateTime mapping stores the value as text in the column.
            createdAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Nullable DateTime that maps to a nullable column, so a row may hold NULL here.
            var dismissedAt = runtimeEntityType.AddProperty(
                "DismissedAt",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("DismissedAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<DismissedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                nullable: true);
            dismissedAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Same nullable DateTime shape as DismissedAt, with the same SQLite text mapping.
            var dueDate = runtimeEntityType.AddProperty(
                "DueDate",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("DueDate", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<DueDate>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                nullable: true);
            dueDate.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // Required string column with the plain SQLite string mapping and no converter.
            var jurisdiction = runtimeEntityType.AddProperty(
                "Jurisdiction",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("Jurisdiction", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<Jurisdiction>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);
            jurisdiction.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Message and Title have the same required string setup as AlertType and Jurisdiction.
            var message = runtimeEntityType.AddProperty(
                "Message",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("Message", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<Message>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);
            message.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Optional link kept as a string, while RelatedPaymentId below is a nullable Guid; the
            // two columns use different mappings, so they cannot be swapped without a schema
            // change.
            var relatedLiabilityId = runtimeEntityType.AddProperty(
                "RelatedLiabilityId",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("RelatedLiabilityId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<RelatedLiabilityId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                nullable: true);
            relatedLiabilityId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Nullable Guid, so it uses the SQLite Guid mapping but allows NULL.
            var relatedPaymentId = runtimeEntityType.AddProperty(
                "RelatedPaymentId",
                typeof(global::System.Guid?),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("RelatedPaymentId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<RelatedPaymentId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                nullable: true);
            relatedPaymentId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // providerPropertyType string tells EF that the ReminderSeverity enum is stored as
            // text and not as its underlying integer; the converter and comparers built below make
            // that work.
            var severity = runtimeEntityType.AddProperty(
                "Severity",
                typeof(global::zendeDex.Models.Reminders.ReminderSeverity),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("Severity", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<Severity>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                providerPropertyType: typeof(string));
            // The string mapping serves as a template; it is cloned with enum-specific parts
            // further down, so the shared Default instance itself is left unchanged.
            var severityTypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;
            // Change tracking compares Severity values through object.Equals and snapshots them as
            // they are, which is enough because an enum is a value type and cannot be changed in
            // place.
            var severityComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Reminders.ReminderSeverity>(
                (v1, v2) => object.Equals((object?)v1, (object?)v2),
                v => v.GetHashCode(),
                v => v);
            // Key comparer with the same logic as the change-tracking comparer; EF keeps a
            // separate slot for it even though Severity is not part of any key here.
            var severityKeyComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::zendeDex.Models.Reminders.ReminderSeverity>(
                (v1, v2) => object.Equals((object?)v1, (object?)v2),
                v => v.GetHashCode(),
                v => v);
            // Compares the stored strings with ordinary string equality, so EF can tell whether
            // the converted column value has changed.
            var severityProviderComparer = new global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<string>(
                (v1, v2) => v1 == v2,
                v => v.GetHashCode(),
                v => v);
            // Writing turns the enum into its member name through ToString, for example the member
            // Info becomes "Info"; reading hands the stored text to EF's StringEnumConverter to
            // turn it back into a ReminderSeverity.
            var severityConverter = new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<zendeDex.Models.Reminders.ReminderSeverity, string>(v => v.ToString(), (string v) => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Reminders.ReminderSeverity, string, global::zendeDex.Models.Reminders.ReminderSeverity>.ConvertToEnum(v));
            // Reader and writer for plain JSON string values, used as the inner step of the
            // converted reader and writer on the next line.
            var severityJsonValueReaderWriter = global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance;
            // Wraps the JSON string reader and writer with a second, identical enum-to-string
            // converter, so Severity has the same text form in JSON as in its column.
            var severityConvertedJsonValueReaderWriter = new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<zendeDex.Models.Reminders.ReminderSeverity, string>(severityJsonValueReaderWriter, new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<zendeDex.Models.Reminders.ReminderSeverity, string>(v => v.ToString(), (string v) => global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Reminders.ReminderSeverity, string, global::zendeDex.Models.Reminders.ReminderSeverity>.ConvertToEnum(v)));
            // Combines the comparers, the converter and the JSON reader and writer into one
            // mapping for Severity; if any of these were left out, EF would fall back to the plain
            // string mapping and could not read the enum correctly.
            severity.TypeMapping = severityTypeMapping.Clone(comparer: severityComparer, keyComparer: severityKeyComparer, providerValueComparer: severityProviderComparer, converter: severityConverter, jsonValueReaderWriter: severityConvertedJsonValueReaderWriter);
            // The sentinel is given in stored form: "Info" goes through the converter above, and
            // the resulting enum member is the value EF treats as not set for this property.
            severity.SetSentinelFromProviderValue("Info");

            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetProperty("Title", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Reminders.ReminderAlert).GetField("<Title>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);
            title.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The key consists of a single column, alertId, so each row's AlertId must be unique
            // within the table.
            var key = runtimeEntityType.AddKey(
                new global::Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty[] { alertId });
            // Marks that key as the primary key; tracking and identity resolution for
            // ReminderAlert depend on it.
            runtimeEntityType.SetPrimaryKey(key);

            // The caller receives the entity so that it can pass it to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational annotations that map the entity to a database object; it must
        /// receive the entity type returned by Create.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null FunctionName, Schema, SqlQuery, ViewName and ViewSchema means the entity is
            // not backed by a function, a raw SQL query or a view, and no schema prefix is added
            // to its table name.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The entity's rows are read from and written to the ReminderAlerts table; renaming
            // the table requires changing this value.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ReminderAlerts");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
