using System.Globalization;
using zendeDex.Models;
using zendeDex.Models.FormMaps;
using zendeDex.Models.Reports;
using zendeDex.Models.YearEnd;

namespace zendeDex.Services;

/// <summary>
/// Builds the printable overlays of the payroll forms: the field values (keyed like the form's
/// field map and, for Form 941, like the official AcroForm filler) and a render spec that joins
/// them with the default positions, with the user's calibrated positions from
/// <see cref="IFormFieldMapService"/> taking precedence. The page is the 816 x 1056 grid the maps
/// use; a form background image is drawn when one ships under Resources/FormBackgrounds.
/// </summary>
public sealed class FormOverlayService : IFormOverlayService
{
    /// <summary>
    /// Every form's spec gets this size, whatever size its background image has.
    /// </summary>
    private const double PageWidth = 816;
    private const double PageHeight = 1056;

    private readonly IFormFieldMapService _fieldMapService;

    public FormOverlayService(IFormFieldMapService fieldMapService)
    {
        _fieldMapService = fieldMapService;
    }

    public IReadOnlyDictionary<string, string> GetForm941FieldValues(Form941Report report, Company employer)
    {
        var values = EmployerValues(employer);
        // Only Form 941 splits the address into street, city, state and ZIP; the other forms put
        // the full address in one field.
        var (street, city, state, zip) = EmployerUsAddressSplit.Split(employer.Address, employer.State);
        values["EmployerAddressStreet"] = street;
        values["EmployerCity"] = city;
        values["EmployerState"] = state;
        values["EmployerZip"] = zip;
        // A missing officer field becomes an empty string, so every Form 941 key is always
        // present.
        values["PrincipalOfficerName"] = employer.OwnerPrincipalName ?? string.Empty;
        values["PrincipalOfficerTitle"] = employer.OwnerPrincipalTitle ?? string.Empty;
        values["PrincipalOfficerPhone"] = employer.OwnerPrincipalPhone ?? string.Empty;
        values["PrincipalOfficerEmail"] = employer.OwnerPrincipalEmail ?? string.Empty;
        // InvariantCulture keeps the numbers free of the current culture's digit grouping.
        values["Quarter"] = report.Quarter.ToString(CultureInfo.InvariantCulture);
        values["Year"] = report.Year.ToString(CultureInfo.InvariantCulture);
        values["Line1NumberOfEmployees"] = report.NumberOfEmployees.ToString(CultureInfo.InvariantCulture);
        values["TotalWages"] = Money(report.TotalWages);
        values["FederalWithholding"] = Money(report.FederalWithholding);
        values["SocialSecurityWages"] = Money(report.SocialSecurityWages);
        values["SocialSecurityTax"] = Money(report.SocialSecurityTax);
        values["MedicareWages"] = Money(report.MedicareWages);
        values["MedicareTax"] = Money(report.MedicareTax);
        values["Adjustments"] = Money(report.Adjustments);
        values["TotalTaxLiability"] = Money(report.TotalTaxLiability);
        // Without accrual-based monthly data these three keys are absent from the values. For
        // example, label "Jan" with amount 1234.5 gives "Jan: 1,234.50".
        if (report.HasAccrualBasedMonthly941)
        {
            values["AccrualMonth1ScheduleB"] = $"{report.Form941AccrualMonth1Label}: {Money(report.Form941AccrualMonth1Amount)}";
            values["AccrualMonth2ScheduleB"] = $"{report.Form941AccrualMonth2Label}: {Money(report.Form941AccrualMonth2Amount)}";
            values["AccrualMonth3ScheduleB"] = $"{report.Form941AccrualMonth3Label}: {Money(report.Form941AccrualMonth3Amount)}";
        }

        return values;
    }

    public IReadOnlyDictionary<string, string> GetForm940FieldValues(Form940Report report, Company employer)
    {
        var values = EmployerValues(employer);
        values["EmployerAddress"] = employer.Address ?? string.Empty;
        values["PrincipalOfficerLine"] = PrincipalOfficerLine(employer);
        values["Year"] = report.Year.ToString(CultureInfo.InvariantCulture);
        values["TotalFUTAWages"] = Money(report.TotalFUTAWages);
        // "0.0###" keeps one to four decimals: 6 gives "6.0", 0.06 gives "0.06" and 0.006 gives
        // "0.006".
        values["FUTATaxRate"] = report.FUTATaxRate.ToString("0.0###", CultureInfo.InvariantCulture);
        values["FUTATax"] = Money(report.FUTATax);
        values["CreditReduction"] = Money(report.CreditReduction);
        values["TotalDue"] = Money(report.TotalDue);
        return values;
    }

    public IReadOnlyDictionary<string, string> GetNc5FieldValues(Nc5Report report, Company employer)
    {
        var values = EmployerValues(employer);
        values["EmployerAddress"] = employer.Address ?? string.Empty;
        values["PrincipalOfficerLine"] = PrincipalOfficerLine(employer);
        values["Year"] = report.Year.ToString(CultureInfo.InvariantCulture);
        values["Period"] = report.Period;
        values["TotalStateWithholding"] = Money(report.TotalStateWithholding);
        return values;
    }

