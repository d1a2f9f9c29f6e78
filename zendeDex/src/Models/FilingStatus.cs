namespace zendeDex.Models;

/// <summary>Federal W-4 filing status used to pick the withholding table.</summary>
public enum FilingStatus
{
    Single,
    MarriedFilingJointly
}
