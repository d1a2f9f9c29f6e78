using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.AI;
using zendeDex.Services.Subscription;

namespace zendeDex.ViewModels.AI;

/// <summary>
/// AskAI chat of the company menu. Each prompt passes the plan's AI gate first; the conversation
/// lives only in this view model and the last turns go with each prompt.
/// </summary>
public sealed class AskAiChatViewModel : ViewModelBase
{
    private readonly string _companyName;
    private readonly OpenAiChatAssistantService _assistant;
    private string _currentPrompt = string.Empty;
    private string _statusMessage = string.Empty;

    public AskAiChatViewModel(string companyName, OpenAiChatAssistantService assistant, Action back, Action close)
    {
        _companyName = companyName;
        _assistant = assistant;
        Messages = new ObservableCollection<AskAiChatMessageRow>();
        SendMessageCommand = new AsyncRelayCommand(SendMessageAsync);
        ClearConversationCommand = new RelayCommand(() =>
        {
            Messages.Clear();
            StatusMessage = string.Empty;
        });
        BackCommand = new RelayCommand(back);
        CloseCommand = new RelayCommand(close);
    }

    public string HeaderTitle => $"AskAI · {_companyName}";

    public ObservableCollection<AskAiChatMessageRow> Messages { get; }

    public string CurrentPrompt
    {
        get => _currentPrompt;
        set => SetProperty(ref _currentPrompt, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand SendMessageCommand { get; }
    public ICommand ClearConversationCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task SendMessageAsync()
    {
        // A blank or whitespace prompt is ignored without touching the status or the prompt text.
        var prompt = CurrentPrompt.Trim();
        if (prompt.Length == 0)
        {
            return;
        }

        // The plan gate runs before the configuration check, so a plan without AI shows the plan
        // message even when nothing is configured.
        if (!await SubscriptionUiGate.EnsureAiAsync(HeaderTitle).ConfigureAwait(true))
        {
            StatusMessage = "AskAI is not included in the current plan.";
            return;
        }

        if (!_assistant.IsConfigured)
        {
            StatusMessage = "AskAI is not configured: set the AskAI relay URL or an OpenAI API key in Settings.";
            return;
        }

        // Taken before the new prompt is added, so the history holds only earlier turns; the
        // prompt is passed separately.
        var history = Messages
            .Select(x => new AskAiChatTurn { Role = x.IsUser ? "user" : "assistant", Content = x.Content })
            .ToList();
        Messages.Add(new AskAiChatMessageRow(true, prompt));
        // Cleared before the reply is awaited, so the box is free while AskAI answers.
        CurrentPrompt = string.Empty;
        StatusMessage = "AskAI is thinking...";

        var reply = await _assistant.GenerateReplyAsync(_companyName, prompt, history).ConfigureAwait(true);
        // The user's prompt stays in Messages without an answer, so it goes into the history of
        // the next prompt.
        if (string.IsNullOrWhiteSpace(reply))
        {
            StatusMessage = "No answer: AskAI only answers questions about payroll, taxes, compliance, accounting and this app.";
            return;
        }

        Messages.Add(new AskAiChatMessageRow(false, reply));
        StatusMessage = string.Empty;
    }
}

/// <summary>One chat bubble: the user's prompts on the right, AskAI's replies on the left.</summary>
public sealed class AskAiChatMessageRow
{
    public AskAiChatMessageRow(bool isUser, string content)
    {
        IsUser = isUser;
        Content = content;
    }

    public bool IsUser { get; }
    public string Content { get; }
    /// <summary>
    /// Local time when the row was created, not when the reply was sent.
    /// </summary>
    public DateTime Timestamp { get; } = DateTime.Now;
    public string Speaker => IsUser ? "You" : "AskAI";
    public string BubbleBackground => IsUser ? "#1F5FBF" : "#EEF2F7";
    public string BubbleForeground => IsUser ? "#FFFFFF" : "#1F2328";
}
