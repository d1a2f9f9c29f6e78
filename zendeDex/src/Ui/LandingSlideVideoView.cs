namespace zendeDex.Ui;

/// <summary>
/// Landing-page hero video with a consistent white backdrop on desktop platforms.
/// </summary>
public class LandingSlideVideoView : View
{
    /// <summary>
    /// The empty callback does nothing itself; the handler's mapper reacts to VideoPath changes and
    /// restarts playback.
    /// </summary>
    public static readonly BindableProperty VideoPathProperty =
        BindableProperty.Create(nameof(VideoPath), typeof(string), typeof(LandingSlideVideoView), null,
            propertyChanged: (_, _, _) => { });

    public string? VideoPath
    {
        get => (string?)GetValue(VideoPathProperty);
        set => SetValue(VideoPathProperty, value);
    }
}
