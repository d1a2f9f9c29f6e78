/*
 * Preview dialog for an official NC-3 overlay. It maps an annual report onto the shared base
 * preview: a year-based file name, captions, a tax-year subtitle, and field values taken from the
 * overlay service while the object is being built.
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

public sealed class Nc3PreviewViewModel : OfficialFormPreviewViewModel
{
    public Nc3PreviewViewModel(
        object overlay,
        IPdfExportService pdf,
        IFormOverlayService formOverlay,
        Company company,
        Nc3Report report,
        Action closeWindow)
        : base(
            overlay,
            pdf,
            company,
            report.Year,
            $"NC3_Official_{report.Year}.pdf",
            "NC-3 (official overlay)",
            "NC-3 official overlay",
            "NC-3 — Annual Withholding Reconciliation (NCDOR)",
            $"Tax year {report.Year}",
            formOverlay.GetNc3FieldValues(report, company),
            "NC3",
            closeWindow)
    {
    }
}
