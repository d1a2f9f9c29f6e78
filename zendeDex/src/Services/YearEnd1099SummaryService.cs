/*
 * Builds year-end 1099-NEC, 1099-MISC and 1096 summary models for one company from its vendors and
 * their 1099 payment rows. Each public method first loads the company through the company service.
 * It then opens a per-company database context and reads vendors and payments without change
 * tracking, keeping only payments whose PayDate falls in the requested calendar year. The private
 * builders sum a vendor's payments per box, round each total to cents, and copy a masked TIN, a
 * digit-only TIN and the company identity onto the model. The 1096 totals come from the two bulk
 * lists, not from a separate query.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.YearEnd;

namespace zendeDex.Services;

public sealed class YearEnd1099SummaryService : IYearEnd1099SummaryService
{
    /// <summary>
    /// Creates a database context scoped to a single company id; each public method creates its own
    /// and disposes it when the method returns.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;

    public YearEnd1099SummaryService(
        ICompanyDbContextFactory companyDbFactory,
        ICompanyService companyService)
    {
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
    }

    public async Task<NEC1099Model> Generate1099NecAsync(
        Guid companyId, Guid vendorId, int year, CancellationToken cancellationToken = default)
    {
        // The company is resolved before any context is opened, so an unknown company id throws
        // InvalidOperationException without touching the company database.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var vendor = await db.Vendors.AsNoTracking().FirstOrDefaultAsync(v => v.Id == vendorId, cancellationToken)
            ?? throw new InvalidOperationException("Vendor not found.");

        // Only this vendor's payments for the calendar year are loaded; a vendor with none still
        // yields a model whose amounts are all zero.
        var payments = await db.Vendor1099Payments.AsNoTracking()
            .Where(p => p.VendorId == vendorId && p.PayDate.Year == year)
            .ToListAsync(cancellationToken);

        return BuildNec(vendor, company, payments, year);
    }

    public async Task<MISC1099Model> Generate1099MiscAsync(
        Guid companyId, Guid vendorId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var vendor = await db.Vendors.AsNoTracking().FirstOrDefaultAsync(v => v.Id == vendorId, cancellationToken)
            ?? throw new InvalidOperationException("Vendor not found.");

        var payments = await db.Vendor1099Payments.AsNoTracking()
            .Where(p => p.VendorId == vendorId && p.PayDate.Year == year)
            .ToListAsync(cancellationToken);

        return BuildMisc(vendor, company, payments, year);
    }

    public async Task<List<NEC1099Model>> GenerateAll1099NecAsync(
        Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // All vendors are loaded, and all of the year's payments are pulled into memory and
        // grouped by VendorId, so the loop does one dictionary lookup per vendor instead of one
        // query each. Payments whose VendorId matches no loaded vendor are ignored.
        var vendors = await db.Vendors.AsNoTracking().ToListAsync(cancellationToken);
        var paymentsByVendor = (await db.Vendor1099Payments.AsNoTracking()
                .Where(p => p.PayDate.Year == year)
                .ToListAsync(cancellationToken))
            .GroupBy(p => p.VendorId)
            .ToDictionary(g => g.Key, g => g.ToList());

        var list = new List<NEC1099Model>();
        foreach (var vendor in vendors)
        {
            paymentsByVendor.TryGetValue(vendor.Id, out var payments);
            // TryGetValue leaves payments null for a vendor with no rows that year; the empty list
            // makes every sum zero, so the filter below drops that vendor.
            payments ??= [];
            var model = BuildNec(vendor, company, payments, year);
            // A vendor is kept when any of these four totals is positive, so a vendor with only
            // withholding or state amounts still gets a NEC model.
            if (model.NonEmployeeCompensation > 0 || model.FederalWithholding > 0 ||
                model.StateTax > 0 || model.StateWages > 0)
                list.Add(model);
        }

        return list;
    }

    public async Task<List<MISC1099Model>> GenerateAll1099MiscAsync(
        Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var vendors = await db.Vendors.AsNoTracking().ToListAsync(cancellationToken);
        var paymentsByVendor = (await db.Vendor1099Payments.AsNoTracking()
                .Where(p => p.PayDate.Year == year)
                .ToListAsync(cancellationToken))
            .GroupBy(p => p.VendorId)
            .ToDictionary(g => g.Key, g => g.ToList());

        var list = new List<MISC1099Model>();
        foreach (var vendor in vendors)
        {
            paymentsByVendor.TryGetValue(vendor.Id, out var payments);
            payments ??= [];
            var model = BuildMisc(vendor, company, payments, year);
            // This filter checks rent, royalties, other income, withholding and state tax; state
            // wages alone do not keep a vendor on the MISC list.
            if (model.Rent > 0 || model.Royalties > 0 || model.OtherIncome > 0 ||
                model.FederalWithholding > 0 || model.StateTax > 0)
                list.Add(model);
        }

        return list;
    }

    public async Task<Form1096Model> Generate1096Async(
        Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        // Each call reloads the company and opens its own context, and the two run one after the
        // other.
        var necList = await GenerateAll1099NecAsync(companyId, year, cancellationToken);
        var miscList = await GenerateAll1099MiscAsync(companyId, year, cancellationToken);

        // Counts only vendors that passed the filters in the two GenerateAll methods, not every
        // vendor on file.
        // Both models carry the vendor's full withholding and state amounts, so a vendor already on
        // the NEC list adds a MISC form only when it has MISC income, and its withholding counts once.
        var necVendorIds = necList.Select(x => x.VendorId).ToHashSet();
        // For example, NEC holds vendor A, and MISC holds A with no MISC income plus B with 1,200
        // rent. A's MISC entry is not counted and B's is, giving 2 forms.
        var totalForms = necList.Count + miscList.Count(x =>
            !necVendorIds.Contains(x.VendorId) || x.Rent + x.Royalties + x.OtherIncome > 0);
        // In that example A's withholding is taken from its NEC model only, and B's from its MISC
        // model.
        var totalFed = necList.Sum(x => x.FederalWithholding)
            + miscList.Where(x => !necVendorIds.Contains(x.VendorId)).Sum(x => x.FederalWithholding);
        // Only the payment boxes are totaled; state wages and state tax are not part of this sum.
        var totalPayments = necList.Sum(x => x.NonEmployeeCompensation)
            + miscList.Sum(x => x.Rent + x.Royalties + x.OtherIncome);

        // A blank or whitespace-only LegalName falls back to Name; the result becomes the contact
        // name only when no owner name is set.
        var contactName = string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName;

        // Owner / Principal contact, taken from the company record.
        // Falls back to the legal name / company phone if those are empty.
        var ownerContactName =
            string.IsNullOrWhiteSpace(company.OwnerPrincipalName)
                ? contactName
                : company.OwnerPrincipalName!.Trim();

        // The owner phone is trimmed, while the company phone is used as stored.
        var ownerContactPhone =
            !string.IsNullOrWhiteSpace(company.OwnerPrincipalPhone)
                ? company.OwnerPrincipalPhone!.Trim()
                : (company.Phone ?? string.Empty);

        // EIN and address default to empty strings, so these model fields are never null.
        return new Form1096Model
        {
            Year = year,
            CompanyName = company.Name,
            CompanyEIN = company.EIN ?? string.Empty,
            CompanyAddress = company.Address ?? string.Empty,
            TotalForms = totalForms,
            TotalFederalWithholding = Round2(totalFed),
            TotalPayments = Round2(totalPayments),
            ContactName = ownerContactName,
            ContactPhone = ownerContactPhone,
        };
    }

    /// <summary>
    /// Sums each NEC box over the given payments and rounds the total, not each payment, to cents;
    /// an empty list gives zeros. The vendor's Tin goes through TinDisplayHelper twice, once masked
    /// for display and once reduced to digits.
    /// </summary>
    private static NEC1099Model BuildNec(Models.Vendor vendor, Models.Company company,
        IReadOnlyList<Models.Vendor1099Payment> payments, int year) => new()
    {
        VendorId = vendor.Id,
        Year = year,
        VendorName = vendor.Name,
        VendorTIN = TinDisplayHelper.MaskTin(vendor.Tin),
        VendorTinRaw = TinDisplayHelper.DigitsOnly(vendor.Tin),
        VendorAddress = vendor.Address,
        NonEmployeeCompensation = Round2(payments.Sum(p => p.NonEmployeeCompensation)),
        FederalWithholding = Round2(payments.Sum(p => p.FederalWithholding)),
        StateWages = Round2(payments.Sum(p => p.StateWages)),
        StateTax = Round2(payments.Sum(p => p.StateTax)),
        StateIdNumber = vendor.StateIdNumber ?? string.Empty,
        CompanyName = company.Name,
        CompanyEIN = company.EIN ?? string.Empty,
        CompanyAddress = company.Address ?? string.Empty
    };

    /// <summary>
    /// Has the same shape as BuildNec but sums the MISC boxes. Withholding and state amounts are
    /// computed the same way in both builders, which is why Generate1096Async avoids counting them
    /// twice.
    /// </summary>
    private static MISC1099Model BuildMisc(Models.Vendor vendor, Models.Company company,
        IReadOnlyList<Models.Vendor1099Payment> payments, int year) => new()
    {
        VendorId = vendor.Id,
        Year = year,
        VendorName = vendor.Name,
        VendorTIN = TinDisplayHelper.MaskTin(vendor.Tin),
        VendorTinRaw = TinDisplayHelper.DigitsOnly(vendor.Tin),
        VendorAddress = vendor.Address,
        Rent = Round2(payments.Sum(p => p.Rent)),
        Royalties = Round2(payments.Sum(p => p.Royalties)),
        OtherIncome = Round2(payments.Sum(p => p.OtherIncome)),
        FederalWithholding = Round2(payments.Sum(p => p.FederalWithholding)),
        StateWages = Round2(payments.Sum(p => p.StateWages)),
        StateTax = Round2(payments.Sum(p => p.StateTax)),
        StateIdNumber = vendor.StateIdNumber ?? string.Empty,
        CompanyName = company.Name,
        CompanyEIN = company.EIN ?? string.Empty,
        CompanyAddress = company.Address ?? string.Empty
    };

    /// <summary>
    /// Rounds to two decimals with halves away from zero: 2.345 becomes 2.35 and -2.345 becomes
    /// -2.35, where the default banker's rounding would give 2.34 and -2.34.
    /// </summary>
    private static decimal Round2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
}
