/*
 * Records federal and state tax payments for a company as PaymentHistory rows and, once a payment
 * is confirmed, as matching AccountingEntry rows. Electronic payments take two steps: a Schedule
 * call checks the credentials, may save them, and stores a Scheduled row with no confirmation
 * number. A later RecordExternal call takes the confirmation number from the IRS EFTPS site or a
 * state portal, completes that row or inserts a new one, and adds the accounting entries. Owner
 * check payments are stored as completed straight away. Every public method that reads or writes
 * PaymentHistory calls EnsurePaymentHistorySchema first, and each database operation opens its own
 * short-lived context from the factory.
 */
using System.Data.Common;
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Eftps;
using zendeDex.Models.StateTax;
using zendeDex.Services.StateTax;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services;

/// <summary>
/// Apart from the schema flag, no field changes after construction, so repeated calls share nothing
/// but that flag and each call opens its own context.
/// </summary>
public sealed class TaxPaymentService : ITaxPaymentService
{
    /// <summary>
    /// Each operation creates a new AppDbContext from this factory, and await using disposes it
    /// when the method ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    /// <summary>
    /// Here it is used only to check the EFTPS login before a federal electronic payment is queued
    /// and to look up status on refresh; it is not asked to submit a payment.
    /// </summary>
    private readonly IEftpsAutomationService _eftps;
    private readonly IEftpsCredentialStore _credentialStore;
    private readonly IStatePortalCredentialStore _stateCredentialStore;
    /// <summary>
    /// State handlers are keyed by upper-cased StateCode, and lookups trim and upper-case the
    /// request code first, so " ca " finds the handler registered as "CA".
    /// </summary>
    private readonly IReadOnlyDictionary<string, IStateTaxPaymentService> _stateServices;
    /// <summary>
    /// This becomes true only once the AcknowledgedUtc column is found; until then every call runs
    /// the schema helper again.
    /// </summary>
    private bool _paymentSchemaEnsured;

    public TaxPaymentService(
        IDbContextFactory<AppDbContext> contextFactory,
        IEftpsAutomationService eftps,
        IEftpsCredentialStore credentialStore,
        IStatePortalCredentialStore stateCredentialStore,
        IEnumerable<IStateTaxPaymentService> stateServices)
    {
        _contextFactory = contextFactory;
        _eftps = eftps;
        _credentialStore = credentialStore;
        _stateCredentialStore = stateCredentialStore;
        // ToDictionary throws ArgumentException if two handlers share a state code after
        // upper-casing, so each state can be registered only once.
        _stateServices = stateServices.ToDictionary(s => s.StateCode.ToUpperInvariant(), s => s);
    }

