using System.Collections;
using System.Collections.Specialized;
using zendeDex.ViewModels.Income;

namespace zendeDex.Views.Maui.Modules.Reports;

/// <summary>
/// Small dashboard chart drawn with Maui.Graphics. ItemsSource holds ChartSegmentItem or
/// LineChartPointItem rows (label and value); the chart redraws when the source or its items change.
/// </summary>
public abstract class ReportChartView : GraphicsView, IDrawable
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
        nameof(ItemsSource),
        typeof(IEnumerable),
        typeof(ReportChartView),
        propertyChanged: (bindable, oldValue, newValue) => ((ReportChartView)bindable).OnItemsSourceChanged(oldValue, newValue));

    protected ReportChartView()
    {
        // The view is its own drawable, so each Invalidate call ends in Draw.
        Drawable = this;
        // This is only a default height; a layout or an explicit HeightRequest can replace it.
        HeightRequest = 180;
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        var points = ReadPoints();
        // This also guards Max below, which throws on an empty sequence.
        if (points.Count == 0 || dirtyRect.Width <= 0 || dirtyRect.Height <= 0)
        {
            return;
        }

        // The bottom band keeps the labels; the plot scales to the largest absolute value.
        var plot = new RectF(dirtyRect.X + 4, dirtyRect.Y + 4, dirtyRect.Width - 8, dirtyRect.Height - 24);
        var max = points.Max(p => Math.Abs(p.Value));
        canvas.FontSize = 10;
        canvas.FontColor = Colors.Gray;
        canvas.StrokeColor = ChartColor;
        canvas.FillColor = ChartColor;
        // All-zero values give max 0; passing 1 keeps the series from dividing by zero.
        DrawSeries(canvas, plot, points, max <= 0 ? 1f : max);
    }

    protected static Color ChartColor =>
        Application.Current?.Resources.TryGetValue("Primary", out var value) == true && value is Color color
            ? color
            : Colors.SteelBlue;

    protected abstract void DrawSeries(ICanvas canvas, RectF plot, IReadOnlyList<(string Label, float Value)> points, float max);

    protected static void DrawLabel(ICanvas canvas, string label, float centerX, float top, float width) =>
        canvas.DrawString(label, centerX - width / 2, top, width, 16, HorizontalAlignment.Center, VerticalAlignment.Top);

    private List<(string Label, float Value)> ReadPoints()
    {
        var points = new List<(string Label, float Value)>();
        // A null source draws nothing; rows of any other type are skipped.
        foreach (var item in ItemsSource ?? Array.Empty<object>())
        {
            switch (item)
            {
                case ChartSegmentItem segment:
                    points.Add((segment.Label, (float)segment.Value));
                    break;
                case LineChartPointItem point:
                    points.Add((point.Label, (float)point.Value));
                    break;
            }
        }

        return points;
    }

    private void OnItemsSourceChanged(object? oldValue, object? newValue)
    {
        // Unhooking the old collection stops it from redrawing this chart after it is replaced.
        if (oldValue is INotifyCollectionChanged oldCollection)
        {
            oldCollection.CollectionChanged -= OnItemsChanged;
        }

        if (newValue is INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += OnItemsChanged;
        }

        Invalidate();
    }

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Invalidate();
}

/// <summary>One bar a row, negative values drawn below the zero line.</summary>
public sealed class ReportBarChartView : ReportChartView
{
    protected override void DrawSeries(ICanvas canvas, RectF plot, IReadOnlyList<(string Label, float Value)> points, float max)
    {
        var hasNegative = points.Any(p => p.Value < 0);
        // Any negative value moves the zero line to mid-plot, and both halves scale to max.
        // Example: values 50 and -100 on a 160-high plot give scale 0.8, so 50 rises 40 and -100
        // drops 80.
        var zeroY = hasNegative ? plot.Top + plot.Height / 2 : plot.Bottom;
        var scale = (hasNegative ? plot.Height / 2 : plot.Height) / max;
        var slot = plot.Width / points.Count;
        for (var i = 0; i < points.Count; i++)
        {
            var height = points[i].Value * scale;
            // Each bar fills 70% of its slot, with 15% clear on either side.
            var left = plot.Left + i * slot + slot * 0.15f;
            canvas.FillRectangle(left, height >= 0 ? zeroY - height : zeroY, slot * 0.7f, Math.Abs(height));
            DrawLabel(canvas, points[i].Label, plot.Left + (i + 0.5f) * slot, plot.Bottom + 4, slot);
        }
    }
}

/// <summary>One point a row joined left to right; only the first and last labels are written.</summary>
public sealed class ReportLineChartView : ReportChartView
{
    protected override void DrawSeries(ICanvas canvas, RectF plot, IReadOnlyList<(string Label, float Value)> points, float max)
    {
        // The baseline always includes zero. Example: values -50 and 20 give max 50 and min -50,
        // so range is 100 and zero sits mid-plot.
        var min = Math.Min(0, points.Min(p => p.Value));
        var range = max - min <= 0 ? 1f : max - min;
        // A single point has no step and is drawn at the horizontal centre.
        var step = points.Count > 1 ? plot.Width / (points.Count - 1) : 0;
        var path = new PathF();
        for (var i = 0; i < points.Count; i++)
        {
            var x = points.Count > 1 ? plot.Left + i * step : plot.Center.X;
            var y = plot.Bottom - (points[i].Value - min) / range * plot.Height;
            if (i == 0)
            {
                path.MoveTo(x, y);
            }
            else
            {
                path.LineTo(x, y);
            }

            canvas.FillCircle(x, y, 2.5f);
        }

        canvas.StrokeSize = 2;
        canvas.DrawPath(path);
        // Labels are 60 wide, centred 30 in from each plot edge.
        DrawLabel(canvas, points[0].Label, plot.Left + 30, plot.Bottom + 4, 60);
        if (points.Count > 1)
        {
            DrawLabel(canvas, points[^1].Label, plot.Right - 30, plot.Bottom + 4, 60);
        }
    }
}
