using System.Linq;
using Microsoft.Maui.Controls;

namespace zendeDex.Ui;

/// <summary>
/// Thanh tab trong Border: wide (desktop) fill; boundaries on the LEFT; many tabs → horizontal ScrollView.
/// </summary>
public static class ResponsiveCardTabBarHelper
{
    /// <summary>
    /// A host at least this wide fills its tabs; below it the tabs scroll, unless the window is at
    /// least 1400 wide.
    /// </summary>
    public const double WideHostWidthThreshold = 960;

    /// <param name="host">Outer card Border (Stroke + rounded corners).</param>
    /// <param name="root">Inner surface Grid — horizontal padding; tab FlexLayout is child of root in wide mode.</param>
    /// <param name="tabBar">Tab FlexLayout holding the tab buttons.</param>
    /// <param name="scrollHost">Horizontal ScrollView — content set in narrow mode.</param>
    public static void Wire(Border host, Grid root, FlexLayout tabBar, ScrollView scrollHost)
    {
        void Apply()
        {
            // Before first layout Width is -1, so Bounds is read once a platform view exists;
            // otherwise the narrow layout applies until a later size event.
            var hostW = host.Width;
            if (hostW <= 0 && host.Handler?.PlatformView != null)
                hostW = host.Bounds.Width;

            // Only the first window is checked, so in a multi-window app another window's width
            // can decide the mode.
            var win = Application.Current?.Windows.FirstOrDefault();
            var isWide =
                hostW >= WideHostWidthThreshold ||
                (win != null && win.Width >= 1400);

            foreach (var child in tabBar.Children)
            {
                if (child is not Button b)
                    continue;
                FlexLayout.SetGrow(b, isWide ? 1f : 0f);
                // Basis 0 with grow 1 splits the width evenly; Auto keeps each button at its natural
                // size so the row overflows into the scroll view.
                FlexLayout.SetBasis(b, isWide ? 0 : Microsoft.Maui.Layouts.FlexBasis.Auto);
                FlexLayout.SetShrink(b, isWide ? 1f : 0f);
                b.HorizontalOptions = isWide ? LayoutOptions.Fill : LayoutOptions.Start;
            }

            if (isWide)
            {
                // The tab bar can have only one parent, so it is detached from the scroll view
                // before going into root, and removed from root before becoming scroll content.
                scrollHost.Content = null;
                if (!root.Children.Contains(tabBar))
                    root.Children.Add(tabBar);

                tabBar.WidthRequest = -1;
                tabBar.HorizontalOptions = LayoutOptions.Fill;
                scrollHost.IsVisible = false;
            }
            else
            {
                if (root.Children.Contains(tabBar))
                    root.Children.Remove(tabBar);

                scrollHost.Content = tabBar;
                tabBar.WidthRequest = -1;
                tabBar.HorizontalOptions = LayoutOptions.Start;
                scrollHost.IsVisible = true;
                scrollHost.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            }
        }

        // Runs again on resize and on handler changes, since widths only become real after a
        // handler is attached; each run is idempotent.
        host.SizeChanged += (_, _) => Apply();
        host.HandlerChanged += (_, _) => Apply();
        tabBar.HandlerChanged += (_, _) => Apply();
        Apply();
    }
}
