namespace zendeDex.Models;

public class Vendor1099Payment
{
    public Guid Id { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal NonEmployeeCompensation { get; set; }
    public decimal OtherIncome { get; set; }
    public DateTime PayDate { get; set; }
    public decimal Rent { get; set; }
    public decimal Royalties { get; set; }
    public decimal StateTax { get; set; }
    public decimal StateWages { get; set; }
    public Guid VendorId { get; set; }
    public Vendor? Vendor { get; set; }
}
