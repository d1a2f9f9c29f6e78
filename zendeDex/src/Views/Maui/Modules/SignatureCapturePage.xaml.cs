/*
 * Records finger or pen strokes as lists of points on a SkiaSharp canvas, redraws them all on each
 * invalidation, and on save crops them to their ink bounds and renders a PNG at three times scale.
 * When given earlier signature bytes it shows them and offers to delete them. The outcome reaches
 * the callback from SetResultCallback once: true only for a save with new bytes or a chosen
 * delete, false for any back or other exit. CloseAsync delivers that result before popping the
 * page, and OnDisappearing covers exits that bypass it.
 */
using zendeDex.Resources.Strings;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace zendeDex.Views.Maui.Modules;

public partial class SignatureCapturePage : ContentPage, ISignatureCaptureResultPage
{
    /// <summary>
    /// Set only by a successful save, and set to null when the saved signature is being deleted.
    /// </summary>
    public byte[]? SignaturePngBytes { get; private set; }

    /// <summary>
    /// Set by Delete Saved and reset by Clear; while true, Save closes with success and no bytes.
    /// </summary>
    public bool DeleteSavedSignature { get; private set; }

    /// <summary>
    /// Each inner list is one stroke in touch order; a stroke of one point is drawn as a dot.
    /// </summary>
    private readonly List<List<SKPoint>> _strokes = [];
    private readonly SKPaint _paint = new()
    {
        Color = SKColors.Black,
        StrokeWidth = 3,
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round
    };

    /// <summary>
    /// The stroke that Moved events extend; it is null between strokes and after Clear.
    /// </summary>
    private List<SKPoint>? _currentStroke;
    private Action<bool>? _resultCallback;
    /// <summary>
    /// Keeps the callback to at most one call, whichever exit path comes first.
    /// </summary>
    private bool _resultDelivered;
    /// <summary>
    /// Lets OnDisappearing skip delivery once CloseAsync has already reported.
    /// </summary>
    private bool _closeRequested;

    public SignatureCapturePage(byte[]? existingSignaturePngBytes = null)
    {
        InitializeComponent();
        // An empty array is treated the same as null, so no existing image or delete button is
        // shown.
        if (existingSignaturePngBytes is { Length: > 0 })
        {
            // The factory builds a new stream over the same bytes each time the image loads.
            ExistingSignatureImage.Source = ImageSource.FromStream(
                () => new MemoryStream(existingSignaturePngBytes));
            DeleteSavedButton.IsVisible = true;
        }
        else
        {
            ExistingSignatureBorder.IsVisible = false;
            DeleteSavedButton.IsVisible = false;
        }
    }

