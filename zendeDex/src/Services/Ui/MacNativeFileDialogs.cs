/*
 * Shows Mac Catalyst document pickers for opening a file, choosing a folder and exporting a file,
 * and turns the picked URL into a local path. Each entry point moves to the main thread, queues
 * presentation through MacDialogPresenter, and completes a TaskCompletionSource from the picker's
 * delegate; the blocking variants then pump the run loop until that task finishes. Saving exports
 * an empty placeholder file through the picker and returns the path it landed at. An exception
 * while presenting is logged and yields null, the same result as a cancel.
 */
using Foundation;
using CoreFoundation;
using zendeDex.Services.Diagnostics;
using Microsoft.Maui.ApplicationModel;
using UIKit;
using UniformTypeIdentifiers;

namespace zendeDex.Services.Ui;

/// <summary>
/// Native macOS document picker.
/// </summary>
internal static class MacNativeFileDialogs
{
    internal static string? PickOpenFile(
        string title,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory = null)
    {
        // Off the main thread the call re-runs itself on the main thread and blocks the calling
        // thread for the result, so the picker is only ever built where UIKit requires.
        if (!MainThread.IsMainThread)
        {
            return MainThread.InvokeOnMainThreadAsync(() => PickOpenFile(title, fileTypes, initialDirectory))
                .GetAwaiter().GetResult();
        }

        // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
        // delegate callback that sets the result.
        var done = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Presentation is queued instead of done inline, so it happens on a later pass of the run
        // loop that the wait below drives.
        MacDialogPresenter.DispatchOnMainThread(() =>
        {
            try
            {
                PresentOpenFilePicker(title, fileTypes, initialDirectory, done);
            }
            catch (Exception ex)
            {
                CrashLog.Write("MacNativeFileDialogs.PickOpenFile", ex);
                // Try* methods are used on every completion path so a second attempt to finish the
                // task is ignored instead of throwing.
                done.TrySetResult(null);
            }
        });

        // Spins the main run loop so the picker can show and call back while this call waits.
        // Each pump gives up after two minutes, so it is restarted until the task is done.
        while (!done.Task.IsCompleted)
            MacDialogPresenter.PumpUntilCompleted(done.Task);
        // The task has completed by this point, so this returns at once, and since only
        // TrySetResult is ever called the value is a path or null.
        return done.Task.GetAwaiter().GetResult();
    }

    internal static Task<string?> PickOpenFileAsync(
        string title,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory = null)
    {
        if (!MainThread.IsMainThread)
        {
            // Unlike PickOpenFile, this returns the pending task without pumping the run loop; it
            // completes when the delegate fires.
            return MainThread.InvokeOnMainThreadAsync(() => PickOpenFileAsync(title, fileTypes, initialDirectory));
        }

        var done = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        MacDialogPresenter.DispatchOnMainThread(() =>
        {
            try
            {
                PresentOpenFilePicker(title, fileTypes, initialDirectory, done);
            }
            catch (Exception ex)
            {
                CrashLog.Write("MacNativeFileDialogs.PickOpenFileAsync", ex);
                done.TrySetResult(null);
            }
        });

        return done.Task;
    }

    internal static FolderPickResult? PickFolder(string title, string? initialDirectory)
    {
        if (!MainThread.IsMainThread)
        {
            return MainThread.InvokeOnMainThreadAsync(() => PickFolder(title, initialDirectory))
                .GetAwaiter().GetResult();
        }

        var done = new TaskCompletionSource<FolderPickResult?>(TaskCreationOptions.RunContinuationsAsynchronously);

        MacDialogPresenter.DispatchOnMainThread(() =>
        {
            try
            {
                PresentFolderPicker(title, initialDirectory, done);
            }
            catch (Exception ex)
            {
                CrashLog.Write("MacNativeFileDialogs.PickFolder", ex);
                done.TrySetResult(null);
            }
        });

        while (!done.Task.IsCompleted)
            MacDialogPresenter.PumpUntilCompleted(done.Task);
        return done.Task.GetAwaiter().GetResult();
    }

    private static void PresentOpenFilePicker(
        string title,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory,
        TaskCompletionSource<string?> done)
    {
        var presenter = MacDialogPresenter.GetPresenter();
        // With no window to present on, the pick ends as if it had been cancelled.
        if (presenter is null)
        {
            done.TrySetResult(null);
            return;
        }

        // The filters come from the extension list; the false argument asks for picked files to be
        // opened in place, not copied in.
        var picker = new UIDocumentPickerViewController(MapExtensionsToUtTypes(fileTypes), false)
        {
            AllowsMultipleSelection = false,
            Title = string.IsNullOrWhiteSpace(title) ? "Open" : title
        };

        // The start folder is applied only when it, or its form without a /private prefix, exists;
        // otherwise the picker keeps its own default.
        if (!string.IsNullOrWhiteSpace(initialDirectory))
        {
            var normalized = NormalizePath(initialDirectory);
            if (!string.IsNullOrWhiteSpace(normalized) && Directory.Exists(normalized))
                picker.DirectoryUrl = NSUrl.FromFilename(normalized);
        }

        picker.Delegate = new DocumentPickerHandler(
            url =>
            {
                // The picked URL is handed to SecurityScopedUserFileAccess, and the path it
                // returns becomes the result.
                var path = SecurityScopedUserFileAccess.RegisterPickedFile(url);
                done.TrySetResult(path);
            },
            () => done.TrySetResult(null));

        presenter.PresentViewController(picker, true, null!);
    }

