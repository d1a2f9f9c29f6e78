namespace zendeDex.Models;

/// <summary>Salon-management API address and staff key, from the company's settings.</summary>
public class SalonManagementConnection
{
    public string BaseUrl { get; set; } = string.Empty;
    public string StaffApiKey { get; set; } = string.Empty;
}

/// <summary>The salon-management payroll export, from its API or an export file.</summary>
public class SalonPayrollExportPayload
{
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public List<SalonTechnicianPayrollLine> Technicians { get; set; } = new();
}

public class SalonTechnicianPayrollLine
{
    public int? NailTechId { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal RegularHours { get; set; }
    public decimal ServiceRevenueTotal { get; set; }
    public decimal? Commission { get; set; }
    public decimal? TipCash { get; set; }
    public decimal? TipCheck { get; set; }
}

public class SalonPayrollMatchedLine
{
    public Guid EmployeeId { get; set; }
    public decimal RegularHours { get; set; }
    public decimal? Commission { get; set; }
    public decimal? TipCash { get; set; }
    public decimal? TipCheck { get; set; }
}

public class SalonPayrollImportResult
{
    public List<SalonPayrollMatchedLine> Matched { get; } = new();
    public List<SalonTechnicianPayrollLine> Unmatched { get; } = new();
    public List<(Guid EmployeeId, int NailTechId)> NewNailTechMappings { get; } = new();
    public string SummaryMessage { get; set; } = string.Empty;
}
