/*
 * Code-behind whose constructor only builds the view's XAML-declared layout.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.AI;

namespace zendeDex.Views.Maui.Modules;

public partial class AskAiChatModuleView : MacSafeContentView
{
    public AskAiChatModuleView()
    {
        InitializeComponent();
    }
}
