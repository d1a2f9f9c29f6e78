namespace zendeDex.Ui;

/// <summary>Image sources for a picture stored on disk (employee and company avatars); null when there is no such file.</summary>
public static class ImageSourceLoader
{
    public static System.Windows.Media.ImageSource? FromFilePath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return null;

        var image = new System.Windows.Media.Imaging.BitmapImage();
        image.BeginInit();
        image.UriSource = new Uri(Path.GetFullPath(path));
        image.EndInit();
        return image;
    }

    public static Microsoft.Maui.Controls.ImageSource? FromFilePathMaui(string? path) =>
        string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? null : Microsoft.Maui.Controls.ImageSource.FromFile(path);
}
