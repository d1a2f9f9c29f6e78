/*
 * Builds the Entity Framework Core runtime metadata for the BackupMetadata model class. This
 * metadata tells the SQLite provider how each property is stored. Create registers the entity type
 * on a RuntimeModel, adds its nine scalar properties with their SQLite type mappings, and makes
 * BackupId the primary key. CreateAnnotations then attaches the relational annotations that tie
 * the type to its table. The two methods run in that order on the same object, because the
 * annotations go onto the RuntimeEntityType that Create returns. Every property and backing field
 * is found by reflection on its name, so these definitions must match the model class exactly.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace zendeDex.Database.CompiledModels
{
    /// <summary>
    /// Holds no state: both members are static and work only on the RuntimeModel or
    /// RuntimeEntityType passed to them.
    /// </summary>
    internal class BackupMetadataEntityType
    {
        /// <summary>
        /// Registers the entity under its full CLR type name, with an optional base type that is
        /// null when none is given. It is registered as a non-shared type and not as a property
        /// bag. Properties are added one at a time, and each is followed at once by its TypeMapping
        /// assignment. The key is set last because it needs the BackupId property object.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Backup.BackupMetadata",
                typeof(global::zendeDex.Models.Backup.BackupMetadata),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false);

            // PreferField makes EF Core read and write BackupId through the auto-property backing
            // field named <BackupId>k__BackingField rather than through the getter and setter.
            // ValueGenerated.OnAdd lets EF Core supply a Guid when a new entity's BackupId still
            // equals the sentinel. PropertySaveBehavior.Throw after save makes any change to a
            // saved row's key raise an exception instead of being written.
            var backupId = runtimeEntityType.AddProperty(
                "BackupId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("BackupId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<BackupId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            // SqliteGuidTypeMapping.Default is the provider's stock Guid mapping; CompanyId is
            // given the same one, so both identifiers share one stored format.
            backupId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // The enum is stored as text: providerPropertyType string tells EF Core that the
            // column holds the converted value and not the enum, and the converter on the mapping
            // below does the conversion. Unlike BackupId, this value may change after the row is
            // saved.
            var backupType = runtimeEntityType.AddProperty(
                "BackupType",
                typeof(global::zendeDex.Models.Backup.BackupType),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("BackupType", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<BackupType>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // Conversion uses the enum member name in both directions: a value named Local is
            // written as the string "Local", and StringEnumConverter.ConvertToEnum parses that
            // string back when reading. Renaming an enum member therefore changes the stored text,
            // while existing rows keep the old name. The comparers box both values and use
            // object.Equals, and the snapshot just returns the value because an enum is copied by
            // value. The JSON reader/writer applies the same conversion when the value appears
            // inside JSON.
            backupType.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default.Clone(
                converter: new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Backup.BackupType, string>(
                    v => v.ToString(),
                    v => (global::zendeDex.Models.Backup.BackupType)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Backup.BackupType, string, global::zendeDex.Models.Backup.BackupType>.ConvertToEnum(v))!,
                comparer: new ValueComparer<global::zendeDex.Models.Backup.BackupType>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<global::zendeDex.Models.Backup.BackupType>(
                    (v1, v2) => object.Equals((object)v1, (object)v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                jsonValueReaderWriter: new global::Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.Backup.BackupType, string>(
                    global::Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
                    new global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::zendeDex.Models.Backup.BackupType, string>(
                        v => v.ToString(),
                        v => (global::zendeDex.Models.Backup.BackupType)global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal.StringEnumConverter<global::zendeDex.Models.Backup.BackupType, string, global::zendeDex.Models.Backup.BackupType>.ConvertToEnum(v))!));
            // The sentinel is given as the stored string and converted through the mapping set
            // just above, so "Local" must stay a name that ConvertToEnum accepts. EF Core treats a
            // BackupType equal to the resulting enum value as not set.
            backupType.SetSentinelFromProviderValue("Local");

            // CompanyId is a plain Guid with no value generation, so the caller must set it. This
            // type declares it as an ordinary column, with no foreign key.
            var companyId = runtimeEntityType.AddProperty(
                "CompanyId",
                typeof(global::System.Guid),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("CompanyId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<CompanyId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new global::System.Guid("00000000-0000-0000-0000-000000000000"));
            companyId.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteGuidTypeMapping.Default;

            // CompanyName is nullable, like Notes, and no sentinel argument is passed, so the
            // sentinel stays at its default for a string.
            var companyName = runtimeEntityType.AddProperty(
                "CompanyName",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("CompanyName", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<CompanyName>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null);
            companyName.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // CreatedAt is not generated, so the application supplies the timestamp. Its sentinel
            // is the DateTime default: year 1, midnight, Unspecified kind.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<CreatedAt>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null,
                sentinel: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
            createdAt.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteDateTimeTypeMapping.Default;

            // CreatedBy is required (nullable: false), as Version is, unlike CompanyName and
            // Notes, so its column does not accept null.
            var createdBy = runtimeEntityType.AddProperty(
                "CreatedBy",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<CreatedBy>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null);
            createdBy.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // FileSize is a long whose sentinel is 0L. Its mapping is built explicitly below
            // rather than taken as a provider default.
            var fileSize = runtimeEntityType.AddProperty(
                "FileSize",
                typeof(long),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("FileSize", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<FileSize>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0L);
            // The long mapping is cloned with store type INTEGER, SQLite's 64-bit integer storage,
            // so any long value fits. All three comparers use plain ==, and the snapshot returns
            // the value itself because a long cannot be changed in place.
            fileSize.TypeMapping = global::Microsoft.EntityFrameworkCore.Storage.LongTypeMapping.Default.Clone(
                comparer: new ValueComparer<long>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<long>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<long>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                mappingInfo: new global::Microsoft.EntityFrameworkCore.Storage.RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // Notes is a nullable string with the same default SQLite string mapping as
            // CompanyName.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("Notes", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<Notes>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null);
            notes.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // Version is a required string stored with the default SQLite string mapping, so no
            // length limit is declared for it here.
            var version = runtimeEntityType.AddProperty(
                "Version",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetProperty("Version", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::zendeDex.Models.Backup.BackupMetadata).GetField("<Version>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                typeMapping: null);
            version.TypeMapping = global::Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal.SqliteStringTypeMapping.Default;

            // The primary key holds only BackupId. AddKey builds the key object from the property
            // added above, and SetPrimaryKey then marks it, so both calls must come after that
            // AddProperty call.
            var key = runtimeEntityType.AddKey(new[] { backupId });
            runtimeEntityType.SetPrimaryKey(key);

            // The caller receives the entity type so it can pass the same object on to
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Maps the entity to a table and to nothing else. The null schema, view, view schema, SQL
        /// query and function name annotations mean no view, raw query or function mapping is set,
        /// and the table is left in the database's default schema.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This name is the table that every query and save for BackupMetadata targets, so it
            // must agree with the existing database schema.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BackupMetadata");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
