/*
 * Builds the whole provider platform object graph from one registration in a fixed order. It
 * settles the options first, then creates one repository and one audit service that most services
 * share, then wraps those services in the onboarding, filing, money movement and liability
 * modules. Several helpers are built once and handed to more than one consumer, among them the XML
 * generator, the endpoint mapper and the ACH cutoff service. Nothing here caches the result, so
 * each Register call builds a new, independent ProviderPlatformServices graph.
 */
using zendeDex.Database;
using zendeDex.Modules.MoneyMovement;
using zendeDex.Modules.ProviderCompliance;
using zendeDex.Modules.ProviderFiling;
using zendeDex.Modules.ProviderLiability;
using zendeDex.Modules.ProviderOnboarding;
using zendeDex.Services.Analytics;
using zendeDex.Models;
using zendeDex.Models.Provider;
using zendeDex.Services;
using zendeDex.Services.ACH;
using zendeDex.Services.Audit;
using zendeDex.Services.Compliance;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.EFile;
using zendeDex.Services.EFile.MeF;
using zendeDex.Services.EFW2;
using zendeDex.Services.Filing;
using zendeDex.Services.Filing.States;
using zendeDex.Services.Liability;
using zendeDex.Services.Payments;
using zendeDex.Services.Payroll;
using zendeDex.Services.Provider;
using zendeDex.Services.Security;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;
using zendeDex.Services.Tax;

namespace zendeDex.Modules;

