/*
 * Plays a looping video from a local file path inside a white, clipped native view on Mac
 * Catalyst. A change to VideoPath, and the handler connecting, both rebuild playback from scratch.
 * Disconnecting tears it down. The player, its layer and the end-of-item observer are created
 * together in UpdatePlayback and released together in StopPlayback, so all three fields are either
 * set or null at the same time.
 */
using AVFoundation;
using CoreAnimation;
using CoreMedia;
using Foundation;
using Microsoft.Maui.Handlers;
using UIKit;
using zendeDex.Ui;

namespace zendeDex.Platforms.MacCatalyst;

public sealed class LandingSlideVideoViewHandler : ViewHandler<LandingSlideVideoView, UIView>
{
    /// <summary>
    /// Created with the current item and dropped on every rebuild or disconnect.
    /// </summary>
    private AVPlayer? _player;
    private AVPlayerLayer? _playerLayer;
    /// <summary>
    /// Token from the notification center, needed to unregister the loop callback.
    /// </summary>
    private NSObject? _loopObserver;

    public static IPropertyMapper<LandingSlideVideoView, LandingSlideVideoViewHandler> ViewMapper =
        new PropertyMapper<LandingSlideVideoView, LandingSlideVideoViewHandler>(ViewHandler.ViewMapper)
        {
            [nameof(LandingSlideVideoView.VideoPath)] = MapVideoPath
        };

    public LandingSlideVideoViewHandler() : base(ViewMapper)
    {
    }

    protected override UIView CreatePlatformView() =>
        new()
        {
            BackgroundColor = UIColor.White,
            ClipsToBounds = true
        };

    /// <summary>
    /// Starts playback once the native view exists, because UpdatePlayback adds the player layer to
    /// PlatformView.
    /// </summary>
    protected override void ConnectHandler(UIView platformView)
    {
        base.ConnectHandler(platformView);
        UpdatePlayback();
    }

    protected override void DisconnectHandler(UIView platformView)
    {
        StopPlayback();
        base.DisconnectHandler(platformView);
    }

    /// <summary>
    /// A sublayer added by hand does not follow its view's size, so each layout pass copies the new
    /// bounds onto the player layer.
    /// </summary>
    public override void PlatformArrange(Microsoft.Maui.Graphics.Rect rect)
    {
        base.PlatformArrange(rect);

        if (_playerLayer is not null)
            _playerLayer.Frame = PlatformView.Bounds;
    }

    private static void MapVideoPath(LandingSlideVideoViewHandler handler, LandingSlideVideoView view) =>
        handler.UpdatePlayback();

    private void UpdatePlayback()
    {
        // Clears any earlier player and observer first, so a new path never leaves two layers or
        // two loop callbacks behind.
        StopPlayback();

        var path = VirtualView?.VideoPath;
        // A missing or blank path leaves the plain white view with no player.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return;

        var url = NSUrl.CreateFileUrl(path, isDir: false);
        var item = new AVPlayerItem(AVAsset.FromUrl(url));
        // With no end action, the player stays on the item when it finishes, so LoopNotification
        // can seek back to the start.
        _player = new AVPlayer(item)
        {
            ActionAtItemEnd = AVPlayerActionAtItemEnd.None
        };

        // Passing the item as the sender limits the callback to this item's end, not other
        // players' items.
        _loopObserver = NSNotificationCenter.DefaultCenter.AddObserver(
            AVPlayerItem.DidPlayToEndTimeNotification,
            LoopNotification,
            item);

        _playerLayer = AVPlayerLayer.FromPlayer(_player);
        _playerLayer.VideoGravity = AVLayerVideoGravity.ResizeAspect;
        _playerLayer.BackgroundColor = UIColor.White.CGColor;
        _playerLayer.Frame = PlatformView.Bounds;
        PlatformView.Layer.AddSublayer(_playerLayer);
        _player.Play();
    }

    /// <summary>
    /// Restarts from time zero on each end-of-item notification. The null check skips a callback
    /// that arrives after playback was stopped.
    /// </summary>
    private void LoopNotification(Foundation.NSNotification notification)
    {
        if (_player is null)
            return;

        _player.Seek(CMTime.Zero);
        _player.Play();
    }

    private void StopPlayback()
    {
        // The observer is removed before the player is released, so no loop callback can restart a
        // player that is being torn down.
        if (_loopObserver is not null)
        {
            NSNotificationCenter.DefaultCenter.RemoveObserver(_loopObserver);
            _loopObserver = null;
        }

        _player?.Pause();
        _player?.ReplaceCurrentItemWithPlayerItem(null);
        _player = null;

        _playerLayer?.RemoveFromSuperLayer();
        _playerLayer = null;
    }
}
