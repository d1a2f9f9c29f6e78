/*
 * Builds PDF field values and overlay render specs for federal and North Carolina returns and for
 * year-end forms. Quarterly and annual reports are paired with the employer company, while the
 * year-end forms are driven only by their model.
 */
using zendeDex.Models;
using zendeDex.Models.YearEnd;

namespace zendeDex.Services;

public interface IFormOverlayService
{
    // Build field-value dictionaries (keyed to widget names in the PDF).
    IReadOnlyDictionary<string, string> GetForm941FieldValues(Models.Reports.Form941Report report, Company employer);
    /// <summary>
    /// Each Get method returns values keyed to the PDF widget names of its form.
    /// </summary>
    IReadOnlyDictionary<string, string> GetForm940FieldValues(Models.Reports.Form940Report report, Company employer);
    IReadOnlyDictionary<string, string> GetNc5FieldValues(Models.Reports.Nc5Report report, Company employer);
    IReadOnlyDictionary<string, string> GetNc3FieldValues(Models.Reports.Nc3Report report, Company employer);

    // Build the overlay render specs.
    FormOverlayRenderSpec BuildForm941Overlay(Models.Reports.Form941Report report, Company employer);
    FormOverlayRenderSpec BuildForm940Overlay(Models.Reports.Form940Report report, Company employer);
    FormOverlayRenderSpec BuildNc5Overlay(Models.Reports.Nc5Report report, Company employer);
    FormOverlayRenderSpec BuildNc3Overlay(Models.Reports.Nc3Report report, Company employer);
    /// <summary>
    /// The copy type is a plain string, so the valid copy names are set by the implementation.
    /// </summary>
    FormOverlayRenderSpec BuildW2Overlay(W2Model model, string copyType);
    FormOverlayRenderSpec BuildW3Overlay(W3Model model);
    FormOverlayRenderSpec Build1099NecOverlay(NEC1099Model model, string copyType);
    FormOverlayRenderSpec Build1099MiscOverlay(MISC1099Model model, string copyType);
    /// <summary>
    /// Form 1096 takes no copy type, unlike the W-2 and 1099 builders.
    /// </summary>
    FormOverlayRenderSpec Build1096Overlay(Form1096Model model);
    /// <summary>
    /// Builds a spec directly from a field-value dictionary chosen by map key. This lets output
    /// from the Get methods, or edited values, be previewed without a report.
    /// </summary>
    FormOverlayRenderSpec BuildPreviewFromFieldValues(string formFieldMapKey, IReadOnlyDictionary<string, string> values);
}