/// <summary>
/// Composition root for the provider-first platform modules. Host applications call with
/// production services; tests may supply narrow fakes via <see cref="ProviderPlatformRegistration"/>.
/// </summary>
public static class ProviderPlatformHost
{
    /// <summary>Registers provider configuration and constructs onboarding, filing, money movement, and liability modules.</summary>
    public static ProviderPlatformServices Register(ProviderPlatformRegistration registration)
    {
        // Created before the options are resolved because this one instance rewrites the options
        // here, is passed to IrisSubmissionService, and is returned as EndpointMapping.
        var endpointMapping = new ProviderEndpointMappingService();
        // Options supplied by the caller win; only when none are given are they loaded from
        // AppSettings, and the loader receives that property even when it is null.
        var options = registration.Options
            ?? ProviderPlatformOptionsLoader.Load(registration.AppSettings);
        // Live endpoint resolution runs on top of either source, including caller-supplied
        // options, whenever AppSettings is present; without AppSettings the options are used as
        // they are.
        if (registration.AppSettings is not null)
        {
            options = endpointMapping.ResolveLiveOptions(
                registration.AppSettings,
                options);
        }

        // This single repository, and the audit service built on it, go to most services below, so
        // they all read and write through the same company database factory.
        var providerRepository = new ProviderPlatformRepository(registration.CompanyDbFactory);
        var auditService = new ProviderAuditService(providerRepository);
        // One XML generator serves the IRIS builder and both the Form 941 and Form 940 services;
        // the mapper on the next line is likewise shared by 941 and 940.
        var eFileXmlGenerator = new EFileXmlGenerator();
        var payrollToEFileMapper = new PayrollToEFileMapper(registration.ReportService);
        var irisXmlBuilder = new IrisXmlBuilder(
            registration.Efw2GeneratorService,
            registration.W3SummaryService,
            registration.LegacyIrisXmlGenerator,
            eFileXmlGenerator);
        // The new submission service receives the legacy submission service from the registration
        // alongside the new builder, the endpoint mapper and the resolved options.
        var irisSubmissionService = new IrisSubmissionService(
            irisXmlBuilder,
            registration.LegacyIrisSubmissionService,
            providerRepository,
            auditService,
            registration.SettingsService,
            registration.CredentialVaultService,
            endpointMapping,
            options);
        var federal941Service = new Federal941Service(
            registration.ReportService,
            registration.CompanyService,
            payrollToEFileMapper,
            eFileXmlGenerator,
            registration.MefProductionSubmissionService,
            providerRepository,
            auditService);
        var federal940Service = new Federal940Service(
            registration.CompanyService,
            payrollToEFileMapper,
            eFileXmlGenerator,
            registration.MefProductionSubmissionService,
            providerRepository,
            auditService);
        var northCarolinaFilingService = new NorthCarolinaFilingService(
            registration.NcDorFilingService,
            registration.NcDorPaymentService,
            providerRepository,
            auditService);
        var southCarolinaFilingService = new SouthCarolinaFilingService(
            registration.ScDorFilingService,
            registration.ScDorPaymentService,
            providerRepository,
            auditService);
        var georgiaFilingService = new GeorgiaFilingService(
            providerRepository,
            auditService);

        var taxRuleVersioning = new TaxRuleVersioningService(
            registration.CompanyDbFactory,
            registration.TaxSyncService,
            providerRepository,
            auditService);
        var employerCompliance = new EmployerComplianceService(registration.CompanyService, providerRepository);
        var employeeCompliance = new EmployeeComplianceService(
            registration.CompanyService,
            registration.EmployeeService,
            registration.PayrollReadinessService,
            providerRepository);
        // The compliance module is created inline here and is reachable from the returned services
        // only through the onboarding module's Compliance property.
        var onboarding = new ProviderOnboardingModule(new ProviderComplianceModule(employerCompliance, employeeCompliance));
        var filingModule = new ProviderFilingModule(
            irisXmlBuilder,
            irisSubmissionService,
            federal941Service,
            federal940Service,
            northCarolinaFilingService,
            southCarolinaFilingService,
            georgiaFilingService,
            taxRuleVersioning);

        // This same cutoff instance is used by AchProviderService and is also exposed by
        // MoneyMovementModule as AchCutoff.
        var achCutoff = new AchCutoffService();
        // A missing vault selects the stub Dwolla client, but the readiness step further down
        // throws for the same condition, so a registration without a vault never returns services.
        IDwollaAchClient achClient = registration.CredentialVaultService is null
            ? new StubDwollaAchClient()
            : new DwollaAchClient(options, registration.CredentialVaultService);
        var achProvider = new AchProviderService(
            providerRepository,
            achCutoff,
            auditService,
            options,
            achClient,
            registration.CredentialVaultService);
        var federalTaxPayment = new FederalTaxPaymentService(
            registration.EftpsPaymentService,
            registration.TaxPaymentService,
            auditService);
        var stateTaxPayment = new StateTaxPaymentService(
            registration.StateTaxPaymentServices,
            auditService);
        var dwollaProvisioning = new DwollaSandboxProvisioningService(
            options,
            registration.CredentialVaultService);
        // Depends on achProvider and dwollaProvisioning, so both must be built first; the same
        // provisioning instance is also returned to callers.
        var payrollBatchAch = new PayrollBatchAchService(
            registration.CompanyDbFactory,
            registration.CompanyService,
            registration.PrenoteService,
            registration.EmployeeService,
            achProvider,
            providerRepository,
            registration.CredentialVaultService,
            auditService,
            dwollaProvisioning);
        var moneyMovementModule = new MoneyMovementModule(
            achProvider,
            achCutoff,
            payrollBatchAch,
            federalTaxPayment,
            stateTaxPayment);

        var liabilityPayment = new LiabilityPaymentService(auditService);
        var multiStateTax = new MultiStateTaxService(
            registration.CompanyService,
            registration.EmployeeService,
            options);
        var liabilityModule = new ProviderLiabilityModule(
            liabilityPayment,
            auditService,
            multiStateTax);

        // This check runs only after every module has been built: a null vault ends Register with
        // InvalidOperationException, and the graph built so far is discarded.
        var readinessVault = registration.CredentialVaultService
            ?? throw new InvalidOperationException(
                "CredentialVaultService is required for provider platform registration.");
        var readinessService = new ProviderReadinessService(
            readinessVault,
            options);

        // The Options recorded here are the resolved options that every service received; later
        // RefreshOptions calls replace only this property.
        return new ProviderPlatformServices
        {
            Options = options,
            Onboarding = onboarding,
            Filing = filingModule,
            MoneyMovement = moneyMovementModule,
            Liability = liabilityModule,
            Repository = providerRepository,
            Readiness = readinessService,
            EndpointMapping = endpointMapping,
            DwollaProvisioning = dwollaProvisioning
        };
    }
}
