using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models;

public class Vendor1099Payment
{
    public Guid Id { get; set; }
    /// <summary>
    /// Withholding is not counted in Amount.
    /// </summary>
    public decimal FederalWithholding { get; set; }
    /// <summary>
    /// NEC 1000, rent 500, royalties 0 and other income 200 give an Amount of 1700.
    /// </summary>
    public decimal NonEmployeeCompensation { get; set; }
    public decimal OtherIncome { get; set; }
    public DateTime PayDate { get; set; }
    public decimal Rent { get; set; }
    public decimal Royalties { get; set; }
    public decimal StateTax { get; set; }
    public decimal StateWages { get; set; }
    public Guid VendorId { get; set; }
    public Vendor? Vendor { get; set; }

    /// <summary>Total paid to the vendor: NEC, rent, royalties and other income.</summary>
    [NotMapped]
    public decimal Amount => NonEmployeeCompensation + Rent + Royalties + OtherIncome;
    /// <summary>
    /// An alias of PayDate, not its own column; setting it sets PayDate.
    /// </summary>
    [NotMapped]
    public DateTime PaymentDate { get => PayDate; set => PayDate = value; }
}
