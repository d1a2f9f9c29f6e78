/*
 * Submits federal payment records to EFTPS and refreshes their status, working on stored
 * PaymentHistory rows. Each public method opens its own database context, loads the record by id,
 * and returns null when the record is missing or not federal. Credentials are found through the
 * company's EIN, or FederalEIN when EIN is blank, and loaded by the tax payment service.
 * Submission problems found here are written onto the row as an appended error code and message
 * plus a Rejected status, then saved, and the updated record is returned. Polling rejects a record
 * with no confirmation number, and a successful submission here is what stores one.
 */
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Eftps;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payments;

public sealed class EftpsPaymentService : IEftpsPaymentService
{
    /// <summary>
    /// Each method creates its own context from this factory and disposes it when the method ends,
    /// so no tracked entities carry over between calls.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly ICompanyService _companyService;

    public EftpsPaymentService(
        IDbContextFactory<AppDbContext> contextFactory,
        ITaxPaymentService taxPaymentService,
        ICompanyService companyService)
    {
        _contextFactory = contextFactory;
        _taxPaymentService = taxPaymentService;
        _companyService = companyService;
    }

    /// <summary>
    /// Checks stored data only and returns the first failing reason, in order: company, EIN,
    /// credentials present, then PIN and internet password both non-blank.
    /// </summary>
    public async Task<(bool IsValid, string Message)> ValidateCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        if (company == null)
        {
            return (false, "Company not found.");
        }

        // EIN is preferred, and FederalEIN is used only when EIN is null, empty or whitespace.
        var ein = string.IsNullOrWhiteSpace(company.EIN) ? company.FederalEIN : company.EIN;
        if (string.IsNullOrWhiteSpace(ein))
        {
            return (false, "Missing company EIN.");
        }

        var credentials = await _taxPaymentService.LoadCredentialsAsync(ein, cancellationToken);
        if (credentials == null)
        {
            return (false, "EFTPS credentials are missing.");
        }

        if (string.IsNullOrWhiteSpace(credentials.EftpsPin) || string.IsNullOrWhiteSpace(credentials.EftpsInternetPassword))
        {
            return (false, "EFTPS credentials are incomplete.");
        }

