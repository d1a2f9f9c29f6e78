// Stand-in for the Mac Catalyst host (the UIKit application delegate that launches the app, gives
// it a main thread and a window), which this machine lacks. It plays that part on a console and no
// more: the app's own start (MauiProgram, App, the shell) runs as written, and what the window
// shows is printed. Usage: zendeDex.Host [--seconds N] (N: how long the app keeps running after
// the first screen, default 5, so background start work such as the tax-table load can finish).
using zendeDex.Host;

var seconds = args.Length == 2 && args[0] == "--seconds" ? int.Parse(args[1]) : 5;

var loop = ConsolePlatform.Install();
var window = ConsolePlatform.Launch();
var shown = loop.RunUntil(() => ConsolePlatform.CurrentViewModel(window) is not null, TimeSpan.FromSeconds(120));
Console.WriteLine(ConsolePlatform.Describe(window));
loop.RunUntil(() => false, TimeSpan.FromSeconds(seconds));
// The first screen (the update gate) routes on by itself; print what the window shows by then.
Console.WriteLine(ConsolePlatform.Describe(window));
return shown ? 0 : 1;
