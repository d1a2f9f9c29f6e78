using zendeDex.Services;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules;

/// <summary>
/// On-screen preview of one form overlay: the blank form's background image (a gray page when
/// there is none) with each field's text placed at its calibrated position, in page points, the
/// way the PDF export draws it.
/// </summary>
public sealed class FormOverlayPreviewContentView : MacSafeContentView
{
    private FormOverlayRenderSpec? _renderSpec;

    public FormOverlayRenderSpec? RenderSpec
    {
        get => _renderSpec;
        set
        {
            _renderSpec = value;
            Content = value is null ? null : new ScrollView { Orientation = ScrollOrientation.Both, Content = BuildPage(value) };
        }
    }

    private static AbsoluteLayout BuildPage(FormOverlayRenderSpec spec)
    {
        var page = new AbsoluteLayout { WidthRequest = spec.Width, HeightRequest = spec.Height };
        var pageBounds = new Rect(0, 0, spec.Width, spec.Height);
        View background = File.Exists(spec.BackgroundPath)
            ? new Image { Source = ImageSource.FromFile(spec.BackgroundPath), Aspect = Aspect.Fill }
            : new BoxView { Color = Colors.Gainsboro };
        AbsoluteLayout.SetLayoutBounds(background, pageBounds);
        page.Children.Add(background);

        foreach (var (field, value) in spec.Values)
        {
            if (string.IsNullOrWhiteSpace(value) || !spec.Positions.TryGetValue(field, out var pos))
                continue;

            var label = new Label
            {
                Text = value,
                FontSize = Math.Max(6, pos.FontSize),
                TextColor = Color.FromRgb(0x00, 0x20, 0x60),
                LineBreakMode = LineBreakMode.NoWrap
            };
            AbsoluteLayout.SetLayoutBounds(label, new Rect(pos.X, pos.Y, Math.Max(40, spec.Width - pos.X - 8), AbsoluteLayout.AutoSize));
            page.Children.Add(label);
        }

        return page;
    }
}
