/*
 * Describes one garnishment order against an employee: who issued it, how much to withhold and how
 * often, its priority and active dates. It also carries aliases and running totals that live only
 * on the object and are never stored.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Garnishments;

public sealed class GarnishmentOrder
{
    public Guid GarnishmentId { get; set; } = Guid.NewGuid();
    public Guid EmployeeId { get; set; }
    /// <summary>
    /// Qualified with the namespace because, inside this class, the plain name GarnishmentType
    /// binds to the string property below rather than to the enum.
    /// </summary>
    public GarnishmentType Type { get; set; } = Garnishments.GarnishmentType.Other;
    public string IssuingAgency { get; set; } = string.Empty;
    public string CaseNumber { get; set; } = string.Empty;
    public DateTime StartDate { get; set; } = DateTime.Today;
    public DateTime? EndDate { get; set; }
    public GarnishmentOrderAmountType OrderAmountType { get; set; }
    public decimal OrderAmountValue { get; set; }
    public GarnishmentFrequency Frequency { get; set; }
    public decimal MaxWithholdingPercent { get; set; } = 100m;
    public int Priority { get; set; } = 100;
    public bool Active { get; set; } = true;

    /// <summary>
    /// Id and AgencyName write through to GarnishmentId and IssuingAgency, so setting either alias
    /// changes the mapped value. NotMapped keeps the aliases themselves out of the mapping.
    /// </summary>
    [NotMapped]
    public Guid Id { get => GarnishmentId; set => GarnishmentId = value; }
    /// <summary>
    /// GarnishmentType and OrderType both return the same enum value as read-only text; for
    /// example, Other gives "Other".
    /// </summary>
    [NotMapped]
    public string GarnishmentType => Type.ToString();
    [NotMapped]
    public string OrderType => Type.ToString();
    [NotMapped]
    public string AgencyName { get => IssuingAgency; set => IssuingAgency = value; }
    [NotMapped]
    public Guid CompanyId { get; set; }
    /// <summary>Remittance running totals the remittance step updates; not stored.</summary>
    [NotMapped]
    public decimal TotalArrears { get; set; }
    [NotMapped]
    public decimal RemittedAmount { get; set; }
    /// <summary>
    /// Set on its own; this class does not derive it from TotalArrears minus RemittedAmount.
    /// </summary>
    [NotMapped]
    public decimal OutstandingArrears { get; set; }
}
