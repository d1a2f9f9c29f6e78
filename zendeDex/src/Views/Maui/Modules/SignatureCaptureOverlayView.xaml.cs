/*
 * Collects a handwritten signature on a canvas and hands the outcome to the code awaiting
 * ShowAsync. ShowAsync resets the pad on the main thread, stores a fresh TaskCompletionSource and
 * shows the view. Touch events feed points into the shared drawable and repaint the canvas. The
 * back button and a successful save both end in Complete, which hides the view and resolves the
 * pending task. Saving either reports that the stored signature should be deleted, or renders the
 * strokes with SkiaSharp into a cropped, padded PNG.
 */
using System.Threading.Tasks;
using zendeDex.Models.Printing;
using zendeDex.Resources.Strings;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace zendeDex.Views.Maui.Modules;

/// <summary>
/// Full-screen overlay that captures a handwritten signature once and bubbles
/// the resulting PNG back. Optionally shows an existing signature that can be removed.
/// </summary>
public partial class SignatureCaptureOverlayView : ContentView
{
    /// <summary>
    /// Shared between the canvas, which paints it, and RenderStrokesToPng, which reads its Strokes
    /// to build the PNG.
    /// </summary>
    private readonly SignatureCaptureDrawable _drawable = new();
    /// <summary>
    /// Pending result of the open overlay; null when none is open, so Complete then resolves no
    /// task.
    /// </summary>
    private TaskCompletionSource<SignatureCaptureResult>? _tcs;
    /// <summary>
    /// Set by OnDeleteSaved and cleared by Reset or OnClear; while true, Save reports a deletion
    /// instead of rendering strokes.
    /// </summary>
    private bool _deleteSavedSignature;

    public SignatureCaptureOverlayView()
    {
        InitializeComponent();
        SignatureCanvas.Drawable = _drawable;

        BackButton.Clicked += (_, _) => Complete(SignatureCaptureResult.Cancelled);
        ClearButton.Clicked += (_, _) => OnClear();
        DeleteSavedButton.Clicked += (_, _) => OnDeleteSaved();
        // The handler starts OnSaveAsync without awaiting it, so its alerts and completion run
        // when that task resumes.
        SaveButton.Clicked += (_, _) => OnSaveAsync();

        SignatureCanvas.StartInteraction += OnStartInteraction;
        SignatureCanvas.DragInteraction += OnDragInteraction;
        SignatureCanvas.EndInteraction += OnEndInteraction;
    }

