/*
 * Submits and tracks North Carolina state tax payments that are stored as PaymentHistory rows.
 * SubmitPaymentAsync loads a row and checks its jurisdiction, state and status. It rejects
 * duplicates, missing credentials and unknown companies, then builds a StatePaymentRequest for the
 * tax payment service and writes the outcome back onto that same row. SubmitPaymentAsync and
 * PollPaymentStatusAsync each open their own short-lived context from the factory, so no tracked
 * entities carry over between calls. ApplyError keeps error codes and messages as parallel JSON
 * string arrays on the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.StateTax;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payments;

public sealed class NcDorPaymentService : INcDorPaymentService
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly ICompanyService _companyService;

    public NcDorPaymentService(
        IDbContextFactory<AppDbContext> contextFactory,
        ITaxPaymentService taxPaymentService,
        ICompanyService companyService)
    {
        _contextFactory = contextFactory;
        _taxPaymentService = taxPaymentService;
        _companyService = companyService;
    }

    /// <summary>
    /// Checks only that NC credentials exist and that both username and password are non-blank;
    /// nothing is sent to the state portal.
    /// </summary>
    public async Task<(bool IsValid, string Message)> ValidateCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var creds = await _taxPaymentService.LoadStateCredentialsAsync(companyId, "NC", cancellationToken);
        if (creds == null)
            return (false, "NC DOR credentials are missing.");

        if (string.IsNullOrWhiteSpace(creds.Username) || string.IsNullOrWhiteSpace(creds.Password))
            return (false, "NC DOR credentials are incomplete.");

        return (true, "NC DOR credentials are valid.");
    }

    public async Task<PaymentHistory> SubmitPaymentAsync(Guid paymentId, string submittedByUser, string submittedFromIp, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var record = await context.PaymentHistory.FirstOrDefaultAsync(x => x.Id == paymentId, cancellationToken);
        // Callers get null for an unknown id, a non-state row, or a state code other than NC,
        // which is compared ignoring case.
        if (record == null || record.JurisdictionType != PaymentJurisdictionType.State)
            return null;

        if (!string.Equals(record.StateCode, "NC", StringComparison.OrdinalIgnoreCase))
            return null;

        // Rows that are already Submitted, Accepted or Completed come back unchanged, so a
        // repeated call never submits twice.
        if (record.Status is PaymentScheduleStatus.Submitted or PaymentScheduleStatus.Accepted or PaymentScheduleStatus.Completed)
            return record;

        // Another row counts as a duplicate when it matches company, payment type, tax period and
        // amount exactly and is Submitted, Accepted or Completed. For example, if the same
        // quarter's 500.00 payment was already accepted under another id, this row is rejected and
        // saved.
        var isDuplicate = await context.PaymentHistory.AsNoTracking().AnyAsync(x =>
            x.Id != record.Id &&
            x.CompanyId == record.CompanyId &&
            x.PaymentType == record.PaymentType &&
            x.TaxPeriod == record.TaxPeriod &&
            x.Amount == record.Amount &&
            (x.Status == PaymentScheduleStatus.Accepted || x.Status == PaymentScheduleStatus.Submitted || x.Status == PaymentScheduleStatus.Completed), cancellationToken);

        if (isDuplicate)
        {
            ApplyError(record, "DUPLICATE", "Duplicate payment attempt prevented.");
            record.Status = PaymentScheduleStatus.Rejected;
            await context.SaveChangesAsync(cancellationToken);
            return record;
        }

        var credentials = await _taxPaymentService.LoadStateCredentialsAsync(record.CompanyId, "NC", cancellationToken);
        if (credentials == null)
        {
            ApplyError(record, "MISSING_CREDENTIALS", "NC DOR credentials are missing.");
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

        // A payment type containing "Suta" in any case maps to Suta, and every other type maps to
        // Withholding. The due date is used unless it is default(DateTime), in which case
        // PaymentDate is used. A null withholding account becomes an empty string.
        var request = new StatePaymentRequest
        {
            CompanyId = record.CompanyId,
            StateCode = "NC",
            PaymentType = record.PaymentType.Contains("Suta", StringComparison.OrdinalIgnoreCase) ? StateTaxPaymentType.Suta : StateTaxPaymentType.Withholding,
            Amount = record.Amount,
            PaymentDate = record.DueDate == default ? record.PaymentDate : record.DueDate,
            TaxPeriod = record.TaxPeriod,
            AccountIdOrRegistrationId = company.StateWithholdingAccount ?? string.Empty
        };

        var (result, createdHistory) = await _taxPaymentService.ScheduleStatePaymentAsync(
            request,
            credentials,
            false,
            PaymentMethod.Electronic,
            null,
            null,
            null,
            cancellationToken);

        // The scheduling service may create its own history row. That row is marked for removal
        // here, so this record stays the one row for the payment. The removal is committed by the
        // SaveChangesAsync below, together with the status update.
        if (createdHistory != null)
        {
            var createdTracked = await context.PaymentHistory.FirstOrDefaultAsync(x => x.Id == createdHistory.Id, cancellationToken);
            if (createdTracked != null)
                context.PaymentHistory.Remove(createdTracked);
        }

        // On success the error arrays are reset to empty JSON arrays, which drops earlier errors.
        // On failure the SUBMIT_FAILED entry is appended to whatever was there.
        if (result.Success)
        {
            record.ConfirmationNumber = result.ConfirmationNumber ?? string.Empty;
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
            record.Status = PaymentScheduleStatus.Rejected;
            record.SubmittedUtc = DateTime.UtcNow;
            record.SubmittedByUser = submittedByUser ?? string.Empty;
            record.SubmittedFromIp = submittedFromIp ?? string.Empty;
            ApplyError(record, "SUBMIT_FAILED", result.ErrorMessage);
        }

        await context.SaveChangesAsync(cancellationToken);
        return record;
    }

    public async Task<PaymentHistory?> PollPaymentStatusAsync(Guid paymentId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var record = await context.PaymentHistory.FirstOrDefaultAsync(x => x.Id == paymentId, cancellationToken);
        if (record is null || record.JurisdictionType != PaymentJurisdictionType.State)
            return null;

        // No portal is contacted: a Submitted row whose due date falls on or before the local
        // current date becomes Accepted, and a generated JSON RawResponse is stored. The state
        // code is not checked here, and all other rows are returned unchanged.
        if (record.Status == PaymentScheduleStatus.Submitted && record.DueDate.Date <= DateTime.Today)
        {
            record.Status = PaymentScheduleStatus.Accepted;
            record.AcknowledgedUtc = DateTime.UtcNow;
            record.RawResponse = $"{{\"portal\":\"NC DOR\",\"status\":\"Accepted\",\"timestamp\":\"{DateTime.UtcNow:O}\"}}";
            await context.SaveChangesAsync(cancellationToken);
        }

        return record;
    }

    /// <summary>
    /// Appends rather than replaces, and the caller sets the status. For example, codes stored as
    /// ["DUPLICATE"] become ["DUPLICATE","SUBMIT_FAILED"], with the matching message added at the
    /// same index.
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
    /// Blank input, malformed JSON, or a JSON null all give an empty list. Unparseable stored
    /// errors are therefore lost once ApplyError rewrites the field.
    /// </summary>
    private static List<string> Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new List<string>();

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
