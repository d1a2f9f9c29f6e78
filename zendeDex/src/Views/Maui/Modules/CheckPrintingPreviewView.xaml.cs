/*
 * Draws a scaled preview of one check print page on an absolute layout and lets fields be dragged
 * while the view model is in design mode. Binding a view model subscribes to its page-changed
 * event and renders at once. Each render clears the canvas and rebuilds the check bands, the page
 * label and the visible fields. Page coordinates are multiplied by DisplayScale on the way to the
 * screen, and drag offsets are divided by it on the way back. A drag moves the field live and
 * hands it to the view model to commit when the gesture ends or is cancelled.
 */
using zendeDex.Models.Printing;
using zendeDex.ViewModels.Payroll;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules;

public partial class CheckPrintingPreviewView : ContentView
{
    /// <summary>
    /// Bounds and font sizes are fixed at render time, so a scale change redraws the whole page; at
    /// the default 0.5, a page 800 wide is drawn 400 wide.
    /// </summary>
    public static readonly BindableProperty DisplayScaleProperty = BindableProperty.Create(
        nameof(DisplayScale),
        typeof(double),
        typeof(CheckPrintingPreviewView),
        0.5,
        propertyChanged: (bindable, _, __) =>
        {
            if (bindable is CheckPrintingPreviewView view && view._viewModel != null)
            {
                view.RenderPreviewPage(view._viewModel.PreviewPage);
            }
        });

    private CheckPrintingViewModel? _viewModel;
    /// <summary>
    /// The field whose drag began last. Running and ending events from any other field's gesture
    /// are ignored.
    /// </summary>
    private CheckPrintPreviewField? _dragField;
    /// <summary>
    /// The field's position in page units when the drag started. Each Running update adds the
    /// gesture's total offset to this fixed origin rather than adding step by step.
    /// </summary>
    private double _dragStartX;
    private double _dragStartY;

    public double DisplayScale
    {
        get => (double)GetValue(DisplayScaleProperty);
        set => SetValue(DisplayScaleProperty, value);
    }

    public CheckPrintingPreviewView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Unhook from the previous view model before replacing it, so its later page changes no
        // longer redraw this view.
        if (_viewModel != null)
        {
            _viewModel.PreviewPageChanged -= OnPreviewPageChanged;
        }

        base.OnBindingContextChanged();