    public void SetResultCallback(Action<bool> callback) => _resultCallback = callback;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        NavigationPage.SetHasBackButton(this, true);
        NavigationPage.SetBackButtonTitle(this, AppResources.Common_Back);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true stops the default navigation, because CloseAsync pops the page itself.
        _ = CloseAsync(saved: false);
        return true;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Leaving by any other route, such as system navigation, reports an unsaved result.
        if (!_closeRequested)
            DeliverResult(saved: false);
    }

    private void DeliverResult(bool saved)
    {
        if (_resultDelivered) return;
        _resultDelivered = true;
        // A save that has neither a delete request nor PNG bytes is still reported as false.
        var success = saved
            ? (DeleteSavedSignature || SignaturePngBytes is { Length: > 0 })
            : false;
        _resultCallback?.Invoke(success);
        _resultCallback = null;
    }

    private void OnCanvasTouch(object? sender, SKTouchEventArgs e)
    {
        var point = e.Location;
        switch (e.ActionType)
        {
            case SKTouchAction.Pressed:
                // Pressed always opens a new stroke, even if an earlier one was never released.
                _currentStroke = [point];
                _strokes.Add(_currentStroke);
                SignatureCanvas.InvalidateSurface();
                break;
            case SKTouchAction.Moved:
                // A move in contact with no open stroke, for example after Clear during a drag,
                // starts a new stroke instead of being dropped.
                if (_currentStroke is null)
                {
                    if (!e.InContact) break;
                    _currentStroke = [point];
                    _strokes.Add(_currentStroke);
                }
                else
                    _currentStroke.Add(point);
                SignatureCanvas.InvalidateSurface();
                break;
            case SKTouchAction.Released:
            case SKTouchAction.Cancelled:
                // Ending a stroke keeps its points in _strokes, so later paints still draw it.
                _currentStroke = null;
                SignatureCanvas.InvalidateSurface();
                break;
        }
        e.Handled = true;
    }

    private void OnCanvasPaint(object? sender, SKPaintSurfaceEventArgs e)
    {
        var canvas = e.Surface.Canvas;
        canvas.Clear(SKColors.White);
        DrawStrokes(canvas);
    }

    private void DrawStrokes(SKCanvas canvas)
    {
        foreach (var stroke in _strokes)
        {
            if (stroke.Count == 0) continue;
            if (stroke.Count == 1)
            {
                // With StrokeWidth 3, a tap becomes a filled circle of radius 1.5 at the touch
                // point.
                canvas.DrawCircle(stroke[0], _paint.StrokeWidth / 2f, _paint);
                continue;
            }
            using var path = new SKPath();
            path.MoveTo(stroke[0]);
            for (var i = 1; i < stroke.Count; i++)
                path.LineTo(stroke[i]);
            canvas.DrawPath(path, _paint);
        }
    }

    private void OnClearClicked(object? sender, EventArgs e)
    {
        _strokes.Clear();
        _currentStroke = null;
        // Clearing also cancels a pending delete request.
        DeleteSavedSignature = false;
        SignatureCanvas.InvalidateSurface();
    }

    private void OnDeleteSavedClicked(object? sender, EventArgs e)
    {
        _strokes.Clear();
        _currentStroke = null;
        DeleteSavedSignature = true;
        ExistingSignatureBorder.IsVisible = false;
        SignatureCanvas.InvalidateSurface();
    }

    private void OnBackClicked(object? sender, EventArgs e)
        => _ = CloseAsync(saved: false);

    private async void OnSaveClicked(object? sender, EventArgs e)
    {
        // A delete request wins over any strokes drawn after Delete Saved was pressed.
        if (DeleteSavedSignature)
        {
            SignaturePngBytes = null;
            await CloseAsync(saved: true).ConfigureAwait(true);
            return;
        }

        if (!HasDrawableSignature())
        {
            await DisplayAlertAsync(
                AppResources.CheckPrinting_SignatureCaptureTitle,
                AppResources.CheckPrinting_SignatureCaptureEmpty,
                AppResources.Common_Ok).ConfigureAwait(true);
            return;
        }

        // Rendering returns null when there is nothing drawable, which shows the failure alert.
        var bytes = RenderStrokesToPng();
        if (bytes is not { Length: > 0 })
        {
            await DisplayAlertAsync(
                AppResources.CheckPrinting_SignatureCaptureTitle,
                AppResources.CheckPrinting_SignatureCaptureFailed,
                AppResources.Common_Ok).ConfigureAwait(true);
            return;
        }

        SignaturePngBytes = bytes;
        await CloseAsync(saved: true).ConfigureAwait(true);
    }

    private bool HasDrawableSignature()
        => _strokes.Any(stroke => stroke.Count > 0);

    private async Task CloseAsync(bool saved)
    {
        // Only the first close counts, so a double tap on Save or Back neither reports nor pops
        // twice.
        if (_closeRequested) return;
        _closeRequested = true;
        DeliverResult(saved);
        try
        {
            // The page is popped only when it is not the root of the navigation stack.
            if (Navigation?.NavigationStack.Count > 1)
                await Navigation.PopAsync().ConfigureAwait(true);
        }
        catch
        {
            // Page may already be gone.
        }
    }

    private byte[]? RenderStrokesToPng()
    {
        if (!HasDrawableSignature()) return null;

        // Each point adds a square of side StrokeWidth around it, so round caps at the edges are
        // not clipped.
        var bounds = SKRect.Empty;
        foreach (var stroke in _strokes)
        {
            foreach (var point in stroke)
            {
                var radius = _paint.StrokeWidth / 2f;
                var rect = SKRect.Create(point.X - radius, point.Y - radius, radius * 2, radius * 2);
                if (bounds.IsEmpty)
                    bounds = rect;
                else
                    bounds.Union(rect);
            }
        }
        if (bounds.Width <= 0 || bounds.Height <= 0) return null;

        var scale = 3f;
        // Bounds of 200 by 50 give (200 + 16) * 3 = 648 by (50 + 16) * 3 = 198 pixels.
        var width = Math.Max(1, (int)Math.Ceiling((bounds.Width + 16) * scale));
        var height = Math.Max(1, (int)Math.Ceiling((bounds.Height + 16) * scale));

        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        canvas.Scale(scale);
        // The translation is applied after Scale, so it is in stroke units: the ink's top left
        // lands at (8, 8), which leaves 8 units of the 16 added margin on each side.
        canvas.Translate(-bounds.Left + 8, -bounds.Top + 8);
        DrawStrokes(canvas);

        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
