namespace zendeDex.ViewModels.Compliance;

/// <summary>A company choice in the compliance center; a null id stands for all companies.</summary>
public sealed class CompanyFilterItem
{
    public Guid? CompanyId { get; set; }
    public string Name { get; set; } = string.Empty;
}

public sealed class MonthOption
{
    public int Month { get; set; }
    public string Name { get; set; } = string.Empty;
}
