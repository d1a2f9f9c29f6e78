using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace zendeDex.Host;

/// <summary>
/// Does what the Mac Catalyst host does for the app, on a console: gives MAUI its main thread and
/// dispatcher, registers the Essentials implementations, builds the app with
/// MauiProgram.CreateMauiApp(), and creates the Application and its window.
/// </summary>
public static class ConsolePlatform
{
    /// <summary>Makes the calling thread the app's main thread and registers the Essentials.</summary>
    public static MainLoop Install()
    {
        var loop = new MainLoop();
        DispatcherProvider.SetCurrent(loop);
        Internal(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => loop.IsMainThread),
            new Action<Action>(action => ((IDispatcher)loop).Dispatch(action)));

        // A Mac home always has a Documents folder, where the app keeps its data, a Desktop folder
        // and its application-data folders; a fresh HOME here gets them as the platform would have them.
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        foreach (var folder in new[] { "Documents", "Desktop", ".config", ".local/share" })
            Directory.CreateDirectory(Path.Combine(home, folder));
        var fileSystem = new AppFileSystem();
        Internal(typeof(FileSystem), "SetCurrent", fileSystem);
        Internal(typeof(Preferences), "SetDefault", new FilePreferences(fileSystem.AppDataDirectory));
        Internal(typeof(SecureStorage), "SetDefault", new FileSecureStorage(fileSystem.AppDataDirectory));
        Internal(typeof(Clipboard), "SetDefault", new FileClipboard(fileSystem.AppDataDirectory));
        Internal(typeof(Launcher), "SetDefault", new ConsoleLauncher());
        return loop;
    }

    /// <summary>
    /// Builds the app and opens its window as a platform does at launch: the application gets its
    /// handler holding the app's MauiContext, asks for its window, which is then told it was
    /// created and activated (this starts the app).
    /// </summary>
    public static Window Launch()
    {
        var mauiApp = MauiProgram.CreateMauiApp();
        var context = new MauiContext(mauiApp.Services);
        var application = mauiApp.Services.GetRequiredService<IApplication>();
        var handler = new ConsoleApplicationHandler();
        handler.SetMauiContext(context);
        application.Handler = handler;
        var window = application.CreateWindow(new ActivationState(context));
        window.Created();
        window.Activated();
        return (Window)window;
    }

    /// <summary>The view model the window's shell shows, or null while it is still starting.</summary>
    public static object? CurrentViewModel(Window window) =>
        window.Page is ShellHostPage { CurrentView: { } view } ? view.BindingContext : null;

    /// <summary>The page, the view it shows, its view model and the first lines of that state.</summary>
    public static string Describe(Window window, int stateLines = 12)
    {
        var lines = new List<string> { $"Window page: {window.Page?.GetType().FullName} ({window.Page?.BindingContext?.GetType().Name})" };
        if (window.Page is ShellHostPage shell)
        {
            lines.Add($"Current view: {shell.CurrentView?.GetType().FullName}");
            var viewModel = shell.CurrentView?.BindingContext;
            lines.Add($"View model: {viewModel?.GetType().FullName}");
            if (viewModel is not null)
                lines.AddRange(State(viewModel).Take(stateLines).Select(l => "  " + l));
        }
        else if (window.Page is StartupLoadingPage loading)
        {
            lines.Add("Still on the loading page.");
        }

        return string.Join(Environment.NewLine, lines);
    }

    private static IEnumerable<string> State(object viewModel)
    {
        foreach (var property in viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (property.GetIndexParameters().Length > 0 || !(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)))
                continue;

            object? value;
            try
            {
                value = property.GetValue(viewModel);
            }
            catch
            {
                continue;
            }

            if (value is null or "")
                continue;
            yield return $"{property.Name} = {value}";
        }
    }

    /// <summary>The application's handler; its platform object is this console, which has none of its own.</summary>
    private sealed class ConsoleApplicationHandler : Microsoft.Maui.Handlers.ApplicationHandler
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>The Essentials setters a platform calls are internal to the package.</summary>
    private static void Internal(Type type, string method, params object[] args) =>
        (type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, method)).Invoke(null, args);
}
