/*
 * Contract for a company's vendors and their 1099 payments: list vendors, list one year's
 * payments, add, update and delete vendors, and add or delete payments. Payments have no update
 * method, so changing one means deleting and re-adding it.
 */
using zendeDex.Models;

namespace zendeDex.Services;

public interface IVendor1099DataService
{
    Task<IReadOnlyList<Vendor>> GetVendorsAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Vendor1099Payment>> GetPaymentsForYearAsync(Guid companyId, int year, CancellationToken cancellationToken = default);
    Task AddVendorAsync(Guid companyId, Vendor vendor, CancellationToken cancellationToken = default);
    Task UpdateVendorAsync(Guid companyId, Vendor vendor, CancellationToken cancellationToken = default);
    Task DeleteVendorAsync(Guid companyId, Guid vendorId, CancellationToken cancellationToken = default);
    Task AddPaymentAsync(Guid companyId, Vendor1099Payment payment, CancellationToken cancellationToken = default);
    Task DeletePaymentAsync(Guid companyId, Guid paymentId, CancellationToken cancellationToken = default);
}
