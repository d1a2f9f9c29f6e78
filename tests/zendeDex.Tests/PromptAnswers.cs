using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;

namespace zendeDex.Tests;

/// <summary>
/// No platform here: pages only show prompts once they and their window have a handler. These
/// handlers draw nothing; MAUI's own prompt hook (the keyed DisplayPrompt delegate of the window's
/// context) answers each DisplayPromptAsync as the user would type it.
/// </summary>
internal sealed class PromptAnswers(Func<Page, PromptArguments, string> answer) : IViewHandler
{
    private readonly IMauiContext _context = new MauiContext(new ServiceCollection()
        .AddKeyedSingleton<Func<Page, PromptArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayPrompt", (_, _) => (page, args) => Task.FromResult(answer(page, args)))
        .BuildServiceProvider());

    /// <summary>The window and its page, then each page given, as a platform would attach them.</summary>
    public void Attach(Window window, params Page[] pages)
    {
        window.Handler = this;
        foreach (var page in pages.Prepend(window.Page!))
            page.Handler = new PromptAnswers(answer);
    }

    public IElement? VirtualView { get; private set; }
    IView? IViewHandler.VirtualView => VirtualView as IView;
    public IMauiContext? MauiContext => _context;
    public object? PlatformView => null;
    public object? ContainerView => null;
    public bool HasContainer { get; set; }
    public void SetMauiContext(IMauiContext mauiContext) { }
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() { }
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}
