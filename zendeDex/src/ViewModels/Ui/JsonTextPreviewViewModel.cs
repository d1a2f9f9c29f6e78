/*
 * Carries a title and JSON text, set once at construction, for display in a preview.
 */
using System.Windows.Input;

namespace zendeDex.ViewModels.Ui;

public sealed class JsonTextPreviewViewModel : ViewModelBase
{
    public JsonTextPreviewViewModel(string title, string json, Action close)
    {
        Title = title;
        JsonText = json;
        // What closing does is decided by the caller's action.
        CloseCommand = new RelayCommand(close);
    }

    public string Title { get; }
    public string JsonText { get; }
    public ICommand CloseCommand { get; }
}
