/*
 * Describes to Entity Framework Core, at runtime, how EmployeePerformanceNote maps to a SQLite
 * table. Create must run first: it registers the entity type with its properties, type mappings,
 * primary key and index. CreateForeignKey1 depends on that, because it looks up the EmployeeId
 * property that Create added and links it to a principal entity type's Id key. CreateAnnotations
 * then supplies the relational table mapping for the same RuntimeEntityType.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal class EmployeePerformanceNoteEntityType
    {
        /// <summary>
        /// Passing a non-null baseEntityType places this type under it in an inheritance hierarchy;
        /// null registers it as a root type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.EmployeePerformanceNote",
                typeof(global::zendeDex.Models.EmployeePerformanceNote),
                baseEntityType);

            // PreferField makes EF read and write the compiler-backed field directly rather than
            // the property accessors. OnAdd with this sentinel means EF fills the key when a note
            // is added while NoteId still equals the sentinel. Throw forbids changing the key
            // after it has been saved.
            var noteId = runtimeEntityType.AddProperty(
                "NoteId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetProperty("NoteId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetField("<NoteId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            // Uses the SQLite provider's Guid mapping, which fixes how the key is written to and
            // read from the column.
            noteId.TypeMapping = SqliteGuidTypeMapping.Default;

            // The providerPropertyType of string means this enum is stored as text rather than as
            // its numeric value.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(global::zendeDex.Models.EmployeePerformanceCategory),
                propertyInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                providerPropertyType: typeof(string));
            // The converter writes the enum's name via ToString and parses it back with
            // ConvertToEnum. For example, EmployeePerformanceCategory.General is stored as
            // "General" and read back as the same member. Both comparers use object.Equals, and
            // the snapshot returns the value unchanged, which is enough for an enum value type.
            // The JSON reader/writer applies the same conversion when the value appears inside
            // JSON.
            category.TypeMapping = SqliteStringTypeMapping.Default.Clone(
                comparer: new ValueComparer<global::zendeDex.Models.EmployeePerformanceCategory>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                keyComparer: new ValueComparer<global::zendeDex.Models.EmployeePerformanceCategory>(
                    (v1, v2) => object.Equals(v1, v2),
                    v => v.GetHashCode(),
                    v => v),
                providerValueComparer: new ValueComparer<string>(
                    (v1, v2) => v1 == v2,
                    v => v.GetHashCode(),
                    v => v),
                converter: new ValueConverter<global::zendeDex.Models.EmployeePerformanceCategory, string>(
                    v => v.ToString(),
                    v => StringEnumConverter<global::zendeDex.Models.EmployeePerformanceCategory, string, global::zendeDex.Models.EmployeePerformanceCategory>.ConvertToEnum(v)),
                jsonValueReaderWriter: new Microsoft.EntityFrameworkCore.Storage.Json.JsonConvertedValueReaderWriter<global::zendeDex.Models.EmployeePerformanceCategory, string>(
                    Microsoft.EntityFrameworkCore.Storage.Json.JsonStringReaderWriter.Instance,
                    new ValueConverter<global::zendeDex.Models.EmployeePerformanceCategory, string>(
                        v => v.ToString(),
                        v => StringEnumConverter<global::zendeDex.Models.EmployeePerformanceCategory, string, global::zendeDex.Models.EmployeePerformanceCategory>.ConvertToEnum(v))
                ));
            // The sentinel is given as a provider value, so "General" is passed back through the
            // converter and becomes the enum member General.
            category.SetSentinelFromProviderValue("General");

            // Date is never generated and stays updatable after save; its sentinel is DateTime's
            // default value with Unspecified kind.
            var date = runtimeEntityType.AddProperty(
                "Date",
                typeof(DateTime),
                propertyInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetProperty("Date", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetField("<Date>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            // Uses the SQLite provider's DateTime mapping for this column.
            date.TypeMapping = SqliteDateTimeTypeMapping.Default;

            // EmployeeId is the foreign key column used by CreateForeignKey1. Unlike NoteId, its
            // afterSaveBehavior of Save lets a saved note be reassigned to another employee.
            var employeeId = runtimeEntityType.AddProperty(
                "EmployeeId",
                typeof(Guid),
                propertyInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetProperty("EmployeeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetField("<EmployeeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));
            employeeId.TypeMapping = SqliteGuidTypeMapping.Default;

            // This is a plain string with no converter. EF writes it on insert and on update.
            var enteredBy = runtimeEntityType.AddProperty(
                "EnteredBy",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetProperty("EnteredBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetField("<EnteredBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            enteredBy.TypeMapping = SqliteStringTypeMapping.Default;

            // Mapped the same way as EnteredBy: a plain string that is written on insert and
            // update.
            var noteText = runtimeEntityType.AddProperty(
                "NoteText",
                typeof(string),
                propertyInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetProperty("NoteText", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::zendeDex.Models.EmployeePerformanceNote).GetField("<NoteText>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            noteText.TypeMapping = SqliteStringTypeMapping.Default;

            // NoteId alone forms the primary key, which EF uses to track and identify each note.
            var key = runtimeEntityType.AddKey(
                new[] { noteId });
            runtimeEntityType.SetPrimaryKey(key);

            // This index on EmployeeId backs the foreign key and lookups of notes by employee.
            var index = runtimeEntityType.AddIndex(
                new[] { employeeId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Call this only after Create, because FindProperty("EmployeeId") depends on the property
        /// Create added. The principal type must already have its Id property and a key on it. With
        /// Cascade, deleting a principal row deletes its notes; required means every note must
        /// reference a principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EmployeeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null function, schema, SQL query and view annotations leave the type mapped to an
        /// ordinary table in the default schema. That table is EmployeePerformanceNotes.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EmployeePerformanceNotes");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
