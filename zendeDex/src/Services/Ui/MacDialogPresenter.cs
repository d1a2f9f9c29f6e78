/*
 * Shows native dialogs from the main thread by finding the view controller to present on, spinning
 * the run loop while a task is pending, and queueing work to the main thread. GetPresenter prefers
 * the first MAUI window and falls back to the UIKit key window; both paths end at the topmost
 * presented controller.
 */
using CoreFoundation;
using Foundation;
using Microsoft.Maui.Controls;
using UIKit;

namespace zendeDex.Services.Ui;

internal static class MacDialogPresenter
{
    internal static UIViewController? GetPresenter()
    {
        if (Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView is UIWindow window)
        {
            var top = TopPresented(window.RootViewController);
            if (top is not null)
                return top;
        }

        var keyWindow = UIApplication.SharedApplication.KeyWindow
                        ?? UIApplication.SharedApplication.Windows.FirstOrDefault(w => w.IsKeyWindow);

        return TopPresented(keyWindow?.RootViewController);
    }

    private static UIViewController? TopPresented(UIViewController? root)
    {
        if (root is null)
            return null;

        var current = root;
        // Walks the presented chain so a new dialog stacks above any modal that is already
        // showing.
        while (current.PresentedViewController is { } presented)
            current = presented;

        return current;
    }

    internal static void PumpUntilCompleted(Task task)
    {
        var deadline = DateTime.UtcNow.AddMinutes(2);
        var commonModes = new NSString("kCFRunLoopCommonModes");

        // Alternates 50 ms slices in the default mode and the common modes, and returns when the
        // task completes or after two minutes, whichever comes first, so the task may still be
        // pending on return.
        while (!task.IsCompleted && DateTime.UtcNow < deadline)
        {
            NSRunLoop.Current.RunUntil(NSRunLoopMode.Default, NSDate.Now.AddSeconds(0.05));

            if (task.IsCompleted)
                break;

            NSRunLoop.Current.RunUntil(commonModes, NSDate.Now.AddSeconds(0.05));
        }
    }

    internal static void DispatchOnMainThread(Action action)
    {
        // Even on the main thread the action is queued instead of run inline, so it runs only
        // after the current call hands control back to the run loop.
        if (MainThread.IsMainThread)
            DispatchQueue.MainQueue.DispatchAsync(action);
        else
            MainThread.BeginInvokeOnMainThread(action);
    }
}
