using Microsoft.Maui.Controls;

namespace zendeDex.Ui;

/// <summary>
/// Base <see cref="ContentView"/> that fills its parent and reapplies the platform text fix
/// whenever its handler or binding context changes.
/// </summary>
public partial class MacSafeContentView : ContentView
{
    protected MacSafeContentView()
    {
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        SetDynamicResource(BackgroundColorProperty, "SurfaceMuted");
        HandlerChanged += OnHandlerChanged;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        RefreshMacText();
    }

    private void OnHandlerChanged(object? sender, EventArgs e)
    {
        if (Handler is null)
            return;

        UiPageLayoutHelper.ApplyFullWidth(this);
        RefreshMacText();
    }

    protected void RefreshMacText() =>
        UiViewMountHelper.ApplyPlatformTextFix(this);
}