    /// <summary>
    /// Federal entry point. Electronic moves no money: it returns a Scheduled row with an empty
    /// confirmation and RequiresEftpsCompletion, and the caller completes that row later by passing
    /// its Id to RecordExternalEftpsPaymentAsync. OwnerCheck is recorded as already completed, and
    /// any other method throws.
    /// </summary>
    public async Task<(EftpsPaymentResult Result, PaymentHistory? History)> SchedulePaymentAsync(
        Guid companyId,
        EftpsPaymentRequest request,
        EftpsCredentials credentials,
        bool saveCredentials,
        PaymentMethod paymentMethod = PaymentMethod.Electronic,
        string? checkNumber = null,
        string? bankAccount = null,
        string? memo = null,
        CancellationToken cancellationToken = default)
    {
        EnsurePaymentHistorySchema();
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(credentials);

        if (paymentMethod == PaymentMethod.Electronic)
        {
            // If the login fails, the method stops here: no row is written and nothing is saved to
            // the credential store.
            var login = await _eftps.LoginAsync(credentials);
            if (!login.Success)
            {
                return (new EftpsPaymentResult
                {
                    Success = false,
                    Status = EftpsPaymentStatus.Failed,
                    Message = login.Message,
                    RawResponse = "{\"source\":\"eftps_credentials_invalid\"}"
                }, null);
            }

            // Credentials are stored only after a successful login. This happens before the amount
            // check, so a valid login is kept even when the amount is then rejected.
            if (saveCredentials)
                await _credentialStore.SaveAsync(credentials, cancellationToken);

            // Zero and negative amounts are turned away, and no history row is created for them.
            if (request.Amount <= 0)
            {
                return (new EftpsPaymentResult
                {
                    Success = false,
                    Status = EftpsPaymentStatus.Failed,
                    Message = "Payment amount must be greater than zero.",
                    RawResponse = "{\"error\":\"amount_invalid\"}"
                }, null);
            }

            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            var now = DateTime.UtcNow;
            // The amount is rounded to cents with midpoints going away from zero: 10.005 becomes
            // 10.01 and 10.004 becomes 10.00.
            var amount = decimal.Round(request.Amount, 2, MidpointRounding.AwayFromZero);
            // The queued row has an empty confirmation and Scheduled status.
            // RecordExternalEftpsPaymentAsync fills in both when it is given this row's Id.
            var history = new PaymentHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployerName = string.Empty,
                PaymentType = request.PaymentType.ToString(),
                Amount = amount,
                DueDate = request.PaymentDate.Date,
                PaymentDate = request.PaymentDate.Date,
                TaxPeriod = request.TaxPeriod,
                ConfirmationNumber = string.Empty,
                StateCode = null,
                JurisdictionType = PaymentJurisdictionType.Federal,
                Method = PaymentMethod.Electronic,
                PortalName = "EFTPS",
                Status = PaymentScheduleStatus.Scheduled,
                Timestamp = now,
                RawResponse = JsonSerializer.Serialize(new
                {
                    source = "eftps_guided",
                    scheduledAt = now,
                    paymentType = request.PaymentType.ToString(),
                    taxPeriod = request.TaxPeriod,
                    amount
                })
            };
            context.PaymentHistory.Add(history);
            // Only the history row is saved here. Accounting entries are written when the payment
            // is recorded from EFTPS, not when it is scheduled.
            await context.SaveChangesAsync(cancellationToken);

            // Success here means the payment is queued, not paid, so the result carries no
            // confirmation number.
            return (new EftpsPaymentResult
            {
                Success = true,
                Status = EftpsPaymentStatus.Scheduled,
                RequiresEftpsCompletion = true,
                Message = Resources.Strings.AppResources.PayTax_EftpsGuidedQueuedMessage,
                RawResponse = history.RawResponse ?? string.Empty
            }, history);
        }

