namespace zendeDex.Models.Payroll;

public class PayrollSettings
{
    public Guid Id { get; set; }
    public PayFrequency DefaultPayFrequency { get; set; } = PayFrequency.Biweekly;
}
