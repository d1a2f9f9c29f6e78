using CommunityToolkit.Maui.Views;
using zendeDex.ViewModels;

#if MACCATALYST
using zendeDex.Platforms.MacCatalyst;
using UIKit;
#endif

namespace zendeDex.Ui;

#if MACCATALYST
internal static class LandingSlideMediaBackground
{
    public static void Apply(MediaElement mediaElement)
    {
        if (mediaElement.Handler?.PlatformView is null)
            return;

        ApplyPlatform(mediaElement);
    }

    private static void ApplyPlatform(MediaElement mediaElement)
    {
        if (mediaElement.Handler?.PlatformView is not UIView view)
            return;

        view.BackgroundColor = UIColor.White;
        ApplyWhiteBackgroundRecursive(view);
    }

    private static void ApplyWhiteBackgroundRecursive(UIView view)
    {
        view.BackgroundColor = UIColor.White;

        if (view.Layer.Sublayers is not null)
        {
            foreach (var sublayer in view.Layer.Sublayers)
            {
                if (sublayer is AVFoundation.AVPlayerLayer playerLayer)
                    playerLayer.BackgroundColor = UIColor.White.CGColor;
            }
        }

        foreach (var child in view.Subviews)
            ApplyWhiteBackgroundRecursive(child);
    }
}

#else
internal static class LandingSlideMediaBackground
{
    public static void Apply(MediaElement mediaElement)
    {
    }
}
#endif