        // Check payments skip the login, credential saving and the amount check, and are stored as
        // completed at once.
        if (paymentMethod == PaymentMethod.OwnerCheck)
        {
            // The CHK- reference is the UTC time to the second, so two checks recorded within the
            // same second get the same reference.
            var result = new EftpsPaymentResult
            {
                Success = true,
                Status = EftpsPaymentStatus.Completed,
                Message = "Recorded as owner check payment.",
                ConfirmationNumber = $"CHK-{DateTime.UtcNow:yyyyMMddHHmmss}",
                RawResponse = "{\"source\":\"owner_check\"}"
            };

            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // Check number, bank account and memo are trimmed, and blank values are stored as
            // null, both in the columns and in the raw JSON.
            var history = new PaymentHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployerName = string.Empty,
                PaymentType = request.PaymentType.ToString(),
                Amount = decimal.Round(request.Amount, 2, MidpointRounding.AwayFromZero),
                DueDate = request.PaymentDate.Date,
                PaymentDate = request.PaymentDate.Date,
                TaxPeriod = request.TaxPeriod,
                ConfirmationNumber = result.ConfirmationNumber,
                StateCode = null,
                JurisdictionType = PaymentJurisdictionType.Federal,
                Method = PaymentMethod.OwnerCheck,
                CheckNumber = NormalizeText(checkNumber),
                BankAccount = NormalizeText(bankAccount),
                Memo = NormalizeText(memo),
                PortalName = "Owner Check",
                Status = PaymentScheduleStatus.Completed,
                Timestamp = DateTime.UtcNow,
                RawResponse = BuildOwnerCheckRawResponse(checkNumber, bankAccount, memo)
            };
            context.PaymentHistory.Add(history);
            await context.SaveChangesAsync(cancellationToken);
            // This path adds no accounting entries for owner checks.
            return (result, history);
        }

        // Reached for any payment method other than Electronic or OwnerCheck.
        throw new InvalidOperationException($"Unsupported federal payment method: {paymentMethod}. Use RecordExternalEftpsPaymentAsync for electronic IRS payments.");
    }

    /// <summary>
    /// Completes a federal payment from a confirmation number the user copied from the IRS EFTPS
    /// site. With scheduledPaymentId it updates that queued row of the same company; without it, it
    /// inserts a new completed row. In both cases it adds accounting entries and saves everything
    /// in one SaveChangesAsync call.
    /// </summary>
    public async Task<(EftpsPaymentResult Result, PaymentHistory? History)> RecordExternalEftpsPaymentAsync(
        Guid companyId,
        EftpsPaymentRequest request,
        string eftpsConfirmationNumber,
        Guid? scheduledPaymentId = null,
        CancellationToken cancellationToken = default)
    {
        EnsurePaymentHistorySchema();
        ArgumentNullException.ThrowIfNull(request);

        // The number is trimmed first, so the blank check and the length limit apply to the
        // trimmed text, and input made only of whitespace becomes null and is refused.
        var confirmation = NormalizeText(eftpsConfirmationNumber);
        if (string.IsNullOrWhiteSpace(confirmation))
        {
            return (new EftpsPaymentResult
            {
                Success = false,
                Status = EftpsPaymentStatus.Failed,
                Message = "Enter the confirmation number from IRS EFTPS after your payment.",
                RawResponse = "{\"error\":\"missing_confirmation\"}"
            }, null);
        }

        // A confirmation of 121 characters is refused, while one of 120 is accepted.
        if (confirmation.Length > 120)
        {
            return (new EftpsPaymentResult
            {
                Success = false,
                Status = EftpsPaymentStatus.Failed,
                Message = "Confirmation number is too long.",
                RawResponse = "{\"error\":\"confirmation_too_long\"}"
            }, null);
        }

        // The amount is checked after the confirmation, so a missing confirmation is reported
        // first.
        if (request.Amount <= 0)
        {
            return (new EftpsPaymentResult
            {
                Success = false,
                Status = EftpsPaymentStatus.Failed,
                Message = "Payment amount must be greater than zero.",
                RawResponse = "{\"error\":\"amount_invalid\"}"
            }, null);
        }

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var now = DateTime.UtcNow;
        var amount = decimal.Round(request.Amount, 2, MidpointRounding.AwayFromZero);
        // RefreshPaymentStatusAsync looks for the source tag external_eftps and leaves such a row
        // completed without asking EFTPS. linkedScheduledPaymentId is null when no queued row is
        // linked.
        var rawResponse = JsonSerializer.Serialize(new
        {
            source = "external_eftps",
            confirmationNumber = confirmation,
            recordedUtc = now,
            paymentType = request.PaymentType.ToString(),
            taxPeriod = request.TaxPeriod,
            amount,
            linkedScheduledPaymentId = scheduledPaymentId
        });

        PaymentHistory? history;
        if (scheduledPaymentId.HasValue)
        {
            // Matching on both Id and CompanyId stops one company from completing another
            // company's row; a row of another company gives the not-found result.
            history = await context.PaymentHistory.FirstOrDefaultAsync(
                x => x.Id == scheduledPaymentId.Value
                     && x.CompanyId == companyId,
                cancellationToken);
            if (history == null)
            {
                return (new EftpsPaymentResult
                {
                    Success = false,
                    Status = EftpsPaymentStatus.Failed,
                    Message = "Scheduled payment not found.",
                    RawResponse = "{\"error\":\"scheduled_payment_missing\"}"
                }, null);
            }

            // Completed rows and owner check rows cannot become EFTPS payments. A row that is
            // still Scheduled, or one that a refresh set to Failed, can.
            if (history.Status == PaymentScheduleStatus.Completed || history.Method == PaymentMethod.OwnerCheck)
            {
                return (new EftpsPaymentResult
                {
                    Success = false,
                    Status = EftpsPaymentStatus.Failed,
                    Message = "This payment has already been recorded.",
                    RawResponse = "{\"error\":\"scheduled_payment_already_recorded\"}"
                }, null);
            }

            // The request values replace the queued ones, so the stored amount, date and period
            // are those of the actual payment, and DueDate is set to the payment date as well.
            history.Amount = amount;
            history.PaymentDate = request.PaymentDate.Date;
            history.DueDate = request.PaymentDate.Date;
            history.TaxPeriod = request.TaxPeriod;
            history.ConfirmationNumber = confirmation;
            // Method and portal are set to Electronic and EFTPS whatever the row held before.
            history.Method = PaymentMethod.Electronic;
            history.PortalName = "EFTPS";
            history.Status = PaymentScheduleStatus.Completed;
            history.Timestamp = now;
            // SubmittedUtc is set only on this linked path; a new row from the else branch leaves
            // it unset.
            history.SubmittedUtc = now;
            history.RawResponse = rawResponse;
        }
        else
        {
            history = new PaymentHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployerName = string.Empty,
                PaymentType = request.PaymentType.ToString(),
                Amount = amount,
                DueDate = request.PaymentDate.Date,
                PaymentDate = request.PaymentDate.Date,
                TaxPeriod = request.TaxPeriod,
                ConfirmationNumber = confirmation,
                StateCode = null,
                JurisdictionType = PaymentJurisdictionType.Federal,
                Method = PaymentMethod.Electronic,
                CheckNumber = null,
                BankAccount = null,
                Memo = null,
                PortalName = "EFTPS",
                Status = PaymentScheduleStatus.Completed,
                Timestamp = now,
                RawResponse = rawResponse
            };
            // The row is added to the context and saved together with the accounting entries
            // below.
            context.PaymentHistory.Add(history);
        }

        // Every recorded payment lowers the liability by the rounded amount, so a payment of
        // 500.00 posts -500.00 as LiabilityReduction.
        context.AccountingEntries.Add(new AccountingEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            EntryDate = request.PaymentDate.Date,
            EntryType = "LiabilityReduction",
            Amount = -amount,
            Description = $"EFTPS {request.PaymentType} liability reduction ({request.TaxPeriod}) [recorded from IRS site]",
            ReferenceNumber = confirmation,
            CreatedAt = now
        });

        // FederalIncome and Fica payments also post the same amount as PayrollTaxExpense, so a
        // 500.00 payment gives -500.00 and +500.00. Other payment types post only the liability
        // entry.
        if (request.PaymentType is EftpsPaymentType.FederalIncome or EftpsPaymentType.Fica)
        {
            context.AccountingEntries.Add(new AccountingEntry
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EntryDate = request.PaymentDate.Date,
                EntryType = "PayrollTaxExpense",
                Amount = amount,
                Description = $"EFTPS {request.PaymentType} payroll tax expense ({request.TaxPeriod}) [recorded from IRS site]",
                ReferenceNumber = confirmation,
                CreatedAt = now
            });
        }

        // The history change and all new entries go out in this single save.
        await context.SaveChangesAsync(cancellationToken);

        return (new EftpsPaymentResult
        {
            Success = true,
            Status = EftpsPaymentStatus.Completed,
            ConfirmationNumber = confirmation,
            Message = "Payment recorded from IRS EFTPS confirmation.",
            RawResponse = rawResponse
        }, history);
    }

    /// <summary>
    /// Returns the company's rows newest first by Timestamp, read without tracking. An unknown
    /// company gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<PaymentHistory>> GetPaymentHistoryAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        EnsurePaymentHistorySchema();
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.PaymentHistory
            .AsNoTracking()
            .Where(p => p.CompanyId == companyId)
            .OrderByDescending(p => p.Timestamp)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Works out a row's status again, rewrites its RawResponse and saves, or returns null if the
    /// row does not exist for that company. The branches are tried in order, so owner checks come
    /// before the state rule, and state rows never reach EFTPS.
    /// </summary>
    public async Task<PaymentHistory?> RefreshPaymentStatusAsync(Guid companyId, Guid paymentHistoryId, CancellationToken cancellationToken = default)
    {
        EnsurePaymentHistorySchema();
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var history = await context.PaymentHistory.FirstOrDefaultAsync(p => p.CompanyId == companyId && p.Id == paymentHistoryId, cancellationToken);
        if (history == null)
            return null;

        // Owner checks always end up Completed, and their raw JSON is rebuilt from the stored
        // check fields.
        if (history.Method == PaymentMethod.OwnerCheck)
        {
            history.Status = PaymentScheduleStatus.Completed;
            history.RawResponse = BuildOwnerCheckRawResponse(history.CheckNumber, history.BankAccount, history.Memo);
        }
        else if (history.JurisdictionType == PaymentJurisdictionType.State)
        {
            // State rows have no status lookup. A Scheduled row whose payment date is today or
            // earlier by the local clock becomes Completed, a future one stays Scheduled, and
            // Failed or Completed rows keep their status.
            if (history.Status == PaymentScheduleStatus.Scheduled
                && history.PaymentDate.Date <= DateTime.Today)
            {
                history.Status = PaymentScheduleStatus.Completed;
            }

            // This JSON replaces the stored one, including any earlier source tag such as
            // external_state_portal.
            history.RawResponse = $"{{\"status\":\"{history.Status}\",\"refreshed\":\"{DateTime.UtcNow:O}\",\"portal\":\"{history.PortalName}\"}}";
        }
        else if (IsExternalEftpsPaymentRecord(history.RawResponse))
        {
            // Federal rows recorded from the EFTPS site are completed without calling EFTPS. The
            // rewritten JSON keeps source external_eftps, so later refreshes still take this
            // branch.
            history.Status = PaymentScheduleStatus.Completed;
            history.RawResponse =
                $"{{\"status\":\"{history.Status}\",\"refreshed\":\"{DateTime.UtcNow:O}\",\"portal\":\"EFTPS\",\"source\":\"external_eftps\"}}";
        }
        else
        {
            // Any other federal row is looked up at EFTPS by its stored confirmation number, and
            // the answer goes through MapStatus.
            var status = await _eftps.GetPaymentStatusAsync(history.ConfirmationNumber);
            history.Status = MapStatus(status);
            history.RawResponse = $"{{\"status\":\"{history.Status}\",\"refreshed\":\"{DateTime.UtcNow:O}\",\"portal\":\"EFTPS\"}}";
        }

        // The row is still tracked, so this saves its new status and RawResponse.
        await context.SaveChangesAsync(cancellationToken);
        return history;
    }

    /// <summary>
    /// Hands the EIN straight to the EFTPS credential store.
    /// </summary>
    public Task<EftpsCredentials?> LoadCredentialsAsync(string ein, CancellationToken cancellationToken = default)
        => _credentialStore.LoadAsync(ein, cancellationToken);

    /// <summary>
    /// State version of SchedulePaymentAsync, taking CompanyId from the request. OwnerCheck is
    /// handled before the state lookup, so a check can be recorded for any state code, even one
    /// with no configured handler.
    /// </summary>
    public async Task<(StatePaymentResult Result, PaymentHistory? History)> ScheduleStatePaymentAsync(
        StatePaymentRequest request,
        StatePortalCredentials credentials,
        bool saveCredentials,
        PaymentMethod paymentMethod = PaymentMethod.Electronic,
        string? checkNumber = null,
        string? bankAccount = null,
        string? memo = null,
        CancellationToken cancellationToken = default)
    {
        EnsurePaymentHistorySchema();
        ArgumentNullException.ThrowIfNull(request);
        // Credentials must be non-null even for owner checks, which never use them.
        ArgumentNullException.ThrowIfNull(credentials);

        if (paymentMethod == PaymentMethod.OwnerCheck)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // This is the same second-precision CHK- reference as on the federal check path.
            var ref1 = $"CHK-{DateTime.UtcNow:yyyyMMddHHmmss}";
            var checkHistory = new PaymentHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = request.CompanyId,
                EmployerName = string.Empty,
                PaymentType = request.PaymentType.ToString(),
                Amount = decimal.Round(request.Amount, 2, MidpointRounding.AwayFromZero),
                DueDate = request.PaymentDate.Date,
                PaymentDate = request.PaymentDate.Date,
                TaxPeriod = request.TaxPeriod,
                ConfirmationNumber = ref1,
                StateCode = request.StateCode.Trim().ToUpperInvariant(),
                JurisdictionType = PaymentJurisdictionType.State,
                Method = PaymentMethod.OwnerCheck,
                CheckNumber = NormalizeText(checkNumber),
                BankAccount = NormalizeText(bankAccount),
                Memo = NormalizeText(memo),
                PortalName = "Owner Check",
                Status = PaymentScheduleStatus.Completed,
                Timestamp = DateTime.UtcNow,
                RawResponse = BuildOwnerCheckRawResponse(checkNumber, bankAccount, memo)
            };
            context.PaymentHistory.Add(checkHistory);
            await context.SaveChangesAsync(cancellationToken);
            return (new StatePaymentResult
            {
                Success = true,
                ConfirmationNumber = ref1,
                RawResponse = checkHistory.RawResponse
            }, checkHistory);
        }

        // The code is normalised the same way as the dictionary keys, so " ny" looks up "NY".
        var stateCode = request.StateCode.Trim().ToUpperInvariant();
        if (!_stateServices.TryGetValue(stateCode, out var service))
        {
            return (new StatePaymentResult
            {
                Success = false,
                ErrorMessage = $"State payment automation not configured for '{stateCode}'.",
                RawResponse = "{\"error\":\"state_not_supported\"}"
            }, null);
        }

        // This is checked after the state lookup, so an unsupported state returns a failure result
        // before an unsupported method can throw.
        if (paymentMethod != PaymentMethod.Electronic)
            throw new InvalidOperationException($"Unsupported state payment method: {paymentMethod}. Use RecordExternalStatePaymentAsync for electronic state portal payments.");

        // Only blank values are checked here; the credentials are not tried against the portal.
        if (string.IsNullOrWhiteSpace(credentials.Username) || string.IsNullOrWhiteSpace(credentials.Password))
        {
            return (new StatePaymentResult
            {
                Success = false,
                ErrorMessage = $"Missing {stateCode} portal credentials.",
                RawResponse = "{\"source\":\"state_credentials_invalid\"}"
            }, null);
        }

        if (request.Amount <= 0)
        {
            return (new StatePaymentResult
            {
                Success = false,
                ErrorMessage = "Payment amount must be greater than zero.",
                RawResponse = "{\"error\":\"amount_invalid\"}"
            }, null);
        }

        // State credentials are saved only after every check has passed, whereas the federal path
        // saves them right after login and before its amount check.
        if (saveCredentials)
            await _stateCredentialStore.SaveAsync(credentials, cancellationToken);

        await using var guidedContext = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var now = DateTime.UtcNow;
        var amount = decimal.Round(request.Amount, 2, MidpointRounding.AwayFromZero);
        // The queued row has an empty confirmation and the handler's PortalName, and
        // RecordExternalStatePaymentAsync completes it later.
        var history = new PaymentHistory
        {
            Id = Guid.NewGuid(),
            CompanyId = request.CompanyId,
            EmployerName = string.Empty,
            PaymentType = request.PaymentType.ToString(),
            Amount = amount,
            DueDate = request.PaymentDate.Date,
            PaymentDate = request.PaymentDate.Date,
            TaxPeriod = request.TaxPeriod,
            ConfirmationNumber = string.Empty,
            StateCode = stateCode,
            JurisdictionType = PaymentJurisdictionType.State,
            Method = PaymentMethod.Electronic,
            PortalName = service.PortalName,
            Status = PaymentScheduleStatus.Scheduled,
            Timestamp = now,
            RawResponse = JsonSerializer.Serialize(new
            {
                source = "state_guided",
                scheduledAt = now,
                stateCode,
                paymentType = request.PaymentType.ToString(),
                taxPeriod = request.TaxPeriod,
                amount
            })
        };
        guidedContext.PaymentHistory.Add(history);
        await guidedContext.SaveChangesAsync(cancellationToken);

        // Success together with RequiresStatePortalCompletion means the payment still has to be
        // made on the state portal, so no confirmation number is set.
        return (new StatePaymentResult
        {
            Success = true,
            RequiresStatePortalCompletion = true,
            Message = Resources.Strings.AppResources.PayStateTax_GuidedQueuedMessage,
            RawResponse = history.RawResponse ?? string.Empty
        }, history);
    }

    /// <summary>
    /// Completes a state payment from a portal confirmation number. Unlike the federal version it
    /// puts no length limit on the confirmation, and it needs a configured handler for the state to
    /// supply PortalName.
    /// </summary>
    public async Task<(StatePaymentResult Result, PaymentHistory? History)> RecordExternalStatePaymentAsync(
        StatePaymentRequest request,
        string portalConfirmationNumber,
        Guid? scheduledPaymentId = null,
        CancellationToken cancellationToken = default)
    {
        EnsurePaymentHistorySchema();
        ArgumentNullException.ThrowIfNull(request);

        // Trimmed, and blank becomes null, so whitespace only is refused below.
        var confirmation = NormalizeText(portalConfirmationNumber);
        if (string.IsNullOrWhiteSpace(confirmation))
        {
            return (new StatePaymentResult
            {
                Success = false,
                ErrorMessage = "Enter the confirmation number from the state portal after your payment.",
                RawResponse = "{\"error\":\"missing_confirmation\"}"
            }, null);
        }

        if (request.Amount <= 0)
        {
            return (new StatePaymentResult
            {
                Success = false,
                ErrorMessage = "Payment amount must be greater than zero.",
                RawResponse = "{\"error\":\"amount_invalid\"}"
            }, null);
        }

        // The state is checked after the confirmation and the amount, so those failures are
        // reported first.
        var stateCode = request.StateCode.Trim().ToUpperInvariant();
        if (!_stateServices.TryGetValue(stateCode, out var service))
        {
            return (new StatePaymentResult
            {
                Success = false,
                ErrorMessage = $"State payment not configured for '{stateCode}'.",
                RawResponse = "{\"error\":\"state_not_supported\"}"
            }, null);
        }

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var now = DateTime.UtcNow;
        var amount = decimal.Round(request.Amount, 2, MidpointRounding.AwayFromZero);
        var rawResponse = JsonSerializer.Serialize(new
        {
            source = "external_state_portal",
            confirmationNumber = confirmation,
            recordedUtc = now,
            stateCode,
            paymentType = request.PaymentType.ToString(),
            taxPeriod = request.TaxPeriod,
            amount,
            linkedScheduledPaymentId = scheduledPaymentId
        });

        PaymentHistory? history;
        if (scheduledPaymentId.HasValue)
        {
            // Scoped to request.CompanyId, like the federal lookup, so another company's row gives
            // the not-found result.
            history = await context.PaymentHistory.FirstOrDefaultAsync(
                x => x.Id == scheduledPaymentId.Value
                     && x.CompanyId == request.CompanyId,
                cancellationToken);
            if (history == null)
            {
                return (new StatePaymentResult
                {
                    Success = false,
                    ErrorMessage = "Scheduled payment not found.",
                    RawResponse = "{\"error\":\"scheduled_payment_missing\"}"
                }, null);
            }

            // A refresh completes a queued state row by its date alone, with no confirmation yet;
            // only a row that already holds a confirmation has been recorded.
            if (history.Status == PaymentScheduleStatus.Completed && !string.IsNullOrWhiteSpace(history.ConfirmationNumber))
            {
                return (new StatePaymentResult
                {
                    Success = false,
                    ErrorMessage = "This payment has already been recorded.",
                    RawResponse = "{\"error\":\"scheduled_payment_already_recorded\"}"
                }, null);
            }

            // The queued values are overwritten, including StateCode and PortalName, so a linked
            // row takes on the state of this request.
            history.Amount = amount;
            history.PaymentDate = request.PaymentDate.Date;
            history.DueDate = request.PaymentDate.Date;
            history.TaxPeriod = request.TaxPeriod;
            history.ConfirmationNumber = confirmation;
            history.StateCode = stateCode;
            history.Method = PaymentMethod.Electronic;
            history.PortalName = service.PortalName;
            history.Status = PaymentScheduleStatus.Completed;
            history.Timestamp = now;
            // SubmittedUtc is set only on this linked path; the else branch leaves it unset.
            history.SubmittedUtc = now;
            history.RawResponse = rawResponse;
        }
        else
        {
            history = new PaymentHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = request.CompanyId,
                EmployerName = string.Empty,
                PaymentType = request.PaymentType.ToString(),
                Amount = amount,
                DueDate = request.PaymentDate.Date,
                PaymentDate = request.PaymentDate.Date,
                TaxPeriod = request.TaxPeriod,
                ConfirmationNumber = confirmation,
                StateCode = stateCode,
                JurisdictionType = PaymentJurisdictionType.State,
                Method = PaymentMethod.Electronic,
                PortalName = service.PortalName,
                Status = PaymentScheduleStatus.Completed,
                Timestamp = now,
                RawResponse = rawResponse
            };
            context.PaymentHistory.Add(history);
        }

        // Every state payment posts -amount as StateTaxLiabilityReduction, labelled with the
        // handler's PortalName.
        context.AccountingEntries.Add(new AccountingEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = request.CompanyId,
            EntryDate = request.PaymentDate.Date,
            EntryType = "StateTaxLiabilityReduction",
            Amount = -amount,
            Description = $"{service.PortalName} {request.PaymentType} liability reduction ({request.TaxPeriod}) [recorded from state portal]",
            ReferenceNumber = confirmation,
            CreatedAt = now
        });

        // Only SUTA payments also post +amount as StatePayrollTaxExpense. For 250.00 that is
        // -250.00 and +250.00, while other types post only the -250.00 entry.
        if (request.PaymentType == StateTaxPaymentType.Suta)
        {
            context.AccountingEntries.Add(new AccountingEntry
            {
                Id = Guid.NewGuid(),
                CompanyId = request.CompanyId,
                EntryDate = request.PaymentDate.Date,
                EntryType = "StatePayrollTaxExpense",
                Amount = amount,
                Description = $"{service.PortalName} {request.PaymentType} payroll tax expense ({request.TaxPeriod}) [recorded from state portal]",
                ReferenceNumber = confirmation,
                CreatedAt = now
            });
        }

        // The history change and the entries are saved in this single call.
        await context.SaveChangesAsync(cancellationToken);
        return (new StatePaymentResult
        {
            Success = true,
            ConfirmationNumber = confirmation,
            Message = "Payment recorded from state portal confirmation.",
            RawResponse = rawResponse
        }, history);
    }

    /// <summary>
    /// Hands the company and state code straight to the state credential store.
    /// </summary>
    public Task<StatePortalCredentials?> LoadStateCredentialsAsync(Guid companyId, string stateCode, CancellationToken cancellationToken = default)
        => _stateCredentialStore.LoadAsync(companyId, stateCode, cancellationToken);

    /// <summary>
    /// Any value other than Completed or Failed maps to Scheduled.
    /// </summary>
    private static PaymentScheduleStatus MapStatus(EftpsPaymentStatus status)
        => status switch
        {
            EftpsPaymentStatus.Completed => PaymentScheduleStatus.Completed,
            EftpsPaymentStatus.Failed => PaymentScheduleStatus.Failed,
            _ => PaymentScheduleStatus.Scheduled
        };

    /// <summary>
    /// Blank or whitespace input becomes null and anything else is trimmed, so "  1042 " becomes
    /// "1042".
    /// </summary>
    private static string? NormalizeText(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// True only when RawResponse is a JSON object whose source string equals external_eftps,
    /// ignoring case. Invalid JSON, a root that is not an object, or a source that is not a string
    /// throws inside the try and gives false.
    /// </summary>
    private static bool IsExternalEftpsPaymentRecord(string? rawResponse)
    {
        if (string.IsNullOrWhiteSpace(rawResponse))
            return false;

        try
        {
            using var doc = JsonDocument.Parse(rawResponse);
            return doc.RootElement.TryGetProperty("source", out var source)
                   && string.Equals(source.GetString(), "external_eftps", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Uses the same trimming as the stored columns, so blank fields are written as null.
    /// </summary>
    private static string BuildOwnerCheckRawResponse(string? checkNumber, string? bankAccount, string? memo)
        => JsonSerializer.Serialize(new
        {
            source = "owner_check",
            checkNumber = NormalizeText(checkNumber),
            bankAccount = NormalizeText(bankAccount),
            memo = NormalizeText(memo)
        });

    /// <summary>
    /// Runs the migration helper and marks the schema as done only when the AcknowledgedUtc column
    /// is present; otherwise the next call runs the helper again.
    /// </summary>
    private void EnsurePaymentHistorySchema()
    {
        if (_paymentSchemaEnsured)
            return;

        DatabaseMigrationHelper.EnsurePaymentHistoryAndAccountingTables(_contextFactory);
        // Whether the flag is set depends on this one column being present after the helper has
        // run.
        _paymentSchemaEnsured = IsPaymentHistoryColumnPresent("AcknowledgedUtc");
    }

    private bool IsPaymentHistoryColumnPresent(string columnName)
    {
        // A synchronous context and command are used because EnsurePaymentHistorySchema is
        // synchronous.
        using var context = _contextFactory.CreateDbContext();
        var connection = context.Database.GetDbConnection();
        // A raw ADO.NET command needs an open connection, so the connection is opened by hand if
        // it is closed.
        if (connection.State != System.Data.ConnectionState.Open)
            connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM pragma_table_info('PaymentHistory') WHERE name=$name;";
        var parameter = command.CreateParameter();
        parameter.ParameterName = "$name";
        parameter.Value = columnName;
        command.Parameters.Add(parameter);
        // Convert.ToInt64 turns the boxed COUNT(*) result into a number, and any count above zero
        // means the column exists.
        return Convert.ToInt64(command.ExecuteScalar()) > 0;
    }
}
