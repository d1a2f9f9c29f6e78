using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace zendeDex.Host;

/// <summary>The app's data folder on this machine: zendeDex under the user's local application data.</summary>
public sealed class AppFileSystem : IFileSystem
{
    public string AppDataDirectory { get; } =
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "zendeDex")).FullName;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;

    /// <summary>The app package is the program's output folder.</summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>A JSON file of string values, one per key, in the app data folder.</summary>
public class JsonFileStore
{
    private readonly string _path;
    private readonly object _gate = new();

    public JsonFileStore(string path) => _path = path;

    protected Dictionary<string, string> Read()
    {
        lock (_gate)
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new()
                : new();
    }

    protected void Update(Action<Dictionary<string, string>> change)
    {
        lock (_gate)
        {
            var values = Read();
            change(values);
            File.WriteAllText(_path, JsonSerializer.Serialize(values));
        }
    }
}

/// <summary>Preferences: one file per shared name.</summary>
public sealed class FilePreferences : IPreferences
{
    private readonly string _folder;

    public FilePreferences(string folder) => _folder = folder;

    public bool ContainsKey(string key, string? sharedName) => Store(sharedName).Contains(key);

    public void Remove(string key, string? sharedName) => Store(sharedName).Remove(key);

    public void Clear(string? sharedName) => Store(sharedName).Clear();

    public void Set<T>(string key, T value, string? sharedName) =>
        Store(sharedName).Set(key, value is null ? null : Convert.ToString(value is DateTime d ? d.ToBinary() : value, CultureInfo.InvariantCulture));

    public T Get<T>(string key, T defaultValue, string? sharedName)
    {
        var text = Store(sharedName).Get(key);
        if (text is null)
            return defaultValue;
        if (typeof(T) == typeof(DateTime))
            return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
        if (typeof(T) == typeof(DateTimeOffset))
            return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
        return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    private Values Store(string? sharedName) =>
        new(Path.Combine(_folder, $"preferences{(string.IsNullOrEmpty(sharedName) ? "" : "." + sharedName)}.json"));

    private sealed class Values : JsonFileStore
    {
        public Values(string path) : base(path) { }
        public bool Contains(string key) => Read().ContainsKey(key);
        public string? Get(string key) => Read().TryGetValue(key, out var v) ? v : null;
        public void Set(string key, string? value) => Update(v => { if (value is null) v.Remove(key); else v[key] = value; });
        public void Remove(string key) => Update(v => v.Remove(key));
        public void Clear() => Update(v => v.Clear());
    }
}

/// <summary>The keychain of this machine's user: a file in the app data folder.</summary>
public sealed class FileSecureStorage : JsonFileStore, ISecureStorage
{
    /// <summary>
    /// Values are written as plain JSON text to a file; MAUI's SecureStorage keeps them in the
    /// platform keychain instead.
    /// </summary>
    public FileSecureStorage(string folder) : base(Path.Combine(folder, "securestorage.json")) { }

    public Task<string?> GetAsync(string key) => Task.FromResult(Read().TryGetValue(key, out var v) ? v : null);

    public Task SetAsync(string key, string value)
    {
        Update(v => v[key] = value);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var removed = false;
        Update(v => removed = v.Remove(key));
        return removed;
    }

    public void RemoveAll() => Update(v => v.Clear());
}

/// <summary>The clipboard: a text file in the app data folder.</summary>
public sealed class FileClipboard : IClipboard
{
    private readonly string _path;

    public FileClipboard(string folder) => _path = Path.Combine(folder, "clipboard.txt");

    public bool HasText => File.Exists(_path) && new FileInfo(_path).Length > 0;

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        File.WriteAllText(_path, text ?? string.Empty);
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(HasText ? File.ReadAllText(_path) : null);
}

/// <summary>No browser or viewer here: the launcher prints what it was asked to open.</summary>
public sealed class ConsoleLauncher : ILauncher
{
    /// <summary>
    /// Always true here. MAUI's launcher asks the platform whether any app can open the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Console.WriteLine($"[open] {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Console.WriteLine($"[open] {request.File?.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}
