namespace zendeDex.Models;

/// <summary>Whether a worker is paid as a W-2 employee or a 1099 contractor.</summary>
public enum TaxType
{
    W2,
    Employee1099
}
