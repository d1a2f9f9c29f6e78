/*
 * Reads and writes vendors and their 1099 payment records for one company at a time. Each call
 * opens its own company-specific database context through the injected factory and disposes it
 * when the call ends. Reads use no-tracking queries and return sorted lists. Writes add a single
 * entity, copy fields onto one, or remove one, and then save. No context or entity state is kept
 * between calls, and an update or delete whose id is not found returns without throwing.
 */
using zendeDex.Database;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services;

public sealed class Vendor1099DataService : IVendor1099DataService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public Vendor1099DataService(ICompanyDbContextFactory companyDbFactory) =>
        _companyDbFactory = companyDbFactory;

    /// <summary>
    /// Returns every vendor of the company, ordered by name; the entities are not tracked because
    /// the context is disposed as soon as the list is built.
    /// </summary>
    public async Task<IReadOnlyList<Vendor>> GetVendorsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);
        return await db.Vendors
            .AsNoTracking()
            .OrderBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Include loads each payment's Vendor so callers can still read it after the context is
    /// disposed; payments are matched on the calendar year of PayDate and returned oldest first.
    /// </summary>
    public async Task<IReadOnlyList<Vendor1099Payment>> GetPaymentsForYearAsync(
        Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);
        return await db.Vendor1099Payments
            .AsNoTracking()
            .Include(p => p.Vendor)
            .Where(p => p.PayDate.Year == year)
            .OrderBy(p => p.PayDate)
            .ToListAsync(cancellationToken);
    }

    public async Task AddVendorAsync(Guid companyId, Vendor vendor, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(vendor);
        // An empty id is replaced with a new Guid before the insert, and because this writes to
        // the caller's object, the caller sees the assigned id afterwards.
        if (vendor.Id == Guid.Empty) vendor.Id = Guid.NewGuid();
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);
        db.Vendors.Add(vendor);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateVendorAsync(Guid companyId, Vendor vendor, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(vendor);
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);
        // Only the fields copied below are updated on the tracked row, so any other property set
        // on the passed-in vendor is ignored; a missing id makes the call a no-op.
        Vendor? existing = await db.Vendors.FirstOrDefaultAsync(v => v.Id == vendor.Id, cancellationToken).ConfigureAwait(false);
        if (existing is null) return;
        existing.Name = vendor.Name;
        existing.Tin = vendor.Tin;
        existing.Address = vendor.Address;
        existing.StateIdNumber = vendor.StateIdNumber;
        existing.IsContractor = vendor.IsContractor;
        existing.Email = vendor.Email;
        existing.Phone = vendor.Phone;
        existing.Notes = vendor.Notes;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteVendorAsync(Guid companyId, Guid vendorId, CancellationToken cancellationToken = default)
    {
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);
        Vendor? existing = await db.Vendors.FirstOrDefaultAsync(v => v.Id == vendorId, cancellationToken).ConfigureAwait(false);
        if (existing is null) return;
        db.Vendors.Remove(existing);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task AddPaymentAsync(Guid companyId, Vendor1099Payment payment, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(payment);
        // As with vendors, an empty id is filled in on the caller's payment object before it is
        // added.
        if (payment.Id == Guid.Empty) payment.Id = Guid.NewGuid();
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);
        db.Vendor1099Payments.Add(payment);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task DeletePaymentAsync(Guid companyId, Guid paymentId, CancellationToken cancellationToken = default)
    {
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);
        // A payment id that is not found returns without saving or signalling anything to the
        // caller.
        Vendor1099Payment? existing = await db.Vendor1099Payments.FirstOrDefaultAsync(p => p.Id == paymentId, cancellationToken).ConfigureAwait(false);
        if (existing is null) return;
        db.Vendor1099Payments.Remove(existing);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
