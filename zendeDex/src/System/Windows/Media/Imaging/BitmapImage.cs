/*
 * BeginInit and EndInit do nothing, and the source and decode-size properties only store values
 * without loading an image.
 */
namespace System.Windows.Media.Imaging;

public sealed class BitmapImage : ImageSource
{
    public void BeginInit()
    {
    }

    public void EndInit()
    {
    }

    public Uri? UriSource { get; set; }

    public IO.Stream? StreamSource { get; set; }

    public int DecodePixelWidth { get; set; }

    public int DecodePixelHeight { get; set; }
}