    private static void PresentFolderPicker(
        string title,
        string? initialDirectory,
        TaskCompletionSource<FolderPickResult?> done)
    {
        var presenter = MacDialogPresenter.GetPresenter();
        if (presenter is null)
        {
            done.TrySetResult(null);
            return;
        }

        var picker = new UIDocumentPickerViewController(new[] { UTTypes.Folder }, false)
        {
            AllowsMultipleSelection = false
        };

        picker.Delegate = new DocumentPickerHandler(
            url =>
            {
                // A URL with no path ends the pick with null, and no bookmark is created for it.
                var path = ResolveWritablePath(url);
                if (string.IsNullOrWhiteSpace(path))
                {
                    done.TrySetResult(null);
                    return;
                }

                // The base64 bookmark is returned next to the path so folder access can be
                // restored later through SecurityScopedFolderAccess.
                var bookmark = SecurityScopedFolderAccess.CreateBookmarkBase64(url);
                done.TrySetResult(new FolderPickResult(path, bookmark));
            },
            () => done.TrySetResult(null));

        presenter.PresentViewController(picker, true, null!);
    }

    internal static string? PickSaveFile(
        string title,
        string suggestedFileName,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory)
    {
        _ = title;
        _ = initialDirectory;

        if (!MainThread.IsMainThread)
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
                    PickSaveFile(title, suggestedFileName, fileTypes, initialDirectory))
                .GetAwaiter().GetResult();
        }

        var done = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);

        MacDialogPresenter.DispatchOnMainThread(() =>
        {
            try
            {
                PresentSaveFilePicker(title, suggestedFileName, fileTypes, initialDirectory, done);
            }
            catch (Exception ex)
            {
                CrashLog.Write("MacNativeFileDialogs.PickSaveFile", ex);
                done.TrySetResult(null);
            }
        });

        while (!done.Task.IsCompleted)
            MacDialogPresenter.PumpUntilCompleted(done.Task);
        return done.Task.GetAwaiter().GetResult();
    }

    private static void PresentSaveFilePicker(
        string title,
        string suggestedFileName,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory,
        TaskCompletionSource<string?> done)
    {
        var presenter = MacDialogPresenter.GetPresenter();
        if (presenter is null)
        {
            done.TrySetResult(null);
            return;
        }

        // Extensions are cleaned by trimming, dropping leading dots, skipping blanks and the *
        // wildcard, and removing case-insensitive duplicates; for example [" .CSV", "csv", "*"]
        // becomes ["CSV"].
        var extensions = fileTypes
            .SelectMany(t => t.Extensions)
            .Select(NormalizeExtension)
            .Where(ext => ext.Length > 0 && !ext.Equals("*", StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Export mode hands over an existing file, so an empty one is written first; if it can't
        // be created, the pick ends with null.
        var tempFile = CreateTempExportFile(suggestedFileName, extensions);
        if (tempFile is null)
        {
            done.TrySetResult(null);
            return;
        }

        var picker = new UIDocumentPickerViewController(
            NSUrl.FromFilename(tempFile),
            UIDocumentPickerMode.ExportToService)
        {
            AllowsMultipleSelection = false
        };

        picker.Delegate = new DocumentPickerHandler(
            url =>
            {
                // The placeholder is deleted on both outcomes once the picker is done with it.
                TryDelete(tempFile);
                var path = ResolveWritablePath(url);
                if (string.IsNullOrWhiteSpace(path))
                {
                    done.TrySetResult(null);
                    return;
                }

                // When exactly one extension is allowed it is appended if missing, so "report"
                // with ["csv"] gives "report.csv"; with several allowed, the path is left as
                // picked.
                if (extensions.Length == 1)
                    path = EnsureExtension(path, extensions[0]);

                done.TrySetResult(path);
            },
            () =>
            {
                TryDelete(tempFile);
                done.TrySetResult(null);
            });

        presenter.PresentViewController(picker, true, null!);
    }

    private static string? ResolveWritablePath(NSUrl url)
    {
        // Access to the security-scoped URL is started before its path is read.
        url.StartAccessingSecurityScopedResource();
        var raw = url.Path;
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        return NormalizePath(raw);
    }

    private static string? NormalizePath(string path)
    {
        // An existing path is returned unchanged; otherwise a leading /private is removed when the
        // shorter path exists, so "/private/var/tmp/a" becomes "/var/tmp/a". If neither exists,
        // the input comes back as it was, so the result is never null.
        if (Directory.Exists(path) || File.Exists(path))
            return path;

        if (path.StartsWith("/private", StringComparison.Ordinal))
        {
            var trimmed = path[8..];
            if (Directory.Exists(trimmed) || File.Exists(trimmed))
                return trimmed;
        }

        return path;
    }

    private static string? CreateTempExportFile(string suggestedFileName, string[] extensions)
    {
        // The placeholder is named after the suggested name, or export.dat when none is given, and
        // placed in a zendeDex folder under the temp directory.
        var name = string.IsNullOrWhiteSpace(suggestedFileName) ? "export.dat" : suggestedFileName;
        if (extensions.Length == 1)
            name = EnsureExtension(name, extensions[0]);

        var dir = Path.Combine(Path.GetTempPath(), "zendeDex");
        var path = Path.Combine(dir, name);

        try
        {
            // The parent of the full path is created rather than dir alone, so a suggested name
            // that contains subfolders also gets those folders.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Any existing file with the same name is replaced by an empty one.
            if (File.Exists(path))
                File.Delete(path);

            File.WriteAllBytes(path, Array.Empty<byte>());
            return path;
        }
        catch
        {
            // Any I/O error is reported as null rather than thrown.
            return null;
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // ignore
        }
    }

    private static string NormalizeExtension(string extension) =>
        extension.Trim().TrimStart('.');

    private static string[] MapExtensionsToUtis(IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes) =>
        MapExtensionsToUtTypes(fileTypes).Select(t => t.Identifier).ToArray();

    private static UTType[] MapExtensionsToUtTypes(IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes)
    {
        var extensions = fileTypes
            .SelectMany(t => t.Extensions)
            .Select(NormalizeExtension)
            .Where(ext => ext.Length > 0 && !ext.Equals("*", StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // With no usable extensions, the picker accepts images and generic data.
        if (extensions.Length == 0)
            return [UTTypes.Image, UTTypes.Data];

        // An extension the system can't map falls back to generic data, and repeated types are
        // dropped.
        var utTypes = extensions
            .Select(ext => UTType.CreateFromExtension(ext) ?? UTTypes.Data)
            .Distinct()
            .ToList();

        // If any extension is a common image format, the generic image type is put first unless it
        // is already listed, so ["png"] yields Image followed by the PNG type.
        if (extensions.Any(IsImageExtension) && !utTypes.Contains(UTTypes.Image))
            utTypes.Insert(0, UTTypes.Image);

        return utTypes.ToArray();
    }

    private static bool IsImageExtension(string extension) =>
        extension.Equals("png", StringComparison.OrdinalIgnoreCase)
        || extension.Equals("jpg", StringComparison.OrdinalIgnoreCase)
        || extension.Equals("jpeg", StringComparison.OrdinalIgnoreCase)
        || extension.Equals("bmp", StringComparison.OrdinalIgnoreCase)
        || extension.Equals("gif", StringComparison.OrdinalIgnoreCase)
        || extension.Equals("webp", StringComparison.OrdinalIgnoreCase)
        || extension.Equals("heic", StringComparison.OrdinalIgnoreCase);

    private static string EnsureExtension(string path, string extension)
    {
        var ext = "." + NormalizeExtension(extension);
        // The dot-prefixed extension is added unless the path already ends with it, ignoring case:
        // ("a.CSV", "csv") stays as it is, and ("a", ".csv") gives "a.csv".
        return path.EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? path : path + ext;
    }

    /// <summary>
    /// Turns the picker's delegate calls into one pick callback and one cancel callback.
    /// </summary>
    internal sealed class DocumentPickerHandler : UIDocumentPickerDelegate
    {
        private readonly Action<NSUrl> _onPick;
        private readonly Action _onCancel;
        private bool _completed;

        public DocumentPickerHandler(Action<NSUrl> onPick, Action onCancel)
        {
            _onPick = onPick;
            _onCancel = onCancel;
        }

        public override void DidPickDocument(UIDocumentPickerViewController controller, NSUrl[] urls)
        {
            // _completed lets each handler fire at most one callback, even if the picker reports
            // more than once.
            if (_completed)
                return;

            _completed = true;
            // Only the first URL is used; an empty array counts as a cancel.
            var url = urls.FirstOrDefault();
            if (url is null)
                _onCancel();
            else
                _onPick(url);
        }

        public override void DidPickDocument(UIDocumentPickerViewController controller, NSUrl url)
        {
            // The single-URL overload goes through the array overload so it shares the same
            // once-only guard.
            DidPickDocument(controller, [url]);
        }

        public override void WasCancelled(UIDocumentPickerViewController controller)
        {
            if (_completed)
                return;

            _completed = true;
            _onCancel();
        }
    }
}
