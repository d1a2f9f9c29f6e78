// Stand-in for CommunityToolkit.Maui.Views.Expander (package not served here): a header that shows or hides
// its content. Tapping the header toggles IsExpanded.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views;

[ContentProperty(nameof(Content))]
public class Expander : ContentView
{
    public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
        nameof(Header), typeof(IView), typeof(Expander), propertyChanged: (b, _, _) => ((Expander)b).Rebuild());

    public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(
        nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (b, _, _) => ((Expander)b).ApplyExpanded());

    public static new readonly BindableProperty ContentProperty = BindableProperty.Create(
        nameof(Content), typeof(IView), typeof(Expander), propertyChanged: (b, _, _) => ((Expander)b).Rebuild());

    private readonly VerticalStackLayout _layout = new();
    private readonly ContentView _headerHost = new();

    public Expander()
    {
        base.Content = _layout;
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => IsExpanded = !IsExpanded;
        _headerHost.GestureRecognizers.Add(tap);
    }

    public IView? Header
    {
        get => (IView?)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public new IView? Content
    {
        get => (IView?)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    private void Rebuild()
    {
        _layout.Children.Clear();
        _headerHost.Content = Header as View;
        _layout.Children.Add(_headerHost);
        if (Content is View content)
            _layout.Children.Add(content);
        ApplyExpanded();
    }

    private void ApplyExpanded()
    {
        if (Content is View content)
            content.IsVisible = IsExpanded;
    }
}
