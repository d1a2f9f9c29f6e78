/*
 * Preview dialog for an official Form 941 overlay. It only turns a quarterly report into the
 * arguments of the shared base preview: a suggested file name, captions, a subtitle naming the
 * year and quarter, and field values from the overlay service.
 */
using System;
using System.Windows;
using zendeDex.Models;
using zendeDex.Models.Reports;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Ui;
using zendeDex.Services.Ui.Compat;
namespace zendeDex.ViewModels.Reports;

public sealed class Form941PreviewViewModel : OfficialFormPreviewViewModel
{
    public Form941PreviewViewModel(
        object overlay,
        IPdfExportService pdf,
        IFormOverlayService formOverlay,
        Company company,
        Form941Report report,
        Action closeWindow)
        : base(
            overlay,
            pdf,
            company,
            report.Year,
            $"Form941_Official_Q{report.Quarter}_{report.Year}.pdf",
            "Form 941 (official overlay)",
            "Form 941 official overlay",
            "Form 941 — Employer’s Quarterly Federal Tax Return",
            $"Tax year {report.Year}, Quarter {report.Quarter}",
            formOverlay.GetForm941FieldValues(report, company),
            "Form941",
            closeWindow)
    {
        // Keeps the report for bindings; the base class receives only the values derived from it.
        Report = report;
    }

    public Form941Report Report { get; }
}
