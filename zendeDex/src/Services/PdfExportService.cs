/*
 * Renders payroll layout specs into PDFsharp documents. The result is written either to a path the
 * caller gives or to a uniquely named temp PDF, which is then handed to the injected print
 * service. Every export and print entry point goes through AppendSurface. It picks a page builder
 * by the spec's runtime type: overlays and check prints add one page, and text specs add as many
 * pages as their lines need. PdfSharpFontBootstrapper must run before any XFont is created, so
 * both the single-surface and multi-surface paths call it first. Paper size affects only text
 * pages; overlay and check pages take their size in points from the spec.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Models;
using zendeDex.Services.Printing;
using zendeDex.Services.Ui;
using zendeDex.Services.Reports;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services;

/// <summary>
/// Writes payroll render specs to PDF files and prints them by exporting to a temporary PDF first.
/// Only the three spec types handled in AppendSurface are accepted, bare or as a FrameworkElement's Tag.
/// </summary>
public class PdfExportService : IPdfExportService
{
    private readonly IPrintService _printService;
    public PdfExportService(IPrintService printService)
    {
        _printService = printService;
    }

    public Task ExportReportAsync(object surface, string filePath, CancellationToken cancellationToken = default)
        => ExportInternalAsync(surface, filePath, null, cancellationToken);

    /// <summary>
    /// Same as ExportReportAsync: the argument's type is not checked here, so any supported spec is
    /// written.
    /// </summary>
    public Task ExportOverlayAsync(object overlay, string filePath, CancellationToken cancellationToken = default)
        => ExportInternalAsync(overlay, filePath, null, cancellationToken);

    public void PrintReport(object surface, string documentDescription)
        => PrintReports(new[] { surface }, documentDescription);

    /// <summary>
    /// Blocks the caller until printing finishes; the async path does not resume on the captured
    /// context after printing.
    /// </summary>
    public void PrintReports(IReadOnlyList<object> surfaces, string documentDescription)
        => PrintReportsAsync(surfaces, documentDescription).GetAwaiter().GetResult();

    public Task PrintReportAsync(
        object surface,
        string documentDescription,
        string? printerName = null,
        string? paperSize = null,
        CancellationToken cancellationToken = default)
    => PrintReportsAsync(new[] { surface }, documentDescription, printerName, paperSize, cancellationToken);

    public async Task PrintReportsAsync(
        IReadOnlyList<object> surfaces,
        string documentDescription,
        string? printerName = null,
        string? paperSize = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(surfaces);
        // An empty list returns without creating a file or printing, while a null list throws.
        if (surfaces.Count == 0)
            return;

        // Each call writes its own file under zendeDex/print in the temp folder, so concurrent
        // prints do not overwrite each other.
        var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zendeDex", "print");
        System.IO.Directory.CreateDirectory(tempDir);
        var tempPdf = System.IO.Path.Combine(tempDir, $"print_{Guid.NewGuid():N}.pdf");

        // A single surface goes through ExportInternalAsync, which also validates it and
        // configures fonts; the multi-surface branch only configures fonts and skips null entries.
        if (surfaces.Count == 1)
        {
            // ExportInternalAsync throws before it returns its task, so a null surface or a
            // cancelled token fails at this await.
            await ExportInternalAsync(surfaces[0], tempPdf, paperSize, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            PdfSharpFontBootstrapper.EnsureConfigured();
            using var doc = new PdfDocument();
            // Null entries are dropped, and the remaining specs add their pages in list order to
            // one PDF.
            foreach (var surface in surfaces.Where(s => s is not null))
                AppendSurface(doc, surface, paperSize);
            doc.Save(tempPdf);
        }

        await _printService.PrintPdfAsync(tempPdf, documentDescription, printerName, paperSize, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Runs synchronously: validation, rendering and saving all finish before the completed task is
    /// returned. Argument and cancellation errors therefore throw from the call itself, and
    /// cancellation is checked only once, before any work starts.
    /// </summary>
    private static Task ExportInternalAsync(object surface, string filePath, string? paperSize, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(surface);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        cancellationToken.ThrowIfCancellationRequested();

        PdfSharpFontBootstrapper.EnsureConfigured();

        // A bare file name gives an empty folder, so no directory is created and the file is saved
        // relative to the current directory.
        var folder = System.IO.Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(folder))
            System.IO.Directory.CreateDirectory(folder);

        using var doc = new PdfDocument();
        AppendSurface(doc, surface, paperSize);
        doc.Save(filePath);
        return Task.CompletedTask;
    }

    private static void AppendSurface(PdfDocument doc, object surface, string? paperSize)
    {
        switch (surface)
        {
            case FormOverlayRenderSpec overlay:
                AppendOverlayPage(doc, overlay);
                break;
            case PdfTextDocumentSpec text:
                AppendTextPage(doc, text, paperSize);
                break;
            case CheckPrintRenderSpec check:
                AppendCheckPrintPage(doc, check);
                break;
            // A UI element is unwrapped by recursing on its Tag. An element whose Tag is null does
            // not match this case and falls to the default, which throws.
            case System.Windows.FrameworkElement { Tag: { } content }:
                AppendSurface(doc, content, paperSize);
                break;
            default:
                throw new NotSupportedException(
                    $"Surface type '{surface.GetType().Name}' is not supported on MAUI yet.");
        }
    }

    private static void AppendOverlayPage(PdfDocument doc, FormOverlayRenderSpec spec)
    {
        var page = doc.AddPage();
        page.Width = XUnit.FromPoint(spec.Width);
        page.Height = XUnit.FromPoint(spec.Height);

        using var gfx = XGraphics.FromPdfPage(page);
        // A missing background file is not an error; the page gets a plain gray fill instead.
        if (File.Exists(spec.BackgroundPath))
        {
            using var xImage = XImage.FromFile(spec.BackgroundPath);
            gfx.DrawImage(xImage, 0, 0, page.Width.Point, page.Height.Point);
        }
        else
        {
            gfx.DrawRectangle(XBrushes.Gainsboro, 0, 0, page.Width.Point, page.Height.Point);
        }

        var fontName = "Helvetica";
        // Only fields with non-blank text and a known position are drawn, and positions without a
        // value are ignored.
        foreach (var (field, value) in spec.Values)
        {
            if (string.IsNullOrWhiteSpace(value) || !spec.Positions.TryGetValue(field, out var pos))
                continue;

            // Font size is floored at 6 and then rounded half away from zero, so 5.2 becomes 6 and
            // 10.5 becomes 11.
            var font = new XFont(fontName, Math.Round(Math.Max(6, pos.FontSize), MidpointRounding.AwayFromZero));
            var brush = new XSolidBrush(XColor.FromArgb(0xFF, 0x00, 0x20, 0x60));
            // The box is 24 tall and runs to 8 points short of the right edge, but is at least 40
            // wide. For Width 612 and X 590 the width would be 14, which is raised to 40.
            var rect = new XRect(Math.Round(pos.X), Math.Round(pos.Y), Math.Max(40, spec.Width - pos.X - 8), 24);
            gfx.DrawString(value, font, brush, rect, XStringFormats.TopLeft);
        }
    }

    private static void AppendCheckPrintPage(PdfDocument doc, CheckPrintRenderSpec spec)
    {
        var page = doc.AddPage();
        page.Width = XUnit.FromPoint(spec.Width);
        page.Height = XUnit.FromPoint(spec.Height);

        using var gfx = XGraphics.FromPdfPage(page);
        gfx.DrawRectangle(XBrushes.White, 0, 0, page.Width.Point, page.Height.Point);

        if (!string.IsNullOrWhiteSpace(spec.PageLabel))
        {
            var font = new XFont("Helvetica", 10);
            gfx.DrawString(spec.PageLabel, font, XBrushes.Gray, 16, 4);
        }

        // Each position is either an image slot or a text slot. Image slots with no bytes are
        // skipped, as are text slots whose value is blank or absent.
        foreach (var (field, pos) in spec.Positions)
        {
            if (pos.IsImage)
            {
                if (!spec.Images.TryGetValue(field, out var bytes) || bytes.Length == 0)
                    continue;
                using var stream = new MemoryStream(bytes);
                using var image = XImage.FromStream(stream);
                // Unlike text boxes, images use the position and size as given, without rounding.
                gfx.DrawImage(image, pos.X, pos.Y, pos.Width, pos.Height);
                continue;
            }

            if (!spec.Values.TryGetValue(field, out var value) || string.IsNullOrWhiteSpace(value))
                continue;

            var style = pos.IsBold ? XFontStyleEx.Bold : XFontStyleEx.Regular;
            var font = new XFont("Helvetica", Math.Round(Math.Max(6, pos.FontSize), MidpointRounding.AwayFromZero), style);
            // Each text box is at least 20 wide and 12 tall, so tiny or zero sizes still get a
            // drawable area.
            var rect = new XRect(
                Math.Round(pos.X),
                Math.Round(pos.Y),
                Math.Max(20, pos.Width),
                Math.Max(12, pos.Height));
            gfx.DrawString(value, font, XBrushes.Black, rect, XStringFormats.TopLeft);
        }
    }

    private static void AppendTextPage(PdfDocument doc, PdfTextDocumentSpec spec, string? paperSize)
    {
        const double left = 40;
        var top = Math.Round(spec.TopMargin ?? 40);
        const double bottom = 40;
        var lineHeight = Math.Round(spec.LineHeight ?? 16, MidpointRounding.AwayFromZero);
        const double titleGap = 28;
        // Only "A4", in any letter case, selects A4 at 8.27 x 11.69 in. Anything else, including
        // null, gives US Letter at 8.5 x 11 in.
        var isA4 = string.Equals(paperSize, "A4", StringComparison.OrdinalIgnoreCase);
        var pageWidthInches = isA4 ? 8.27 : 8.5;
        var pageHeightInches = isA4 ? 11.69 : 11d;

        var titleFont = new XFont("Helvetica", Math.Round(spec.TitleFontSize ?? 18, MidpointRounding.AwayFromZero), XFontStyleEx.Bold);
        var bodyFont = new XFont("Helvetica", Math.Round(spec.BodyFontSize ?? 11, MidpointRounding.AwayFromZero));

        PdfPage? page = null;
        XGraphics? gfx = null;
        var y = top;
        var titleDrawn = false;

        // Adds a page, disposes the previous page's graphics before creating new ones, and resets
        // y to the top margin. The title is drawn only on the first page and pushes that page's
        // first line down by titleGap.
        void EnsurePage()
        {
            page = doc.AddPage();
            page.Width = XUnit.FromInch(pageWidthInches);
            page.Height = XUnit.FromInch(pageHeightInches);
            gfx?.Dispose();
            gfx = XGraphics.FromPdfPage(page);
            y = top;
            if (!titleDrawn && !string.IsNullOrWhiteSpace(spec.Title))
            {
                gfx!.DrawString(spec.Title, titleFont, XBrushes.Black, left, y);
                y += titleGap;
                titleDrawn = true;
            }
        }

        // A first page is always created, so an empty Lines list still yields one page holding
        // just the title.
        EnsurePage();

        foreach (var line in spec.Lines)
        {
            // Starts a new page when the next line would cross the bottom margin. With Letter, a
            // title and the defaults, the limit is 792 - 40 = 752. The first page starts at 68 and
            // fits 42 lines, because the 43rd would start at 740 and end at 756. Later pages start
            // at 40 and fit 44 lines.
            if (y + lineHeight > page!.Height.Point - bottom)
                EnsurePage();

            gfx!.DrawString(line, bodyFont, XBrushes.Black, left, y);
            y += lineHeight;
        }

        // Releases the last page's graphics; EnsurePage already released the earlier ones.
        gfx?.Dispose();
    }
}

/// <summary>
/// Simple multi-line text payload for PDF text reports.
/// </summary>
public sealed class PdfTextDocumentSpec
{
    public string Title { get; init; } = string.Empty;
    public IReadOnlyList<string> Lines { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Null sizes and spacing fall back to the defaults in AppendTextPage: title 18, body 11, top
    /// margin 40, line height 16, each rounded before use.
    /// </summary>
    public double? TitleFontSize { get; init; }
    public double? BodyFontSize { get; init; }
    public double? TopMargin { get; init; }
    public double? LineHeight { get; init; }
}
