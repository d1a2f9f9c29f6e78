// Stand-in for the Mac camera capture (UIKit UIImagePickerController), a device this machine
// lacks: no photo is taken, so the capture ends as a cancel (null).
namespace zendeDex.Services.Ui;

internal static class MacImagePicker
{
    internal static Task<string?> CapturePhotoAsync()
    {
        Console.WriteLine("[camera] no camera on this machine; cancelled");
        return Task.FromResult<string?>(null);
    }
}
