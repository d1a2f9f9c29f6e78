using Microsoft.Maui.Graphics;

namespace zendeDex.Models.Printing;

/// <summary>The strokes of a signature pad, drawn in black on white.</summary>
public sealed class SignatureCaptureDrawable : IDrawable
{
    private readonly List<List<PointF>> _strokes = [];

    public IReadOnlyList<List<PointF>> Strokes => _strokes;

    public void BeginStroke(PointF point) => _strokes.Add([point]);

    public void ExtendStroke(PointF point)
    {
        if (_strokes.Count == 0)
            BeginStroke(point);
        else
            _strokes[^1].Add(point);
    }

    public void Clear() => _strokes.Clear();

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        canvas.FillColor = Colors.White;
        canvas.FillRectangle(dirtyRect);
        canvas.StrokeColor = Colors.Black;
        canvas.StrokeSize = 3;
        canvas.StrokeLineCap = LineCap.Round;
        canvas.StrokeLineJoin = LineJoin.Round;
        foreach (var stroke in _strokes)
        {
            if (stroke.Count == 1)
            {
                canvas.FillColor = Colors.Black;
                canvas.FillCircle(stroke[0], 1.5f);
                canvas.FillColor = Colors.White;
                continue;
            }

            for (var i = 1; i < stroke.Count; i++)
                canvas.DrawLine(stroke[i - 1], stroke[i]);
        }
    }
}
