using zendeDex.Services.Audit;
using zendeDex.Services.Filing;
using zendeDex.Services.Filing.States;
using zendeDex.Services.Provider;
using zendeDex.Services.Tax;

namespace zendeDex.Modules.ProviderFiling;

/// <summary>
/// Provider-first federal and state filing orchestration. Delegates to specialized filing services
/// (Form 941, Form 940, IRIS 1099, and state e-file ports) and audit/repository persistence.
/// </summary>
public sealed class ProviderFilingModule
{
    /// <summary>Builds IRIS XML from W-3/EFW2 pipelines and legacy IRIS generators.</summary>
    public IrisXmlBuilder IrisXmlBuilder { get; }

    /// <summary>Submits IRIS packages via pilot XML relay, MeF production, or mock host.</summary>
    public IrisSubmissionService IrisSubmission { get; }

    /// <summary>Generates, validates, and submits Form 941 quarterly employer returns.</summary>
    public Federal941Service Federal941 { get; }

    /// <summary>Prepares and submits the annual Federal Form 940 FUTA return.</summary>
    public Federal940Service Federal940 { get; }

    /// <summary>Posture-aware North Carolina DOR e-file facade (no ACH cushion planning).</summary>
    public NorthCarolinaFilingService NorthCarolina { get; }

    /// <summary>Posture-aware South Carolina DOR e-file facade.</summary>
    public SouthCarolinaFilingService SouthCarolina { get; }

    /// <summary>Posture-aware Georgia filing status facade (portal-first).</summary>
    public GeorgiaFilingService Georgia { get; }

    /// <summary>Tax table fragment versioning and provider catalog publish workflow.</summary>
    public TaxRuleVersioningService TaxRuleVersioning { get; }

    /// <summary>
    /// Only stores the given services; all share the repository and audit service created by the
    /// host.
    /// </summary>
    public ProviderFilingModule(
        IrisXmlBuilder irisXmlBuilder,
        IrisSubmissionService irisSubmission,
        Federal941Service federal941,
        Federal940Service federal940,
        NorthCarolinaFilingService northCarolina,
        SouthCarolinaFilingService southCarolina,
        GeorgiaFilingService georgia,
        TaxRuleVersioningService taxRuleVersioning)
    {
        // No null checks here, so a missing service surfaces only when that member is first used.
        IrisXmlBuilder = irisXmlBuilder;
        IrisSubmission = irisSubmission;
        Federal941 = federal941;
        Federal940 = federal940;
        NorthCarolina = northCarolina;
        SouthCarolina = southCarolina;
        Georgia = georgia;
        TaxRuleVersioning = taxRuleVersioning;
    }
}