        if (BindingContext is CheckPrintingViewModel viewModel)
        {
            _viewModel = viewModel;
            viewModel.PreviewPageChanged += OnPreviewPageChanged;
            RenderPreviewPage(viewModel.PreviewPage);
        }
        else
        {
            _viewModel = null;
        }
    }

    private void OnPreviewPageChanged(object? sender, EventArgs e)
    {
        if (_viewModel == null)
        {
            return;
        }

        // The event may be raised off the UI thread, so rendering is queued on the main thread.
        MainThread.BeginInvokeOnMainThread(() => RenderPreviewPage(_viewModel.PreviewPage));
    }

    private void RenderPreviewPage(CheckPrintPreviewPage page)
    {
        // The canvas is cleared before the null check, so a null page leaves it empty.
        PreviewCanvasHost.Children.Clear();

        if (page == null)
        {
            return;
        }

        PreviewCanvasHost.WidthRequest = page.PageWidth * DisplayScale;
        PreviewCanvasHost.HeightRequest = page.PageHeight * DisplayScale;

        foreach (var band in page.CheckBands)
        {
            var bandView = new Border
            {
                Stroke = Color.FromArgb("#D4D4D4"),
                StrokeThickness = 1,
                BackgroundColor = Colors.Transparent
            };

            AbsoluteLayout.SetLayoutBounds(
                bandView,
                new Rect(
                    band.X * DisplayScale,
                    band.Y * DisplayScale,
                    band.Width * DisplayScale,
                    band.Height * DisplayScale));

            PreviewCanvasHost.Children.Add(bandView);
        }

        if (!string.IsNullOrWhiteSpace(page.PageLabel))
        {
            var labelView = new Label
            {
                Text = page.PageLabel,
                FontSize = 10,
                TextColor = Color.FromArgb("#666666"),
                HorizontalTextAlignment = TextAlignment.End
            };

            AbsoluteLayout.SetLayoutBounds(
                labelView,
                new Rect(8 * DisplayScale, 2 * DisplayScale, 380 * DisplayScale, 16 * DisplayScale));

            PreviewCanvasHost.Children.Add(labelView);
        }

        // Hidden fields get no view at all, so they cannot be tapped or dragged.
        foreach (var field in page.Fields.Where(f => !f.IsHidden))
        {
            PreviewCanvasHost.Children.Add(CreateFieldView(field));
        }
    }

    private View CreateFieldView(CheckPrintPreviewField field)
    {
        View content;
        if (field.IsImage)
        {
            content = new Image
            {
                Source = field.ImageSource,
                Aspect = Aspect.AspectFit,
                HeightRequest = field.Height * DisplayScale,
                WidthRequest = field.Width * DisplayScale
            };
        }
        else
        {
            content = new Label
            {
                Text = field.DisplayText,
                FontSize = field.FontSize * DisplayScale,
                FontAttributes = field.IsBold ? FontAttributes.Bold : FontAttributes.None,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
        }

        var host = new Border
        {
            Content = content,
            BackgroundColor = Colors.Transparent,
            Stroke = Colors.Transparent,
            Padding = 0
        };

        // The design-mode highlight is chosen here at render time.
        if (_viewModel?.IsDesignModeEnabled == true)
        {
            host.Stroke = Color.FromArgb("#60A5FA");
            host.StrokeThickness = 1;
            host.BackgroundColor = Color.FromArgb("#103B82F6");
        }

        host.BindingContext = field;

        // The on-screen box is at least 20 by 12 whatever the scale; a field 10 wide at scale 0.5
        // would be 5 but gets 20.
        AbsoluteLayout.SetLayoutBounds(
            host,
            new Rect(
                field.X * DisplayScale,
                field.Y * DisplayScale,
                Math.Max(20, field.Width * DisplayScale),
                Math.Max(12, field.Height * DisplayScale)));

        var tapGestureRecognizer = new TapGestureRecognizer();
        // A tap selects the field whether or not design mode is on; only dragging checks the mode.
        tapGestureRecognizer.Tapped += (_, _) => _viewModel?.SelectPreviewField(field);
        host.GestureRecognizers.Add(tapGestureRecognizer);

        var panGestureRecognizer = new PanGestureRecognizer();
        panGestureRecognizer.PanUpdated += (_, args) => OnFieldPanUpdated(field, host, args);
        host.GestureRecognizers.Add(panGestureRecognizer);

        return host;
    }

    private void OnFieldPanUpdated(CheckPrintPreviewField field, Border host, PanUpdatedEventArgs args)
    {
        if (_viewModel == null || !_viewModel.IsDesignModeEnabled)
        {
            return;
        }

        switch (args.StatusType)
        {
            case GestureStatus.Started:
                _dragField = field;
                _dragStartX = field.X;
                _dragStartY = field.Y;
                break;

            case GestureStatus.Running:
                if (!ReferenceEquals(_dragField, field))
                {
                    return;
                }

                // Dividing by the scale converts screen movement to page units: a 50-pixel drag at
                // scale 0.5 moves the field 100 units.
                field.X = _dragStartX + (args.TotalX / DisplayScale);
                field.Y = _dragStartY + (args.TotalY / DisplayScale);

                // Only this host is moved during the drag; the canvas is not rebuilt.
                AbsoluteLayout.SetLayoutBounds(
                    host,
                    new Rect(
                        field.X * DisplayScale,
                        field.Y * DisplayScale,
                        Math.Max(20, field.Width * DisplayScale),
                        Math.Max(12, field.Height * DisplayScale)));
                break;

            case GestureStatus.Completed:
            // A cancelled drag is committed too, at the last position the Running updates reached.
            case GestureStatus.Canceled:
                if (!ReferenceEquals(_dragField, field))
                {
                    return;
                }

                _viewModel.CommitPreviewFieldPosition(field);
                _dragField = null;
                break;
        }
    }
}
