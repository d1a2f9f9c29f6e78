using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Bills;

public class BillCategory
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Name { get; set; } = string.Empty;

    [NotMapped]
    public int SortOrder { get; set; }
    [NotMapped]
    public bool IsActive { get; set; } = true;
}