        return (true, "EFTPS credentials are valid.");
    }

    public async Task<PaymentHistory?> SubmitPaymentAsync(
        Guid paymentId,
        string submittedByUser,
        string submittedFromIp,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var record = await context.PaymentHistory.FirstOrDefaultAsync(x => x.Id == paymentId, cancellationToken);
        if (record == null || record.JurisdictionType != PaymentJurisdictionType.Federal)
        {
            return null;
        }

        // Records already sent are returned as they are, with nothing saved, so a repeated call
        // cannot submit the same record twice.
        if (record.Status is PaymentScheduleStatus.Submitted or PaymentScheduleStatus.Accepted or PaymentScheduleStatus.Completed)
        {
            return record;
        }

        // Counts as a duplicate only when another row has the same company, payment type, tax
        // period and exact amount and is already sent. A row for 100.00 does not block one for
        // 100.01.
        var hasDuplicate = await context.PaymentHistory
            .AsNoTracking()
            .AnyAsync(x =>
                x.Id != record.Id &&
                x.CompanyId == record.CompanyId &&
                x.PaymentType == record.PaymentType &&
                x.TaxPeriod == record.TaxPeriod &&
                x.Amount == record.Amount &&
                (x.Status == PaymentScheduleStatus.Submitted ||
                 x.Status == PaymentScheduleStatus.Accepted ||
                 x.Status == PaymentScheduleStatus.Completed), cancellationToken);

        if (hasDuplicate)
        {
            ApplyError(record, "DUPLICATE", "Duplicate payment attempt prevented.");
            record.Status = PaymentScheduleStatus.Rejected;
            await context.SaveChangesAsync(cancellationToken);
            return record;
        }

        var company = await _companyService.GetByIdAsync(record.CompanyId, cancellationToken);
        if (company == null)
        {
            ApplyError(record, "COMPANY_NOT_FOUND", "Company not found.");
            record.Status = PaymentScheduleStatus.Rejected;
            await context.SaveChangesAsync(cancellationToken);
            return record;
        }

        // A blank EIN skips the lookup, and the null credentials are then reported as
        // MISSING_CREDENTIALS. Unlike ValidateCredentialsAsync, this path does not check for a
        // blank PIN or password.
        var ein = string.IsNullOrWhiteSpace(company.EIN) ? company.FederalEIN : company.EIN;
        var credentials = string.IsNullOrWhiteSpace(ein)
            ? null
            : await _taxPaymentService.LoadCredentialsAsync(ein, cancellationToken);

        if (credentials == null)
        {
            ApplyError(record, "MISSING_CREDENTIALS", "EFTPS credentials are missing.");
            record.Status = PaymentScheduleStatus.Rejected;
            await context.SaveChangesAsync(cancellationToken);
            return record;
        }

        var parsedType = ParsePaymentType(record.PaymentType);
        if (parsedType == null)
        {
            ApplyError(record, "PAYMENT_TYPE_INVALID", $"Unsupported federal tax type '{record.PaymentType}'.");
            record.Status = PaymentScheduleStatus.Rejected;
            await context.SaveChangesAsync(cancellationToken);
            return record;
        }

        // DueDate is used unless it is default(DateTime), in which case the record's PaymentDate
        // is sent.
        var request = new EftpsPaymentRequest
        {
            PaymentType = parsedType.Value,
            Amount = record.Amount,
            PaymentDate = record.DueDate == default ? record.PaymentDate : record.DueDate,
            TaxPeriod = record.TaxPeriod,
            EIN = ein ?? string.Empty
        };

        // The service may create its own history row for this request. The block below removes
        // that row when its id differs from this record's, so only this record remains.
        var (result, createdHistory) = await _taxPaymentService.SchedulePaymentAsync(
            record.CompanyId,
            request,
            credentials,
            false,
            PaymentMethod.Electronic,
            null,
            null,
            null,
            cancellationToken);

        // The removal is only marked on the context. It is persisted by whichever SaveChangesAsync
        // call runs next below, and every branch below calls one.
        if (createdHistory != null && createdHistory.Id != record.Id)
        {
            var duplicateCreatedHistory = await context.PaymentHistory.FirstOrDefaultAsync(x => x.Id == createdHistory.Id, cancellationToken);
            if (duplicateCreatedHistory != null)
            {
                context.PaymentHistory.Remove(duplicateCreatedHistory);
            }
        }

        // The payment needs finishing on the EFTPS side, so the status is left as it was and
        // earlier errors are cleared. Because the status is still not Submitted, Accepted or
        // Completed, a later call to this method goes through the whole path again.
        if (result.Success && result.RequiresEftpsCompletion)
        {
            record.RawResponse = result.RawResponse;
            record.ErrorCodesJson = "[]";
            record.ErrorMessagesJson = "[]";
            await context.SaveChangesAsync(cancellationToken);
            return record;
        }

        // Success stores the confirmation number that polling needs. A null user or IP is stored
        // as an empty string.
        if (result.Success)
        {
            record.ConfirmationNumber = result.ConfirmationNumber;
            record.Status = PaymentScheduleStatus.Submitted;
            record.SubmittedUtc = DateTime.UtcNow;
            record.SubmittedByUser = submittedByUser ?? string.Empty;
            record.SubmittedFromIp = submittedFromIp ?? string.Empty;
            record.RawResponse = result.RawResponse;
            record.ErrorCodesJson = "[]";
            record.ErrorMessagesJson = "[]";
        }
        else
        {
            // A failure keeps the submission audit fields and records the service's own message
            // under SUBMIT_FAILED.
            record.Status = PaymentScheduleStatus.Rejected;
            record.SubmittedUtc = DateTime.UtcNow;
            record.SubmittedByUser = submittedByUser ?? string.Empty;
            record.SubmittedFromIp = submittedFromIp ?? string.Empty;
            ApplyError(record, "SUBMIT_FAILED", result.Message);
        }

        await context.SaveChangesAsync(cancellationToken);
        return record;
    }

    public async Task<PaymentHistory?> PollPaymentStatusAsync(
        Guid paymentId,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var record = await context.PaymentHistory.FirstOrDefaultAsync(x => x.Id == paymentId, cancellationToken);
        if (record == null || record.JurisdictionType != PaymentJurisdictionType.Federal)
        {
            return null;
        }

        // Without a confirmation number there is nothing to look up, so the record is rejected and
        // saved.
        if (string.IsNullOrWhiteSpace(record.ConfirmationNumber))
        {
            ApplyError(record, "MISSING_CONFIRMATION", "Missing EFTPS confirmation number.");
            record.Status = PaymentScheduleStatus.Rejected;
            await context.SaveChangesAsync(cancellationToken);
            return record;
        }

        // A null result leaves the record unchanged and unsaved.
        var latest = await _taxPaymentService.RefreshPaymentStatusAsync(record.CompanyId, record.Id, cancellationToken);
        if (latest == null)
        {
            return record;
        }

        // Only Completed and Failed are mapped across. Any other service status, including
        // Accepted or Rejected, sets Submitted: a latest status of Rejected leaves this record
        // Submitted.
        record.Status = latest.Status switch
        {
            PaymentScheduleStatus.Completed => PaymentScheduleStatus.Accepted,
            PaymentScheduleStatus.Failed => PaymentScheduleStatus.Rejected,
            _ => PaymentScheduleStatus.Submitted
        };

        if (record.Status == PaymentScheduleStatus.Accepted)
        {
            // Set again on every poll that maps to Accepted, so it holds the time of the latest
            // such poll.
            record.AcknowledgedUtc = DateTime.UtcNow;
        }

        record.RawResponse = latest.RawResponse;
        await context.SaveChangesAsync(cancellationToken);
        return record;
    }

    private static EftpsPaymentType? ParsePaymentType(string paymentType)
    {
        // Enum.TryParse also accepts numeric strings, so a value such as "0" parses to whichever
        // member has that value; a number with no member, such as "941", is not taken here.
        if (Enum.TryParse<EftpsPaymentType>(paymentType, true, out var parsed) && Enum.IsDefined(parsed))
        {
            return parsed;
        }

        // Catches the form number as text, because the numeric parse above only accepts numbers
        // that belong to a defined member.
        if (paymentType.Equals("941", StringComparison.OrdinalIgnoreCase))
        {
            return EftpsPaymentType.Form941Deposit;
        }

        return null;
    }

    /// <summary>
    /// Appends to the lists already stored instead of replacing them, so earlier codes and messages
    /// stay and each call adds exactly one entry to each array.
    /// </summary>
    private static void ApplyError(PaymentHistory record, string code, string message)
    {
        var codes = Deserialize(record.ErrorCodesJson);
        var messages = Deserialize(record.ErrorMessagesJson);
        codes.Add(code);
        messages.Add(message);

        record.ErrorCodesJson = JsonSerializer.Serialize(codes);
        record.ErrorMessagesJson = JsonSerializer.Serialize(messages);
    }

    /// <summary>
    /// A blank value, JSON null or malformed JSON all give an empty list. Corrupt stored error JSON
    /// is therefore replaced by an array holding only the new entry.
    /// </summary>
    private static List<string> Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new List<string>();
        }

        try
        {
            return JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
        }
        catch
        {
            return new List<string>();
        }
    }
}
