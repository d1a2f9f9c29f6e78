namespace zendeDex.Models.Printing;

public class CheckLayoutSetting
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string FieldPositionsJson { get; set; } = string.Empty;
    public double HorizontalOffset { get; set; }
    public string PrinterName { get; set; } = string.Empty;
    public string TemplateName { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
    public double VerticalOffset { get; set; }
}
