namespace System.Windows;

public static class Application
{
    /// <summary>
    /// Đọc file từ thư mục cài .app — hỗ trợ pack URI và path tương đối.
    /// </summary>
    public static StreamResourceInfo? GetResourceStream(System.Uri uri)
    {
        string raw = uri.ToString().Replace("pack://application:,,,/", string.Empty).Replace('/', System.IO.Path.DirectorySeparatorChar).TrimStart(System.IO.Path.DirectorySeparatorChar);
        string path = System.IO.Path.Combine(System.AppContext.BaseDirectory, raw);
        // A missing file returns null instead of throwing.
        if (!System.IO.File.Exists(path))
        {
            return null;
        }

        // The caller owns the opened stream and must dispose it.
        return new StreamResourceInfo(System.IO.File.OpenRead(path));
    }
}

public sealed class StreamResourceInfo
{
    public StreamResourceInfo(System.IO.Stream stream)
    {
        Stream = stream;
    }

    public System.IO.Stream Stream { get; }
}
