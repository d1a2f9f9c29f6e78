/*
 * Sets up the shared official-form preview for the NC-5 withholding return, passing through
 * overlay, PDF service, company, year and file name, and adding fixed NC-5 titles and form code
 * NC5.
 */
using System;
using System.Windows;
using zendeDex.Models;
using zendeDex.Models.Reports;
using zendeDex.Services;

namespace zendeDex.ViewModels.Reports;

public sealed class Nc5PreviewViewModel : OfficialFormPreviewViewModel
{
    /// <summary>
    /// Field values come from one formOverlay.GetNc5FieldValues call while the base arguments are
    /// built; the report itself is not kept here.
    /// </summary>
    public Nc5PreviewViewModel(
        object overlay,
        IPdfExportService pdf,
        IFormOverlayService formOverlay,
        Company company,
        int year,
        string suggestedPdfFileName,
        string reportPeriodDescription,
        Nc5Report report,
        Action closeWindow)
        : base(
            overlay,
            pdf,
            company,
            year,
            suggestedPdfFileName,
            "NC-5 (official overlay)",
            "NC-5 official overlay",
            "NC-5 — Income Tax Withholding Return (NCDOR)",
            $"Tax year {year} — {reportPeriodDescription}",
            formOverlay.GetNc5FieldValues(report, company),
            "NC5",
            closeWindow) {
    }
}
