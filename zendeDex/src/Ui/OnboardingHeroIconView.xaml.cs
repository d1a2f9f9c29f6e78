/*
 * A content view exposing a bindable icon glyph string, with a default glyph, so XAML can set or
 * bind the icon shown.
 */
using Microsoft.Maui.Controls;

namespace zendeDex.Ui;

public partial class OnboardingHeroIconView : ContentView
{
    /// <summary>
    /// Unset bindings fall back to the default glyph.
    /// </summary>
    public static readonly BindableProperty IconGlyphProperty =
        BindableProperty.Create(nameof(IconGlyph), typeof(string), typeof(OnboardingHeroIconView), "🔒");

    public OnboardingHeroIconView()
    {
        InitializeComponent();
    }

    public string IconGlyph
    {
        get => (string)GetValue(IconGlyphProperty);
        set => SetValue(IconGlyphProperty, value);
    }
}