    public IReadOnlyDictionary<string, string> GetNc3FieldValues(Nc3Report report, Company employer)
    {
        var values = EmployerValues(employer);
        values["EmployerAddress"] = employer.Address ?? string.Empty;
        values["PrincipalOfficerLine"] = PrincipalOfficerLine(employer);
        values["Year"] = report.Year.ToString(CultureInfo.InvariantCulture);
        values["TotalStateWithholding"] = Money(report.TotalStateWithholding);
        values["TotalWages"] = Money(report.TotalWages);
        values["EmployeeCount"] = report.EmployeeCount.ToString(CultureInfo.InvariantCulture);
        return values;
    }

    /// <summary>
    /// The form key is used three ways: for the default map, the saved override file and the
    /// background image name. Renaming it breaks all three links.
    /// </summary>
    public FormOverlayRenderSpec BuildForm941Overlay(Form941Report report, Company employer)
        => Build("Form941", GetForm941FieldValues(report, employer));

    public FormOverlayRenderSpec BuildForm940Overlay(Form940Report report, Company employer)
        => Build("Form940", GetForm940FieldValues(report, employer));

    public FormOverlayRenderSpec BuildNc5Overlay(Nc5Report report, Company employer)
        => Build("NC5", GetNc5FieldValues(report, employer));

    public FormOverlayRenderSpec BuildNc3Overlay(Nc3Report report, Company employer)
        => Build("NC3", GetNc3FieldValues(report, employer));

    public FormOverlayRenderSpec BuildW2Overlay(W2Model model, string copyType)
    {
        // Checkbox fields get "X" when the flag is true and an empty string otherwise, so the key
        // is always present. The SSN field uses the masked value.
        var values = new Dictionary<string, string>
        {
            ["Copy"] = "Copy " + copyType,
            ["Year"] = model.Year.ToString(CultureInfo.InvariantCulture),
            ["SSN"] = model.SSNMasked,
            ["EmployerEIN"] = model.EmployerEIN,
            ["EmployerName"] = model.EmployerName,
            ["EmployerAddress"] = model.EmployerAddress,
            ["EmployeeName"] = model.EmployeeName,
            ["EmployeeAddress"] = model.Address,
            ["Wages"] = Money(model.Wages),
            ["FederalWithholding"] = Money(model.FederalWithholding),
            ["SocialSecurityWages"] = Money(model.SocialSecurityWages),
            ["SocialSecurityTax"] = Money(model.SocialSecurityTax),
            ["MedicareWages"] = Money(model.MedicareWages),
            ["MedicareTax"] = Money(model.MedicareTax),
            ["OtherCodes"] = model.OtherCodes,
            ["StatutoryEmployee"] = model.StatutoryEmployee ? "X" : string.Empty,
            ["RetirementPlan"] = model.RetirementPlan ? "X" : string.Empty,
            ["ThirdPartySickPay"] = model.ThirdPartySickPay ? "X" : string.Empty,
            ["StateWages"] = Money(model.StateWages),
            ["StateTax"] = Money(model.StateTax),
            ["LocalWages"] = Money(model.LocalWages),
            ["LocalTax"] = Money(model.LocalTax),
        };
        // W2 and W3 pass their own static maps as defaults instead of FormFieldMapDefaults, while
        // user overrides are still stored under "W2" and "W3".
        return Build("W2", values, W2FieldMap.Positions);
    }

    public FormOverlayRenderSpec BuildW3Overlay(W3Model model)
    {
        var values = new Dictionary<string, string>
        {
            ["Year"] = model.Year.ToString(CultureInfo.InvariantCulture),
            ["EmployerEIN"] = model.EmployerEIN,
            ["EmployerName"] = model.EmployerName,
            ["EmployerAddress"] = model.EmployerAddress,
            ["EmployeeCount"] = model.EmployeeCount.ToString(CultureInfo.InvariantCulture),
            ["TotalWages"] = Money(model.TotalWages),
            ["TotalFederalWithholding"] = Money(model.TotalFederalWithholding),
            ["TotalSocialSecurityWages"] = Money(model.TotalSocialSecurityWages),
            ["TotalSocialSecurityTax"] = Money(model.TotalSocialSecurityTax),
            ["TotalMedicareWages"] = Money(model.TotalMedicareWages),
            ["TotalMedicareTax"] = Money(model.TotalMedicareTax),
            ["TotalStateWages"] = Money(model.TotalStateWages),
            ["TotalStateTax"] = Money(model.TotalStateTax),
        };
        return Build("W3", values, W3FieldMap.Positions);
    }

