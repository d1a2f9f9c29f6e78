namespace zendeDex.Models.Payroll;

public class WorkersCompClassCode
{
    public Guid Id { get; set; }
    public bool Active { get; set; }
    public string ClassCode { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal RatePerHundred { get; set; }
    public string StateCode { get; set; } = string.Empty;
}
