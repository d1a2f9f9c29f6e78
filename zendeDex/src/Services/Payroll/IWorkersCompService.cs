using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

public interface IWorkersCompService
{
    /// <summary>
    /// Only class codes flagged active; GetAllClassCodesAsync ignores that flag.
    /// </summary>
    Task<IReadOnlyList<WorkersCompClassCode>> GetActiveClassCodesAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>Every class code regardless of active flag.</summary>
    Task<IReadOnlyList<WorkersCompClassCode>> GetAllClassCodesAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when the id is unknown for this company.
    /// </summary>
    Task<WorkersCompClassCode?> GetClassCodeByIdAsync(Guid companyId, Guid id, CancellationToken cancellationToken = default);
    Task SaveClassCodeAsync(Guid companyId, WorkersCompClassCode code, CancellationToken cancellationToken = default);
    Task DeleteClassCodeAsync(Guid companyId, Guid id, CancellationToken cancellationToken = default);

    /// <summary>Resolves (employer premium amount, ClassCodeId) for a paycheck.</summary>
    Task<(decimal EmployerPremium, Guid? ClassCodeId)> ComputeEmployerPremiumAsync(Guid companyId, Guid? assignedClassCodeId, decimal grossPay, CancellationToken cancellationToken = default);

    /// <summary>WC premium report rows for paychecks in the pay-date period.</summary>
    Task<IReadOnlyList<WorkersCompPremiumExportRow>> GetPremiumHistoryAsync(Guid companyId, DateTime payDateStart, DateTime payDateEnd, CancellationToken cancellationToken = default);
}
