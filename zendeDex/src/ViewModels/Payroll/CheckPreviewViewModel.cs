/*
 * Holds a WPF element to show as a check preview and a title for it, raising change notification
 * through SetProperty whenever either is replaced.
 */
using System.Windows;

namespace zendeDex.ViewModels.Payroll;

public sealed class CheckPreviewViewModel : ViewModelBase
{
    private FrameworkElement? _previewContent;
    private string _previewTitle = "Check Preview";

    public FrameworkElement? PreviewContent
    {
        get => _previewContent;
        set => SetProperty(ref _previewContent, value);
    }

    public string PreviewTitle
    {
        get => _previewTitle;
        set => SetProperty(ref _previewTitle, value);
    }
}
