using Microsoft.EntityFrameworkCore;
using zendeDex.Data;
using zendeDex.Models;
using zendeDex.Models.Accounting;

namespace zendeDex.Services.Accounting;

/// <summary>
/// Integrity findings ordered from informational to critical.
/// </summary>
public enum AccountingIntegritySeverity
{
    Info,
    Warning,
    Critical
}