    public FormOverlayRenderSpec Build1099NecOverlay(NEC1099Model model, string copyType)
    {
        var values = new Dictionary<string, string>
        {
            ["Copy"] = "Copy " + copyType,
            ["Year"] = model.Year.ToString(CultureInfo.InvariantCulture),
            ["VendorName"] = model.VendorName,
            ["VendorTIN"] = model.VendorTIN,
            ["VendorAddress"] = model.VendorAddress,
            ["NonEmployeeCompensation"] = Money(model.NonEmployeeCompensation),
            ["FederalWithholding"] = Money(model.FederalWithholding),
            ["StateTax"] = Money(model.StateTax),
            ["StateIdNumber"] = model.StateIdNumber,
            ["StateWages"] = Money(model.StateWages),
            ["CompanyName"] = model.CompanyName,
            ["CompanyEIN"] = model.CompanyEIN,
            ["CompanyAddress"] = model.CompanyAddress,
        };
        // 1099 and 1096 forms take their default positions from FormFieldMapDefaults.Create for
        // the given key.
        return Build("1099NEC", values);
    }

    public FormOverlayRenderSpec Build1099MiscOverlay(MISC1099Model model, string copyType)
    {
        var values = new Dictionary<string, string>
        {
            ["Copy"] = "Copy " + copyType,
            ["Year"] = model.Year.ToString(CultureInfo.InvariantCulture),
            ["VendorName"] = model.VendorName,
            ["VendorTIN"] = model.VendorTIN,
            ["VendorAddress"] = model.VendorAddress,
            ["Rent"] = Money(model.Rent),
            ["Royalties"] = Money(model.Royalties),
            ["OtherIncome"] = Money(model.OtherIncome),
            ["FederalWithholding"] = Money(model.FederalWithholding),
            ["StateWages"] = Money(model.StateWages),
            ["StateTax"] = Money(model.StateTax),
            ["StateIdNumber"] = model.StateIdNumber,
            ["CompanyName"] = model.CompanyName,
            ["CompanyEIN"] = model.CompanyEIN,
            ["CompanyAddress"] = model.CompanyAddress,
        };
        return Build("1099MISC", values);
    }

    public FormOverlayRenderSpec Build1096Overlay(Form1096Model model)
    {
        var values = new Dictionary<string, string>
        {
            ["Year"] = model.Year.ToString(CultureInfo.InvariantCulture),
            ["CompanyName"] = model.CompanyName,
            ["CompanyEIN"] = model.CompanyEIN,
            ["CompanyAddress"] = model.CompanyAddress,
            ["TotalForms"] = model.TotalForms.ToString(CultureInfo.InvariantCulture),
            ["TotalFederalWithholding"] = Money(model.TotalFederalWithholding),
            ["TotalPayments"] = Money(model.TotalPayments),
            ["ContactName"] = model.ContactName,
            ["ContactPhone"] = model.ContactPhone,
        };
        return Build("1096", values);
    }

    /// <summary>
    /// The key is used as given for defaults, overrides and background, so it has to equal the key
    /// a form was calibrated under for those positions to show.
    /// </summary>
    public FormOverlayRenderSpec BuildPreviewFromFieldValues(string formFieldMapKey, IReadOnlyDictionary<string, string> values)
        => Build(formFieldMapKey, values);

    private FormOverlayRenderSpec Build(
        string formKey,
        IReadOnlyDictionary<string, string> values,
        IReadOnlyDictionary<string, FormFieldPosition>? defaultPositions = null)
    {
        // Static maps are copied so the override loop below never writes into W2FieldMap.Positions
        // or W3FieldMap.Positions. The result of Create is written to directly.
        var positions = defaultPositions is null
            ? FormFieldMapDefaults.Create(formKey)
            : defaultPositions.ToDictionary(kv => kv.Key, kv => kv.Value);

        // Calibrated positions replace the defaults field by field; the service's file read does
        // not capture the caller's context, so waiting on it here is safe.
        foreach (var (field, position) in _fieldMapService.LoadAsync(formKey).GetAwaiter().GetResult())
            positions[field] = position;

        // The background path is built without checking that the file exists.
        return new FormOverlayRenderSpec
        {
            BackgroundPath = Path.Combine(AppContext.BaseDirectory, "Resources", "FormBackgrounds", formKey + ".png"),
            Width = PageWidth,
            Height = PageHeight,
            Positions = positions,
            Values = new Dictionary<string, string>(values),
        };
    }

    /// <summary>
    /// A blank LegalName falls back to Name. EIN wins over FederalEIN whenever it is non-null, even
    /// when it is an empty string.
    /// </summary>
    private static Dictionary<string, string> EmployerValues(Company employer) => new()
    {
        ["EmployerName"] = string.IsNullOrWhiteSpace(employer.LegalName) ? employer.Name : employer.LegalName,
        ["EIN"] = employer.EIN ?? employer.FederalEIN ?? string.Empty,
    };

    private static string PrincipalOfficerLine(Company employer)
    {
        // Blank parts are dropped and the rest are trimmed. For example, name "N", a blank title
        // and phone "P" give "N, P"; all blank gives "".
        var parts = new[] { employer.OwnerPrincipalName, employer.OwnerPrincipalTitle, employer.OwnerPrincipalPhone }
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p!.Trim());
        return string.Join(", ", parts);
    }

    /// <summary>
    /// Money uses invariant culture, thousands separators and two decimals: 1234.5 gives "1,234.50"
    /// and -3 gives "-3.00".
    /// </summary>
    private static string Money(decimal value) => value.ToString("#,##0.00", CultureInfo.InvariantCulture);
}
