/*
 * Builds an EFW2 wage-report text file for one company and tax year from payroll data mapped by
 * Efw2PayrollMapper. The company profile supplies the submitter, contact and employer fields, and
 * the mapper supplies the employee RW and state RV records. The RT, RU, RS and RF records hold
 * counts and sums taken from those two lists. Every record is rendered with ToFixedWidth in a set
 * order and then checked by ValidateRecords, which adds to the same error list as the EIN check.
 * The file is written only when that list ends up empty.
 */
using zendeDex.Models;
using zendeDex.Models.EFW2;

namespace zendeDex.Services.EFW2;

public sealed class Efw2GeneratorService
{
    private readonly Efw2PayrollMapper _mapper;

    public Efw2GeneratorService(Efw2PayrollMapper mapper)
    {
        _mapper = mapper;
    }

    /// <summary>
    /// The generateCorrectedW2C flag goes to the mapper and also selects the W2C file-name prefix.
    /// The testMode flag sets both the RA record's TestMode and the TEST/PROD prefix.
    /// </summary>
    public async Task<Efw2GenerationResult> GenerateAsync(
        Guid companyId,
        int taxYear,
        bool testMode,
        bool generateCorrectedW2C,
        CancellationToken cancellationToken = default)
    {
        Efw2MappedData mapped = await _mapper.MapAsync(companyId, taxYear, generateCorrectedW2C, cancellationToken);
        Company company = mapped.Company;
        var errors = new List<string>();

        // Owner contact values win only when they are not blank or whitespace. Otherwise the name
        // falls back to LegalName or Name, the phone to the company Phone, and the email to the
        // company Email or an empty string.
        string submitterName = string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName;
        string contactName = string.IsNullOrWhiteSpace(company.OwnerPrincipalName) ? submitterName : company.OwnerPrincipalName.Trim();
        string contactPhone = Efw2FieldFormatter.DigitsOnly(string.IsNullOrWhiteSpace(company.OwnerPrincipalPhone) ? company.Phone : company.OwnerPrincipalPhone);
        string contactEmail = string.IsNullOrWhiteSpace(company.OwnerPrincipalEmail) ? company.Email ?? string.Empty : company.OwnerPrincipalEmail.Trim();
        string address = company.Address ?? string.Empty;
        // ExtractCity takes the second-to-last comma-separated part of the address, so it depends
        // on the address having at least two comma parts.
        string city = ExtractCity(address);
        // The ZIP is the first five digits of the last token in the address, so a street number is
        // excluded.
        string zip = ExtractZip(address);
        // The ?? operator falls back to FederalEIN only when EIN is null. A blank but non-null EIN
        // is used as is, and then fails the 9-digit check.
        string ein = Efw2FieldFormatter.DigitsOnly(company.EIN ?? company.FederalEIN);
        if (ein.Length != 9)
        {
            // This check does not stop generation. Building continues so that the EIN error and
            // any record errors are all reported in one result.
            errors.Add("Company EIN must be 9 digits for EFW2 output.");
        }

        var ra = new RARecord
        {
            TaxYear = taxYear,
            SubmitterEin = ein,
            SubmitterName = submitterName,
            ContactName = contactName,
            ContactPhone = contactPhone,
            ContactEmail = contactEmail,
            TestMode = testMode
        };

        var re = new RERecord
        {
            TaxYear = taxYear,
            EmployerEin = ein,
            EmployerName = submitterName,
            AddressLine = address,
            City = city,
            State = company.State,
            ZipCode = zip,
            EmploymentCode = "R"
        };

        // Both lists are materialized once, so the Count and the several Sum calls below do not
        // enumerate the mapper output again.
        List<RWRecord> rw = mapped.RWRecords.ToList();
        List<RVRecord> rv = mapped.RVRecords.ToList();

        var rt = new RTRecord
        {
            TaxYear = taxYear,
            NumberOfRWRecords = rw.Count,
            TotalWages = rw.Sum(x => x.Wages),
            TotalFederalWithholding = rw.Sum(x => x.FederalWithholding),
            TotalSocialSecurityWages = rw.Sum(x => x.SocialSecurityWages),
            TotalSocialSecurityTax = rw.Sum(x => x.SocialSecurityTax),
            TotalMedicareWages = rw.Sum(x => x.MedicareWages),
            TotalMedicareTax = rw.Sum(x => x.MedicareTax)
        };

        // A blank state code falls back to "NC" and is upper-cased for the RU and RS records. The
        // RE record gets company.State unchanged.
        string stateCode = string.IsNullOrWhiteSpace(company.State) ? "NC" : company.State.ToUpperInvariant();
        var ru = new RURecord
        {
            TaxYear = taxYear,
            StateCode = stateCode,
            StateEmployerId = company.StateWithholdingAccount ?? string.Empty,
            EmployeeCount = rv.Count,
            TotalStateWages = rv.Sum(x => x.StateWages),
            TotalStateIncomeTax = rv.Sum(x => x.StateIncomeTax)
        };

        var rs = new RSRecord
        {
            TaxYear = taxYear,
            StateCode = stateCode,
            NumberOfRVRecords = rv.Count,
            TotalStateWages = rv.Sum(x => x.StateWages),
            TotalStateIncomeTax = rv.Sum(x => x.StateIncomeTax),
            TotalLocalWages = rv.Sum(x => x.LocalWages),
            TotalLocalIncomeTax = rv.Sum(x => x.LocalIncomeTax)
        };

        // This counts RA and RE, each RW record, RT, RU, each RV record, RS and RF. For example, 3
        // RW and 2 RV records give 2+3+1+1+2+1+1 = 11, which equals lines.Count.
        int totalRecordCount = 2 + rw.Count + 1 + 1 + rv.Count + 1 + 1;
        var rf = new RFRecord
        {
            TaxYear = taxYear,
            TotalRecordCount = totalRecordCount,
            TotalRwRecordCount = rw.Count,
            TotalRvRecordCount = rv.Count
        };

        // The record order here is the file order. ValidateRecords reports its line errors by
        // 1-based position in this list.
        var lines = new List<string>
        {
            ra.ToFixedWidth(),
            re.ToFixedWidth()
        };
        lines.AddRange(rw.Select(x => x.ToFixedWidth()));
        lines.Add(rt.ToFixedWidth());
        lines.Add(ru.ToFixedWidth());
        lines.AddRange(rv.Select(x => x.ToFixedWidth()));
        lines.Add(rs.ToFixedWidth());
        lines.Add(rf.ToFixedWidth());

        ValidateRecords(lines, rw, rv, errors);

        string folder = YearEndOutputPaths.GetDefaultYearEndDirectory(company.Name, taxYear);
        // The output folder is created even when errors will prevent the file from being written.
        Directory.CreateDirectory(folder);

        string modePrefix = testMode ? "TEST" : "PROD";
        string typePrefix = generateCorrectedW2C ? "W2C" : "W2";
        // The timestamp is UTC to the second, so two runs of the same mode, type and year within
        // one second produce the same name.
        string fileName = $"{modePrefix}_EFW2_{typePrefix}_{taxYear}_{DateTime.UtcNow:yyyyMMddHHmmss}.txt";
        string fullPath = Path.Combine(folder, fileName);

        if (errors.Count == 0)
        {
            await File.WriteAllLinesAsync(fullPath, lines, cancellationToken);
        }

        // An empty FilePath tells the caller that no file was written. RecordCount is still the
        // number of built lines.
        return new Efw2GenerationResult
        {
            FilePath = errors.Count == 0 ? fullPath : string.Empty,
            ValidationErrors = errors,
            RecordCount = lines.Count
        };
    }

