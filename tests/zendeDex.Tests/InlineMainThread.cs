namespace zendeDex.Tests;

internal static class InlineMainThread
{
    /// <summary>No platform here: as the console host does, MAUI is given a main thread (every thread, run inline).</summary>
    public static void Use() =>
        typeof(Microsoft.Maui.ApplicationModel.MainThread)
            .GetMethod("SetCustomImplementation", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)!
            .Invoke(null, [new Func<bool>(() => true), new Action<Action>(action => action())]);
}
