/*
 * Shows a preview of the Form 940 FUTA return by giving the shared official-form preview base its
 * titles, a year-based file name and the field values taken from the report and company.
 */
using System.Windows;
using zendeDex.Models;
using zendeDex.Models.Reports;
using zendeDex.Services;

namespace zendeDex.ViewModels.Reports;

public sealed class Form940PreviewViewModel : OfficialFormPreviewViewModel
{
    /// <summary>
    /// The field values are computed once, before the base constructor runs, and report.Year fills
    /// both the file name and the subtitle.
    /// </summary>
    public Form940PreviewViewModel(object overlay, IPdfExportService pdf, IFormOverlayService formOverlay, Company company, Form940Report report, Action closeWindow)
        : base(
            overlay,
            pdf,
            company,
            report.Year,
            $"Form940_Official_{report.Year}.pdf",
            "Form 940 (official overlay)",
            "Form 940 official overlay",
            "Form 940 — Employer’s Annual Federal Unemployment (FUTA) Tax Return",
            $"Tax year {report.Year}",
            formOverlay.GetForm940FieldValues(report, company),
            "Form940",
            closeWindow)
    {
    }
}
