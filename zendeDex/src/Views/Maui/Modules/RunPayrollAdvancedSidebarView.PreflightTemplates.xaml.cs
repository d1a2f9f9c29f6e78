/*
 * Builds, in code, the small views that show preflight results in the advanced payroll sidebar.
 * Each factory creates a fresh border or row with no arguments and returns it as object, which
 * matches the Func<object> shape a DataTemplate accepts. The text comes from bindings on the
 * view's BindingContext, so nothing is filled in until a context is set. Most labels take their
 * font size from the "UiFontSizeCaption" dynamic resource, so they follow any later change to that
 * resource.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollAdvancedSidebarView : ContentView
{
    private sealed partial class PreflightTemplates
    {
        /// <summary>
        /// A neutral slate chip whose colours depend on the bound Severity. Two DataTriggers
        /// replace the background and stroke for Warning or Blocker. Any other Severity value, or a
        /// context without Severity, keeps the slate colours set here.
        /// </summary>
        internal object CreateCheckItem()
        {
            var border = new Border
            {
                Padding = new Thickness(8, 6),
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                BackgroundColor = Color.FromArgb("#F1F5F9"),
                Stroke = new SolidColorBrush(Color.FromArgb("#E2E8F0")),
                Margin = new Thickness(0, 0, 0, 4)
            };

            // When the bound Severity equals Warning, the setters apply the amber fill and stroke.
            // When Severity changes to another value, the Border returns to the colours given in
            // its initializer.
            var warningTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding("Severity"),
                Value = PayrollPreflightSeverity.Warning
            };
            warningTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#FFFBEB") });
            warningTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Color.FromArgb("#FDE68A")) });
            border.Triggers.Add(warningTrigger);

            // At most one of the two triggers can match at a time, because Severity holds a single
            // value.
            var blockerTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding("Severity"),
                Value = PayrollPreflightSeverity.Blocker
            };
            blockerTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#FEF2F2") });
            blockerTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Color.FromArgb("#FECACA")) });
            border.Triggers.Add(blockerTrigger);

            var messageLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap
            };
            // The path is resolved against each item's BindingContext, so the item must expose a
            // Message property.
            messageLabel.SetBinding(Label.TextProperty, "Message");
            messageLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");

            border.Content = messageLabel;
            return border;
        }

        /// <summary>
        /// A fixed red variant with no triggers, so it needs only Message from its context.
        /// StrokeThickness is not set here, unlike the check item.
        /// </summary>
        internal object CreateBlockerItem()
        {
            var messageLabel = new Label
            {
                TextColor = Color.FromArgb("#991B1B"),
                LineBreakMode = LineBreakMode.WordWrap
            };
            messageLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
            messageLabel.SetBinding(Label.TextProperty, "Message");

            var border = new Border
            {
                BackgroundColor = Color.FromArgb("#FEF2F2"),
                Stroke = new SolidColorBrush(Color.FromArgb("#FECACA")),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                Padding = new Thickness(8, 6),
                Margin = new Thickness(0, 0, 0, 4),
                Content = messageLabel
            };
            return border;
        }

        /// <summary>
        /// The amber counterpart of the blocker item. Its 6-unit bottom margin spaces the rows
        /// slightly wider than the 4 used by the other items.
        /// </summary>
        internal object CreateWarningItem()
        {
            var messageLabel = new Label
            {
                TextColor = Color.FromArgb("#78350F"),
                LineBreakMode = LineBreakMode.WordWrap
            };
            messageLabel.SetBinding(Label.TextProperty, "Message");
            messageLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");

            var border = new Border
            {
                BackgroundColor = Color.FromArgb("#FFF8E1"),
                Stroke = new SolidColorBrush(Color.FromArgb("#FDE68A")),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                Padding = new Thickness(8, 6),
                Margin = new Thickness(0, 0, 0, 6),
                Content = messageLabel
            };
            return border;
        }

        /// <summary>
        /// A bold banner with larger padding and an 8-unit bottom margin. It sets no dynamic font
        /// size, so its text uses the Label default size rather than the caption size.
        /// </summary>
        internal object CreateErrorBanner()
        {
            var messageLabel = new Label
            {
                TextColor = Color.FromArgb("#7F1D1D"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap
            };
            messageLabel.SetBinding(Label.TextProperty, "Message");

            var border = new Border
            {
                BackgroundColor = Color.FromArgb("#FEE2E2"),
                Stroke = new SolidColorBrush(Color.FromArgb("#FECACA")),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                Padding = new Thickness(10, 8),
                Margin = new Thickness(0, 0, 0, 8),
                Content = messageLabel
            };
            return border;
        }

        /// <summary>
        /// A bullet glyph followed by the item's text, laid out side by side with 4 units of
        /// spacing.
        /// </summary>
        internal object CreateBulletItem()
        {
            var row = new HorizontalStackLayout
            {
                Spacing = 4
            };

            var bulletLabel = new Label
            {
                Text = "•"
            };
            bulletLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
            row.Children.Add(bulletLabel);

            var textLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.Fill
            };
            // The "." path binds to the BindingContext itself rather than to a property, so each
            // item is shown directly, for example a plain string.
            textLabel.SetBinding(Label.TextProperty, ".");
            textLabel.SetDynamicResource(Label.FontSizeProperty, "UiFontSizeCaption");
            row.Children.Add(textLabel);

            return row;
        }
    }
}
