using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using zendeDex.Models;

#pragma warning disable 219, 612, 618
#nullable disable

namespace zendeDex.Database.CompiledModels
{
    internal partial class CompanyEntityType
    {
        /// <summary>
        /// Registers Company with the runtime model: 97 scalar properties and one primary key, with
        /// no foreign keys or navigations. baseEntityType defaults to null, which makes Company a
        /// root type with no inherited properties. The returned entity type is what
        /// CompanyDbContextModel.Initialize later passes to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name must be the full name of the CLR type. propertyCount: 97 equals the number
            // of AddProperty calls below, and keyCount: 1 equals the single AddKey. Both need
            // updating whenever a property or key is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "zendeDex.Models.Company",
                typeof(Company),
                baseEntityType,
                propertyCount: 97,
                keyCount: 1);

            // ValueGenerated.OnAdd with the Guid.Empty sentinel means a Company added with Id
            // still at Guid.Empty gets a value generated for it, while any other Id is inserted as
            // given. PropertySaveBehavior.Throw makes SaveChanges throw if Id is changed after the
            // row has been saved. Every property in this method is looked up by name with
            // DeclaredOnly, so it must be declared on Company itself rather than on a base class.
            // Each field lookup expects the auto-property backing field. Renaming a property,
            // moving it to a base class or giving it a hand-written body breaks the matching
            // lookup.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(Guid),
                propertyInfo: typeof(Company).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: new Guid("00000000-0000-0000-0000-000000000000"));

            // nullable: true allows NULL in the column. String properties without this flag, such
            // as CheckPaperSize, LegalName and Name, map to NOT NULL columns, and saving one as
            // null fails.
            var accountNumberEncrypted = runtimeEntityType.AddProperty(
                "AccountNumberEncrypted",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("AccountNumberEncrypted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<AccountNumberEncrypted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // providerPropertyType string stores the enum as its member text rather than its
            // number. Renaming a CompanyAccountType member changes the text written from then on.
            // Rows already saved keep the old text.
            var accountType = runtimeEntityType.AddProperty(
                "AccountType",
                typeof(CompanyAccountType),
                propertyInfo: typeof(Company).GetProperty("AccountType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<AccountType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            // The sentinel is given as stored text and converted back, so the CompanyAccountType
            // member whose text is "Checking" counts as the unset value.
            accountType.SetSentinelFromProviderValue("Checking");

            var address = runtimeEntityType.AddProperty(
                "Address",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("Address", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Address>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The bool properties in this method use false as the sentinel, which is the CLR
            // default. None of them has value generation, so false is written as is.
            var autoCreateDraftOnRunDate = runtimeEntityType.AddProperty(
                "AutoCreateDraftOnRunDate",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("AutoCreateDraftOnRunDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<AutoCreateDraftOnRunDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var autoPayEnabled = runtimeEntityType.AddProperty(
                "AutoPayEnabled",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("AutoPayEnabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<AutoPayEnabled>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var avatarImagePath = runtimeEntityType.AddProperty(
                "AvatarImagePath",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("AvatarImagePath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<AvatarImagePath>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var bankName = runtimeEntityType.AddProperty(
                "BankName",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("BankName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<BankName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var businessCategory = runtimeEntityType.AddProperty(
                "BusinessCategory",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("BusinessCategory", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<BusinessCategory>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var businessType = runtimeEntityType.AddProperty(
                "BusinessType",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("BusinessType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<BusinessType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // An int sentinel of 0 matches default(int). With no value generation, a Company
            // created without setting this percentage stores 0.
            var checkFaceFontScalePercent = runtimeEntityType.AddProperty(
                "CheckFaceFontScalePercent",
                typeof(int),
                propertyInfo: typeof(Company).GetProperty("CheckFaceFontScalePercent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CheckFaceFontScalePercent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // No nullable flag, so this column is NOT NULL; a Company saved with CheckPaperSize
            // null fails at the database.
            var checkPaperSize = runtimeEntityType.AddProperty(
                "CheckPaperSize",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("CheckPaperSize", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CheckPaperSize>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var checkSignatureImageEncrypted = runtimeEntityType.AddProperty(
                "CheckSignatureImageEncrypted",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("CheckSignatureImageEncrypted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CheckSignatureImageEncrypted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var checkSignatureScalePercent = runtimeEntityType.AddProperty(
                "CheckSignatureScalePercent",
                typeof(int),
                propertyInfo: typeof(Company).GetProperty("CheckSignatureScalePercent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CheckSignatureScalePercent>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // Required like CheckPaperSize.
            var checkTemplateName = runtimeEntityType.AddProperty(
                "CheckTemplateName",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("CheckTemplateName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CheckTemplateName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var checkThreeUpPreprintLayout = runtimeEntityType.AddProperty(
                "CheckThreeUpPreprintLayout",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("CheckThreeUpPreprintLayout", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CheckThreeUpPreprintLayout>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var companyDiscretionaryData = runtimeEntityType.AddProperty(
                "CompanyDiscretionaryData",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("CompanyDiscretionaryData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CompanyDiscretionaryData>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Required like CheckPaperSize.
            var companyEntryDescription = runtimeEntityType.AddProperty(
                "CompanyEntryDescription",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("CompanyEntryDescription", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CompanyEntryDescription>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var companyIdentification = runtimeEntityType.AddProperty(
                "CompanyIdentification",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("CompanyIdentification", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CompanyIdentification>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The sentinel is default(DateTime), 0001-01-01 00:00:00. CreatedAt has no value
            // generation, so a Company saved without setting it stores that date rather than the
            // current time.
            var createdAt = runtimeEntityType.AddProperty(
                "CreatedAt",
                typeof(DateTime),
                propertyInfo: typeof(Company).GetProperty("CreatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<CreatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var dBAName = runtimeEntityType.AddProperty(
                "DBAName",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("DBAName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<DBAName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var defaultOvertimeRules = runtimeEntityType.AddProperty(
                "DefaultOvertimeRules",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("DefaultOvertimeRules", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<DefaultOvertimeRules>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var defaultPayType = runtimeEntityType.AddProperty(
                "DefaultPayType",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("DefaultPayType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<DefaultPayType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var defaultStore = runtimeEntityType.AddProperty(
                "DefaultStore",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("DefaultStore", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<DefaultStore>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Stored as text like AccountType; the member whose text is "Monthly" is the sentinel.
            // FilingFrequency below uses the same text as its own sentinel.
            var depositFrequency = runtimeEntityType.AddProperty(
                "DepositFrequency",
                typeof(CompanyDepositFrequency),
                propertyInfo: typeof(Company).GetProperty("DepositFrequency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<DepositFrequency>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            depositFrequency.SetSentinelFromProviderValue("Monthly");

            var directDepositEnabled = runtimeEntityType.AddProperty(
                "DirectDepositEnabled",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("DirectDepositEnabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<DirectDepositEnabled>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var eIN = runtimeEntityType.AddProperty(
                "EIN",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("EIN", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<EIN>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Email>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The whole List<string> is kept in one string column:
            // AppDbContext.SerializeStringList runs on write and DeserializeStringList on read.
            // The stored format is whatever those two agree on. Changing one without the other
            // leaves existing rows unreadable.
            var enabledPayrollFieldKeys = runtimeEntityType.AddProperty(
                "EnabledPayrollFieldKeys",
                typeof(List<string>),
                propertyInfo: typeof(Company).GetProperty("EnabledPayrollFieldKeys", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<EnabledPayrollFieldKeys>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            enabledPayrollFieldKeys.SetValueConverter(new ValueConverter<List<string>, string>(
                string (List<string> v) => AppDbContext.SerializeStringList(v),
                List<string> (string v) => AppDbContext.DeserializeStringList(v)));
            // Without this comparer, EF would compare the list by reference and miss in-place
            // edits such as Add or Remove on the same instance. Equality and hashing come from
            // AppDbContext.CompareStringLists and GetStringListHashCode. The snapshot is a ToList
            // copy, so a later change to the live list differs from the snapshot and gets saved.
            enabledPayrollFieldKeys.SetComparer(new ValueComparer<List<string>>(
                bool (List<string> a, List<string> b) => AppDbContext.CompareStringLists(a, b),
                int (List<string> values) => AppDbContext.GetStringListHashCode(values),
                List<string> (List<string> values) => values.ToList()));

            // Same one-column storage, converter and comparer as EnabledPayrollFieldKeys. This
            // property, EnabledPayrollFieldKeys and StoreList all call the same AppDbContext
            // helpers, so a change to those helpers affects all three.
            var enabledTaxFieldKeys = runtimeEntityType.AddProperty(
                "EnabledTaxFieldKeys",
                typeof(List<string>),
                propertyInfo: typeof(Company).GetProperty("EnabledTaxFieldKeys", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<EnabledTaxFieldKeys>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            enabledTaxFieldKeys.SetValueConverter(new ValueConverter<List<string>, string>(
                string (List<string> v) => AppDbContext.SerializeStringList(v),
                List<string> (string v) => AppDbContext.DeserializeStringList(v)));
            enabledTaxFieldKeys.SetComparer(new ValueComparer<List<string>>(
                bool (List<string> a, List<string> b) => AppDbContext.CompareStringLists(a, b),
                int (List<string> values) => AppDbContext.GetStringListHashCode(values),
                List<string> (List<string> values) => values.ToList()));

            var federalEIN = runtimeEntityType.AddProperty(
                "FederalEIN",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("FederalEIN", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<FederalEIN>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Sentinel 0 as for the other ints; with no value generation an unset count stores 0.
            var federalIncomeTaxCarryforwardSpreadPays = runtimeEntityType.AddProperty(
                "FederalIncomeTaxCarryforwardSpreadPays",
                typeof(int),
                propertyInfo: typeof(Company).GetProperty("FederalIncomeTaxCarryforwardSpreadPays", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<FederalIncomeTaxCarryforwardSpreadPays>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            var filingFrequency = runtimeEntityType.AddProperty(
                "FilingFrequency",
                typeof(CompanyFilingFrequency),
                propertyInfo: typeof(Company).GetProperty("FilingFrequency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<FilingFrequency>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            filingFrequency.SetSentinelFromProviderValue("Monthly");

            // For nullable dates such as this one, null is the unset value and is what gets stored
            // when no date is given.
            var firstPayrollDate = runtimeEntityType.AddProperty(
                "FirstPayrollDate",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("FirstPayrollDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<FirstPayrollDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // A nullable int, so an unknown year is stored as null rather than 0.
            var firstPayrollYear = runtimeEntityType.AddProperty(
                "FirstPayrollYear",
                typeof(int?),
                propertyInfo: typeof(Company).GetProperty("FirstPayrollYear", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<FirstPayrollYear>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var form8655ApprovedAtUtc = runtimeEntityType.AddProperty(
                "Form8655ApprovedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("Form8655ApprovedAtUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Form8655ApprovedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var form8655ReferenceNumber = runtimeEntityType.AddProperty(
                "Form8655ReferenceNumber",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("Form8655ReferenceNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Form8655ReferenceNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var form8655SignedAtUtc = runtimeEntityType.AddProperty(
                "Form8655SignedAtUtc",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("Form8655SignedAtUtc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Form8655SignedAtUtc>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Form8655AuthorizationStatus is stored as text; the member whose text is "NotStarted"
            // is the sentinel.
            var form8655Status = runtimeEntityType.AddProperty(
                "Form8655Status",
                typeof(Form8655AuthorizationStatus),
                propertyInfo: typeof(Company).GetProperty("Form8655Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Form8655Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            form8655Status.SetSentinelFromProviderValue("NotStarted");

            var isActive = runtimeEntityType.AddProperty(
                "IsActive",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("IsActive", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<IsActive>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var legalEntityType = runtimeEntityType.AddProperty(
                "LegalEntityType",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("LegalEntityType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<LegalEntityType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // No nullable flag, so the column is NOT NULL and a null LegalName fails on save. Name
            // below is required the same way.
            var legalName = runtimeEntityType.AddProperty(
                "LegalName",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("LegalName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<LegalName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var localTaxJurisdictionCode = runtimeEntityType.AddProperty(
                "LocalTaxJurisdictionCode",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("LocalTaxJurisdictionCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<LocalTaxJurisdictionCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var nAICSCode = runtimeEntityType.AddProperty(
                "NAICSCode",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("NAICSCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<NAICSCode>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var notes = runtimeEntityType.AddProperty(
                "Notes",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("Notes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Notes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var originatingDFI = runtimeEntityType.AddProperty(
                "OriginatingDFI",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("OriginatingDFI", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OriginatingDFI>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var ownerPrincipalDateOfBirth = runtimeEntityType.AddProperty(
                "OwnerPrincipalDateOfBirth",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("OwnerPrincipalDateOfBirth", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OwnerPrincipalDateOfBirth>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var ownerPrincipalEmail = runtimeEntityType.AddProperty(
                "OwnerPrincipalEmail",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("OwnerPrincipalEmail", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OwnerPrincipalEmail>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var ownerPrincipalHomeAddress = runtimeEntityType.AddProperty(
                "OwnerPrincipalHomeAddress",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("OwnerPrincipalHomeAddress", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OwnerPrincipalHomeAddress>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var ownerPrincipalName = runtimeEntityType.AddProperty(
                "OwnerPrincipalName",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("OwnerPrincipalName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OwnerPrincipalName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var ownerPrincipalPhone = runtimeEntityType.AddProperty(
                "OwnerPrincipalPhone",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("OwnerPrincipalPhone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OwnerPrincipalPhone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var ownerPrincipalSsnEncrypted = runtimeEntityType.AddProperty(
                "OwnerPrincipalSsnEncrypted",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("OwnerPrincipalSsnEncrypted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OwnerPrincipalSsnEncrypted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var ownerPrincipalTitle = runtimeEntityType.AddProperty(
                "OwnerPrincipalTitle",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("OwnerPrincipalTitle", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<OwnerPrincipalTitle>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var pTOAccrualMethod = runtimeEntityType.AddProperty(
                "PTOAccrualMethod",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("PTOAccrualMethod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PTOAccrualMethod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var passcodeHash = runtimeEntityType.AddProperty(
                "PasscodeHash",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("PasscodeHash", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PasscodeHash>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var passcodeLastUpdated = runtimeEntityType.AddProperty(
                "PasscodeLastUpdated",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("PasscodeLastUpdated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PasscodeLastUpdated>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var passcodeSalt = runtimeEntityType.AddProperty(
                "PasscodeSalt",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("PasscodeSalt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PasscodeSalt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // CompanyPaySchedule is stored as text, with the member whose text is "Weekly" as the
            // sentinel. Renaming its members affects existing rows the same way as for
            // AccountType.
            var paySchedule = runtimeEntityType.AddProperty(
                "PaySchedule",
                typeof(CompanyPaySchedule),
                propertyInfo: typeof(Company).GetProperty("PaySchedule", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PaySchedule>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                providerPropertyType: typeof(string));
            paySchedule.SetSentinelFromProviderValue("Weekly");

            var payrollAccountStoreId = runtimeEntityType.AddProperty(
                "PayrollAccountStoreId",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("PayrollAccountStoreId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PayrollAccountStoreId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("Phone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Phone>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var portalCompanyId = runtimeEntityType.AddProperty(
                "PortalCompanyId",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("PortalCompanyId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PortalCompanyId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var portalEnabled = runtimeEntityType.AddProperty(
                "PortalEnabled",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("PortalEnabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<PortalEnabled>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var requirePasscodeOnOpen = runtimeEntityType.AddProperty(
                "RequirePasscodeOnOpen",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("RequirePasscodeOnOpen", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<RequirePasscodeOnOpen>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var requirePasswordForSignaturePrint = runtimeEntityType.AddProperty(
                "RequirePasswordForSignaturePrint",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("RequirePasswordForSignaturePrint", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<RequirePasswordForSignaturePrint>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var requirePayrollApprovalBeforeFinalize = runtimeEntityType.AddProperty(
                "RequirePayrollApprovalBeforeFinalize",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("RequirePayrollApprovalBeforeFinalize", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<RequirePayrollApprovalBeforeFinalize>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var routingNumberEncrypted = runtimeEntityType.AddProperty(
                "RoutingNumberEncrypted",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("RoutingNumberEncrypted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<RoutingNumberEncrypted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var sUTAAccount = runtimeEntityType.AddProperty(
                "SUTAAccount",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("SUTAAccount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<SUTAAccount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Precision 18 with scale 4 allows 14 digits before the point and 4 after. A rate of
            // 0.0275 fits exactly, while a fifth decimal place does not.
            var sUTARate = runtimeEntityType.AddProperty(
                "SUTARate",
                typeof(decimal),
                propertyInfo: typeof(Company).GetProperty("SUTARate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<SUTARate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                precision: 18,
                scale: 4,
                sentinel: 0m);

            var sUTAState = runtimeEntityType.AddProperty(
                "SUTAState",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("SUTAState", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<SUTAState>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var salonManagementBaseUrl = runtimeEntityType.AddProperty(
                "SalonManagementBaseUrl",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("SalonManagementBaseUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<SalonManagementBaseUrl>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var salonManagementStaffApiKey = runtimeEntityType.AddProperty(
                "SalonManagementStaffApiKey",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("SalonManagementStaffApiKey", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<SalonManagementStaffApiKey>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var sickAccrualMethod = runtimeEntityType.AddProperty(
                "SickAccrualMethod",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("SickAccrualMethod", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<SickAccrualMethod>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var startDate = runtimeEntityType.AddProperty(
                "StartDate",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("StartDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StartDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // State is the only property besides Id with ValueGenerated.OnAdd. Its sentinel is
            // null, so inserting a Company with State null leaves the column out of the INSERT and
            // the database default fills it. Any non-null value is written as given. The column is
            // NOT NULL because there is no nullable flag.
            var state = runtimeEntityType.AddProperty(
                "State",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("State", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<State>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd);
            // This annotation describes the column default in the database. Editing it here does
            // not change the default of a column that already exists.
            state.AddAnnotation("Relational:DefaultValue", "NC");

            var stateWithholdingAccount = runtimeEntityType.AddProperty(
                "StateWithholdingAccount",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("StateWithholdingAccount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StateWithholdingAccount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Same one-column storage and the same AppDbContext helpers as
            // EnabledPayrollFieldKeys.
            var storeList = runtimeEntityType.AddProperty(
                "StoreList",
                typeof(List<string>),
                propertyInfo: typeof(Company).GetProperty("StoreList", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StoreList>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            storeList.SetValueConverter(new ValueConverter<List<string>, string>(
                string (List<string> v) => AppDbContext.SerializeStringList(v),
                List<string> (string v) => AppDbContext.DeserializeStringList(v)));
            // Content comparison and a ToList snapshot, as above, so adding a store to the
            // existing list instance is detected as a change.
            storeList.SetComparer(new ValueComparer<List<string>>(
                bool (List<string> a, List<string> b) => AppDbContext.CompareStringLists(a, b),
                int (List<string> values) => AppDbContext.GetStringListHashCode(values),
                List<string> (List<string> values) => values.ToList()));

            // Required like LegalName; null fails on save.
            var stubDefaultProfile = runtimeEntityType.AddProperty(
                "StubDefaultProfile",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("StubDefaultProfile", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubDefaultProfile>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var stubEmployerMessage = runtimeEntityType.AddProperty(
                "StubEmployerMessage",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("StubEmployerMessage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubEmployerMessage>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var stubLockProfileAcrossRuns = runtimeEntityType.AddProperty(
                "StubLockProfileAcrossRuns",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubLockProfileAcrossRuns", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubLockProfileAcrossRuns>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var stubShowCheckNumber = runtimeEntityType.AddProperty(
                "StubShowCheckNumber",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubShowCheckNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubShowCheckNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var stubShowDeductions = runtimeEntityType.AddProperty(
                "StubShowDeductions",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubShowDeductions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubShowDeductions>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var stubShowHours = runtimeEntityType.AddProperty(
                "StubShowHours",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubShowHours", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubShowHours>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var stubShowPoweredByLabel = runtimeEntityType.AddProperty(
                "StubShowPoweredByLabel",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubShowPoweredByLabel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubShowPoweredByLabel>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var stubShowRate = runtimeEntityType.AddProperty(
                "StubShowRate",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubShowRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubShowRate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var stubShowTaxes = runtimeEntityType.AddProperty(
                "StubShowTaxes",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubShowTaxes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubShowTaxes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var stubShowYtd = runtimeEntityType.AddProperty(
                "StubShowYtd",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("StubShowYtd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<StubShowYtd>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var timeTrackingSettings = runtimeEntityType.AddProperty(
                "TimeTrackingSettings",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("TimeTrackingSettings", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<TimeTrackingSettings>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // UpdatedAt has no value generation either, so it changes only when the application
            // assigns it. If left unset, it is stored as 0001-01-01, the sentinel.
            var updatedAt = runtimeEntityType.AddProperty(
                "UpdatedAt",
                typeof(DateTime),
                propertyInfo: typeof(Company).GetProperty("UpdatedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<UpdatedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            var usedForPayroll = runtimeEntityType.AddProperty(
                "UsedForPayroll",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("UsedForPayroll", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<UsedForPayroll>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var usedForTaxPayments = runtimeEntityType.AddProperty(
                "UsedForTaxPayments",
                typeof(bool),
                propertyInfo: typeof(Company).GetProperty("UsedForTaxPayments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<UsedForTaxPayments>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var website = runtimeEntityType.AddProperty(
                "Website",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("Website", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<Website>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var workersCompCarrierName = runtimeEntityType.AddProperty(
                "WorkersCompCarrierName",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("WorkersCompCarrierName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<WorkersCompCarrierName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var workersCompPolicyEffectiveDate = runtimeEntityType.AddProperty(
                "WorkersCompPolicyEffectiveDate",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("WorkersCompPolicyEffectiveDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<WorkersCompPolicyEffectiveDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var workersCompPolicyExpirationDate = runtimeEntityType.AddProperty(
                "WorkersCompPolicyExpirationDate",
                typeof(DateTime?),
                propertyInfo: typeof(Company).GetProperty("WorkersCompPolicyExpirationDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<WorkersCompPolicyExpirationDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var workersCompPolicyNumber = runtimeEntityType.AddProperty(
                "WorkersCompPolicyNumber",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("WorkersCompPolicyNumber", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<WorkersCompPolicyNumber>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var workersCompSubscriberId = runtimeEntityType.AddProperty(
                "WorkersCompSubscriberId",
                typeof(string),
                propertyInfo: typeof(Company).GetProperty("WorkersCompSubscriberId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Company).GetField("<WorkersCompSubscriberId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The primary key is Id alone. No foreign key is declared in this method. None of the
            // relationships set up in CompanyDbContextModel.Initialize points at Company.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Returned before annotations are applied; CreateAnnotations runs later, after every
            // entity type and foreign key exists.
            return runtimeEntityType;
        }
    }
}