    public Task<SignatureCaptureResult> ShowAsync(byte[]? existingSignaturePngBytes)
    {
        // RunContinuationsAsynchronously keeps the caller's await continuation from running inline
        // inside Complete's TrySetResult.
        var tcs = new TaskCompletionSource<SignatureCaptureResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Reset runs before the view becomes visible, so strokes from an earlier session never
            // show in the new one.
            Reset(existingSignaturePngBytes);
            _tcs = tcs;
            InputTransparent = false;
            IsVisible = true;
        });
        return tcs.Task;
    }

    private void Reset(byte[]? existingSignaturePngBytes)
    {
        _drawable.Clear();
        _deleteSavedSignature = false;

        if (existingSignaturePngBytes is { Length: > 0 })
        {
            // The factory builds a new MemoryStream over the same array each time the image source
            // opens it.
            ExistingSignatureImage.Source = ImageSource.FromStream(() => new MemoryStream(existingSignaturePngBytes));
            ExistingSignatureBorder.IsVisible = true;
            DeleteSavedButton.IsVisible = true;
        }
        else
        {
            ExistingSignatureImage.Source = null;
            ExistingSignatureBorder.IsVisible = false;
            DeleteSavedButton.IsVisible = false;
        }

        SignatureCanvas.Invalidate();
    }

    private void Complete(SignatureCaptureResult result)
    {
        // Runs on the main thread because it changes visibility; clearing _tcs afterwards makes a
        // second Complete for the same session do nothing.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IsVisible = false;
            InputTransparent = true;
            _tcs?.TrySetResult(result);
            _tcs = null;
        });
    }

    private Page? GetHostPage()
    {
        // Walks up the parents to the nearest Page, falling back to the first window's page when
        // the view sits under no page.
        for (Element? element = this; element?.Parent is not null; element = element.Parent)
        {
            if (element.Parent is Page page)
                return page;
        }

        return Application.Current?.Windows.FirstOrDefault()?.Page;
    }

    private void OnStartInteraction(object? sender, TouchEventArgs e)
    {
        // Only the first touch is used, so extra fingers add no strokes.
        if (e.Touches.Length == 0)
            return;

        _drawable.BeginStroke(e.Touches[0]);
        SignatureCanvas.Invalidate();
    }

    private void OnDragInteraction(object? sender, TouchEventArgs e)
    {
        if (e.Touches.Length == 0)
            return;

        _drawable.ExtendStroke(e.Touches[0]);
        SignatureCanvas.Invalidate();
    }

    private void OnEndInteraction(object? sender, TouchEventArgs e)
    {
        // No point is added on release; the repaint just shows the finished stroke.
        SignatureCanvas.Invalidate();
    }

    private void OnClear()
    {
        _drawable.Clear();
        // Clearing also revokes a pending delete, so Save goes back to rendering strokes.
        _deleteSavedSignature = false;
        SignatureCanvas.Invalidate();
    }

    private void OnDeleteSaved()
    {
        _drawable.Clear();
        _deleteSavedSignature = true;
        // Only the preview border hides; the delete button stays visible.
        ExistingSignatureBorder.IsVisible = false;
        SignatureCanvas.Invalidate();
    }

    private async Task OnSaveAsync()
    {
        // Deletion wins over any strokes drawn afterwards, since drawing never resets the flag.
        if (_deleteSavedSignature)
        {
            Complete(new SignatureCaptureResult { Saved = true, DeleteSaved = true });
            return;
        }

        // With an empty pad the user gets an alert and the overlay stays open with its task still
        // pending.
        if (!HasDrawableSignature())
        {
            if (GetHostPage() is { } page)
            {
                await page.DisplayAlert(
                    AppResources.CheckPrinting_SignatureCaptureTitle,
                    AppResources.CheckPrinting_SignatureCaptureEmpty,
                    AppResources.Common_Ok);
            }

            return;
        }

        var pngBytes = RenderStrokesToPng();
        // A failed render also keeps the overlay open.
        if (pngBytes is null || pngBytes.Length == 0)
        {
            if (GetHostPage() is { } page)
            {
                await page.DisplayAlert(
                    AppResources.CheckPrinting_SignatureCaptureTitle,
                    AppResources.CheckPrinting_SignatureCaptureFailed,
                    AppResources.Common_Ok);
            }

            return;
        }

        Complete(new SignatureCaptureResult { Saved = true, PngBytes = pngBytes });
    }

    private bool HasDrawableSignature()
        => _drawable.Strokes.Any(stroke => stroke.Count > 0);

    /// <summary>
    /// Renders the captured strokes in black on a white background into a PNG at 3x scale.
    /// </summary>
    private byte[]? RenderStrokesToPng()
    {
        if (!HasDrawableSignature())
            return null;

        var bounds = SKRect.Empty;
        foreach (var stroke in _drawable.Strokes)
        {
            foreach (var point in stroke)
            {
                // A 1.5 half-size matches half the 3-unit stroke width, so even a single-point
                // stroke gives bounds with a non-zero area. The first point starts the bounds, since
                // a union with the empty rect would take in the pad's origin.
                const float half = 1.5f;
                var rect = SKRect.Create(point.X - half, point.Y - half, half * 2f, half * 2f);
                bounds = bounds.IsEmpty ? rect : SKRect.Union(bounds, rect);
            }
        }

        // Guards against a degenerate rectangle before a surface is sized from it.
        if (bounds.Width <= 0 || bounds.Height <= 0)
            return null;

        const float scale = 3f;
        const float padding = 8f;
        // For strokes spanning 100 by 40 units this gives (100+16)*3 = 348 by (40+16)*3 = 168
        // pixels; Math.Max keeps each side at least 1.
        var width = Math.Max(1, (int)Math.Ceiling((bounds.Width + padding * 2) * scale));
        var height = Math.Max(1, (int)Math.Ceiling((bounds.Height + padding * 2) * scale));

        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        // The offset is in pixels, so it is scaled too: the bounds' corner lands at the padding.
        canvas.Translate((-bounds.Left + padding) * scale, (-bounds.Top + padding) * scale);
        // Scaling after the translation multiplies stroke coordinates by 3 before the pixel offset
        // is applied.
        canvas.Scale(scale);

        using var paint = new SKPaint
        {
            Color = SKColors.Black,
            StrokeWidth = 3f,
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        foreach (var stroke in _drawable.Strokes)
        {
            if (stroke.Count == 0)
                continue;

            // A single point has no segment to stroke, so it is drawn as a circle of radius 1.5
            // with the same stroked paint.
            if (stroke.Count == 1)
            {
                canvas.DrawCircle(stroke[0].X, stroke[0].Y, 1.5f, paint);
                continue;
            }

            using var path = new SKPath();
            path.MoveTo(stroke[0].X, stroke[0].Y);
            for (var i = 1; i < stroke.Count; i++)
            {
                path.LineTo(stroke[i].X, stroke[i].Y);
            }

            canvas.DrawPath(path, paint);
        }

        // The snapshot is encoded to PNG, and ToArray copies the bytes out before the data object
        // is disposed.
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
