namespace zendeDex.Models;

/// <summary>Employees whose posted paychecks were re-dated, and the tax years to recalculate.</summary>
public record PaycheckDateCorrectionResult(List<Guid> AffectedEmployeeIds, List<int> TaxYearsToRecalculate);
