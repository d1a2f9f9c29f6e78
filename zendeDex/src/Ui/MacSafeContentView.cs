/*
 * Forwards IsVisible assignments to the base ContentView property through a method that is never
 * inlined.
 */
using System.Runtime.CompilerServices;

namespace zendeDex.Ui;

public partial class MacSafeContentView : ContentView
{
    /// <summary>
    /// This hides rather than overrides, so assignments through a ContentView-typed reference skip
    /// this setter.
    /// </summary>
    public new bool IsVisible
    {
        set => SetIsVisibleSafely(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetIsVisibleSafely(bool value)
    {
        base.IsVisible = value;
    }
}
