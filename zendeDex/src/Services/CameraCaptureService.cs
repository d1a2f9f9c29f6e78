/*
 * Lets the user pick an existing image through the shared file picker or take one with the
 * platform camera. A captured photo is written to a temp file whose path is returned, and cleanup
 * is left to the caller.
 */
namespace zendeDex.Services;

/// <summary>Native file chooser and camera capture for profile photos.</summary>
public static class CameraCaptureService
{
    /// <summary>
    /// Extensions are listed without dots. The .heic files picked here are later renamed to .jpg by
    /// AvatarImageStorage.
    /// </summary>
    private static readonly IReadOnlyList<(string Label, IReadOnlyList<string> Exts)> AvatarImageTypes =
        new[] { ("Images", (IReadOnlyList<string>)new[] { "png", "jpg", "jpeg", "bmp", "gif", "webp", "heic" }) };

    /// <summary>
    /// Returns the current Application rather than a window, and the null-forgiving operator
    /// assumes one exists.
    /// </summary>
    public static object ResolveOwnerWindow() => Microsoft.Maui.Controls.Application.Current!;

    /// <summary>
    /// A null or whitespace title falls back to the localized default.
    /// </summary>
    public static Task<string?> PickPhotoFromFileAsync(string? title = null) =>
        zendeDex.Services.Ui.UiServiceLocator.FilePicker.PickOpenFileAsync(
            string.IsNullOrWhiteSpace(title) ? zendeDex.Resources.Strings.AppResources.Avatar_ChooseFileTitle : title,
            AvatarImageTypes);

    /// <summary>
    /// ownerWindow is accepted for call compatibility and not used; capture goes through the
    /// platform media picker.
    /// </summary>
    public static Task<string?> CapturePhotoToTempFileAsync(object? ownerWindow = null) =>
        CapturePhotoWithMediaPickerAsync();

    private static async Task<string?> CapturePhotoWithMediaPickerAsync()
    {
        var photo = await Microsoft.Maui.Media.MediaPicker.Default.CapturePhotoAsync().ConfigureAwait(false);
        // MediaPicker returns null when the user cancels, and that null is passed back unchanged.
        if (photo is null)
        {
            return null;
        }

        // A fresh Guid gives each capture a unique name.
        var tempPath = Path.Combine(Path.GetTempPath(), $"iqp_cam_{Guid.NewGuid():N}.jpg");
        await using var source = await photo.OpenReadAsync().ConfigureAwait(false);
        await using var dest = File.Create(tempPath);
        await source.CopyToAsync(dest).ConfigureAwait(false);
        return tempPath;
    }
}