    public string BuildTestSubmissionPlaceholder(string filePath) => $"SSA test submission placeholder created for: {filePath}";

    /// <summary>
    /// Adds one error for each line whose length differs from RecordLength and one for each RW
    /// record whose DigitsOnly SSN is not 9 characters long. It adds a single error if any RV
    /// record has a blank state code.
    /// </summary>
    private static void ValidateRecords(
        IReadOnlyList<string> lines,
        IReadOnlyList<RWRecord> rwRecords,
        IReadOnlyList<RVRecord> rvRecords,
        List<string> errors)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            if (lines[i].Length != Efw2FieldFormatter.RecordLength)
            {
                errors.Add($"Record at line {i + 1} does not match {Efw2FieldFormatter.RecordLength} characters.");
            }
        }

        foreach (RWRecord row in rwRecords.Where(x => Efw2FieldFormatter.DigitsOnly(x.EmployeeSsn).Length != 9))
        {
            errors.Add($"Invalid SSN length for RW record employee: {row.EmployeeLastName}, {row.EmployeeFirstName}.");
        }

        if (rvRecords.Any(x => string.IsNullOrWhiteSpace(x.StateCode)))
        {
            errors.Add("State code is required for RU/RV/RS records.");
        }
    }

    private static string ExtractCity(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return string.Empty;
        }

        string[] parts = address.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        // For example, "12 Main St, Raleigh, NC 27601" splits into three trimmed parts and yields
        // "Raleigh". An address with no comma yields an empty string.
        return parts.Length < 2 ? string.Empty : parts[^2];
    }

    private static string ExtractZip(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return string.Empty;
        }

        string[] tokens = address.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        // A ZIP+4 such as "27601-1234" keeps only its first five digits.
        string digits = tokens.Length == 0 ? string.Empty : Efw2FieldFormatter.DigitsOnly(tokens[^1]);
        // A last token with fewer than five digits is returned unchanged, and one with no digits
        // gives whatever DigitsOnly returns.
        return digits.Length > 5 ? digits[..5] : digits;
    }
}
