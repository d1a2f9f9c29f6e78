/*
 * Checks whether an employee record is ready for payroll and can fill some gaps with defaults.
 * Evaluate runs nine independent checks and always returns one issue per check, marked Completed
 * when it passes, so callers get a full checklist and not only the failures. HasBlockingIssues
 * treats any issue not Completed as blocking. FixIssues edits the given employee in place and
 * returns that same instance. It sets hire date, pay model, pay rate, store, department, status
 * and pay frequency, but not date of birth, SSN or tax setup, so those checks can still fail
 * afterward.
 */
using System.Linq;
using zendeDex.Models;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollReadinessService : IPayrollReadinessService
{
	/// <summary>
	/// FixIssues uses this store when none is assigned, and it also flows into Department when that
	/// is blank.
	/// </summary>
	private const string DefaultStore = "Main";
	private const int MinimumWorkingAge = 14;

	/// <summary>
	/// Gives the same result as Evaluate.
	/// </summary>
	public IReadOnlyList<ReadinessIssue> Validate(Employee employee, EmployeeTaxSetup? taxSetup)
		=> Evaluate(employee, taxSetup);

	public IReadOnlyList<ReadinessIssue> Evaluate(Employee employee, EmployeeTaxSetup? taxSetup)
	{
		// List order sets checklist order, and every builder returns an issue whether it passes or
		// not.
		return new List<ReadinessIssue>
		{
			BuildStatusIssue(employee),
			BuildDobIssue(employee),
			BuildHireDateIssue(employee),
			BuildPayModelIssue(employee),
			BuildPayRateIssue(employee),
			BuildStoreIssue(employee),
			BuildTaxSetupIssue(taxSetup),
			BuildSsnIssue(employee),
			BuildPayFrequencyIssue(employee)
		};
	}

	public Employee FixIssues(Employee employee)
	{
		if (!employee.HireDate.HasValue)
			employee.HireDate = DateTime.Today;

		// Enum.IsDefined fails for numeric values outside the enum's named members, so such values
		// are replaced with Hourly.
		if (!Enum.IsDefined(employee.PayType))
			employee.PayType = PayType.Hourly;

		if (!HasPayRate(employee))
			employee.PayRate = 0.00m;

		if (string.IsNullOrWhiteSpace(employee.StoreAssignment))
			employee.StoreAssignment = DefaultStore;

		// Runs after the store default, so when both are blank Department also becomes Main.
		if (string.IsNullOrWhiteSpace(employee.Department))
			employee.Department = employee.StoreAssignment;

		// Only Inactive is switched; any other status that is not Active stays and is still
		// flagged by BuildStatusIssue.
		if (employee.Status == EmployeeStatus.Inactive)
			employee.Status = EmployeeStatus.Active;

		if (!Enum.IsDefined(employee.PayFrequency))
			employee.PayFrequency = PayFrequency.Biweekly;

		// Set last so that IsActive matches Status after any change made above.
		employee.IsActive = employee.Status == EmployeeStatus.Active;
		return employee;
	}

	/// <summary>
	/// Any state other than Completed blocks, and an empty list returns false.
	/// </summary>
	public bool HasBlockingIssues(IReadOnlyList<ReadinessIssue> issues) =>
		issues.Any(x => x.State != ReadinessState.Completed);

	/// <summary>
	/// PieceWork always passes. The other types accept either PayRate or the field for that pay
	/// type, and Hybrid accepts any of the three. Zero or negative values count as missing.
	/// </summary>
	private static bool HasPayRate(Employee employee)
	{
		return employee.PayType switch
		{
			PayType.Hourly => employee.PayRate > 0m || employee.HourlyRate > 0m,
			PayType.Salary => employee.PayRate > 0m || employee.SalaryAmount > 0m,
			PayType.Hybrid => employee.PayRate > 0m || employee.HourlyRate > 0m || employee.SalaryAmount > 0m,
			PayType.PieceWork => true,
			_ => employee.PayRate > 0m
		};
	}

	/// <summary>
	/// Any status other than Active yields NeedsAttention, not Missing.
	/// </summary>
	private static ReadinessIssue BuildStatusIssue(Employee employee)
	{
		if (employee.Status == EmployeeStatus.Active)
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.StatusInactive,
				Label = "Status",
				State = ReadinessState.Completed,
				Message = "Employee is Active."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.StatusInactive,
			Label = "Status",
			State = ReadinessState.NeedsAttention,
			Message = "Set employee status to Active."
		};
	}

	private static ReadinessIssue BuildHireDateIssue(Employee employee)
	{
		if (employee.HireDate.HasValue)
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingHireDate,
				Label = "Hire Date",
				State = ReadinessState.Completed,
				Message = "Hire date is set."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingHireDate,
			Label = "Hire Date",
			State = ReadinessState.Missing,
			Message = "Hire date is required."
		};
	}

	private static ReadinessIssue BuildDobIssue(Employee employee)
	{
		// A missing date reports Missing, while a known date under the minimum age reports
		// NeedsAttention.
		if (!employee.Dob.HasValue)
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingOrUnderageDob,
				Label = "Date of Birth",
				State = ReadinessState.Missing,
				Message = $"Date of birth is required (minimum age {MinimumWorkingAge})."
			};
		}

		var dob = employee.Dob.Value.Date;
		var today = DateTime.Today;
		// Takes the year difference, then subtracts one if the birthday has not come yet this
		// year. Someone turning 14 tomorrow gets 14, then 13.
		var age = today.Year - dob.Year;
		if (dob > today.AddYears(-age))
			age--;

		if (age >= MinimumWorkingAge)
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingOrUnderageDob,
				Label = "Date of Birth",
				State = ReadinessState.Completed,
				Message = $"Age check passed ({age}+)."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingOrUnderageDob,
			Label = "Date of Birth",
			State = ReadinessState.NeedsAttention,
			Message = $"Employee must be at least {MinimumWorkingAge} years old for payroll."
		};
	}

	private static ReadinessIssue BuildPayModelIssue(Employee employee)
	{
		if (Enum.IsDefined(employee.PayType))
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingPayModel,
				Label = "Pay Model",
				State = ReadinessState.Completed,
				Message = "Pay model is set."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingPayModel,
			Label = "Pay Model",
			State = ReadinessState.Missing,
			Message = "Pay model is required."
		};
	}

	private static ReadinessIssue BuildPayRateIssue(Employee employee)
	{
		if (HasPayRate(employee))
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingPayRate,
				Label = "Pay Rate",
				State = ReadinessState.Completed,
				Message = "Pay rate is set."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingPayRate,
			Label = "Pay Rate",
			State = ReadinessState.Missing,
			Message = "Pay rate is required."
		};
	}

	private static ReadinessIssue BuildStoreIssue(Employee employee)
	{
		// Passes when either StoreAssignment or Department is filled.
		if (!string.IsNullOrWhiteSpace(employee.StoreAssignment) || !string.IsNullOrWhiteSpace(employee.Department))
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingStore,
				Label = "Store Assignment",
				State = ReadinessState.Completed,
				Message = "Store assignment is set."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingStore,
			Label = "Store Assignment",
			State = ReadinessState.Missing,
			Message = "Store assignment is required."
		};
	}

	private static ReadinessIssue BuildTaxSetupIssue(EmployeeTaxSetup? taxSetup)
	{
		// Needs all three: a tax setup record, a non-blank filing status and W4OnFile. A null
		// setup reports Missing.
		if (taxSetup is not null
			&& !string.IsNullOrWhiteSpace(taxSetup.FilingStatus)
			&& taxSetup.W4OnFile)
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingTaxSetup,
				Label = "W-4 / Tax Setup",
				State = ReadinessState.Completed,
				Message = "Tax setup is complete."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingTaxSetup,
			Label = "W-4 / Tax Setup",
			State = ReadinessState.Missing,
			Message = "W-4 on file and filing status are required."
		};
	}

	/// <summary>
	/// An SSN counts as on file when it is stored in plain or encrypted form.
	/// </summary>
	private static ReadinessIssue BuildSsnIssue(Employee employee)
	{
		if (!string.IsNullOrWhiteSpace(employee.Ssn) || !string.IsNullOrWhiteSpace(employee.SsnEncrypted))
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingSSN,
				Label = "SSN",
				State = ReadinessState.Completed,
				Message = "SSN is on file."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingSSN,
			Label = "SSN",
			State = ReadinessState.Missing,
			Message = "SSN is required."
		};
	}

	private static ReadinessIssue BuildPayFrequencyIssue(Employee employee)
	{
		// Follows the same Enum.IsDefined rule as the pay model check, so an undefined numeric
		// value reports Missing.
		if (Enum.IsDefined(employee.PayFrequency))
		{
			return new ReadinessIssue
			{
				Type = PayrollReadinessIssueType.MissingPayFrequency,
				Label = "Pay Frequency",
				State = ReadinessState.Completed,
				Message = "Pay frequency is set."
			};
		}

		return new ReadinessIssue
		{
			Type = PayrollReadinessIssueType.MissingPayFrequency,
			Label = "Pay Frequency",
			State = ReadinessState.Missing,
			Message = "Pay frequency is required."
		};
	}
}
