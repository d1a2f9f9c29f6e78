using System.Windows.Input;

namespace zendeDex.Ui;

/// <summary>
/// Builds the rows of a side menu in code (the company menu rebuilds them on every change): group
/// headers that expand or collapse, text items that run their command, and separators.
/// </summary>
public static class ShellMenuUiBuilder
{
    public static void Clear(Layout host) => host.Children.Clear();

    public static void AddSeparator(Layout host) =>
        host.Children.Add(new BoxView
        {
            HeightRequest = 1,
            Margin = new Thickness(8, 8),
            Color = ResourceColor("BorderSubtle", Colors.LightGray)
        });

    /// <summary>A tap on the header runs toggleExpanded; the chevron shows whether the group is open.</summary>
    public static void AddSectionHeader(Layout host, string title, bool isExpanded, Action toggleExpanded)
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
            Padding = new Thickness(10, 12, 10, 4)
        };
        header.Add(new Label
        {
            Text = title,
            FontAttributes = FontAttributes.Bold,
            TextColor = ResourceColor("Gray600", Colors.Gray),
            VerticalOptions = LayoutOptions.Center
        });
        header.Add(new Label
        {
            Text = isExpanded ? "\u25BE" : "\u25B8",
            TextColor = ResourceColor("Gray600", Colors.Gray),
            VerticalOptions = LayoutOptions.Center
        }, 1);
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => toggleExpanded();
        header.GestureRecognizers.Add(tap);
        host.Children.Add(header);
    }

    /// <summary>The selected item is highlighted; an indented item sits outside the groups.</summary>
    public static void AddTextMenuItem(Layout host, string text, ICommand? command, bool selected, bool indented) =>
        host.Children.Add(new Button
        {
            Text = text,
            Command = command,
            HorizontalOptions = LayoutOptions.Fill,
            Padding = new Thickness(indented ? 24 : 12, 8, 12, 8),
            CornerRadius = 6,
            BorderWidth = 0,
            FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None,
            BackgroundColor = selected ? ResourceColor("PrimarySoft", Colors.LightBlue) : Colors.Transparent,
            TextColor = selected ? ResourceColor("Primary", Colors.Blue) : ResourceColor("Gray900", Colors.Black)
        });

    private static Color ResourceColor(string key, Color fallback) =>
        Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color color ? color : fallback;
}
