/*
 * Describes the Vendor model to Entity Framework Core as a prebuilt runtime model for SQLite.
 * Create registers the entity type on the given RuntimeModel and adds each mapped property with
 * its reflection accessors, nullability and SQLite type mapping. It then makes Id the primary key
 * and returns the entity type. CreateAnnotations takes that returned entity type and attaches its
 * relational mapping, including the table name, so Create must run first.
 */
namespace zendeDex.Database.CompiledModels
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

    internal class VendorEntityType
    {
        /// <summary>
        /// Adds Vendor to the model, defines every column and the key in one pass, and hands back
        /// the entity type. Properties must exist before AddKey can reference them.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The base type is passed through unchanged. With the default null, Vendor has no base
            // entity type in this model.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Vendor",
                typeof(global::zendeDex.Models.Vendor),
                baseEntityType);

            // PreferField makes EF read and write the backing field rather than the property
            // accessors. With OnAdd, an Id still equal to the sentinel counts as unset when
            // inserted, and a value is generated for it. Save lets an explicitly set Id be sent on
            // insert. Throw makes a change to the Id of an already saved entity raise an
            // exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // The SQLite provider's Guid mapping decides how Id values are written to and read
            // from the column.
            id.TypeMapping = SqliteGuidTypeMapping.Default;

            // With nullable false, Address is required, and its column is created NOT NULL.
            var address = runtimeEntityType.AddProperty(
                "Address",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("Address", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<Address>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: null);
            address.TypeMapping = SqliteStringTypeMapping.Default;

            // Email is optional, so null is stored as a database NULL.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<Email>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            email.TypeMapping = SqliteStringTypeMapping.Default;

            // A false sentinel means an unset IsContractor is indistinguishable from one
            // explicitly set to false.
            var isContractor = runtimeEntityType.AddProperty(
                "IsContractor",
                typeof(bool),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("IsContractor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<IsContractor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: false);
            // SQLite has no boolean type, so the column is declared INTEGER. The model, key and
            // provider comparers are identical because no converter is involved. Each one compares
            // with ==, hashes the value, and snapshots by returning the value itself, since a bool
            // needs no copying.
            isContractor.TypeMapping = BoolTypeMapping.Default.Clone(
                comparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                keyComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                providerValueComparer: new ValueComparer<bool>(
                    (bool v1, bool v2) => v1 == v2,
                    (bool v) => v.GetHashCode(),
                    (bool v) => v),
                mappingInfo: new RelationalTypeMappingInfo(
                    storeTypeName: "INTEGER"));

            // The property type is DateTime?, so it is optional and null means no recorded access.
            var lastPortalAccess = runtimeEntityType.AddProperty(
                "LastPortalAccess",
                typeof(DateTime?),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("LastPortalAccess", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<LastPortalAccess>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            // The SQLite provider's DateTime mapping governs the text format in which these
            // timestamps are stored and parsed.
            lastPortalAccess.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // Name is required, so the column is NOT NULL.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: null);
            name.TypeMapping = SqliteStringTypeMapping.Default;

            // Notes, like Phone below, is an optional free-text column using the plain string
            // mapping.
            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            notes.TypeMapping = SqliteStringTypeMapping.Default;

            var phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("Phone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<Phone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            phone.TypeMapping = SqliteStringTypeMapping.Default;

            // providerPropertyType string means the enum is stored in a text column rather than as
            // its numeric value.
            var portalInviteStatus = runtimeEntityType.AddProperty(
                "PortalInviteStatus",
                typeof(global::zendeDex.Models.Portal.PortalInviteStatus),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("PortalInviteStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<PortalInviteStatus>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                providerPropertyType: typeof(string));
            // The converter writes v.ToString(), for example Pending becomes "Pending", and reads
            // text back through ConvertToEnum. Renaming an enum member therefore breaks reading
            // existing rows. Enum values are compared by boxing through object.Equals. Stored
            // strings are compared with ==. The JSON reader/writer applies the same conversion
            // when the value appears inside JSON.
            portalInviteStatus.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<global::zendeDex.Models.Portal.PortalInviteStatus>(
                    (global::zendeDex.Models.Portal.PortalInviteStatus v1, global::zendeDex.Models.Portal.PortalInviteStatus v2) => object.Equals((object)v1, (object)v2),
                    (global::zendeDex.Models.Portal.PortalInviteStatus v) => v.GetHashCode(),
                    (global::zendeDex.Models.Portal.PortalInviteStatus v) => v),
                keyComparer: new ValueComparer<global::zendeDex.Models.Portal.PortalInviteStatus>(
                    (global::zendeDex.Models.Portal.PortalInviteStatus v1, global::zendeDex.Models.Portal.PortalInviteStatus v2) => object.Equals((object)v1, (object)v2),
                    (global::zendeDex.Models.Portal.PortalInviteStatus v) => v.GetHashCode(),
                    (global::zendeDex.Models.Portal.PortalInviteStatus v) => v),
                providerValueComparer: new ValueComparer<string>(
                    (string v1, string v2) => v1 == v2,
                    (string v) => v.GetHashCode(),
                    (string v) => v),
                converter: new ValueConverter<global::zendeDex.Models.Portal.PortalInviteStatus, string>(
                    (global::zendeDex.Models.Portal.PortalInviteStatus v) => v.ToString(),
                    (string v) => StringEnumConverter<global::zendeDex.Models.Portal.PortalInviteStatus, string, global::zendeDex.Models.Portal.PortalInviteStatus>.ConvertToEnum(v), null),
                jsonValueReaderWriter: new JsonConvertedValueReaderWriter<global::zendeDex.Models.Portal.PortalInviteStatus, string>(
                    JsonStringReaderWriter.Instance,
                    new ValueConverter<global::zendeDex.Models.Portal.PortalInviteStatus, string>(
                        (global::zendeDex.Models.Portal.PortalInviteStatus v) => v.ToString(),
                        (string v) => StringEnumConverter<global::zendeDex.Models.Portal.PortalInviteStatus, string, global::zendeDex.Models.Portal.PortalInviteStatus>.ConvertToEnum(v), null)));
            // The sentinel is given as the stored text and converted back to the enum, so an
            // entity whose status equals the "Pending" member counts as not explicitly set.
            portalInviteStatus.SetSentinelFromProviderValue("Pending");

            // PortalUserId is optional, so a vendor with no portal account keeps it null.
            var portalUserId = runtimeEntityType.AddProperty(
                "PortalUserId",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("PortalUserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<PortalUserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            portalUserId.TypeMapping = SqliteStringTypeMapping.Default;

            // StateIdNumber is optional and uses the plain string mapping.
            var stateIdNumber = runtimeEntityType.AddProperty(
                "StateIdNumber",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("StateIdNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<StateIdNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            stateIdNumber.TypeMapping = SqliteStringTypeMapping.Default;

            // Tin is required, so inserting a vendor with a null Tin fails at the database.
            var tin = runtimeEntityType.AddProperty(
                "Tin",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.Vendor).GetProperty("Tin", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.Vendor).GetField("<Tin>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: false,
                sentinel: null);
            tin.TypeMapping = SqliteStringTypeMapping.Default;

            // The key is built only from id, which must already belong to this entity type, so it
            // comes after all AddProperty calls.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key primary is what EF uses to track Vendor identity and to target
            // UPDATE and DELETE statements.
            runtimeEntityType.SetPrimaryKey(key);

            // The caller passes this same instance to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Attaches the relational mapping to the entity type returned by Create. Each annotation
        /// records one aspect of where Vendor lives in the database.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema and SQL query annotations mean Vendor is not mapped to a
            // database function or raw SQL and uses no explicit schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Vendor rows are read from and written to the Vendors table, so renaming the table
            // requires changing this value.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Vendors");
            // Null view annotations mean Vendor is mapped to the table alone and not to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
